/*
 * Steps through wave definitions as timed phases. During combat it keeps spawning until the
 * spawners' live cost reaches a budget that rises with elapsed time. Update counts the current
 * phase down, raises a HUD refresh when the whole-second count changes and on phase changes, and
 * runs spawn ticks at a fixed interval. Spawning goes round-robin over the ordinary spawners, or
 * uses only the boss spawner when the wave asks for it.
 */
using System;
using UnityEngine;

namespace Jam
{
    /// <summary>
    /// Wave director.
    ///
    /// Requirements:
    /// - Wave list contains waves with different numbers/prefabs.
    /// - Wave budget grows within a wave (small -> large) using budgetByProgress.
    /// - Each wave starts with a rest phase, then a combat phase.
    /// - Wave duration is configurable (seconds): the next wave begins when time runs out.
    /// - After the last wave, the list loops back to the first wave.
    /// </summary>
    public sealed class WaveDirector : MonoBehaviour
    {
        [Header("Сценарий волн (пока что по кругу)")]
        [SerializeField] private WaveDefSO[] waves;

        [Header("Список спавнеров (если пусто — поиск в сцене)")]
        [SerializeField] private EnemySpawner[] spawners;

        /// <summary>
        /// Awake removes this from the ordinary spawner list, and it is used only for waves that
        /// request it.
        /// </summary>
        [SerializeField] private EnemySpawner bossSpawner;

        [Header("Start")]
        [SerializeField, Min(0)] private int startWaveIndex = 0;

        [Header("Интервал и количество спавна за раз")]
        [SerializeField, Min(0.05f)] private float spawnTickInterval = 0.5f;

        [SerializeField, Min(1)] private int spawnsPerTick = 1;

        private int _waveIndex;
        private WavePhase _phase;

        private float _phaseLeft;
        private float _phaseTotal;

        private float _nextSpawnTickTime;
        /// <summary>
        /// Round-robin position in the active spawner list, kept between ticks so spawns are spread
        /// across spawners.
        /// </summary>
        private int _rrIndex;

        /// <summary>
        /// int.MinValue cannot equal a real seconds count, so the first Update of a phase always
        /// raises OnHudDirty.
        /// </summary>
        private int _lastSecondLeft = int.MinValue;

        /// <summary>
        /// One-based for display; 0 when there are no waves.
        /// </summary>
        public int WaveNumber => (waves != null && waves.Length > 0) ? (_waveIndex + 1) : 0;
        public int WavesTotal => (waves != null) ? waves.Length : 0;
        public WaveDefSO CurrentWave => (waves != null && waves.Length > 0) ? waves[_waveIndex] : null;

        /// <summary>
        /// Altar request progression (wall restore).
        /// </summary>
        public int AltarRestoreCost =>
            CurrentWave != null ? Mathf.Max(0, CurrentWave.altarRestoreCost) : 0;

        public float AltarRestoreAmount01 =>
            CurrentWave != null ? Mathf.Clamp(CurrentWave.altarRestoreAmount01, 0.01f, 1f) : 0.1f;

        public WavePhase Phase => _phase;

        public float PhaseLeft => _phaseLeft;
        public float PhaseTotal => _phaseTotal;

        public event Action OnHudDirty;
        public event Action<WavePhase> OnPhaseChanged;

        private void Awake()
        {
            // When no spawners are assigned, the EnemySpawner objects found in the scene are used.
            if (spawners == null || spawners.Length == 0)
                spawners = FindObjectsByType<EnemySpawner>(FindObjectsSortMode.None);

            // Не спавним боссов обычными спавнерами.
            if (bossSpawner != null && spawners != null && spawners.Length > 0)
            {
                // Counts spawners that are neither null nor the boss spawner; the array is rebuilt
                // only when some of them must be dropped.
                int aliveCount = 0;
                for (var i = 0; i < spawners.Length; i++)
                    if (spawners[i] != null && spawners[i] != bossSpawner) aliveCount++;

                if (aliveCount != spawners.Length)
                {
                    var filtered = new EnemySpawner[aliveCount];
                    int w = 0;
                    for (var i = 0; i < spawners.Length; i++)
                    {
                        if (spawners[i] != null && spawners[i] != bossSpawner)
                            filtered[w++] = spawners[i];
                    }
                    spawners = filtered;
                }
            }

            if (waves == null || waves.Length == 0)
            {
                enabled = false;
                Debug.LogError("[WaveDirector] Нет волн.");
                return;
            }

            // An out-of-range start index is clamped to the last wave.
            _waveIndex = Mathf.Clamp(startWaveIndex, 0, waves.Length - 1);
            _rrIndex = 0;
        }

        private void Start()
        {
            // Fresh start: rest phase before the first wave.
            BeginRestForCurrentWave();
            OnHudDirty?.Invoke();
        }

        private void Update()
        {
            if (waves == null || waves.Length == 0)
                return;

            float dt = Time.deltaTime;

            _phaseLeft -= dt;

            // CeilToInt counts 2.3 seconds left as 3, so the HUD event fires when the displayed
            // whole second changes, not every frame.
            int secLeft = Mathf.Max(0, Mathf.CeilToInt(_phaseLeft));
            if (secLeft != _lastSecondLeft)
            {
                _lastSecondLeft = secLeft;
                OnHudDirty?.Invoke();
            }

            // Rest leads into combat in the same wave; combat ends by advancing the wave and
            // starting its rest. The frame of a phase change spawns nothing.
            if (_phaseLeft <= 0f)
            {
                if (_phase == WavePhase.Rest)
                {
                    BeginWaveForCurrentWave();
                }
                else
                {
                    AdvanceWave();
                    BeginRestForCurrentWave();
                }

                OnHudDirty?.Invoke();
                return;
            }

            if (_phase == WavePhase.Combat)
            {
                // Keeps the catch-up loop bounded if the interval is lowered at runtime.
                if (spawnTickInterval < 0.05f) spawnTickInterval = 0.05f;

                // Runs one tick per elapsed interval, so a long frame catches up on missed ticks:
                // an interval of 0.5 and a 1.2 second gap give 3 ticks.
                while (Time.time >= _nextSpawnTickTime)
                {
                    _nextSpawnTickTime += spawnTickInterval;
                    SpawnTick();
                }
            }
        }

        private void BeginRestForCurrentWave()
        {
            var w = waves[_waveIndex];
            _phase = WavePhase.Rest;

            // A rest duration of 0 ends on the next Update.
            _phaseTotal = Mathf.Max(0f, w.restDuration);
            _phaseLeft = _phaseTotal;
            _lastSecondLeft = int.MinValue;

            OnPhaseChanged?.Invoke(_phase);

            // === MUSIC: Rest track ===
            if (SoundDirector.I != null)
                SoundDirector.I.PlayMusic(MusicTag.Rest, restart: false);
        }

        private void BeginWaveForCurrentWave()
        {
            var w = waves[_waveIndex];
            _phase = WavePhase.Combat;

            _phaseTotal = Mathf.Max(0.1f, w.waveDuration);
            _phaseLeft = _phaseTotal;
            // Setting the next tick time to now makes the next Update run a spawn tick right away.
            _nextSpawnTickTime = Time.time;
            _lastSecondLeft = int.MinValue;

            OnPhaseChanged?.Invoke(_phase);

            // === MUSIC: Combat track ===
            if (SoundDirector.I != null)
                SoundDirector.I.PlayMusic(MusicTag.Combat, restart: false);
        }

        private void AdvanceWave()
        {
            _waveIndex++;
            if (_waveIndex >= waves.Length)
                _waveIndex = 0;
        }

        private void SpawnTick()
        {
            // 1) Определяем набор спавнеров для этой волны
            var w = waves[_waveIndex];
            EnemySpawner[] activeSpawners;

            // A boss wave draws only from the boss spawner.
            if (w != null && w.useBossSpawner)
            {
                if (bossSpawner == null) return; // на этой арене нет спавнера боссов -> пропускаем босс-волну
                activeSpawners = new[] { bossSpawner };
            }
            else
            {
                if (spawners == null || spawners.Length == 0) return;
                activeSpawners = spawners;
            }

            int maxLevel = Mathf.Max(1, w.maxEnemyLevel);

            // 2) Бюджет волны теперь считается ОТ активных спавнеров (boss или обычные)
            float progress = 1f - Mathf.Clamp01(_phaseLeft / Mathf.Max(0.0001f, _phaseTotal));

            // progress is the elapsed fraction of combat: waveDuration 60 with 45 seconds left
            // gives 0.25, and without a curve it is used as is.
            float curveProgress = w.budgetByProgress != null
                ? Mathf.Clamp01(w.budgetByProgress.Evaluate(progress))
                : progress;

            // With minWaveValue 10, maxWaveValueEnd 50 and a curve value of 0.25, the target is
            // 20.
            int targetBudget = Mathf.RoundToInt(
                Mathf.Lerp(w.minWaveValue, w.maxWaveValueEnd, curveProgress)
            );

            int currentBudget = ComputeCurrentValue(activeSpawners);
            int remaining = targetBudget - currentBudget;
            // When the live cost already meets the target, this tick spawns nothing.
            if (remaining <= 0) return;

            // 3) Разрешаем спавн за тик только в активных спавнерах
            int spawnedThisTick = 0;
            int guard = 0;

            int n = activeSpawners.Length;
            if (n <= 0) return;

            if (_rrIndex >= n) _rrIndex = 0;

            // Each pass tries spawners from the round-robin position and takes the first
            // successful spawn. Passes stop at spawnsPerTick, when the budget is spent, when a
            // full pass spawns nothing, or after n passes.
            while (spawnedThisTick < spawnsPerTick && remaining > 0 && guard < n)
            {
                bool anySpawned = false;

                for (int offset = 0; offset < n; offset++)
                {
                    int idx = (_rrIndex + offset) % n;
                    var sp = activeSpawners[idx];

                    if (sp == null) continue;
                    if (!sp.CanSpawnNow) continue;

                    // The spawner receives the remaining budget and reports the cost it used,
                    // which is then subtracted.
                    if (sp.TrySpawnBest(maxLevel, remaining, out int cost))
                    {
                        remaining -= cost;
                        spawnedThisTick++;
                        anySpawned = true;

                        // The next pass and the next tick start at the spawner after the one that
                        // just spawned.
                        _rrIndex = (idx + 1) % n;
                        break;
                    }
                }

                guard++;
                if (!anySpawned) break;
            }
        }

        /// <summary>
        /// Sums ActiveCost over the given spawners, skipping null entries; the result is the budget
        /// already on the field.
        /// </summary>
        private int ComputeCurrentValue(EnemySpawner[] list)
        {
            if (list == null) return 0;
            int sum = 0;
            for (int i = 0; i < list.Length; i++)
            {
                var sp = list[i];
                if (sp == null) continue;
                sum += sp.ActiveCost;
            }
            return sum;
        }
    }
}
