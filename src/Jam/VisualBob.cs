/*
 * Bobs the object up and down on its local Y axis along a sine wave around the local position it
 * had when enabled. Update moves it each frame, using scaled or unscaled time, and OnDisable puts
 * it back at that base position.
 */
using UnityEngine;

namespace Jam
{
    public sealed class VisualBob : MonoBehaviour
    {
        [Header("Offset (local)")]
        [SerializeField] private float amplitude = 0.04f; // px/units
        [SerializeField] private float period = 1.0f;     // seconds
        [SerializeField] private float startPhase01 = 0f;  // 0..1
        [SerializeField] private bool unscaledTime = false;

        private Vector3 _baseLocalPos;
        private float _t;

        private void Awake()
        {
            _baseLocalPos = transform.localPosition;
            // Starting phase as a fraction of a period: 0.25 with period 1 starts _t at 0.25,
            // which is the top of the wave, sin(π/2) = 1.
            _t = startPhase01 * Mathf.Max(0.001f, period);
        }

        private void OnEnable()
        {
            // фиксируем базу на момент включения
            _baseLocalPos = transform.localPosition;
        }

        private void Update()
        {
            float dt = unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            // With scaled time, a paused game (deltaTime 0) freezes the bob in place.
            if (dt <= 0f) return;

            _t += dt;

            // The period is floored at 0.001 seconds, which keeps the angular speed from dividing
            // by zero.
            float p = Mathf.Max(0.001f, period);
            float w = (2f * Mathf.PI) / p;

            float y = Mathf.Sin(_t * w) * amplitude;

            // The whole local position is set each frame, so other code that moves this transform
            // locally is overridden; moving a parent is not affected.
            transform.localPosition = _baseLocalPos + new Vector3(0f, y, 0f);
        }

        private void OnDisable()
        {
            // чтобы не оставлять смещение при выключении
            transform.localPosition = _baseLocalPos;
        }
    }
}
