/*
 * Keeps one integer rank per SkillId in a serialized array that is resized to the enum's length on
 * every access. A resize to a new length replaces the array with a new one, so all stored ranks
 * are reset to zero.
 */
using System;
using UnityEngine;

namespace Jam
{
    [Serializable]
    public sealed class SkillRanks
    {
        [SerializeField] private int[] ranks;

        public void EnsureSize()
        {
            int n = Enum.GetValues(typeof(SkillId)).Length;
            if (ranks == null || ranks.Length != n)
                ranks = new int[n];
        }

        public int Get(SkillId id)
        {
            EnsureSize();
            return ranks[(int)id];
        }

        public void Set(SkillId id, int value)
        {
            EnsureSize();
            // Negative values are stored as 0.
            ranks[(int)id] = Mathf.Max(0, value);
        }

        public int TotalRanks()
        {
            EnsureSize();
            int sum = 0;
            for (int i = 0; i < ranks.Length; i++) sum += ranks[i];
            return sum;
        }
    }
}
