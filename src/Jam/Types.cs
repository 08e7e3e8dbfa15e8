/*
 * Shared enums for wave phases, skill ids, skill modifier modes, music tags, sound effect ids and
 * stat ids. MusicTag sits in the global namespace rather than in Jam.
 */
namespace Jam
{
    public enum WavePhase { Rest, Combat }
    /// <summary>
    /// SkillCatalogSO sizes its table by this enum's member count and indexes it by value, so
    /// values must stay contiguous from 0.
    /// </summary>
    public enum SkillId { Vitality, Regeneration, Endurance, Recovery, Agility, Power, Haste, Reloading, AmmoPouch, BlastRadius }
    public enum SkillModMode { Add, Mult }
}
public enum MusicTag { None, Menu, Rest, Combat, GameOver, Boss }

namespace Jam {
    public enum SfxId
    {
        None,

        UiClick,
        Hit,
        Weapon,
        Skill,
        Death,
        AltarHit,
        AltarHeal,
        WaveStart,
        WaveEnd,
        AddSkill
    }
    public enum StatId
    {
        HpMax,
        HpRegenPerSec,

        StaminaMax,
        StaminaRegenPerSec,

        MoveSpeed,

        DamageMult,
        AttackSpeedMult,
        ReloadSpeedMult,
        AmmoMult,
        AoERadiusMult
    }
}
