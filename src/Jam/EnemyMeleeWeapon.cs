/*
 * Turns attack requests from enemy logic into a single melee hit on the player. A request is
 * stored, then the next Update places the weapon rig toward the target at most AttackRange away,
 * pulses the hitbox there and starts a cooldown.
 */
using UnityEngine;

namespace Jam
{
    /// <summary>
    /// Melee weapon (enemy):
    /// - Delegates reach + transform to EnemyWeaponRig
    /// - Hits Player only via DamageCircleHitbox.PulsePlayer
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class EnemyMeleeWeapon : MonoBehaviour
    {
        [Header("Def")]
        [SerializeField] private EnemyMeleeWeaponDefSO def;

        [Header("Refs")]
        [SerializeField] private Enemy enemy;
        [SerializeField] private EnemyWeaponRig rig;
        [SerializeField] private DamageCircleHitbox hitbox;

        private Player _target;
        private bool _attackRequested;
        private float _cdLeft;

        /// <summary>
        /// Falls back to 0.9 when no definition is assigned, and never drops below 0.05.
        /// </summary>
        public float AttackRange => def ? Mathf.Max(0.05f, def.attackRange) : 0.9f;
        public bool CanAttack => _cdLeft <= 0f;

        private void Reset()
        {
            enemy = GetComponentInParent<Enemy>();
            rig = GetComponent<EnemyWeaponRig>();
            hitbox = GetComponent<DamageCircleHitbox>();
        }

        private void Awake()
        {
            if (!enemy) enemy = GetComponentInParent<Enemy>();
            if (!rig) rig = GetComponent<EnemyWeaponRig>();
            if (!hitbox) hitbox = GetComponent<DamageCircleHitbox>();

            _cdLeft = 0f;
            _attackRequested = false;
            _target = null;
        }

        /// <summary>
        /// The next Update consumes the request whether or not it can fire, so a caller must repeat
        /// the request to retry.
        /// </summary>
        public void RequestAttack(Player target)
        {
            _target = target;
            _attackRequested = true;
        }

        private void Update()
        {
            float dt = Time.deltaTime;

            // Cooldown ticks every frame, even when no request is pending.
            if (_cdLeft > 0f)
                _cdLeft = Mathf.Max(0f, _cdLeft - dt);

            if (!_attackRequested) return;
            _attackRequested = false;

            if (def == null || enemy == null || rig == null || hitbox == null) return;
            if (_target == null) return;

            // If still cooling down — ignore
            if (_cdLeft > 0f) return;

            Vector2 ownerPos = enemy.transform.position;
            // The rig aims at the player's position as it would at a cursor.
            Vector2 aimPoint = _target.transform.position;

            rig.SetPose(ownerPos, aimPoint, AttackRange);

            // The circle is centered on the rig's clamped position, and the enemy's own root is
            // excluded so its colliders are not hit.
            hitbox.PulsePlayer(
                center: rig.transform.position,
                radius: Mathf.Max(0.01f, def.hitRadius),
                damage: Mathf.Max(0f, def.damage),
                playerMask: def.playerMask,
                ownerRoot: enemy.transform.root
            );

            // Cooldown starts once a pulse is sent, even if that pulse hit nothing.
            _cdLeft = Mathf.Max(0.01f, def.cooldown);
        }
    }
}
