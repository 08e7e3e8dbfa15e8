/*
 * Places an aim point toward a target within a reach, and drives a fading sphere sprite sized to a
 * world radius.
 */
using UnityEngine;

namespace Jam
{
    public sealed class MatchWeaponRig : MonoBehaviour
    {
        [Header("VFX")]
        [SerializeField] private SpriteRenderer sphere;
        [SerializeField, Min(1f)] private float fadeSpeed = 12f;

        private float _spriteDiam = 1f;
        private float _alpha;

        // stores normalized direction of pointing
        public Vector2 AimDir { get; private set; } = Vector2.right;

        private void Awake()
        {
            if (sphere && sphere.sprite)
            {
                var s = sphere.sprite.bounds.size;
                // The sprite's world diameter at scale 1 lets SetSphere turn a radius into a
                // scale: a 0.5 unit sprite with radius 1.5 needs scale 6.
                _spriteDiam = Mathf.Max(s.x, s.y);
                if (_spriteDiam < 0.0001f) _spriteDiam = 1f;
            }
        }

        public void SetPose(Vector2 ownerPos, Vector2 mouseWorld, float maxRange)
        {
            Vector2 to = mouseWorld - ownerPos;
            float dist = to.magnitude;

            if (dist < 0.000001f)
            {
                AimDir = Vector2.right;
                transform.position = ownerPos;
                return;
            }

            AimDir = to / dist;

            // Owner (0,0), target (3,4) and maxRange 2 give AimDir (0.6,0.8) and a muzzle at
            // (1.2,1.6); a maxRange of zero or less means no clamp.
            float reach = (maxRange > 0f) ? Mathf.Min(dist, maxRange) : dist;
            Vector2 muzzle = ownerPos + AimDir * reach;

            transform.position = muzzle;

            float angle = Mathf.Atan2(AimDir.y, AimDir.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(0f, 0f, angle);
        }

        public void SetSphere(bool on, float radius, float targetAlpha)
        {
            if (!sphere) return;

            float target = on ? Mathf.Clamp01(targetAlpha) : 0f;
            // Alpha moves only when this method is called, by deltaTime times fadeSpeed per call,
            // so fading needs repeated calls; at speed 12 a full fade takes about 1/12 second of
            // per-frame calls.
            _alpha = Mathf.MoveTowards(_alpha, target, Time.deltaTime * fadeSpeed);

            sphere.enabled = (_alpha > 0.001f);

            var c = sphere.color;
            c.a = _alpha;
            sphere.color = c;

            float scale = Mathf.Max(0.01f, radius * 2f) / _spriteDiam;
            sphere.transform.localScale = new Vector3(scale, scale, 1f);
        }
    }
}
