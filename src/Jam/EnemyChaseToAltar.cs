/*
 * Drives an enemy through three states: walking to the altar, chasing the player, and returning to
 * the altar after losing them. Update reads positions, updates range checks and timers, and picks
 * a velocity that FixedUpdate writes to the Rigidbody2D, so steering and physics stay on their own
 * loops. Steering goes through NavAgent2D; when it fails, altar walking falls back to a straight
 * line, while chasing stands still and counts toward giving up. The chase stop distance comes from
 * the melee weapon, and reaching it requests an attack.
 */
using UnityEngine;

namespace Jam
{
    /// <summary>
    /// Enemy walks to the altar and chases the Player while he is in range.
    ///
    /// Core rule:
    ///   Chase is entered ONLY while Player is within aggroRadius;
    ///   it is kept while Player stays inside the chase radius (with a short lose grace).
    ///
    /// Anti-kite (minimal):
    ///   - No-progress timeout: if distance-to-player does not decrease for N seconds -> ReturnToAltar.
    ///   - Unreachable timeout: while steering fails, accumulate; above threshold -> ReturnToAltar.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(Enemy))]
    [RequireComponent(typeof(NavAgent2D))]
    public sealed class EnemyChaseToAltar : MonoBehaviour
    {
        [Header("Refs")]
        [SerializeField] private Rigidbody2D rb;
        [SerializeField] private NavAgent2D nav;

        [SerializeField] private EnemyMeleeWeapon weapon;

        [Header("To Altar")]
        [SerializeField, Min(0f)] private float stopDistToAltar = 0.35f;

        [Header("Aggro")]
        [SerializeField, Min(0f)] private float aggroRadius = 8f;
        /// <summary>
        /// With aggro 8 and multiplier 1.5, a chase starts inside 8 units and holds out to 12.
        /// </summary>
        [SerializeField, Min(1f)] private float chaseRadiusMul = 1.5f;
        /// <summary>
        /// Refilled each frame the player is inside aggro range and counted down otherwise; since
        /// losing also needs the player beyond the chase radius, it only matters when they pass
        /// from aggro range to outside the chase radius within this many seconds.
        /// </summary>
        [SerializeField, Min(0f)] private float chaseLoseGrace = 0.75f;

        [Header("Chase speed")]
        [SerializeField, Min(0.1f)] private float aggroSpeedMul = 1.5f;

        [Header("Attack placeholder")]
        [SerializeField, Min(0.05f)] private float attackRangeStub = 0.9f;
        [SerializeField, Min(0f)] private float attackStopSkin = 0.05f;

        [Header("Anti-kite (minimal)")]
        [SerializeField] private Vector2 noProgressTimeoutRange = new Vector2(2.5f, 4f);
        /// <summary>
        /// Distance must shrink faster than this many units a second to count as progress.
        /// </summary>
        [SerializeField, Min(0.01f)] private float progressEps = 0.2f;
        [SerializeField, Min(0.1f)] private float unreachTimeout = 1f;

        [Header("Auto-config Nav (optional)")]
        [SerializeField] private bool autoConfigureNav = true;
        [SerializeField] private float repathInterval = 0.25f;
        [SerializeField] private float cornerEps = 0.18f;
        [SerializeField] private float sampleRadius = 0.75f;

        private Enemy _enemy;
        private Altar _altar;
        private Player _player;

        private enum State { ToAltar, Chase, ReturnToAltar }
        private State _state = State.ToAltar;

        /// <summary>
        /// Written in Update and applied in FixedUpdate; it persists between frames until
        /// overwritten.
        /// </summary>
        private Vector2 _desiredVel;
        private float _chaseLoseTimer;

        /// <summary>
        /// Seeded with the current distance by EnterChase, the only way into Chase.
        /// </summary>
        private float _prevDistToPlayer = float.PositiveInfinity;
        private float _noProgressTimer;
        private float _noProgressTimeout;

        private float _unreachTimer;

        private void Reset()
        {
            rb = GetComponent<Rigidbody2D>();
            nav = GetComponent<NavAgent2D>();
            weapon = GetComponentInChildren<EnemyMeleeWeapon>(true);
        }

        private void Awake()
        {
            _enemy = GetComponent<Enemy>();
            if (rb == null) rb = GetComponent<Rigidbody2D>();
            if (nav == null) nav = GetComponent<NavAgent2D>();
            if (weapon == null) weapon = GetComponentInChildren<EnemyMeleeWeapon>(true);

            var gm = GameManager.I;
            _altar = gm ? gm.Altar : null;
            _player = gm ? gm.Player : null;

            if (autoConfigureNav && nav != null)
                nav.Configure(default, -1, repathInterval, cornerEps, sampleRadius);

            // 3.2 seconds is used when the configured range's upper end is not positive.
            _noProgressTimeout = RandomRangeSafe(noProgressTimeoutRange, 3.2f);
        }

        private void OnEnable()
        {
            _desiredVel = Vector2.zero;
            _state = State.ToAltar;
            _chaseLoseTimer = 0f;

            _prevDistToPlayer = float.PositiveInfinity;
            _noProgressTimer = 0f;
            _unreachTimer = 0f;

            _noProgressTimeout = RandomRangeSafe(noProgressTimeoutRange, 3.2f);
        }

        private void Update()
        {
            if (_enemy == null || rb == null) return;

            if (_altar == null || _player == null)
            {
                var gm = GameManager.I;
                if (_altar == null) _altar = gm ? gm.Altar : null;
                if (_player == null) _player = gm ? gm.Player : null;
            }

            Vector2 myPos = rb.position;
            // A missing altar or player is replaced by this enemy's own position; with stop
            // distance 0 a target at distance 0 counts as reached and the enemy stays still.
            Vector2 altarPos = _altar ? (Vector2)_altar.transform.position : myPos;
            Vector2 playerPos = _player ? (Vector2)_player.transform.position : myPos;

            float aggro = Mathf.Max(0f, aggroRadius);
            float chaseR = aggro * Mathf.Max(1f, chaseRadiusMul);

            float toPlayerSqr = (_player != null) ? (playerPos - myPos).sqrMagnitude : float.PositiveInfinity;

            // Player-in-range checks
            bool playerInAggro = (_player != null && aggro > 0f && toPlayerSqr <= aggro * aggro);
            bool playerInChase = (_player != null && chaseR > 0f && toPlayerSqr <= chaseR * chaseR);

            // Keep a tiny lose grace so we don't spaz on edge noise
            if (playerInAggro)
                _chaseLoseTimer = chaseLoseGrace;
            else if (_chaseLoseTimer > 0f)
                _chaseLoseTimer -= Time.deltaTime;

            switch (_state)
            {
                case State.ToAltar:
                {
                    if (playerInAggro)
                    {
                        EnterChase(toPlayerSqr);
                        break;
                    }

                    TickMoveToTarget(myPos, altarPos, speedMul: 1f, stopDist: 0f, onReached: null);
                    break;
                }

                case State.Chase:
                {
                    // LOSE CONDITIONS (minimal):
                    // - must stay in chase radius, otherwise return back
                    if (!playerInChase && _chaseLoseTimer <= 0f)
                    {
                        _state = State.ReturnToAltar;
                        break;
                    }

                    float r = weapon != null ? weapon.AttackRange : Mathf.Max(0.05f, attackRangeStub);
                    // With weapon range 0.9 and skin 0.05 the enemy stops at 0.85, just inside
                    // reach.
                    float stopDist = Mathf.Max(0f, r - attackStopSkin);

                    // Anti-kite tracking (kiter does NOT reduce distance)
                    float distNow = Mathf.Sqrt(toPlayerSqr);
                    // This compares one frame to the next, so progressEps is scaled by the frame's
                    // time; the timer resets on any frame that closes faster than that.
                    if ((_prevDistToPlayer - distNow) <= progressEps * Time.deltaTime) _noProgressTimer += Time.deltaTime;
                    else _noProgressTimer = 0f;

                    _prevDistToPlayer = distNow;

                    // SPEED (chase mul)
                    float stepSpeed = Mathf.Max(0.01f, aggroSpeedMul);
                    // The chase multiplier stacks on MoveSpeed, which already includes slows:
                    // speed 2 with multiplier 1.5 gives 3.
                    float ms = Mathf.Max(0f, _enemy.MoveSpeed) * stepSpeed;

                    // Steer / fallback
                    bool reachable = TrySteer(myPos, playerPos, ms, stopDist, out Vector2 vel);
                    // When steering fails vel stays zero, so the enemy waits in place while this
                    // timer climbs toward unreachTimeout.
                    if (!reachable) _unreachTimer += Time.deltaTime;
                    else _unreachTimer = 0f;

                    // With a drawn timeout of 3 s, a player who keeps the distance from shrinking
                    // for 3 s in a row sends the enemy back.
                    bool blocked = _noProgressTimer >= _noProgressTimeout;
                    bool unreachable = _unreachTimer >= unreachTimeout;

                    if (blocked || unreachable)
                    {
                        _state = State.ReturnToAltar;
                        break;
                    }

                    // Attack if close
                    if (toPlayerSqr <= stopDist * stopDist)
                    {
                        _desiredVel = Vector2.zero;

                        if (weapon != null)
                            weapon.RequestAttack(_player);
                        else
                            TryAttackStub();

                        break;
                    }

                    _desiredVel = vel;
                    break;
                }

                case State.ReturnToAltar:
                {
                    // Re-chase only if player is inside aggro radius now
                    if (playerInAggro)
                    {
                        EnterChase(toPlayerSqr);
                        break;
                    }

                    // No reached callback is given, so arriving leaves the enemy in this state,
                    // idle at the altar until the player enters aggro range.
                    TickMoveToTarget(myPos, altarPos, speedMul: 1f, stopDist: stopDistToAltar, onReached: null);
                    break;
                }
            }
        }

        private void FixedUpdate()
        {
            if (rb == null) return;
            rb.linearVelocity = _desiredVel;
        }

        private void OnDisable()
        {
            _desiredVel = Vector2.zero;
            // Also zeroes the body directly, since FixedUpdate does not run on a disabled
            // component to clear it.
            if (rb != null) rb.linearVelocity = Vector2.zero;
        }

        /// <summary>
        /// Each chase entry resets the give-up timers, draws a new timeout and records the current
        /// distance as the baseline for progress checks.
        /// </summary>
        private void EnterChase(float distToPlayerSqr)
        {
            _state = State.Chase;

            _noProgressTimer = 0f;
            _unreachTimer = 0f;
            _noProgressTimeout = RandomRangeSafe(noProgressTimeoutRange, 3.2f);

            _prevDistToPlayer = Mathf.Sqrt(distToPlayerSqr);
        }

        private void TickMoveToTarget(Vector2 myPos, Vector2 targetPos, float speedMul, float stopDist,
                                      System.Action onReached)
        {
            float sd = Mathf.Max(0f, stopDist);

            if ((targetPos - myPos).sqrMagnitude <= sd * sd)
            {
                _desiredVel = Vector2.zero;
                onReached?.Invoke();
                return;
            }

            float baseSpeed = Mathf.Max(0f, _enemy.MoveSpeed);
            float ms = baseSpeed * Mathf.Max(0.01f, speedMul);

            // Without a nav path, the enemy heads straight at the target: from (0,0) to (3,4) at
            // speed 2 the velocity is (1.2, 1.6).
            if (!TrySteer(myPos, targetPos, ms, sd, out Vector2 vel))
            {
                // fallback: прямо к цели
                Vector2 dir = targetPos - myPos;
                if (dir.sqrMagnitude > 0.000001f) dir.Normalize();
                vel = dir * ms;
            }

            _desiredVel = vel;
        }

        private bool TrySteer(Vector2 myPos, Vector2 targetPos, float speed, float stopDist, out Vector2 vel)
        {
            // Reports failure with zero velocity when there is no NavAgent2D or it finds no
            // steering.
            if (nav != null && nav.TrySteer(myPos, targetPos, speed, stopDist, out vel))
                return true;

            vel = Vector2.zero;
            return false;
        }

        private float GetAttackRange() => attackRangeStub;

        private void TryAttackStub()
        {
            // no-op
        }

        /// <summary>
        /// Endpoints given in either order are swapped, so (4, 2.5) draws from 2.5 to 4; an upper
        /// end of zero or less returns the fallback.
        /// </summary>
        private static float RandomRangeSafe(Vector2 range, float fallback)
        {
            float a = range.x, b = range.y;
            if (b < a) { float t = b; b = a; a = t; }
            if (b <= 0f) return fallback;
            return Random.Range(a, b);
        }
    }
}
