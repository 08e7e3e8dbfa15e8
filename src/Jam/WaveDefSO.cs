/*
 * Per-wave settings: rest and combat durations, a spawn value budget with a curve over progress,
 * the highest enemy level allowed, the altar restoration cost and amount, and whether a boss
 * spawner is used.
 */
using UnityEngine;

namespace Jam
{
    [CreateAssetMenu(menuName = "Jam/Wave Def", fileName = "WaveDef")]
    public sealed class WaveDefSO : ScriptableObject
    {
        public bool useBossSpawner = false;

        [Header("Тайминги")]
        [Min(0f)] public float restDuration = 3f;      // длительность отдыха
        [Min(0.1f)] public float waveDuration = 15f;       // длительность боя

        [Header("Лимиты волны (база)")]
        [Min(0)] public int maxWaveValue = 10;

        [Header("Нелинейность бюджета")]
        [Min(0)] public int minWaveValue = 6;
        [Min(0)] public int maxWaveValueEnd = 12;
        /// <summary>
        /// Defaults to an ease-in-out curve from 0 to 1 over the range 0..1.
        /// </summary>
        public AnimationCurve budgetByProgress = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [Header("Ограничения врагов")]
        [Min(1)] public int maxEnemyLevel = 1;

        [Header("Алтарь: восстановление")]
        [Min(0)] public int altarRestoreCost = 10;
        /// <summary>
        /// Restoration is a fraction of the altar's whole, with 0.10 being ten percent.
        /// </summary>
        [Range(0.01f, 1f)] public float altarRestoreAmount01 = 0.10f;
    }
}
