/*
 * Turns a start and a goal into a velocity on each call. When no path is held or the repath time
 * has come, both points are snapped onto the NavMesh within sampleRadius and a complete path is
 * computed. Between repaths the held corners are reused and any within cornerEps are skipped. The
 * caller passes the current position every step.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Jam
{
    /// <summary>
    /// Steers a 2D body along NavMesh paths: samples both ends, repaths on an interval and walks
    /// the corners in turn.
    /// </summary>
    public sealed class NavAgent2D : MonoBehaviour
    {
        [SerializeField] private int areaMask = NavMesh.AllAreas;
        [SerializeField] private float repathInterval = 0.25f;
        [SerializeField] private float cornerEps = 0.15f;
        [SerializeField] private float sampleRadius = 0.75f;

        private NavMeshPath _path;
        private int _corner;
        private float _nextRepathTime;

        /// <summary>
        /// Paths are queried by area mask alone, so the agent type id is accepted but not used.
        /// </summary>
        public void Configure(int agentTypeId, int areaMask, float repathInterval, float cornerEps, float sampleRadius)
        {
            this.areaMask = areaMask;
            this.repathInterval = repathInterval;
            this.cornerEps = cornerEps;
            this.sampleRadius = sampleRadius;
            _nextRepathTime = 0f;
        }

        public bool TrySteer(Vector2 from, Vector2 to, float speed, float stopDist, out Vector2 velocity)
        {
            velocity = Vector2.zero;
            // Inside stopDist the result is true with zero velocity.
            if ((to - from).sqrMagnitude <= stopDist * stopDist) return true;

            if (_path == null || Time.time >= _nextRepathTime)
            {
                _nextRepathTime = Time.time + repathInterval;
                _path ??= new NavMeshPath();
                if (!NavMesh.SamplePosition(from, out var a, sampleRadius, areaMask) ||
                    !NavMesh.SamplePosition(to, out var b, sampleRadius, areaMask) ||
                    !NavMesh.CalculatePath(a.position, b.position, areaMask, _path) ||
                    _path.status != NavMeshPathStatus.PathComplete)
                {
                    // A failed query drops the path, so the next call tries again at once; false
                    // tells the caller no route exists.
                    _path = null;
                    return false;
                }
                // Corner 0 is the sampled start, so steering begins at corner 1.
                _corner = 1;
            }

            var corners = _path.corners;
            // The loop stops at the last corner, so the goal is never skipped. A one-corner path
            // fails the check below and returns zero velocity.
            while (_corner < corners.Length - 1 && ((Vector2)corners[_corner] - from).sqrMagnitude <= cornerEps * cornerEps)
                _corner++;
            if (_corner >= corners.Length) return true;

            // At speed 3, heading for a corner at (2, 0) from (0, 0) gives a velocity of (3, 0).
            velocity = ((Vector2)corners[_corner] - from).normalized * speed;
            return true;
        }
    }
}
