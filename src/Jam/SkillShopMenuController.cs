/*
 * Drives the skill shop screen, which has a points and reroll header, a close button and three
 * offer cards. OnEnable puts off the label and button lookup by one scheduler tick. Bind then
 * hooks the click handlers and applies whatever Show or Hide was last asked for, and OnDisable
 * removes those handlers again. Attach gives it the player and shop; Refresh reads points, reroll
 * cost, offers, ranks and prices from them and turns buttons on or off. Buying and rerolling go
 * through the shop and then refresh. Closing only raises OnCloseRequested, leaving hiding to
 * whoever listens.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Jam
{
    public sealed class SkillShopMenuController : MonoBehaviour
    {
        [SerializeField] private UIDocument ui;

        private Player _player;
        private PlayerSkillShop _shop;

        // root
        private VisualElement _root;
        /// <summary>
        /// Remembers the last Show or Hide call so it survives the delay before binding.
        /// </summary>
        private bool _shown;

        // header
        private Label _points;
        private Label _rerollCost;
        private Button _rerollBtn;
        private Button _closeBtn;

        // cards
        private readonly Label[] _title = new Label[3];
        private readonly Label[] _desc = new Label[3];
        private readonly Label[] _rank = new Label[3];
        private readonly Label[] _cost = new Label[3];
        private readonly Button[] _buy = new Button[3];

        // событие наружу, чтобы GameManager закрыл магазин
        public event Action OnCloseRequested;

        // handlers
        private readonly Action[] _buyHandlers = new Action[3];

        private void Reset()
        {
            ui = GetComponent<UIDocument>();
        }

        private void OnEnable()
        {
            if (!ui) ui = GetComponent<UIDocument>();
            _shown = false;
            // Binding waits one scheduler tick, so until _root is set Show and Hide only record
            // the wish, and Bind applies it.
            ui.rootVisualElement.schedule.Execute(Bind).ExecuteLater(0);
        }

        /// <summary>
        /// Removing the handlers here stops a later OnEnable from adding a second set, which would
        /// fire each click twice.
        /// </summary>
        private void OnDisable()
        {
            Unbind();
        }

        // GameManager вызывает перед Show()
        public void Attach(Player player, PlayerSkillShop shop)
        {
            _player = player;
            _shop = shop;
            Refresh();
        }

        private void Bind()
        {
            _root = ui.rootVisualElement;

            // header
            _points = _root.Q<Label>("pointsLabel");
            _rerollCost = _root.Q<Label>("rerollCostLabel");
            _rerollBtn = _root.Q<Button>("rerollButton");
            _closeBtn = _root.Q<Button>("closeButton");

            // cards
            for (int i = 0; i < 3; i++)
            {
                _title[i] = _root.Q<Label>($"card{i}Title");
                _desc[i] = _root.Q<Label>($"card{i}Desc");
                _rank[i] = _root.Q<Label>($"card{i}Rank");
                _cost[i] = _root.Q<Label>($"card{i}Cost");
                _buy[i] = _root.Q<Button>($"card{i}Buy");
            }

            // bind click handlers
            if (_rerollBtn != null) _rerollBtn.clicked += OnReroll;
            if (_closeBtn != null) _closeBtn.clicked += OnClose;

            for (int i = 0; i < 3; i++)
            {
                // Copying the loop variable gives each lambda its own card index instead of
                // sharing the final value of i.
                int idx = i;
                _buyHandlers[i] = () => OnBuy(idx);
                if (_buy[i] != null) _buy[i].clicked += _buyHandlers[i];
            }

            // На старт — скрыть, GameManager покажет (или уже показал до привязки)
            if (_shown) Show(); else Hide();
        }

        private void Unbind()
        {
            if (_rerollBtn != null) _rerollBtn.clicked -= OnReroll;
            if (_closeBtn != null) _closeBtn.clicked -= OnClose;

            for (int i = 0; i < 3; i++)
            {
                if (_buy[i] != null && _buyHandlers[i] != null)
                    _buy[i].clicked -= _buyHandlers[i];

                // Clearing the slot keeps a second Unbind from trying to remove the same handler
                // twice.
                _buyHandlers[i] = null;
            }
        }

        public void Show()
        {
            _shown = true;
            // Before Bind has run, only the wish is stored, and Bind calls Show again.
            if (_root == null) return;

            _root.style.display = DisplayStyle.Flex;
            // The cursor is freed so the cards can be clicked; Hide does not lock it again.
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            // Focus goes to the first card's buy button, if it exists, for keyboard or gamepad
            // navigation.
            _buy[0]?.Focus();
            Refresh();
        }

        public void Hide()
        {
            _shown = false;
            if (_root == null) return;
            _root.style.display = DisplayStyle.None;
        }

        public void Refresh()
        {
            // Nothing is drawn before Bind has found the labels; Show refreshes then.
            if (_player == null || _shop == null || _root == null) return;

            _points.text = $"Очки: {_player.Points}";
            _rerollCost.text = $"Реролл: {_shop.RerollCost()}";

            // реролл кнопка недоступна если не хватает
            _rerollBtn?.SetEnabled(_player.Points >= _shop.RerollCost());

            for (int i = 0; i < 3; i++)
            {
                var st = _shop.GetOffer(i);
                // An empty slot shows a dash and a disabled buy button.
                if (!st)
                {
                    _title[i].text = "—";
                    _desc[i].text = "";
                    _rank[i].text = "";
                    _cost[i].text = "";
                    _buy[i].SetEnabled(false);
                    continue;
                }

                int rank = _shop.GetRank(st.id);
                int cost = _shop.BuyCost(st);

                _title[i].text = st.title;
                _desc[i].text = st.description;
                _rank[i].text = $"Ранг: {rank}/{st.maxRank}";
                _cost[i].text = $"Цена: {cost}";

                // Example: rank 2 of maxRank 3 with cost 30 and 25 points shows Купить but
                // disabled; at rank 3 it shows MAX and stays disabled whatever the points.
                bool canBuy = (rank < st.maxRank) && (_player.Points >= cost);
                _buy[i].text = (rank >= st.maxRank) ? "MAX" : "Купить";
                _buy[i].SetEnabled(canBuy);
            }
        }

        private void OnBuy(int idx)
        {
            if (_shop == null) return;
                // The purchase sound plays before the attempt and whatever its result.
                SoundDirector.I?.PlayUiSfx(SfxId.AddSkill);

            // The shop decides whether the purchase goes through; the Refresh after it shows the
            // new points and ranks either way.
            _shop.TryBuyOffer(idx);
            Refresh();
        }

        private void OnReroll()
        {
                // Unlike OnBuy, the click sound plays even when no shop is attached.
                SoundDirector.I?.PlayUiSfx(SfxId.UiClick);

            if (_shop == null) return;
            _shop.TryReroll();
            Refresh();
        }

        private void OnClose()
        {
            SoundDirector.I?.PlayUiSfx(SfxId.UiClick);

            // The menu does not hide itself here; without a subscriber, the close button does
            // nothing except play its sound.
            OnCloseRequested?.Invoke();
        }
    }
}
