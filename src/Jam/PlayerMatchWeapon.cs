/*
 * Drives the player's match weapon: each frame it aims the rig at the mouse, advances a fire and
 * reload state machine, and updates the rig's ring display. A call to AttackPressed starts a burn
 * that fires hitbox pulses at the scaled shot interval until the magazine is empty, which starts a
 * reload; a burn cannot be stopped early. Shot damage decays with ammo spent along a smoothed
 * power curve toward the def's end factor. Every stat comes from the def scaled by player stat
 * multipliers, read fresh on each use.
 */
using UnityEngine;

namespace Jam
{
    [DisallowMultipleComponent]
    public sealed class PlayerMatchWeapon : MonoBehaviour
    {
        [Header("SO")]
        [SerializeField] private MatchWeaponDefSO def;

        [Header("Ссылки")]
        [SerializeField] private Player player;
        [SerializeField] private MatchWeaponRig rig;
        [SerializeField] private DamageCircleHitbox hitbox;

        [Header("Кривая урона")]
        [SerializeField, Min(1f)] private float falloffPower = 3f;

        [Header("Направление")]
        [SerializeField] private Camera aimCamera;


        /// <summary>
        /// Latched by AttackPressed and cleared at the end of every Update, so a press is consumed
        /// by the next Update and never carried further.
        /// </summary>
        private bool _attackPressedThisFrame;

        private int _ammo;
        /// <summary>
        /// Time until the next shot; it goes negative by a frame's overshoot and gains one interval
        /// per shot, so the average fire rate holds even at low frame rates.
        /// </summary>
        private float _cooldown;
        private float _reloadLeft;
        private bool _burning;
        private float _burnElapsed;
        private float _burnDuration;

        public int AmmoCurrent => _ammo;
        /// <summary>
        /// Reports 0 when the def or player is missing, otherwise the stat-scaled magazine size.
        /// </summary>
        public int AmmoMax => (def != null && player != null) ? GetMagazineSize() : 0;

        public bool IsReloading => _reloadLeft > 0f;
        public float ReloadLeft => Mathf.Max(0f, _reloadLeft);

        private enum UiState { None, Attack, Reload }
        private UiState _uiState;

        /// <summary>
        /// Editor Reset fills the player from the parent hierarchy and the hitbox from this object.
        /// </summary>
        private void Reset()
        {
            player = GetComponentInParent<Player>();
            hitbox = GetComponent<DamageCircleHitbox>();
        }

        /// <summary>
        /// Fills missing references, then starts with a full magazine when a def is assigned, so
        /// the first press can fire at once.
        /// </summary>
        private void Awake()
        {
            if (!player) player = GetComponentInParent<Player>();
            if (!hitbox) hitbox = GetComponent<DamageCircleHitbox>();
            // Camera.main can be null; GetMouseWorld then falls back to the player position.
            if (!aimCamera) aimCamera = Camera.main;


            HardResetWeapon();
            if (def != null) _ammo = GetMagazineSize();
            _uiState = UiState.None;
        }

        /// <summary>
        /// Only sets the latch; firing happens in the next Update.
        /// </summary>
        public void AttackPressed()
        {
            _attackPressedThisFrame = true;
        }

        private void Update()
        {
            // Without any one required reference the weapon does nothing and drops the pending
            // press, so it doesn't fire late once references appear.
            if (def == null || player == null || rig == null || hitbox == null)
            {
                _attackPressedThisFrame = false;
                return;
            }

            Vector2 origin = player.transform.position;
            Vector2 aimWorld = GetMouseWorld(origin);

            float maxRange = GetMaxRange();
            // Posed before Tick, which reads the rig's transform position as the pulse origin.
            rig.SetPose(origin, aimWorld, maxRange);

            Tick(Time.deltaTime, _attackPressedThisFrame);

            int mag = GetMagazineSize();
            // Fraction of the magazine spent: with mag 20 and 15 left, used01 is 0.25.
            float used01 = mag > 0 ? 1f - (float)_ammo / mag : 0f;
            float ringFalloff = _burning ? AmmoFalloffSimple(used01, def.endDamageFactor, falloffPower) : 0f;
            // The ring shows only while burning and not reloading, and the rig receives the
            // current damage factor with it.
            bool showRing = _burning && _reloadLeft <= 0f;
            rig.SetSphere(showRing, GetRadius(), ringFalloff);

            _attackPressedThisFrame = false;
        }

        /// <summary>
        /// Advances reload, starts a burn on a press, then fires as many shots as the accumulated
        /// time allows.
        /// </summary>
        private void Tick(float dt, bool attackPressed)
        {
            // While reloading nothing else happens, presses included; when time runs out the
            // magazine refills and burn state resets, and firing resumes no earlier than the next
            // frame.
            if (_reloadLeft > 0f)
            {
                _reloadLeft -= dt;
                if (_reloadLeft <= 0f)
                {
                    _ammo = GetMagazineSize();
                    _burning = false;
                    _burnElapsed = 0f;
                    _cooldown = 0f;
                }
                return;
            }

            int mag = GetMagazineSize();
            // The clamp covers the magazine shrinking when the ammo multiplier drops between
            // frames.
            _ammo = Mathf.Clamp(_ammo, 0, mag);

            // A burn starts only from idle with ammo left; presses during a burn are ignored.
            if (!_burning && attackPressed && _ammo > 0)
            {
                _burning = true;
                _burnElapsed = 0f;
                // Zero cooldown lets the first shot fire on this same frame.
                _cooldown = 0f;


                SoundDirector.I?.PlaySfx(SfxId.Weapon, player.transform.position, player.transform, false);

                float interval = GetShotInterval();
                _burnDuration = _ammo * interval;
            }

            if (!_burning) return;

            _burnElapsed += dt;
            _cooldown -= dt;

            float step = GetShotInterval();
            float dBase = GetDamage();
            float r = GetRadius();

            // Caps catch-up shots after a long frame; the leftover negative cooldown carries into
            // the next frame, so extra shots are delayed, not dropped.
            const int MAX_SHOTS_PER_FRAME = 16;
            int shotsThisFrame = 0;

            while (_cooldown <= 0f && shotsThisFrame < MAX_SHOTS_PER_FRAME)
            {
                // Guards a burn whose ammo reached zero some other way; the normal path ends right
                // after the last shot below.
                if (_ammo <= 0)
                {
                    EndAndReload();
                    return;
                }

                _ammo--;

                // Computed after the decrement, so the first shot already counts one round spent
                // and the last counts the full magazine: mag 20, ammo 0 gives used01 1 and damage
                // at the end factor.
                float used01 = 1f - (float)_ammo / mag;
                float endFactor = Mathf.Clamp01(def.endDamageFactor);
                float shotFalloff = AmmoFalloffSimple(used01, endFactor, falloffPower);
                float dShot = (dBase * shotFalloff);

                Vector2 origin = rig.transform.position;
                // Radius and base damage were read once per Tick, so stat changes take effect from
                // the next frame.
                hitbox.Pulse(origin, r, dShot,
                            def.enemyMask,
                            player.transform.root,
                            def.slowMul, def.slowDuration);

                shotsThisFrame++;
                // Adding the step instead of resetting keeps the overshoot: with step 0.12 and
                // cooldown −0.05 it becomes 0.07.
                _cooldown += step;

                // Ending right after the last shot starts the reload at once instead of waiting
                // one more interval.
                if (_ammo <= 0)
                {
                    EndAndReload();
                    return;
                }
            }
        }

        /// <summary>
        /// Stops the burn and starts a reload; both callers reach it only with the magazine empty.
        /// </summary>
        private void EndAndReload()
        {
            _burning = false;
            _burnElapsed = 0f;
            _cooldown = 0f;
            // Reload time is computed once here; stat changes during reload do not shorten it. With
            // no reload time the magazine refills at once.
            _reloadLeft = Mathf.Max(0f, def != null ? GetReloadTime() : 0f);
            if (_reloadLeft <= 0f) _ammo = GetMagazineSize();
        }

        private static float BurnFactor(float burnTime, float burnDuration, float endFactor)
        {
            if (burnDuration <= 0.0001f) return 1f;
            float t = Mathf.Clamp01(burnTime / burnDuration);
            return Mathf.Lerp(1f, endFactor, t);
        }
        /// <summary>
        /// Maps the spent fraction to a damage multiplier by smoothstep, then power, then a lerp
        /// from 1 to endFactor. With power 3 and end 0.2, used01 0.5 gives 0.5³ = 0.125 and a
        /// factor of 0.9; a fully spent magazine gives 0.2.
        /// </summary>
        private static float AmmoFalloffSimple(float used01, float endFactor, float power)
        {
            used01 = Mathf.Clamp01(used01);
            float t = Mathf.SmoothStep(0f, 1f, used01);
            t = Mathf.Pow(t, Mathf.Max(1f, power));
            return Mathf.Lerp(1f, endFactor, t);
        }
        /// <summary>
        /// Uses the Input System mouse and returns the fallback when there is no camera or mouse.
        /// </summary>
        private Vector2 GetMouseWorld(Vector2 fallback)
        {
            if (aimCamera == null) return fallback;

            var mouse = UnityEngine.InputSystem.Mouse.current;
            if (mouse == null) return fallback;

            Vector2 sp = mouse.position.ReadValue();
            // Only x and y are kept; the z depth passed here matters only for a perspective
            // camera.
            Vector3 wp = aimCamera.ScreenToWorldPoint(new Vector3(sp.x, sp.y, 0f));
            return new Vector2(wp.x, wp.y);
        }


        /// <summary>
        /// Zeroes all runtime state, leaving the magazine empty; Awake refills it afterwards.
        /// </summary>
        private void HardResetWeapon()
        {
            _ammo = 0;
            _cooldown = 0f;
            _reloadLeft = 0f;
            _burning = false;
            _burnElapsed = 0f;
            _burnDuration = 0f;
        }

        /// <summary>
        /// Stat-scaled magazine, rounded up and at least 1: 20 × 1.25 gives 25, and 20 × 1.01 =
        /// 20.2 gives 21.
        /// </summary>
        private int GetMagazineSize()
        {
            float mult = player != null ? player.Stats.ammoMult : 1f;
            return Mathf.Max(1, Mathf.CeilToInt(def.magazineSize * mult));
        }

        /// <summary>
        /// Higher attack speed shortens the interval: 0.12 / 1.5 = 0.08 s. The speed floor of 0.01
        /// avoids dividing by zero, and the 0.001 s floor keeps the shot loop finite.
        /// </summary>
        private float GetShotInterval()
        {
            float speed = player != null ? player.Stats.attackSpeedMult : 1f;
            speed = Mathf.Max(0.01f, speed);
            return Mathf.Max(0.001f, def.shotInterval / speed);
        }

        /// <summary>
        /// Reload time is divided by reload speed: 1 s at 2× speed becomes 0.5 s.
        /// </summary>
        private float GetReloadTime()
        {
            float speed = player != null ? player.Stats.reloadSpeedMult : 1f;
            speed = Mathf.Max(0.01f, speed);
            return Mathf.Max(0f, def.reloadTime / speed);
        }

        private float GetDamage()
        {
            float mult = player != null ? player.Stats.damageMult : 1f;
            return Mathf.Max(0f, def.baseDamage * mult);
        }

        private float GetRadius()
        {
            float mult = player != null ? player.Stats.aoeRadiusMult : 1f;
            return Mathf.Max(0.01f, def.hitRadius * mult);
        }

        /// <summary>
        /// The AoE radius multiplier scales both the hit radius and the rig's max range.
        /// </summary>
        private float GetMaxRange()
        {
            float mult = player != null ? player.Stats.aoeRadiusMult : 1f;
            return Mathf.Max(0f, def.maxRange * mult);
        }
    }
}
