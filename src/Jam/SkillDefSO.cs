/*
 * Definition of one upgradeable skill: its id, UI text and icon, the single stat it changes and
 * whether additively or multiplicatively, the value per rank, the maximum rank and the base cost.
 */
using UnityEngine;

namespace Jam
{
    [CreateAssetMenu(menuName = "Jam/Skills/Skill Def", fileName = "SkillDef_")]
    public sealed class SkillDefSO : ScriptableObject
    {
        [Header("Identity")]
        public SkillId id;

        [Header("UI")]
        public string title;
        [TextArea] public string description;
        public Sprite icon;

        [Header("Effect (single)")]
        public StatId stat;
        public SkillModMode mode;

        [Tooltip("Значение за 1 ранг. Для Mult: добавка к множителю (0.2 => +20%).")]
        public float perRank;

        /// <summary>
        /// Linear in rank, clamped to 0..maxRank: perRank 0.2 at rank 3 gives 0.6, and rank 8 with
        /// maxRank 5 gives 1.0.
        /// </summary>
        public float ValueForRank(int rank)
        {
            rank = Mathf.Clamp(rank, 0, maxRank);
            return perRank * rank;
        }

        [Header("Progression")]
        [Min(1)] public int maxRank = 5;
        [Min(0)] public int baseCost = 10;
    }
}
