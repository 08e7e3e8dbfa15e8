/*
 * Fires the active strike ability when the player raises its active-skill event. If the ability is
 * off cooldown, it spawns a strike instance at the mouse's world position, passes in the player's
 * attack speed, damage and area multipliers, plays a sound, and starts a cooldown that reload
 * speed shortens. The cooldown values are exposed for UI.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Jam
{
    [DisallowMultipleComponent]
    public sealed class PlayerActiveStrike : MonoBehaviour
    {
        [SerializeField] private Player player;
        [SerializeField] private Camera aimCamera;

        [Header("Ability")]
        [SerializeField] private ActiveStrikeDefSO def;
        [SerializeField] private ActiveStrikeInstance prefab;

        // Cooldown state (for UI)
        private float _cdLeft;
        private float _cdTotal;

        public float CooldownLeft => Mathf.Max(0f, _cdLeft);
        /// <summary>
        /// Floored at 0.001 so dividing by it never divides by zero, including before the first
        /// activation, while the total is still 0.
        /// </summary>
        public float CooldownTotal => Mathf.Max(0.001f, _cdTotal);
        public bool IsReady => _cdLeft <= 0f;

        private void Reset()
        {
            player = GetComponent<Player>();
        }

        private void Awake()
        {
            if (!player) player = GetComponent<Player>();
            if (!aimCamera) aimCamera = Camera.main;
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps a disabled component from reacting
        /// to presses.
        /// </summary>
        private void OnEnable()
        {
            if (player != null)
                player.OnActiveSkillPressed += OnActivePressed;
        }

        private void OnDisable()
        {
            if (player != null)
                player.OnActiveSkillPressed -= OnActivePressed;
        }

        private void Update()
        {
            if (_cdLeft > 0f)
                _cdLeft = Mathf.Max(0f, _cdLeft - Time.deltaTime);
        }

        private void OnActivePressed()
        {
            if (def == null || prefab == null || player == null) return;
            if (_cdLeft > 0f) return;

            Vector2 mouseWorld = GetMouseWorld(player.transform.position);

            var inst = Instantiate(prefab, new Vector3(mouseWorld.x, mouseWorld.y, 0f), Quaternion.identity);
            // The player's root is passed as the owner, so the strike's pulses skip the player's
            // own colliders.
            inst.Init(
                player.transform.root,
                def,
                mouseWorld,
                attackSpeedMult: player.Stats.attackSpeedMult,
                damageMult: player.Stats.damageMult,
                aoeRadiusMult: player.Stats.aoeRadiusMult
            );

            // === SFX: Active skill activation ===
            SoundDirector.I?.PlaySfx(SfxId.Skill, new Vector3(mouseWorld.x, mouseWorld.y, 0f), null, false);

            // Cooldown reduction: reloadSpeedMult (higher -> faster reload -> less time locked)
            float reload = Mathf.Max(0.01f, player.Stats.reloadSpeedMult);
            // baseCooldown 10 with reloadSpeedMult 1.25 gives 8 seconds; the result is never under
            // 0.05.
            _cdTotal = Mathf.Max(0.05f, def.baseCooldown / reload);
            _cdLeft = _cdTotal;
        }

        private Vector2 GetMouseWorld(Vector2 fallback)
        {
            // Without a camera or a mouse, the strike lands at the player's position.
            if (!aimCamera) return fallback;

            var mouse = Mouse.current;
            if (mouse == null) return fallback;

            Vector2 sp = mouse.position.ReadValue();
            Vector3 w = aimCamera.ScreenToWorldPoint(new Vector3(sp.x, sp.y, 0f));
            return new Vector2(w.x, w.y);
        }
    }
}
