/*
 * Read-only view of health and stamina with their maxima, the last damage taken, and a transform
 * to anchor a bar to.
 */
using UnityEngine;

namespace Jam
{
    public interface IHealthSource
    {
        float Hp { get; }
        float HpMax { get; }

        float Stam { get; }
        float StamMax { get; }

        float LastDamage { get; }
        Transform BarAnchor { get; }
    }
}
