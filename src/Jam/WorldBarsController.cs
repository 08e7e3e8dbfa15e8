/*
 * Draws health and stamina bars, plus the last damage taken, above world objects on a UI Toolkit
 * overlay. Objects implementing IHealthSource register through the static TryRegister and
 * TryUnregister, which route to the single instance I. Each source gets an Entry of absolutely
 * positioned elements, keyed by instance ID, or by hash code for non-Unity objects. Awake creates
 * a full-screen layer that ignores the pointer and attaches any containers built before it
 * existed. Each LateUpdate projects every source's BarAnchor through the world camera, hides bars
 * with no anchor or behind the camera, and sets fill widths from the current-to-max ratios.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections.Generic;

namespace Jam
{
    public sealed class WorldBarsController : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private UIDocument uiDocument;
        [SerializeField] private Camera worldCamera;

        [Header("Bar look (px)")]
        [SerializeField, Min(10f)] private float barWidth = 56f;
        [SerializeField, Min(2f)]  private float barHeight = 7f;
        [SerializeField, Min(0f)]  private float barGap = 2f;

        [Header("Screen offset (px)")]
        [SerializeField] private Vector2 screenOffset = new Vector2(0f, -10f);

        [Header("цвет полосок")]
        [SerializeField] private Color bgColor = new Color(0f, 0f, 0f, 0.85f);
        [SerializeField] private Color hpFillColor = new Color(1f, 0f, 0f, 1f);
        [SerializeField] private Color staminaFillColor = new Color(1f, 0.92f, 0.2f, 1f);
        [Header("вывод урона")]
        [SerializeField] private float damageLabelYOffset = 42f;
        [SerializeField] private int damageLabelFontSize = 16;

        /// <summary>
        /// Set by Awake or by the lookup in TryRegister; OnDestroy clears it only while it still
        /// points at that instance.
        /// </summary>
        public static WorldBarsController I { get; private set; }

        private VisualElement _layer;
        /// <summary>
        /// Both RegisterInternal and UnregisterInternal compute the key the same way; a source
        /// registered twice keeps its first entry.
        /// </summary>
        private readonly Dictionary<int, Entry> _entries = new();
        private float _prevDmgYOffset = float.NaN;

        /// <summary>
        /// One element set per source: the container holds both bar backgrounds and the damage
        /// label, and each fill sits inside its background. staminaVisible caches the last stamina
        /// state applied, so styles change only when that state switches.
        /// </summary>
        private sealed class Entry
        {
            public IHealthSource src;
            public VisualElement container;
            public VisualElement hpBg;
            public VisualElement hpFill;
            public VisualElement staminaBg;
            public VisualElement staminaFill;
            public Label dmgLabel;
            public bool staminaVisible;
        }

        private void Awake()
        {
            // A second controller destroys its own GameObject, so the first one stays as I.
            if (I != null && I != this)
            {
                Destroy(gameObject);
                return;
            }
            I = this;

            if (uiDocument == null) uiDocument = GetComponent<UIDocument>();
            if (worldCamera == null) worldCamera = Camera.main;

            var root = uiDocument.rootVisualElement;
            // Stretched over the whole root and set to ignore picking, so the bars never take
            // pointer events from the UI beneath.
            _layer = new VisualElement { pickingMode = PickingMode.Ignore };
            _layer.style.position = Position.Absolute;
            _layer.style.left = 0;
            _layer.style.top = 0;
            _layer.style.right = 0;
            _layer.style.bottom = 0;
            root.Add(_layer);
            foreach (var e in _entries.Values) _layer.Add(e.container);
        }

        private void LateUpdate()
        {
            // Camera.main is tried again each frame, so bars start drawing once a camera tagged
            // MainCamera exists.
            if (worldCamera == null) worldCamera = Camera.main;
            if (worldCamera == null) return;

            foreach (var kv in _entries)
            {
                var e = kv.Value;
                var src = e.src;

                // A hidden entry stays in the dictionary; only TryUnregister removes it.
                if (src == null || src.BarAnchor == null)
                {
                    e.container.style.display = DisplayStyle.None;
                    continue;
                }

                bool wantStamina = src.StamMax > 0.0001f;
                if (wantStamina != e.staminaVisible)
                {
                    e.staminaVisible = wantStamina;
                    e.staminaBg.style.display = wantStamina ? DisplayStyle.Flex : DisplayStyle.None;
                    // With barHeight 7 and barGap 2, the container is 16 px tall with stamina and
                    // 7 px without.
                    float h = wantStamina ? (barHeight * 2f + barGap) : barHeight;
                    e.container.style.height = h;
                }

                Vector3 screen = worldCamera.WorldToScreenPoint(src.BarAnchor.position);
                // A z at or below zero means the anchor is behind the camera, where the projected
                // point would be mirrored onto the screen, so the bar is hidden.
                if (screen.z <= 0f)
                {
                    e.container.style.display = DisplayStyle.None;
                    continue;
                }

                float totalH = e.staminaVisible ? (barHeight * 2f + barGap) : barHeight;
                float left = screen.x - barWidth * 0.5f;
                // Screen y grows upward while top grows downward, hence the flip. Example: on a
                // 1080 px screen, an anchor at (960, 540) with stamina shown gives left 932 and
                // top 532, then 522 after the default offset.
                float top = (Screen.height - screen.y) - totalH * 0.5f;

                left += screenOffset.x;
                top += screenOffset.y;

                e.container.style.display = DisplayStyle.Flex;
                e.container.style.left = left;
                e.container.style.top = top;

                // Clamping max to 0.0001 avoids dividing by zero, and Clamp01 keeps the fill
                // inside its background when Hp is above max or negative. Example: Hp 30 of 120
                // gives 0.25, which is 14 px of a 56 px bar.
                float hpMax = Mathf.Max(0.0001f, src.HpMax);
                float hpP = Mathf.Clamp01(src.Hp / hpMax);
                e.hpFill.style.width = barWidth * hpP;

                if (e.staminaVisible)
                {
                    float stMax = Mathf.Max(0.0001f, src.StamMax);
                    float stP = Mathf.Clamp01(src.Stam / stMax);
                    e.staminaFill.style.width = barWidth * stP;
                }

                float dmg = src.LastDamage;
                // The label shows whenever the source reports a non-zero LastDamage, with one
                // decimal place, and hides only once the source reports zero again.
                if (Mathf.Abs(dmg) > 0.0001f)
                {
                    e.dmgLabel.style.display = DisplayStyle.Flex;
                    e.dmgLabel.text = "-" + dmg.ToString("0.0");
                }
                else
                {
                    e.dmgLabel.style.display = DisplayStyle.None;
                }
            }
        }

        public static void TryRegister(IHealthSource src)
        {
            if (src == null) return;

            if (I == null)
            {
                // Registration may come before this controller's Awake; the lookup finds it then and
                // Awake adds the bar to its layer. Sources registered with no controller in the
                // scene are silently dropped.
                I = FindFirstObjectByType<WorldBarsController>();
                if (I == null) return;
            }

            I.RegisterInternal(src);
        }

        public static void TryUnregister(IHealthSource src)
        {
            // With no controller there is nothing to remove, so the source is ignored.
            if (src == null) return;
            if (I == null) return;
            I.UnregisterInternal(src);
        }

        private void RegisterInternal(IHealthSource src)
        {
            // Unity objects are keyed by instance ID and other sources by GetHashCode, so two
            // non-Unity sources with equal hash codes share one entry.
            int id = src is Object o ? o.GetInstanceID() : src.GetHashCode();
            if (_entries.ContainsKey(id)) return;

            bool showStamina = src.StamMax > 0.0001f;
            float totalH = showStamina ? (barHeight * 2f + barGap) : barHeight;

            var container = new VisualElement { pickingMode = PickingMode.Ignore };
            container.style.position = Position.Absolute;
            container.style.width = barWidth;
            // Visible overflow lets the damage label, placed at a negative top, draw above the
            // container.
            container.style.overflow = Overflow.Visible;

            var hpBg = new VisualElement { pickingMode = PickingMode.Ignore };
            hpBg.style.position = Position.Absolute;
            hpBg.style.left = 0;
            hpBg.style.top = 0;
            hpBg.style.width = barWidth;
            hpBg.style.height = barHeight;
            hpBg.style.backgroundColor = bgColor;
            hpBg.style.borderTopLeftRadius = 2;
            hpBg.style.borderTopRightRadius = 2;
            hpBg.style.borderBottomLeftRadius = 2;
            hpBg.style.borderBottomRightRadius = 2;

            var hpFill = new VisualElement { pickingMode = PickingMode.Ignore };
            hpFill.style.position = Position.Absolute;
            hpFill.style.left = 0;
            hpFill.style.top = 0;
            hpFill.style.height = barHeight;
            // The fill starts at full width and LateUpdate narrows it; only its left corners are
            // rounded, so the right edge stays square as it shrinks.
            hpFill.style.width = barWidth;
            hpFill.style.backgroundColor = hpFillColor;
            hpFill.style.borderTopLeftRadius = 2;
            hpFill.style.borderBottomLeftRadius = 2;

            hpBg.Add(hpFill);
            container.Add(hpBg);

            var staminaBg = new VisualElement { pickingMode = PickingMode.Ignore };
            staminaBg.style.position = Position.Absolute;
            staminaBg.style.left = 0;
            // The stamina bar sits one bar height plus the gap below the health bar, matching the
            // taller container height in LateUpdate.
            staminaBg.style.top = barHeight + barGap;
            staminaBg.style.width = barWidth;
            staminaBg.style.height = barHeight;
            staminaBg.style.backgroundColor = bgColor;
            staminaBg.style.borderTopLeftRadius = 2;
            staminaBg.style.borderTopRightRadius = 2;
            staminaBg.style.borderBottomLeftRadius = 2;
            staminaBg.style.borderBottomRightRadius = 2;

            var staminaFill = new VisualElement { pickingMode = PickingMode.Ignore };
            staminaFill.style.position = Position.Absolute;
            staminaFill.style.left = 0;
            staminaFill.style.top = 0;
            staminaFill.style.height = barHeight;
            staminaFill.style.width = barWidth;
            staminaFill.style.backgroundColor = staminaFillColor;
            staminaFill.style.borderTopLeftRadius = 2;
            staminaFill.style.borderBottomLeftRadius = 2;

            staminaBg.Add(staminaFill);
            // The stamina bar is built for every source, even one without stamina, so LateUpdate
            // can switch it on later without rebuilding.
            staminaBg.style.display = showStamina ? DisplayStyle.Flex : DisplayStyle.None;

            container.Add(staminaBg);

            var dmg = new Label { pickingMode = PickingMode.Ignore };
            dmg.style.position = Position.Absolute;
            dmg.style.left = 0;
            dmg.style.top = -damageLabelYOffset;
            dmg.style.width = barWidth;
            dmg.style.unityTextAlign = TextAnchor.MiddleCenter;
            dmg.style.fontSize = damageLabelFontSize;
            dmg.style.display = DisplayStyle.None;
            dmg.style.color = Color.white;
            dmg.style.unityFontStyleAndWeight = FontStyle.Bold;

            dmg.style.unityTextOutlineColor = new Color(0f, 0f, 0f, 0.85f);
            dmg.style.unityTextOutlineWidth = 2f;

            container.Add(dmg);

            // Before Awake, _layer is null and the container is held only by its entry until Awake
            // attaches it.
            _layer?.Add(container);

            _entries[id] = new Entry
            {
                src = src,
                container = container,
                hpBg = hpBg,
                hpFill = hpFill,
                staminaBg = staminaBg,
                staminaFill = staminaFill,
                dmgLabel = dmg,
                staminaVisible = showStamina
            };
        }

        private void UnregisterInternal(IHealthSource src)
        {
            int id = src is Object o ? o.GetInstanceID() : src.GetHashCode();
            if (!_entries.TryGetValue(id, out var e)) return;

            // Removing the container also takes its bars and damage label out of the layer.
            e.container?.RemoveFromHierarchy();
            _entries.Remove(id);
        }

        private void OnDestroy()
        {
            // Only the current instance clears I, so destroying a duplicate does not unset the
            // active controller.
            if (I == this) I = null;
        }
    }
}
