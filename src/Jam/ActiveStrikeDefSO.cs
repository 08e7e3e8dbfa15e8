/*
 * Settings asset for an active strike weapon: whether it can hit the player, cooldown and
 * lifetime, base damage, shot spacing, hit radius, damage falloff, slow strength and duration, and
 * the layer masks for player and enemies.
 */
using UnityEngine;

namespace Jam
{
    [CreateAssetMenu(menuName = "Jam/Weapons/Active Strike Def", fileName = "ActiveStrikeDef")]
    public sealed class ActiveStrikeDefSO : ScriptableObject
    {
        [Header("Targets")]
        public bool hitsPlayer = false;

        [Header("Cooldown")]
        [Min(0f)] public float baseCooldown = 6f;
        [Min(0.1f)] public float lifeTime = 4f;

        [Header("Damage")]
        [Min(0f)] public float baseDamage = 3f;

        [Header("Timing")]
        [Min(0.001f)] public float shotInterval = 0.12f;

        [Header("Reach")]
        [Min(0.01f)] public float hitRadius = 0.9f;

        [Header("Falloff")]
        [Range(0f, 1f)] public float endDamageFactor = 0.5f;

        [Header("Slow")]
        [Range(0.05f, 1f)] public float slowMul = 0.45f;
        [Min(0f)] public float slowDuration = 0.8f;

        /// <summary>
        /// ~0 sets every bit, so both masks default to all layers until narrowed in the inspector.
        /// </summary>
        public LayerMask playerMask = ~0;
        public LayerMask enemyMask = ~0;
    }
}
