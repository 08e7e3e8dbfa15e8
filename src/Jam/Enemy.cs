/*
 * Holds an enemy's health and movement speed, filled from its EnemyDefSO by ApplyDef. Damage can
 * kill it with a reward, while ConsumeAtAltar hurts the altar and removes it with none. Both paths
 * end in Die, which raises OnDied, shows the boss win screen for a boss and destroys the object.
 * Slows from ApplySlow and the external MoveMul scale MoveSpeed, and Update times out both the
 * slow and the shown last-hit value. Enabling and disabling register it with the world bars.
 */
using UnityEngine;

namespace Jam
{
    public sealed class Enemy : MonoBehaviour, IHealthSource
    {
        [Header("Спавнер задаст")]
        [SerializeField] private EnemyDefSO def;

        [Header("Boss")]
        [SerializeField] private bool isBoss;
        public bool IsBoss => isBoss;

        public float Stam => 0f;
        public float StamMax => 0f;

        public event System.Action<Enemy> OnDied;

        private GameManager _gm;

        private float _hp;
        private float _hpMax;
        private float _moveSpeed;

        [Header("Slow (runtime)")]
        [SerializeField, Range(0.05f, 1f)] private float minSlowMul = 0.1f;

        /// <summary>
        /// Set by ConsumeAtAltar before Die so a second altar contact or a later TakeDamage in the
        /// same frame, before Destroy takes effect, is ignored.
        /// </summary>
        private bool _consumed;

        private float _slowMul = 1f;
        private float _slowLeft;

        /// <summary>
        /// Product of base speed, zone multiplier and slow: base 2, MoveMul 0.5 and slow 0.4 give
        /// 0.4.
        /// </summary>
        public float MoveSpeed => _moveSpeed * MoveMul * _slowMul;

        [Header("External move mul (slow zones)")]
        [SerializeField, Range(0.1f, 1f)] private float moveMul = 1f;
        public float MoveMul
        {
            get => moveMul;
            set => moveMul = Mathf.Clamp(value, 0.1f, 1f);
        }

        public void ApplySlow(float mul, float durationSec)
        {
            if (durationSec <= 0f) return;
            mul = Mathf.Clamp(mul, minSlowMul, 1f);

            // сильнейшее замедление выигрывает; duration продлеваем максимально
            _slowMul = Mathf.Min(_slowMul, mul);
            // A 0.5 slow for 3 s followed by a 0.8 slow for 5 s leaves 0.5 applied for 5 s from
            // the second call; the multiplier only recovers when the timer runs out.
            _slowLeft = Mathf.Max(_slowLeft, durationSec);
        }

        [Header("World HP Bar")]
        [SerializeField] private Transform barAnchor;
        [SerializeField] private Vector3 barAnchorLocal = new Vector3(0f, 0.55f, 0f);

        [SerializeField] private float lastDamageHoldSec = 2f;
        private float _lastDamage;
        private float _lastDamageLeft;

        public float LastDamage => _lastDamage;

        public EnemyDefSO Def => def;

        public float Hp => _hp;
        public float HpMax => _hpMax;

        public Transform BarAnchor => barAnchor != null ? barAnchor : transform;

        private void Awake()
        {
            _gm = GameManager.I;
            EnsureAnchor();
            // An inspector-set def is applied here; a later ApplyDef call refills health to the
            // new maximum.
            if (def != null) ApplyDef(def);
            _consumed = false;
        }

        private void OnEnable()
        {
            WorldBarsController.TryRegister(this);
        }

        private void OnDisable()
        {
            // Сбрасываем замедления.
            MoveMul = 1f;
            // Cleared so a re-enabled object starts at full speed.
            _slowMul = 1f;
            _slowLeft = 0f;
            WorldBarsController.TryUnregister(this);
        }

        private void EnsureAnchor()
        {
            if (barAnchor != null) return;

            var child = transform.Find("BarAnchor");
            if (child != null)
            {
                barAnchor = child;
                return;
            }

            var go = new GameObject("BarAnchor");
            go.transform.SetParent(transform, false);
            go.transform.localPosition = barAnchorLocal;
            barAnchor = go.transform;
        }

        public void ApplyDef(EnemyDefSO d)
        {
            def = d;
            // Maximum health is at least 1, and a null def gives 1 health and speed 0.
            _hpMax = def != null ? Mathf.Max(1f, def.maxHp) : 1f;
            _hp = _hpMax;
            _moveSpeed = def != null ? Mathf.Max(0f, def.moveSpeed) : 0f;
        }

        public void TakeDamage(float amount)
        {
            if (amount <= 0f) return;
            // Further hits after death or after the altar consumed it are ignored, so Die runs once.
            if (_hp <= 0f || _consumed) return;

            _hp -= amount;

            // Only the latest hit is kept for display, not a running total; each hit restarts the
            // hold timer.
            _lastDamage = amount;
            _lastDamageLeft = lastDamageHoldSec;

            if (_hp <= 0f)
            {
                Die(true);
            }
        }

        public void ConsumeAtAltar(Altar altar)
        {
            if (_consumed) return;
            _consumed = true;

            if (def != null && altar != null)
                altar.Damage01(def.damageToAltar01);

            Die(grantReward: false);
        }

        public void ConsumeAtAltar()
        {
            ConsumeAtAltar(_gm != null ? _gm.Altar : null);
        }

        /// <summary>
        /// Order is reward, OnDied, boss win screen, then Destroy, which Unity defers to the end of
        /// the frame so listeners can still read this enemy.
        /// </summary>
        private void Die(bool grantReward)
        {
            if (_hp <= 0f) _hp = 0f;

            if (grantReward && _gm != null && def != null && def.reward > 0)
                _gm.AddReward(def.reward);

            OnDied?.Invoke(this);

            if (isBoss)
            {
                var flow = Object.FindFirstObjectByType<GameplayFlowController>(FindObjectsInactive.Include);
                if (flow != null) flow.ShowBossWin();
            }

            Object.Destroy(gameObject);
        }

        private void Update()
        {
            // спадание отображаемого последнего урона
            if (_lastDamageLeft > 0f)
            {
                _lastDamageLeft = Mathf.Max(0f, _lastDamageLeft - Time.deltaTime);
                if (_lastDamageLeft <= 0f) _lastDamage = 0f;
            }

            // спадание замедления
            if (_slowLeft > 0f)
            {
                _slowLeft = Mathf.Max(0f, _slowLeft - Time.deltaTime);
                if (_slowLeft <= 0f) _slowMul = 1f;
            }
        }
    }
}
