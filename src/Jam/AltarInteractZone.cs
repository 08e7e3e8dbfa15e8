/*
 * Trigger zone that exposes the altar it belongs to, taken from the inspector or else the nearest
 * parent Altar.
 */
using UnityEngine;

namespace Jam
{
    [RequireComponent(typeof(Collider2D))]
    public sealed class AltarInteractZone : MonoBehaviour
    {
        [SerializeField] private Altar altar;
        public Altar Altar => altar;

        private void Awake()
        {
            if (!altar) altar = GetComponentInParent<Altar>();
            var col = GetComponent<Collider2D>();
            col.isTrigger = true;
        }
    }
}
