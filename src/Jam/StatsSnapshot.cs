/*
 * Pairs a stat's base and current values with a pick count, immutable once built.
 */
namespace Jam
{
    public readonly struct StatsSnapshot
    {
        public readonly float Base;
        public readonly float Current;
        public readonly int Picks;

        public StatsSnapshot(float @base, float current, int picks)
        {
            Base = @base;
            Current = current;
            Picks = picks;
        }
    }
}
