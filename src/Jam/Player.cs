/*
 * Runs a top-down 2D character. Input callbacks record movement, sprint and dash intent. Update
 * counts down the timers and decides, against stamina, whether a sprint may run. FixedUpdate turns
 * that state into Rigidbody2D velocity, with knockback added on top. TakeDamage lowers hp in
 * PlayerStats and starts invulnerability and a damage readout; at zero hp it marks the player
 * dead, disables input and raises OnDied. Interact, skill, active-skill and pause buttons only
 * raise events. Points, upgrade count and the status line live here, and each change asks
 * GameManager for a HUD refresh.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Jam
{
    [RequireComponent(typeof(Rigidbody2D))]
    public sealed class Player : MonoBehaviour, IHealthSource
    {
        [SerializeField] Rigidbody2D rb;

        [Header("VFX")]
        [SerializeField] SpriteGhostTrail ghost;

        /// <summary>
        /// Local offset used only when EnsureAnchor has to create a new BarAnchor child; it is
        /// ignored if an anchor is assigned or found by name.
        /// </summary>
        [SerializeField] Vector3 barAnchorLocal = new Vector3(0f, 1f, 0f);

        // последний урон (временно показываем в бару)
        private float _lastDamage;
        /// <summary>
        /// Seconds left to show _lastDamage. When Update runs it down to zero, _lastDamage is
        /// reset, so LastDamage reads 0 outside that window.
        /// </summary>
        private float _lastDamageLeft;

        [Header("Последний урон в хп бар")]
        [SerializeField] float lastDamageHoldSec = 2f;

        // invulnerability
        private float _invulnLeft;
        /// <summary>
        /// Set when a trigger with an altar zone is entered. It is cleared on exit only if that
        /// zone's altar is the one held.
        /// </summary>
        private Altar _nearAltar;

        //скорость и урон
        [Header("Статы")]
        PlayerStats stats = new PlayerStats();
        /// <summary>
        /// invulnTime is restarted on every hit that lands, and any hit that arrives while it runs
        /// is dropped whole.
        /// </summary>
        [Header("Невосприимчивость к урону")]
        [SerializeField, Min(0f)] float invulnTime = 0.8f;

        [Header("Dash")]
        [SerializeField] float dashSpeedMul = 4.2f;
        /// <summary>
        /// dashDuration also sets the dash's invulnerability, because Update raises _invulnLeft to
        /// at least _dashLeft while dashing.
        /// </summary>
        [SerializeField] float dashDuration = 0.7f;
        /// <summary>
        /// The cooldown starts together with the dash, so the two overlap: with 0.7 and 1.2, the
        /// next dash is allowed 0.5 s after the current one ends.
        /// </summary>
        [SerializeField] float dashCooldown = 1.2f;
        [SerializeField] float dashInvuln = 0.12f;

        [Header("Knockback")]
        [SerializeField] float knockSpeed = 10f;
        [SerializeField] float knockDecayPerSec = 35f;
        /// <summary>
        /// While the hit lock runs, input and dash velocity are ignored and attack and dash are
        /// refused; only knockback moves the body.
        /// </summary>
        [SerializeField] float hitLockSec = 0.1f;

        // hooks for frontend
        public event System.Action OnDied;
        public event System.Action OnInteractPressed;
        public event System.Action OnSkillsPressed;
        public event System.Action OnActiveSkillPressed;
        private float _hitLockLeft;
        private Vector2 _knockVel;
        private bool _dead;

        /// <summary>
        /// Last non-zero input direction, normalised, starting downward. TryStartDash uses it when
        /// no direction is held.
        /// </summary>
        Vector2 _lastMoveDir = Vector2.down;

        public float LastDamage => _lastDamage;
        public PlayerStats Stats => stats;

        [Header("Runtime")]
        [SerializeField] int points;
        [SerializeField] int upgradesCount;
        string _statusLine = "";

        [SerializeField] PlayerMatchWeapon matchWeapon;

        InputSystem_Actions _actions;
        Vector2 _move;
        public event System.Action OnPausePressed;
        bool _sprintHeld;
        float _dashLeft;
        float _dashCdLeft;
        Vector2 _dashDir;
        GameManager _gm;
        bool _paused;

        public float Hp => stats.hp;
        public float HpMax => stats.hpMax;

        public float Stam => stats.stamina;
        public float StamMax => stats.staminaMax;
        public int Points => points;
        public int UpgradesCount => upgradesCount;
        public string StatusLine => _statusLine;
        /// <summary>
        /// Falls back to the player's own transform when no anchor exists.
        /// </summary>
        public Transform BarAnchor => barAnchor != null ? barAnchor : transform;

        [Header("мировой хп бар")]
        [SerializeField] Transform barAnchor;

        private bool IsDashing => _dashLeft > 0f;
        private bool IsHitLocked => _hitLockLeft > 0f;

        bool _sprinting;
        /// <summary>
        /// Requires both the stamina gate from Update (_sprinting) and a held button, so releasing
        /// the button stops the sprint in the same frame.
        /// </summary>
        private bool IsSprinting => _sprinting && _sprintHeld && !IsDashing && !IsHitLocked;

        AngelStatue _nearStatue;

        [Header("External move mul (slow zones)")]
        [SerializeField, Range(0.1f, 1f)] float moveMul = 1f;
    

        /// <summary>
        /// Clamped to 0.1–1, so a slow zone can slow the player but never stop them or speed them
        /// up.
        /// </summary>
        public float MoveMul
        {
            get => moveMul;
            set => moveMul = Mathf.Clamp(value, 0.1f, 1f);
        }

        /// <summary>
        /// Editor callback that fills rb when the component is added or reset.
        /// </summary>
        private void Reset()
        {
            rb = GetComponent<Rigidbody2D>();
        }

        /// <summary>
        /// GameManager.I is read once here; if it is null at this point, every later HUD refresh
        /// call is skipped. _actions must exist before OnEnable subscribes to it.
        /// </summary>
        private void Awake()
        {
            _gm = GameManager.I;
            if (rb == null) rb = GetComponent<Rigidbody2D>();
            _actions = new InputSystem_Actions();

            //ставим оружие
            if (matchWeapon == null)
                matchWeapon = GetComponentInChildren<PlayerMatchWeapon>(true);
            if (!ghost) ghost = GetComponentInChildren<SpriteGhostTrail>(true);
            stats.ResetRuntime();

            EnsureAnchor();
        }

        /// <summary>
        /// Move listens to both performed and canceled, so releasing the stick or keys delivers a
        /// zero vector. Sprint listens to started and canceled to track whether the button is held.
        /// </summary>
        private void OnEnable()
        {
            _actions.Enable();

            _actions.Player.Move.performed += OnMove;
            _actions.Player.Move.canceled += OnMove;

            _actions.Player.Attack.started += OnAttackStarted;
            _actions.Player.Sprint.started += OnSprint;
            _actions.Player.Sprint.canceled += OnSprint;

            _actions.Player.Dash.started += OnDash;
            _actions.Player.Pause.started += OnPause;
            _actions.Player.Interact.started += OnInteract;
            _actions.Player.BuySkill.started += OnOpenSkills;
            _actions.Player.Skill.started += OnActiveSkill;
            WorldBarsController.TryRegister(this);
            _gm?.RequestHudRefresh(true);
        }

        /// <summary>
        /// Unsubscribes the same handlers and clears all motion state, including the dash cooldown,
        /// so re-enabling starts from rest.
        /// </summary>
        private void OnDisable()
        {
            _actions.Player.Move.performed -= OnMove;
            _actions.Player.Move.canceled -= OnMove;

            _actions.Player.Attack.started -= OnAttackStarted;
            _actions.Player.Interact.started -= OnInteract;
            _actions.Player.BuySkill.started -= OnOpenSkills;
            _actions.Player.Sprint.started -= OnSprint;
            _actions.Player.Sprint.canceled -= OnSprint;
            _actions.Player.Dash.started -= OnDash;
            _actions.Player.Pause.started -= OnPause;
            _actions.Player.Skill.started -= OnActiveSkill;

            _actions.Disable();

            ClearStatusLine(false);
            _move = Vector2.zero;
            _sprintHeld = false;
            _dashLeft = 0f;
            _dashCdLeft = 0f;
            _knockVel = Vector2.zero;
            ghost?.EndRoll(); 

            if (rb != null) rb.linearVelocity = Vector2.zero;
            WorldBarsController.TryUnregister(this); 
        }

        public bool TryGetNearStatue(out AngelStatue statue)
        {
            statue = _nearStatue;
            return statue != null;
        }
        /// <summary>
        /// Pausing zeroes motion but keeps the dash cooldown and hit lock. Most input handlers
        /// check _paused, but OnPause does not, so the pause button still works.
        /// </summary>
        public void SetPaused(bool on)
        {
            _paused = on;
            if (on)
            {
                _move = Vector2.zero;
                _sprintHeld = false;
                _dashLeft = 0f;
                _knockVel = Vector2.zero;
                ghost?.EndRoll(); 
                if (rb) rb.linearVelocity = Vector2.zero;
            }
        }
        /// <summary>
        /// Every timer is clamped at zero, so a large dt cannot drive one negative.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            // invuln tick
            if (_invulnLeft > 0f) _invulnLeft = Mathf.Max(0f, _invulnLeft - dt);
            if (_hitLockLeft > 0f) _hitLockLeft = Mathf.Max(0f, _hitLockLeft - dt);
            if (_dashCdLeft > 0f) _dashCdLeft = Mathf.Max(0f, _dashCdLeft - dt);
            if (_dashLeft > 0f) _dashLeft = Mathf.Max(0f, _dashLeft - dt);
            // tick last damage display timer
            if (_lastDamageLeft > 0f)
            {
                _lastDamageLeft = Mathf.Max(0f, _lastDamageLeft - dt);
                if (_lastDamageLeft <= 0f) _lastDamage = 0f;
            }

            // --- wait-to-sprint gate ---
            if (!_sprintHeld || IsDashing || IsHitLocked)
            {
                _sprinting = false;
            }
            else if (_sprinting)
            {
                // already sprinting -> allow minimal drain to continue
                _sprinting = stats.CanKeepSprint(0.5f);
            }
            else
            {
                // not sprinting yet -> require reserve before activating
                _sprinting = stats.CanStartSprint(10f);
            }

            // With a 0.7 s dash, the player takes no damage for its whole length even if
            // invulnTime is shorter.
            if (IsDashing) _invulnLeft = Mathf.Max(_invulnLeft, _dashLeft);

            stats.Tick(dt, IsSprinting, IsDashing);
        }

        /// <summary>
        /// A dead player is held at zero velocity every step, which also cancels any remaining
        /// knockback.
        /// </summary>
        private void FixedUpdate()
        {
            if (_dead)
            {
                if (rb) rb.linearVelocity = Vector2.zero;
                return;
            }

            Vector2 velocity = Vector2.zero;

            if (!IsHitLocked)
            {
                if (IsDashing)
                {
                    // Dash speed ignores MoveMul and sprint: with moveSpeed 5 and 4.2×, it is
                    // always 21 units/s.
                    velocity = _dashDir * (stats.moveSpeed * dashSpeedMul);
                }
                else
                {
                    float spd = stats.moveSpeed * MoveMul;
                    float mul = IsSprinting ? stats.sprintMul : 1f;
                    // _move never exceeds length 1, so a half-pushed stick gives half speed.
                    velocity = _move * (spd * mul);
                }
            }

            // add knockback on top
            velocity += _knockVel;

            // Velocity is overwritten each physics step rather than added to, so other forces on
            // the body do not persist.
            rb.linearVelocity = velocity;

            // decay knockback
            if (_knockVel.sqrMagnitude > 0.0001f)
            {
                // Decay scales knockback by 1 − rate × step each physics tick: 35 × 0.02 = 0.7, so
                // 30% remains per tick. Max(0, …) stops the sign flipping if the step is long.
                float d = Mathf.Max(0f, 1f - knockDecayPerSec * Time.fixedDeltaTime);
                _knockVel *= d;
                // Snaps tiny knockback to zero so the decay check stops running.
                if (_knockVel.sqrMagnitude < 0.0001f) _knockVel = Vector2.zero;
            }
        }

        /// <summary>
        /// Negative values are stored as 0.
        /// </summary>
        public void SetUpgradesCount(int value)
        {
            upgradesCount = Mathf.Max(0, value);
            _gm?.RequestHudRefresh(false);
        }
        /// <summary>
        /// Ignores non-positive amounts, an already dead player, and any hit during
        /// invulnerability, including dash time.
        /// </summary>
        public void TakeDamage(float amount)
        {
            if (amount <= 0f) return;
            if (stats.hp <= 0f) return;      
            if (_invulnLeft > 0f) return;         // дэш i-frames

            stats.hp = Mathf.Max(0f, stats.hp - amount);
            stats.NotifyDamage();
            _invulnLeft = invulnTime;

            _lastDamage = amount;
            _lastDamageLeft = lastDamageHoldSec;

            _statusLine = $"Получен урон: {amount:0.#}";
            _gm?.RequestHudRefresh(true);
            SoundDirector.I?.PlaySfx(SfxId.Hit, transform.position, transform, false);

            // State is fully reset before OnDied fires, so listeners see a dead, motionless player
            // with input disabled.
            if (stats.hp <= 0f)
            {
                _dead = true;
                _statusLine = "Вы умерли";
                _gm?.RequestHudRefresh(true);

                _actions.Disable();
                _move = Vector2.zero;
                _knockVel = Vector2.zero;
                _dashLeft = 0f;

                ghost?.EndRoll();      

                OnDied?.Invoke();
                return;
            }
        }

        /// <summary>
        /// Knockback is skipped for non-positive amounts and when hp is zero, so a killing blow
        /// does not push the body.
        /// </summary>
        public void TakeDamage(float amount, Vector2 hitFromWorld)
        {
            TakeDamage(amount);
            if (amount <= 0f || stats.hp <= 0f) return;

            ApplyKnockbackFrom(hitFromWorld);
        }

        /// <summary>
        /// Pushes away from the hit point, using rb.position when a body exists. A hit at the exact
        /// same spot gets a random direction. Any dash is cancelled and the sprint hold is cleared,
        /// so sprint must be pressed again.
        /// </summary>
        private void ApplyKnockbackFrom(Vector2 hitFromWorld)
        {
            Vector2 away = (rb ? rb.position : (Vector2)transform.position) - hitFromWorld;

            if (away.sqrMagnitude < 0.000001f)
                away = Random.insideUnitCircle;

            away.Normalize();

            _knockVel = away * knockSpeed;
            _hitLockLeft = hitLockSec;

            // stop dash/sprint states right away
            _dashLeft = 0f;
            ghost?.EndRoll();   
            _sprintHeld = false;
        }
        // ---------- Input ----------
        private void OnMove(InputAction.CallbackContext ctx)
        { 
            if (_paused) return;

            Vector2 v = ctx.ReadValue<Vector2>();
            // Keyboard diagonals such as (1,1) become about (0.707, 0.707), so diagonal movement
            // is not faster. Smaller analog values stay as they are.
            if (v.sqrMagnitude > 1f) v = v.normalized;
            _move = v;

            if (v.sqrMagnitude > 0.0001f)
                _lastMoveDir = v.normalized;
        
        }

        private void OnPause(InputAction.CallbackContext ctx)
        {
            if (!ctx.started) return;
            if (_dead) return;
            OnPausePressed?.Invoke();
        }

        /// <summary>
        /// Attack is refused while paused, dead, hit-locked or dashing. The HUD is refreshed after
        /// the weapon handles the press.
        /// </summary>
        private void OnAttackStarted(InputAction.CallbackContext ctx)
        {
            if (_paused) return;
            if (_dead) return;
            if (IsHitLocked) return;
            if (IsDashing) return;
            matchWeapon?.AttackPressed();
            _gm?.RequestHudRefresh(true);
        }

        private void OnInteract(InputAction.CallbackContext ctx)
        {
            if (!ctx.started) return;
            if (_paused || _dead) return;

            OnInteractPressed?.Invoke();


        }

        private void OnOpenSkills(InputAction.CallbackContext ctx)
        {
            if (!ctx.started) return;
            if (_paused || _dead) return;
            OnSkillsPressed?.Invoke();

        }

        /// <summary>
        /// started and performed both count as held; canceled releases.
        /// </summary>
        private void OnSprint(InputAction.CallbackContext ctx)
        {
            if (_paused) return;
            if (ctx.started || ctx.performed) _sprintHeld = true;
            if (ctx.canceled) _sprintHeld = false;
        }

        private void OnDash(InputAction.CallbackContext ctx)
        {
            if (_paused) return;
            if (!ctx.started) return;
            TryStartDash();
        }

        /// <summary>
        /// The cheap checks run before TrySpendStamina, so stamina is only spent when the dash will
        /// actually start.
        /// </summary>
        private void TryStartDash()
        {
            if (_dead) return;
            if (IsHitLocked) return;
            if (IsDashing) return;          // уже дэшится
            if (_dashCdLeft > 0f) return;   // кд

            // есть ли стамина на дэш
            if (!stats.TrySpendStamina(stats.dashCost)) return;


            ghost?.BeginRoll(dashDuration, 0f);

            // Направление дэша
            _dashDir = _move.sqrMagnitude > 0.0001f ? _move : _lastMoveDir;

            // reserve
            if (_dashDir.sqrMagnitude < 0.0001f) _dashDir = Vector2.right;
            // Normalised so dash speed does not depend on how far the stick is pushed.
            _dashDir.Normalize();

            _dashLeft = dashDuration;
            _dashCdLeft = dashCooldown;

            // выключаем спринт во время дэша
            _sprintHeld = false;
        }

        public bool TryGetNearAltar(out Altar altar)
        {
            altar = _nearAltar;
            return altar != null;
        }

        /// <summary>
        /// A cost of zero or less succeeds without touching points or the HUD.
        /// </summary>
        public bool TrySpendPoints(int cost)
        {
            if (cost <= 0) return true;
            if (points < cost) return false;

            points -= cost;
            _gm?.RequestHudRefresh(false);
            return true;
        }
        /// <summary>
        /// Non-positive amounts are ignored.
        /// </summary>
        public void AddPoints(int amount)
        {
            if (amount <= 0) return;
            points += amount;
            _gm?.RequestHudRefresh(false);
        }
        /// <summary>
        /// A null line is stored as an empty string.
        /// </summary>
        public void SetStatusLine(string line, bool forceHud = true)
        {
            _statusLine = line ?? "";
            _gm?.RequestHudRefresh(forceHud);
        }
        /// <summary>
        /// Returns early when the line is already empty, so no HUD refresh is requested.
        /// </summary>
        public void ClearStatusLine(bool forceHud = true)
        {
            if (string.IsNullOrEmpty(_statusLine)) return;
            _statusLine = "";
            _gm?.RequestHudRefresh(forceHud);
        }

        /// <summary>
        /// Order: keep an assigned anchor, else reuse a child named BarAnchor, else create one at
        /// barAnchorLocal.
        /// </summary>
        void EnsureAnchor()
        {
            if (barAnchor != null) return;

            var t = transform.Find("BarAnchor");
            if (t != null) { barAnchor = t; return; }

            var go = new GameObject("BarAnchor");
            go.transform.SetParent(transform, false);
            go.transform.localPosition = barAnchorLocal;
            barAnchor = go.transform;
        }

        /// <summary>
        /// A statue zone takes precedence: a collider carrying both zones only sets the statue.
        /// Only the latest zone entered of each kind is remembered.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            //проверка на тригер со статуей
            var zone = other.GetComponent<AngelStatueInteractZone>();
            if (zone != null && zone.Statue != null)
            {
                _nearStatue = zone.Statue;
                return;
            }
            var az = other.GetComponent<AltarInteractZone>();
            if (az != null && az.Altar != null)
                _nearAltar = az.Altar;
        }
        /// <summary>
        /// Compares against the zone's own statue or altar, so leaving an older zone does not clear
        /// a newer one.
        /// </summary>
        private void OnTriggerExit2D(Collider2D other)
        {
            var zone = other.GetComponent<AngelStatueInteractZone>();
            if (zone != null && zone.Statue == _nearStatue)
                _nearStatue = null;
            
            var az = other.GetComponent<AltarInteractZone>();
            if (az != null && az.Altar == _nearAltar)
                _nearAltar = null;
        }
        /// <summary>
        /// Frees the input action asset created in Awake.
        /// </summary>
        void OnDestroy()
        {
            _actions?.Dispose();
        }
        /// <summary>
        /// Raises the event only on press, and not while paused or dead.
        /// </summary>
        private void OnActiveSkill(InputAction.CallbackContext ctx)
        {
            if (!ctx.started) return;
            if (_paused || _dead) return;
            OnActiveSkillPressed?.Invoke();
        }
    }
}
