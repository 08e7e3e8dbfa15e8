// Stand-in for the Unity engine: time, log, application, camera, sprites, audio, 2D physics,
// scenes, sorting groups and navigation, as far as the scripts call them.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float time { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = unscaledTime = time = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Output(message?.ToString());
        public static void LogError(object message) => Engine.Output("error: " + message);
    }

    public static class Application
    {
        public static void Quit()
        {
            Engine.QuitRequested = true;
            Engine.Output("quit");
        }

        /// <summary>
        /// Only prints the address here; Unity's OpenURL opens it with the system's default
        /// handler, such as a browser.
        /// </summary>
        public static void OpenURL(string url) => Engine.Output("open url: " + url);
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub; in Unity these report the current screen or window
        /// size in pixels.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum TextAnchor { UpperLeft, MiddleCenter }
    public enum FontStyle { Normal, Bold }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main
        {
            get
            {
                foreach (var c in Engine.FindAll<Camera>(false))
                    if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        float HalfWidth => orthographicSize * Screen.width / Screen.height;

        /// <summary>
        /// Both conversions here assume an orthographic camera and ignore its rotation; Unity's use
        /// the camera's full transform and its perspective or orthographic projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x / Screen.width * 2f - 1f) * HalfWidth,
                c.y + (p.y / Screen.height * 2f - 1f) * orthographicSize, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(((p.x - c.x) / HalfWidth + 1f) * 0.5f * Screen.width,
                ((p.y - c.y) / orthographicSize + 1f) * 0.5f * Screen.height, p.z - c.z);
        }
    }

    public sealed class Sprite : Object
    {
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
    }

    public sealed class Material : Object
    {
    }

    public sealed class SpriteRenderer : Component
    {
        public bool enabled = true;
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
        public Material sharedMaterial;
        public int sortingLayerID, sortingOrder;
        public uint renderingLayerMask = 1;
    }

    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    /// <summary>Plays nothing: a play prints a line `audio: clip vol v`, with `loop` for a looping play.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f;
        public bool loop;
        public AudioRolloffMode rolloffMode;

        /// <summary>
        /// Set by Play and cleared only by Stop here, so a clip that reaches its end still reads as
        /// playing; in Unity isPlaying turns false once a non-looping clip finishes.
        /// </summary>
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (!clip) return;
            isPlaying = true;
            Engine.Output($"audio: {clip.name} vol {volume:0.##}" + (loop ? " loop" : ""));
        }

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (oneShot) Engine.Output($"audio: {oneShot.name} vol {volume * volumeScale:0.##}");
        }
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        internal Vector2 Center => transform.TransformPoint(offset);
        internal abstract Vector2 HalfExtents { get; }
        internal abstract bool Overlaps(Vector2 center, float radius);
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            }
        }

        internal override Vector2 HalfExtents => new Vector2(WorldRadius, WorldRadius);

        internal override bool Overlaps(Vector2 c, float r) => (Center - c).magnitude <= WorldRadius + r;
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override Vector2 HalfExtents
        {
            get
            {
                var s = transform.lossyScale;
                return new Vector2(Mathf.Abs(size.x * s.x) * 0.5f, Mathf.Abs(size.y * s.y) * 0.5f);
            }
        }

        /// <summary>
        /// Boxes here stay axis-aligned and ignore rotation; Unity's BoxCollider2D turns with its
        /// transform.
        /// </summary>
        internal override bool Overlaps(Vector2 c, float r)
        {
            var h = HalfExtents;
            var d = c - Center;
            var nearest = new Vector2(Mathf.Clamp(d.x, -h.x, h.x), Mathf.Clamp(d.y, -h.y, h.y));
            return (d - nearest).magnitude <= r;
        }
    }

    /// <summary>
    /// Bodies move by their velocity with no gravity and no contacts; trigger enter and exit are
    /// sent after each step for overlapping pairs with a trigger and a rigidbody.
    /// </summary>
    public static class Physics2D
    {
        static HashSet<(Collider2D, Collider2D)> s_touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void Reset() => s_touching.Clear();

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
        {
            int n = 0;
            foreach (var c in Live())
            {
                if (n >= results.Length) break;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Overlaps(point, radius)) results[n++] = c;
            }
            return n;
        }

        static List<Collider2D> Live()
        {
            var list = new List<Collider2D>();
            foreach (var c in Engine.FindAll<Collider2D>(false))
                if (c.enabled) list.Add(c);
            return list;
        }

        internal static void Step(float dt)
        {
            foreach (var rb in Engine.FindAll<Rigidbody2D>(false))
                rb.position += rb.linearVelocity * dt;

            var cols = Live();
            var bodies = cols.ConvertAll(c => c.attachedRigidbody);
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    Rigidbody2D ra = bodies[i], rb = bodies[j];
                    if (!ra && !rb || ra == rb) continue;
                    if (Touch(a, b)) now.Add((a, b));
                }

            foreach (var pair in now)
                if (!s_touching.Contains(pair)) Notify(pair, "OnTriggerEnter2D");
            foreach (var pair in s_touching)
                if (!now.Contains(pair)) Notify(pair, "OnTriggerExit2D");
            s_touching = now;
        }

        static bool Touch(Collider2D a, Collider2D b)
        {
            if (b is CircleCollider2D cb) return a.Overlaps(cb.Center, cb.WorldRadius);
            if (a is CircleCollider2D ca) return b.Overlaps(ca.Center, ca.WorldRadius);
            Vector2 d = a.Center - b.Center, ha = a.HalfExtents, hb = b.HalfExtents;
            return Mathf.Abs(d.x) <= ha.x + hb.x && Mathf.Abs(d.y) <= ha.y + hb.y;
        }

        static void Notify((Collider2D a, Collider2D b) pair, string message)
        {
            SendTo(pair.a, pair.b, message);
            SendTo(pair.b, pair.a, message);
        }

        static void SendTo(Collider2D self, Collider2D other, string message)
        {
            if (!self) return;
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var go in targets)
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour m && m.live) Engine.Send(m, message, other);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    /// <summary>Loads at the end of the frame through the builder the host registered.</summary>
    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName) => Engine.RequestLoad(sceneName);

        internal static void RaiseLoaded(string name) => sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);

        internal static void ClearHandlers() => sceneLoaded = null;
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
    }
}

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public struct NavMeshHit
    {
        public Vector3 position;
        public bool hit;
    }

    public sealed class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
    }

    /// <summary>No mesh is baked here: every point is walkable and a path is the straight line.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// Ignores maxDistance and areaMask and always succeeds at the source point; Unity returns
        /// false when no NavMesh lies within maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, hit = true };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }
}
