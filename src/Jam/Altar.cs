/*
 * Tracks the altar's health as a 0–1 value. It drains each frame once a non-default phase is set,
 * loses chunks when enemies reach it and can be healed. Passive drain raises OnValueChanged only
 * after the value moves at least notifyStep from the last reported value. Damage, healing, reset
 * and depletion report at once, and each report also swaps the sprite to one of four quarter
 * stages. OnDepleted is raised when the value reaches zero; drain, damage and healing all stop
 * there until ResetToFull.
 */
using UnityEngine;

namespace Jam
{
    /// <summary>
    /// Алтарь: 100% -> 0%.
    /// - убывает со временем во всех фазах, кроме начальной
    /// - получает урон от врагов, дошедших до алтаря, и может лечиться
    /// </summary>
    public sealed class Altar : MonoBehaviour
    {
        [Header("Автоматическое снижение")]
        [SerializeField, Range(0f, 1f)] private float value01 = 1f;
        /// <summary>
        /// Fraction lost per second; at 0.005 a full altar drains in 200 seconds.
        /// </summary>
        [SerializeField] private float decayPerSecond = 0.005f;

        [Tooltip("Шаг для события (анти-спам)")]
        [SerializeField, Range(0.0001f, 0.2f)] private float notifyStep = 0.01f;

        [Header("Visual (threshold sprites)")]
        [SerializeField] private SpriteRenderer sr;

        [Tooltip("0: 100-75, 1: 75-50, 2: 50-25, 3: 25-0")]
        [SerializeField] private Sprite[] sprites = new Sprite[4];

        private int _lastStage = -1;

        public float Value01 => value01;

        public event System.Action<float> OnValueChanged;
        public event System.Action OnDepleted;

        public WavePhase Phase => _phase;

        /// <summary>
        /// Value at the last report; TryNotify measures drift from here. With step 0.01 and decay
        /// 0.005 per second, passive reports come about every two seconds.
        /// </summary>
        private float _lastNotifiedValue;
        private WavePhase _phase;

        private void Reset()
        {
            if (!sr) sr = GetComponentInChildren<SpriteRenderer>(true);
        }

        private void Awake()
        {
            _lastNotifiedValue = value01;
            ApplyStage(true);
        }

        private void Update()
        {
            if (value01 <= 0f) return;
            // No drain while the phase holds the enum's default value, which SetPhase can restore.
            if (_phase == default(WavePhase)) return;

            float before = value01;
            value01 = Mathf.Clamp01(value01 - decayPerSecond * Time.deltaTime);
            if (!Mathf.Approximately(before, value01)) TryNotify();

            if (value01 <= 0f)
            {
                // Forced report so listeners see exactly zero even when the last drain step was
                // smaller than notifyStep; the guard at the top of Update keeps this and
                // OnDepleted from running again on later frames.
                ForceNotify();
                OnDepleted?.Invoke();
            }
        }

        public void SetPhase(WavePhase phase) => _phase = phase;

        public void ResetToFull()
        {
            value01 = 1f;
            ForceNotify();
        }

        public void Damage01(float amount01)
        {
            if (amount01 <= 0f || value01 <= 0f) return;

            float before = value01;
            value01 = Mathf.Clamp01(value01 - amount01);
            if (!Mathf.Approximately(before, value01)) ForceNotify();

            if (SoundDirector.I) SoundDirector.I.PlaySfx(SfxId.AltarHit, transform.position, transform);

            if (value01 <= 0f) OnDepleted?.Invoke();
        }

        public void Heal01(float amount01)
        {
            // A depleted altar cannot be healed back; only ResetToFull restores it.
            if (amount01 <= 0f || value01 <= 0f) return;

            float before = value01;
            value01 = Mathf.Clamp01(value01 + amount01);
            if (!Mathf.Approximately(before, value01)) ForceNotify();

            if (SoundDirector.I) SoundDirector.I.PlaySfx(SfxId.AltarHeal, transform.position, transform);
        }

        private void TryNotify()
        {
            if (Mathf.Abs(value01 - _lastNotifiedValue) >= notifyStep)
            {
                _lastNotifiedValue = value01;
                ApplyStage();
                OnValueChanged?.Invoke(value01);
            }
        }

        private void ForceNotify()
        {
            _lastNotifiedValue = value01;
            ApplyStage();
            OnValueChanged?.Invoke(value01);
        }

        private void ApplyStage(bool force = false)
        {
            if (!sr) return;
            if (sprites == null || sprites.Length < 4) return;

            // Stages run in quarters, one per sprite, for example 0.65 gives stage 1.
            int stage = value01 >= 0.75f ? 0
                      : value01 >= 0.50f ? 1
                      : value01 >= 0.25f ? 2 : 3;
            if (!force && stage == _lastStage) return;

            _lastStage = stage;
            sr.sprite = sprites[Mathf.Min(stage, sprites.Length - 1)];
        }
    }
}
