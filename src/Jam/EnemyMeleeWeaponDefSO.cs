/*
 * Tuning asset for an enemy melee attack: damage per hit, cooldown between hits, the reach needed
 * to attack, the hit circle radius, and which layers count as the player.
 */
using UnityEngine;

namespace Jam
{
    [CreateAssetMenu(menuName = "Jam/Weapons/Enemy Melee Weapon Def", fileName = "EnemyMeleeWeaponDef")]
    public sealed class EnemyMeleeWeaponDefSO : ScriptableObject
    {
        [Header("Damage")]
        [Min(0f)] public float damage = 8f;

        [Header("Timing")]
        [Min(0.01f)] public float cooldown = 0.9f;

        [Header("Reach")]
        [Min(0.05f)] public float attackRange = 0.9f;
        [Min(0.01f)] public float hitRadius = 0.6f;

        [Header("Physics")]
        public LayerMask playerMask = ~0;
    }
}
