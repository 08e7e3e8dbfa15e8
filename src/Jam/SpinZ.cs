/*
 * Spins its object around local Z at a fixed rate, clockwise by default.
 */
using UnityEngine;

namespace Jam
{
    public sealed class SpinZ : MonoBehaviour
    {
        [SerializeField] private float degPerSec = 240f;
        [SerializeField] private bool clockwise = true;
        private float _ang;
        void Update()
        {
            float sign = clockwise ? -1f : 1f;
            // The remainder keeps the angle within (−360, 360) so it never grows without bound;
            // clockwise runs toward negative angles.
            _ang = (_ang + sign * degPerSec * Time.deltaTime) % 360f;
            transform.localRotation = Quaternion.Euler(0f, 0f, _ang);
        }
    }
}
