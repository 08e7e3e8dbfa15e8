/*
 * Tuning asset for the player's match weapon: base damage, shot interval, magazine and reload,
 * reach, damage falloff, slow effect and the enemy layer mask.
 */
using UnityEngine;

namespace Jam
{
    [CreateAssetMenu(menuName = "Jam/Weapons/Match Weapon Def", fileName = "MatchWeaponDef")]
    public sealed class MatchWeaponDefSO : ScriptableObject
    {
        [Header("Damage")]
        [Min(0f)] public float baseDamage = 2f;

        [Header("Timing")]
        [Min(0.001f)] public float shotInterval = 0.12f;

        /// <summary>
        /// Base shot count per magazine; PlayerMatchWeapon scales it by the ammo multiplier and
        /// rounds up.
        /// </summary>
        [Min(1)] public int magazineSize = 20;
        [Min(0f)] public float reloadTime = 1f;

        [Header("Reach")]
        [Min(0f)] public float maxRange = 2f;
        [Min(0.01f)] public float hitRadius = 0.6f;

        [Header("Burn falloff")]
        [Range(0f, 1f)] public float endDamageFactor = 0.2f;

        [Range(0.05f, 1f)] public float slowMul = 0.65f;
        [Min(0f)] public float slowDuration = 0.6f;

        [Header("Physics")]
        public LayerMask enemyMask = ~0;
    }
}
