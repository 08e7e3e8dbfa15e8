/*
 * Runs one placed area strike: Init fixes the multipliers, position, lifetime and a shot count
 * that fills the lifetime, then each Update spends shots as damage pulses through the hitbox while
 * the rig's sphere shows the area. Pulse damage fades toward the definition's end factor as shots
 * are used, and the object destroys itself when either the lifetime or the shots run out.
 */
using UnityEngine;

namespace Jam
{
    [DisallowMultipleComponent]
    public sealed class ActiveStrikeInstance : MonoBehaviour
    {
        [Header("SO")]
        [SerializeField] private ActiveStrikeDefSO def;

        [Header("Refs")]
        [SerializeField] private MatchWeaponRig rig;
        [SerializeField] private DamageCircleHitbox hitbox;

        [Header("Optional warmup")]
        [SerializeField, Min(0f)] private float warmupSec = 0f;

        [Header("Falloff curve")]
        [SerializeField, Min(1f)] private float falloffPower = 3f;

        // runtime
        private Transform _ownerRoot;

        private int _ammo;
        private int _mag;
        private float _cooldown;
        private float _lifeLeft;
        private float _warmupLeft;
        private bool _active;

        // Stat multipliers
        private float _attackSpeedMult = 1f;
        private float _damageMult = 1f;
        private float _aoeRadiusMult = 1f;

        private void Reset()
        {
            hitbox = GetComponent<DamageCircleHitbox>();
            rig = GetComponentInChildren<MatchWeaponRig>(true);
        }

        public void Init(
            Transform ownerRoot,
            ActiveStrikeDefSO useDef,
            Vector2 worldPos,
            float attackSpeedMult = 1f,
            float damageMult = 1f,
            float aoeRadiusMult = 1f)
        {
            _ownerRoot = ownerRoot;
            // A null useDef keeps the definition already set on the prefab.
            def = useDef != null ? useDef : def;

            // Multipliers are floored at 0.01 so GetShotInterval cannot divide by zero.
            _attackSpeedMult = Mathf.Max(0.01f, attackSpeedMult);
            _damageMult = Mathf.Max(0.01f, damageMult);
            _aoeRadiusMult = Mathf.Max(0.01f, aoeRadiusMult);

            transform.position = new Vector3(worldPos.x, worldPos.y, 0f);

            float interval = GetShotInterval(); // <-- не def.shotInterval напрямую
            _lifeLeft = Mathf.Max(0.05f, def.lifeTime);
            // The shot count fills the lifetime: lifeTime 2 with interval 0.25 gives 8 shots, and
            // at least one shot is always kept.
            _mag = Mathf.Max(1, Mathf.CeilToInt(_lifeLeft / Mathf.Max(0.001f, interval)));
            _ammo = _mag;

            _cooldown = 0f;
            _warmupLeft = Mathf.Max(0f, warmupSec);
            _active = true;

            rig?.SetSphere(true, GetRadius(), 1f);
        }

        private void Update()
        {
            if (!_active || def == null || hitbox == null || rig == null) return;

            float dt = Time.deltaTime;
            if (dt <= 0f) return;

            // Lifetime or ammo end => destroy
            _lifeLeft -= dt;
            // Lifetime also runs during warmup, so a warmup shortens the firing time and the
            // lifetime can end the strike with shots unused.
            if (_lifeLeft <= 0f || _ammo <= 0)
            {
                Destroy(gameObject);
                return;
            }

            // Warmup (no damage)
            if (_warmupLeft > 0f)
            {
                _warmupLeft = Mathf.Max(0f, _warmupLeft - dt);
                // Warmup fades the sphere toward a dim 0.35 alpha to show the area before any
                // damage starts.
                rig.SetSphere(true, GetRadius(), 0.35f);
                return;
            }

            // Cooldown is not reset after a shot, so time left over from one interval carries into
            // the next.
            _cooldown -= dt;

            // Stat multipliers
            float shotInterval = GetShotInterval();
            float baseDamage = GetDamage();
            float hitRadius = GetRadius();

            float endFactor = Mathf.Clamp01(def.endDamageFactor);

            // Safety: не даём "крутануть" очень много пуль за 1 кадр при лаге/бафах.
            const int kMaxShotsPerFrame = 16;
            int shotsThisFrame = 0;

            // Fires every shot that is due, at most 16 per frame: with interval 0.25, a 0.6 second
            // frame fires three shots and leaves the cooldown at 0.15.
            while (_cooldown <= 0f && shotsThisFrame < kMaxShotsPerFrame)
            {
                if (_ammo <= 0) break;

                _ammo--;

                // This is measured after the decrement, so with 8 shots the first gives 0.125 and
                // the last gives 1, which makes the last shot deal exactly the end factor.
                float used01 = 1f - (float)_ammo / _mag;
                float dmgMul = AmmoFalloffSimple(used01, endFactor, falloffPower);

                if (def.hitsPlayer)
                {
                    hitbox.PulsePlayer(rig.transform.position, hitRadius, baseDamage * dmgMul, def.playerMask, _ownerRoot);
                    rig.SetSphere(true, hitRadius, dmgMul);
                }
                else
                {
                    hitbox.Pulse(rig.transform.position, hitRadius, baseDamage * dmgMul, def.enemyMask, _ownerRoot, def.slowMul, def.slowDuration);
                    rig.SetSphere(true, hitRadius, dmgMul);
                }

                shotsThisFrame++;
                _cooldown += shotInterval;
            }
        }

        private float GetShotInterval()
        {
            return Mathf.Max(0.001f, def.shotInterval / _attackSpeedMult);
        }

        private float GetDamage()
        {
            return Mathf.Max(0f, def.baseDamage * _damageMult);
        }

        private float GetRadius()
        {
            return Mathf.Max(0.01f, def.hitRadius * _aoeRadiusMult);
        }

        /// <summary>
        /// SmoothStep followed by a power keeps damage high on early shots and drops it late: with
        /// power 3, used01 0.5 gives s 0.125, so endFactor 0.2 yields 0.9.
        /// </summary>
        private static float AmmoFalloffSimple(float used01, float endFactor, float power)
        {
            used01 = Mathf.Clamp01(used01);

            // сглаженное затухание: SmoothStep, затем возведение в степень
            float s = Mathf.SmoothStep(0f, 1f, used01);
            s = Mathf.Pow(s, Mathf.Max(1f, power));

            return Mathf.Lerp(1f, endFactor, s);
        }
    }
}
