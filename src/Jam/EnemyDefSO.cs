/*
 * Per-enemy-type asset holding its wave level, hit points, move speed, kill reward, and the damage
 * it deals to the player and to the altar.
 */
using UnityEngine;

namespace Jam
{
    [CreateAssetMenu(menuName = "Jam/Enemy Def", fileName = "EnemyDef")]
    public sealed class EnemyDefSO : ScriptableObject
    {
        [Header("Уровень (для волн)")]
        [Min(1)] public int level = 1;

        [Header("ХП")]
        [Min(1f)] public float maxHp = 100f;

        [Header("Скорость")]
        [Min(0f)] public float moveSpeed = 5f;

        [Header("Награда за убийство")]
        [Min(0)] public int reward = 1;

        [Header("Урон по игроку")]
        [Min(0f)] public float damageToPlayer = 1f;

        /// <summary>
        /// Altar damage is a fraction of the altar's whole, kept in 0..1 by the inspector range;
        /// 0.05 removes five percent.
        /// </summary>
        [Header("Урон по алтарю")]
        [Tooltip("Сколько снимает с алтаря в долях 0..1")]
        [Range(0f, 1f)] public float damageToAltar01 = 0.05f;
    }
}
