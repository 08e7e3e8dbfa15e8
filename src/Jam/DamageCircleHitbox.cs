/*
 * Applies one instant circular damage pulse at a time, either to enemies (optionally slowing them)
 * or to a single player. Each pulse queries Physics2D into a reused collider buffer, skips
 * colliders under the owner's root, walks up to the damageable component, and keeps a per-pulse
 * list of instance ids so a target with several colliders is damaged once.
 */
using UnityEngine;

namespace Jam
{
    public sealed class DamageCircleHitbox : MonoBehaviour
    {
        /// <summary>
        /// Caps how many colliders one pulse can see; overlaps beyond this count are not reported
        /// by OverlapCircleNonAlloc.
        /// </summary>
        [SerializeField, Min(8)]
        private int bufferSize = 32;

        private Collider2D[] _hits;
        /// <summary>
        /// Holds at most 64 ids per pulse; once it is full, MarkSeen records nothing more, so
        /// further targets are not deduplicated.
        /// </summary>
        private int[] _seen = new int[64];
        private int _seenCount;

        private void Awake()
        {
            if (bufferSize < 8) bufferSize = 8;
            _hits = new Collider2D[bufferSize];
        }

        public void Pulse(Vector2 center, float radius, float damage, LayerMask enemyMask, Transform ownerRoot)
        {
            if (radius <= 0f || damage <= 0f) return;
            // Allocates a default buffer when a pulse arrives before Awake has created one.
            if (_hits == null || _hits.Length == 0) _hits = new Collider2D[32];

            // Dedupe is per enemy and resets each pulse, so an enemy with several colliders is hit
            // once, and again by the next pulse.
            _seenCount = 0;

            int count = Physics2D.OverlapCircleNonAlloc(center, radius, _hits, enemyMask);
            if (count <= 0) return;

            for (int i = 0; i < count; i++)
            {
                var col = _hits[i];
                if (!col) continue;

                // Colliders anywhere under the owner's root object are skipped, so the caster's
                // own hierarchy takes no damage.
                if (ownerRoot != null && col.transform.root == ownerRoot) continue;

                // The collider may sit on a child object; the Enemy is looked up on that object or
                // on its parents.
                var enemy = col.GetComponentInParent<Enemy>();
                if (enemy == null) continue;

                int id = enemy.GetInstanceID();
                if (IsSeen(id)) continue;
                MarkSeen(id);

                enemy.TakeDamage(damage);
            }
        }

        public void Pulse(
            Vector2 center,
            float radius,
            float damage,
            LayerMask enemyMask,
            Transform ownerRoot,
            float slowMul,
            float slowSec)
        {
            if (radius <= 0f || damage <= 0f) return;
            if (_hits == null || _hits.Length == 0) _hits = new Collider2D[32];

            _seenCount = 0;

            int count = Physics2D.OverlapCircleNonAlloc(center, radius, _hits, enemyMask);
            if (count <= 0) return;

            // Slow is applied only when it has a real duration and a multiplier meaningfully below
            // 1.
            bool wantSlow = (slowSec > 0.0001f) && (slowMul < 0.999f);

            for (int i = 0; i < count; i++)
            {
                var col = _hits[i];
                if (!col) continue;

                if (ownerRoot != null && col.transform.root == ownerRoot) continue;

                var enemy = col.GetComponentInParent<Enemy>();
                if (enemy == null) continue;

                int id = enemy.GetInstanceID();
                if (IsSeen(id)) continue;
                MarkSeen(id);

                enemy.TakeDamage(damage);
                if (wantSlow) enemy.ApplySlow(slowMul, slowSec);
            }
        }

        // Player targets: damages the first player found in the circle.
        public bool PulsePlayer(Vector2 center, float radius, float damage, LayerMask playerMask, Transform ownerRoot)
        {
            if (radius <= 0f || damage <= 0f) return false;
            if (_hits == null || _hits.Length == 0) _hits = new Collider2D[32];

            _seenCount = 0;

            int count = Physics2D.OverlapCircleNonAlloc(center, radius, _hits, playerMask);
            if (count <= 0) return false;

            // This is passed to TakeDamage as the damage origin: the owner's position when known,
            // otherwise the pulse center.
            Vector2 fromPos = (ownerRoot != null) ? (Vector2)ownerRoot.position : center;

            for (int i = 0; i < count; i++)
            {
                var col = _hits[i];
                if (!col) continue;

                if (ownerRoot != null && col.transform.root == ownerRoot) continue;

                var player = col.GetComponentInParent<Player>();
                if (!player) continue;

                int id = player.GetInstanceID();
                if (IsSeen(id)) continue;
                MarkSeen(id);

                player.TakeDamage(damage, fromPos);
                // Returns after the first valid player, so later players in the circle are
                // untouched and true reports that damage landed.
                return true;
            }

            return false;
        }

        private bool IsSeen(int id)
        {
            for (int i = 0; i < _seenCount; i++)
                if (_seen[i] == id) return true;
            return false;
        }

        private void MarkSeen(int id)
        {
            if (_seenCount >= _seen.Length) return;
            _seen[_seenCount++] = id;
        }
    }
}
