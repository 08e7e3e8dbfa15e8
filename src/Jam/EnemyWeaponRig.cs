using UnityEngine;

namespace Jam
{
    /// <summary>
    /// Places an enemy weapon slot point in the direction of the aim point.
    /// We only orient along AimDir and clamp distance by preferred max range.
    /// </summary>
    public sealed class EnemyWeaponRig : MonoBehaviour
    {
        public Vector2 AimDir { get; private set; } = Vector2.right;

        public void SetPose(Vector2 ownerPos, Vector2 mouseWorld, float maxRange)
        {
            Vector2 to = mouseWorld - ownerPos;
            float dist = to.magnitude;

            // When owner and aim point coincide there is no direction, so face right and sit on
            // the owner.
            if (dist < 0.000001f)
            {
                AimDir = Vector2.right;
                transform.position = ownerPos;
                return;
            }

            AimDir = to / dist;

            // A maxRange of 0 or less means no clamp; the point goes all the way to the aim point.
            float reach = (maxRange > 0f) ? Mathf.Min(dist, maxRange) : dist;
            Vector2 aimPoint = ownerPos + AimDir * reach;

            transform.position = aimPoint;

            float angle = Mathf.Atan2(AimDir.y, AimDir.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(0f, 0f, angle);
        }
    }
}
