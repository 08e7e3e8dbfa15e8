/*
 * Holds per-stat modifier totals that PlayerStats.ApplyMods reads: flat additions and fractional
 * multiplier bonuses, each indexed by StatId cast to int.
 */
using System;

namespace Jam
{
    public sealed class StatMods
    {
        /// <summary>
        /// Both arrays have one slot per StatId value, so the enum's integer values must run from 0
        /// without gaps to index them.
        /// </summary>
        public readonly float[] Add;
        public readonly float[] MultAdd;

        public StatMods()
        {
            int n = Enum.GetValues(typeof(StatId)).Length;
            Add = new float[n];
            MultAdd = new float[n];
        }

        public void Clear()
        {
            // Clear zeroes the arrays in place rather than replacing them, so the array references
            // stay the same.
            Array.Clear(Add, 0, Add.Length);
            Array.Clear(MultAdd, 0, MultAdd.Length);
        }
    }
}
