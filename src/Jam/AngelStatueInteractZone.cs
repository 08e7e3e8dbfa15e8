/*
 * Trigger zone that exposes its statue, set in the inspector or otherwise found on a parent, and
 * forces its collider into trigger mode.
 */
using UnityEngine;

namespace Jam
{
    [RequireComponent(typeof(Collider2D))]
    public sealed class AngelStatueInteractZone : MonoBehaviour
    {
        [SerializeField] private AngelStatue statue;
        public AngelStatue Statue => statue;
        private void Awake()
        {
            if (!statue) statue = GetComponentInParent<AngelStatue>();
            var col = GetComponent<Collider2D>();
            col.isTrigger = true;
        }
    }
}
