/*
 * Shows the player's stats in a UI Toolkit document: each stat row gets its current value with a
 * breakdown and the number of shop picks spent on it. OnEnable defers Bind to a later scheduler
 * tick. Bind then looks up the labels by name and wires the close button. Attach supplies the
 * player and shop that Refresh reads. Show and Hide can be called before Bind, which replays the
 * last request. Clicking close only raises OnCloseRequested and does not hide the menu, so the
 * listener decides what happens.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Jam
{
    public sealed class StatsMenuController : MonoBehaviour
    {
        [SerializeField] private UIDocument ui;

        // данные для отображения
        private Player            _player;
        private PlayerSkillShop   _shop;

        // корень UI
        private VisualElement _root;
        /// <summary>
        /// Last visibility requested through Show or Hide; it is reset to hidden on every enable
        /// and applied by Bind.
        /// </summary>
        private bool _shown;

        // хедер
        private Label _points;
        private Button _closeBtn;

        // ячейки статов: базовое (value) и сколько вложений (picks)
        private Label _hpMaxValue,      _hpMaxPicks;
        private Label _hpRegenValue,    _hpRegenPicks;
        private Label _stamMaxValue,    _stamMaxPicks;
        private Label _stamRegenValue,  _stamRegenPicks;
        private Label _moveSpeedValue,  _moveSpeedPicks;
        private Label _dmgValue,        _dmgPicks;
        private Label _atkSpdValue,     _atkSpdPicks;
        private Label _reloadValue,     _reloadPicks;
        private Label _ammoValue,       _ammoPicks;
        private Label _aoeValue,        _aoePicks;

        /// <summary>
        /// Raised by the close button; the menu stays visible until a listener calls Hide.
        /// </summary>
        public event Action OnCloseRequested;

        private void Reset()
        {
            ui = GetComponent<UIDocument>();
        }

        private void OnEnable()
        {
            if (!ui) ui = GetComponent<UIDocument>();
            _shown = false;
            // Bind does not run here; until it does, _root is null, so Show and Hide only record
            // the request and Refresh returns at once.
            ui.rootVisualElement.schedule.Execute(Bind).ExecuteLater(0);
        }

        private void OnDisable()
        {
            // Only the click handler is removed; the label references stay, and the next OnEnable
            // binds afresh.
            Unbind();
        }

        public void Attach(Player player, PlayerSkillShop shop)
        {
            _player = player;
            _shop   = shop;
            // Draws at once if Bind has already run; otherwise Refresh returns and the Show that
            // Bind calls draws later.
            Refresh();
        }

        private void Bind()
        {
            _root = ui.rootVisualElement;

            // хедер
            _points   = _root.Q<Label>("pointsLabel");
            _closeBtn = _root.Q<Button>("closeButton");

            // выборка ячеек по именам
            _hpMaxValue     = _root.Q<Label>("hpMaxValue");
            _hpMaxPicks     = _root.Q<Label>("hpMaxPicks");
            _hpRegenValue   = _root.Q<Label>("hpRegenValue");
            _hpRegenPicks   = _root.Q<Label>("hpRegenPicks");

            _stamMaxValue   = _root.Q<Label>("stamMaxValue");
            _stamMaxPicks   = _root.Q<Label>("stamMaxPicks");
            _stamRegenValue = _root.Q<Label>("stamRegenValue");
            _stamRegenPicks = _root.Q<Label>("stamRegenPicks");

            _moveSpeedValue = _root.Q<Label>("moveSpeedValue");
            _moveSpeedPicks = _root.Q<Label>("moveSpeedPicks");

            _dmgValue   = _root.Q<Label>("dmgValue");
            _dmgPicks   = _root.Q<Label>("dmgPicks");

            _atkSpdValue= _root.Q<Label>("atkSpdValue");
            _atkSpdPicks= _root.Q<Label>("atkSpdPicks");

            _reloadValue= _root.Q<Label>("reloadValue");
            _reloadPicks= _root.Q<Label>("reloadPicks");

            _ammoValue  = _root.Q<Label>("ammoValue");
            _ammoPicks  = _root.Q<Label>("ammoPicks");

            _aoeValue   = _root.Q<Label>("aoeValue");
            _aoePicks   = _root.Q<Label>("aoePicks");

            // Paired with the removal in Unbind, so an enable and disable cycle leaves exactly one
            // handler attached.
            if (_closeBtn != null) _closeBtn.clicked += OnClose;

            // по умолчанию скрыто, если Show не вызвали до привязки
            if (_shown) Show(); else Hide();
        }

        private void Unbind()
        {
            if (_closeBtn != null) _closeBtn.clicked -= OnClose;
        }

        public void Show()
        {
            // Before Bind has run there is no root; Show and Hide only record the wish, and Bind
            // applies it.
            _shown = true;
            if (_root == null) return;
            _root.style.display = DisplayStyle.Flex;

            // освобождаем курсор
            Cursor.visible   = true;
            Cursor.lockState = CursorLockMode.None;

            // Focusing the close button gives it keyboard input; the ?. covers a layout that has
            // no closeButton.
            _closeBtn?.Focus();
            Refresh();
        }

        public void Hide()
        {
            _shown = false;
            if (_root == null) return;
            // Hide leaves the cursor visible and unlocked as Show set it.
            _root.style.display = DisplayStyle.None;
        }

        public void Refresh()
        {
            // Until Attach has supplied both sources and Bind has found the labels nothing is
            // drawn, so labels keep their layout text; Show refreshes once both have run.
            if (_player == null || _shop == null || _root == null) return;

            // _points is used without a null check, unlike the stat cells, so the layout must
            // contain a label named pointsLabel once Bind has run.
            _points.text = $"Очки: {_player.Points}";

            var st = _player.Stats;

            // аддитивные
            SetAdd(StatId.HpMax,             _hpMaxValue,    _hpMaxPicks,    st);
            SetAdd(StatId.HpRegenPerSec,     _hpRegenValue,  _hpRegenPicks,  st);
            SetAdd(StatId.StaminaMax,        _stamMaxValue,  _stamMaxPicks,  st);
            SetAdd(StatId.StaminaRegenPerSec,_stamRegenValue,_stamRegenPicks,st);
            SetAdd(StatId.MoveSpeed,         _moveSpeedValue,_moveSpeedPicks,st);

            // множительные
            SetMult(StatId.DamageMult,       _dmgValue,      _dmgPicks,      st);
            SetMult(StatId.AttackSpeedMult,  _atkSpdValue,   _atkSpdPicks,   st);
            SetMult(StatId.ReloadSpeedMult,  _reloadValue,   _reloadPicks,   st);
            SetMult(StatId.AmmoMult,         _ammoValue,     _ammoPicks,     st);
            SetMult(StatId.AoERadiusMult,    _aoeValue,      _aoePicks,      st);
        }

        // аддитивный стат: (текущее = база + бонусы)
        private void SetAdd(StatId id, Label value, Label picks, PlayerStats st)
        {
            float baseVal = st.GetBase(id);
            float curVal  = st.GetCurrent(id);
            // The bonus is whatever separates current from base, so a current value below base
            // gives a negative bonus.
            float bonus   = curVal - baseVal;

            int picksCount = _shop.GetPicksForStat(id);

            // Example: base 100 and current 125 reads "125 ( 100 + 25 )"; the 0.## format drops
            // trailing zeros, so 3.50 shows as 3.5.
            if (value != null)
                value.text = $"{curVal:0.##} ( {baseVal:0.##} + {bonus:0.##} )";

            if (picks != null)
                picks.text = $"x{picksCount}";
        }

        // множитель: показываем текущее и процент прибавки от базового
        private void SetMult(StatId id, Label value, Label picks, PlayerStats st)
        {
            // Clamping the base to 0.0001 keeps the division below finite when the stored base is
            // zero or less.
            float baseVal = Mathf.Max(0.0001f, st.GetBase(id));
            float curVal  = st.GetCurrent(id);

            // Example: base 1.0 and current 1.25 give 25, shown as "x1.25 ( +25% )".
            float percentFromBase = (curVal / baseVal - 1f) * 100f;
            int picksCount = _shop.GetPicksForStat(id);

            if (value != null)
                value.text = $"x{curVal:0.##} ( +{percentFromBase:0.#}% )";

            if (picks != null)
                picks.text = $"x{picksCount}";
        }

        private void OnClose()
        {
            OnCloseRequested?.Invoke();
        }
    }
}
