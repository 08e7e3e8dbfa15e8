/*
 * Shows the weapon's ammo or reload countdown and the active skill's cooldown or ready state in UI
 * Toolkit labels. OnEnable schedules Bind one scheduler tick later to look up the labels, and
 * Update does nothing until the ammo label is found. Start fills in any weapon or skill reference
 * left empty in the inspector, first from the GameManager's player and then from the first one in
 * the scene. After that, each frame rewrites the label texts from the weapon and skill state.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Jam
{
    public sealed class AmmoHudController : MonoBehaviour
    {
        [SerializeField] private UIDocument ui;
        [SerializeField] private PlayerMatchWeapon weapon;
        [SerializeField] private PlayerActiveStrike activeSkill;

        private Label _ammo;
        private Label _hint;

        private Label _skill;
        private Label _skillHint;

        private void Reset()
        {
            ui = GetComponent<UIDocument>();
        }

        private void OnEnable()
        {
            if (!ui) ui = GetComponent<UIDocument>();
            // Binding is put off by one scheduler tick instead of querying the root right away, so
            // Update can run a few frames with null labels.
            ui.rootVisualElement.schedule.Execute(Bind).ExecuteLater(0);
        }

        private void Bind()
        {
            var r = ui.rootVisualElement;
            _ammo = r.Q<Label>("ammoLabel");
            _hint = r.Q<Label>("ammoHintLabel");

            _skill = r.Q<Label>("skillLabel");
            _skillHint = r.Q<Label>("skillHintLabel");
        }

        private void Start()
        {
            // GameManager.I may be absent, so p stays null and only the scene-wide search is used.
            var p = (GameManager.I != null) ? GameManager.I.Player : null;
            if (!weapon)
            {
                // Passing true also finds a weapon on an inactive child of the player.
                if (p) weapon = p.GetComponentInChildren<PlayerMatchWeapon>(true);
                if (!weapon) weapon = FindFirstObjectByType<PlayerMatchWeapon>();
            }

            if (!activeSkill)
            {
                if (p) activeSkill = p.GetComponent<PlayerActiveStrike>();
                if (!activeSkill) activeSkill = FindFirstObjectByType<PlayerActiveStrike>();
            }
        }

        private void Update()
        {
            // The ammo label doubles as the "bound yet" flag; the skill block below checks its own
            // label separately.
            if (_ammo == null) return;

            if (weapon != null)
            {
                if (weapon.IsReloading)
                {
                    // The remaining time is rounded up, so 0.2 seconds shows as 1s, and the hint
                    // is blank only once the value reaches 0.
                    int leftSec = Mathf.CeilToInt(weapon.ReloadLeft);
                    _ammo.text = "Перезарядка:";
                    if (_hint != null) _hint.text = leftSec > 0 ? $"{leftSec}s" : "";
                }
                else
                {
                    _ammo.text = $"{weapon.AmmoCurrent}/{weapon.AmmoMax}";
                    if (_hint != null) _hint.text = "";
                }
            }

            // ACTIVE SKILL
            if (_skill != null && activeSkill != null)
            {
                if (!activeSkill.IsReady)
                {
                    // Same rounding as the reload: 2.1 seconds of cooldown left shows as 3s.
                    int leftSec = Mathf.CeilToInt(activeSkill.CooldownLeft);
                    _skill.text = "Способность:";
                    if (_skillHint != null) _skillHint.text = leftSec > 0 ? $"{leftSec}s" : "";
                }
                else
                {
                    _skill.text = "Способность: готова";
                    if (_skillHint != null) _skillHint.text = "ПКМ";
                }
            }
        }
    }
}
