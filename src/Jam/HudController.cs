/*
 * Draws the main HUD from a HudSnapshot value pushed in from outside through SetSnapshot. Awake
 * looks up every label at once and draws HudSnapshot.Empty, so the texts are set before the first
 * real snapshot arrives. Each label is written only if the UXML has an element with that name, so
 * a missing element is skipped rather than failing. The HUD keeps no game state of its own; each
 * call rewrites every label it found from the snapshot.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Jam
{
    public sealed class HudController : MonoBehaviour
    {
        [SerializeField] private UIDocument uiDocument;

        private Label _hpLabel;
        private Label _upgradesLabel;
        private Label _statusLabel;
        private Label _altarLabel;
        private Label _pointsLabel;
        private Label _waveLabel;
        private Label _phaseLabel;
        private Label _phaseTimeLabel;
        private Label _staminaLabel;
        private Label _restoreCostLabel;

        private void Reset()
        {
            uiDocument = GetComponent<UIDocument>();
        }

        private void Awake()
        {

            if (uiDocument == null)
                uiDocument = GetComponent<UIDocument>();

            var root = uiDocument.rootVisualElement;

            _hpLabel = root.Q<Label>("hpLabel");
            _pointsLabel = root.Q<Label>("pointsLabel");
            _altarLabel = root.Q<Label>("altarLabel");

            _waveLabel = root.Q<Label>("waveLabel");
            _phaseLabel = root.Q<Label>("phaseLabel");
            _phaseTimeLabel = root.Q<Label>("phaseTimeLabel");
            _staminaLabel = root.Q<Label>("staminaLabel");

            _statusLabel = root.Q<Label>("statusLabel");
            _restoreCostLabel = root.Q<Label>("altarCostLabel");

            // Drawing the empty snapshot here replaces any placeholder text in the UXML with zeros
            // and the Rest phase text.
            SetSnapshot(in HudSnapshot.Empty);
        }

        public void SetSnapshot(in HudSnapshot s)
        {
            // Fractional health is rounded up, so 0.3 HP left still reads 1 rather than 0.
            if (_hpLabel != null)
                _hpLabel.text = $"Здоровье: {Mathf.CeilToInt(s.PlayerHp)}/{Mathf.CeilToInt(s.PlayerHpMax)}";

            if (_staminaLabel != null)
                _staminaLabel.text = $"Выносливость: {Mathf.CeilToInt(s.PlayerStamina)}/{Mathf.CeilToInt(s.PlayerStaminaMax)}";

            if (_pointsLabel != null)
                _pointsLabel.text = $"Очки: {s.Points}";

            if (_altarLabel != null)
            {
                // показываем "рост алтаря" (0..100%)
                float growth01 = 1f - Mathf.Clamp01(s.Altar01);
                _altarLabel.text = $"Рост алтаря: {Mathf.RoundToInt(growth01 * 100f)}%";
            }

            // --- Waves ---
            if (_waveLabel != null)
                _waveLabel.text = $"Волна: {s.WaveNumber}/{s.WavesTotal}";

            // Every phase other than Rest is shown with the battle text.
            if (_phaseLabel != null)
                _phaseLabel.text = s.Phase == WavePhase.Rest ? "Фаза: Подготовка" : "Фаза: Бой";

            if (_phaseTimeLabel != null)
            {
                // Negative times are shown as 0, and the others are rounded up, so 4.2 seconds
                // left reads 5s.
                int left = Mathf.Max(0, Mathf.CeilToInt(s.PhaseLeft));
                int total = Mathf.Max(0, Mathf.CeilToInt(s.PhaseTotal));
                _phaseTimeLabel.text = $"Время: {left}s / {total}s";
            }

            if (_statusLabel != null)
                _statusLabel.text = s.StatusLine ?? "";

            // The amount is a 0..1 fraction turned into a whole percent: 0.25 with a cost of 40
            // reads 25% = 40.
            if (_restoreCostLabel != null)
                _restoreCostLabel.text =
                    $"Восстановление: {Mathf.RoundToInt(s.AltarRestoreAmount01 * 100f)}%" +
                    $" = {s.AltarRestoreCost} очков";
        }
    }
}
