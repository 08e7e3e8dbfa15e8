/*
 * Each frame, takes the player from GameManager if none is set and turns the boss's facing sprite
 * toward them. It then melees when the player is within the weapon's range, or else may try the
 * active strike.
 */
using UnityEngine;

namespace Jam
{
    [DisallowMultipleComponent]
    public sealed class BossBrain : MonoBehaviour
    {
        [Header("Refs")]
        [SerializeField] private Enemy enemy;
        [SerializeField] private EnemyMeleeWeapon melee;
        [SerializeField] private EnemyActiveStrike strike;
        [SerializeField] private BossFacingSprite facing;

        [Header("Target")]
        [SerializeField] private Player target;

        [Header("Decision")]
        [SerializeField, Range(0f, 1f)] private float skillChanceWhenReady = 0.65f;

        private void Reset()
        {
            enemy = GetComponentInParent<Enemy>();
            melee = GetComponentInChildren<EnemyMeleeWeapon>(true);
            strike = GetComponentInChildren<EnemyActiveStrike>(true);
            facing = GetComponentInChildren<BossFacingSprite>(true);
        }

        private void Update()
        {
            // target resolve
            if (!target) target = GameManager.I ? GameManager.I.Player : null;
            if (!enemy || !target) return;

            Vector2 myPos = enemy.transform.position;
            Vector2 toT = (Vector2)target.transform.position - myPos;

            facing?.ApplyLook(toT);

            float dist = toT.magnitude;
            if (melee && dist <= melee.AttackRange)
            {
                melee.RequestAttack(target);
                return;
            }

            // The chance is rolled every frame while the strike is ready, so a failed roll or a
            // TryCast rejected for distance is simply retried next frame; with 0.65 a ready strike
            // is usually attempted within a frame or two.
            if (strike && strike.IsReady && Random.value <= skillChanceWhenReady)
            {
                strike.TryCast(target);
                return;
            }
        }
    }
}
