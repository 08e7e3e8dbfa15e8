/*
 * Spawns enemies one at a time from a prefab, picking the highest-level definition that fits both
 * a level cap and a budget. It keeps each enemy it spawns so ActiveCost can total the levels still
 * alive. Callers check CanSpawnNow against the minimum interval before asking for a spawn.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jam
{
    /// <summary>
    /// Spawns enemies at its position for the WaveDirector; an enemy costs its def's level.
    /// </summary>
    public sealed class EnemySpawner : MonoBehaviour
    {
        [SerializeField] private Enemy enemyPrefab;
        [SerializeField] private EnemyDefSO[] defs;
        [SerializeField, Min(0f)] private float minSpawnInterval = 0.5f;

        private readonly List<Enemy> _alive = new List<Enemy>();
        /// <summary>
        /// Starts at negative infinity so the first spawn is allowed at once.
        /// </summary>
        private float _lastSpawnTime = float.NegativeInfinity;

        public bool CanSpawnNow => Time.time - _lastSpawnTime >= minSpawnInterval;

        public int ActiveCost
        {
            get
            {
                // Destroyed enemies compare equal to null and drop out of the count.
                _alive.RemoveAll(e => !e);
                int sum = 0;
                foreach (var e in _alive)
                    sum += e.Def != null ? e.Def.level : 0;
                return sum;
            }
        }

        public bool TrySpawnBest(int maxLevel, int budget, out int cost)
        {
            cost = 0;
            if (!enemyPrefab || defs == null) return false;

            EnemyDefSO best = null;
            foreach (var d in defs)
            {
                // With levels 1, 3 and 5, a cap of 4 and a budget of 2, only level 1 fits and the
                // cost is 1. Ties keep the earlier definition, because the comparison is strict.
                if (!d || d.level > maxLevel || d.level > budget) continue;
                if (best == null || d.level > best.level) best = d;
            }
            if (best == null) return false;

            var enemy = Instantiate(enemyPrefab, transform.position, Quaternion.identity);
            enemy.ApplyDef(best);
            _alive.Add(enemy);
            _lastSpawnTime = Time.time;
            cost = best.level;
            return true;
        }
    }
}
