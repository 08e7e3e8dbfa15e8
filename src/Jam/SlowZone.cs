/*
 * Slows whatever enters its 2D trigger by setting the MoveMul of the Player or Enemy above the
 * collider, and sets it back to 1 on exit. When both are found on the same hierarchy, only the
 * Player is changed. The collider is forced to be a trigger both in the editor and at runtime.
 */
using UnityEngine;

namespace Jam
{
    [RequireComponent(typeof(Collider2D))]
    public sealed class SlowZone : MonoBehaviour
    {
        /// <summary>
        /// The move multiplier inside the zone: 0.8 means 80% of normal speed, and the range keeps
        /// it from stopping movement fully.
        /// </summary>
        [Range(0.1f, 1f)]
        [SerializeField] private float slowMul = 0.8f;

        private void Reset()
        {
            GetComponent<Collider2D>().isTrigger = true;
        }

        private void Awake()
        {
            GetComponent<Collider2D>().isTrigger = true;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // GetComponentInParent lets a collider on a child object still find the Player or
            // Enemy component above it.
            var pl = other.GetComponentInParent<Player>();
            if (pl != null) { pl.MoveMul = slowMul; return; }

            var en = other.GetComponentInParent<Enemy>();
            if (en != null) { en.MoveMul = slowMul; return; }
        }
        private void OnTriggerExit2D(Collider2D other)
        {
            var pl = other.GetComponentInParent<Player>();
            // Exit sets the multiplier straight to 1 rather than restoring an earlier value.
            if (pl != null) { pl.MoveMul = 1f; return; }

            var en = other.GetComponentInParent<Enemy>();
            if (en != null) { en.MoveMul = 1f; return; }
        }
    }  
}
