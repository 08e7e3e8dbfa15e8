/*
 * Leaves fading copies of a sprite behind it during a roll made of a fast phase and then a slow
 * phase, each with its own ghost lifetime and emission step. BeginRoll starts the fast phase, and
 * Update counts the phases down and spawns a ghost whenever the sprite has moved far enough or
 * enough time has passed. Ghosts come from a pool of hidden SpriteRenderers held under a separate
 * root, which Awake builds. TickPool fades each ghost along alphaOverLife, scaled by globalAlpha,
 * and disables it at the end of its life. SpawnOne copies the source's look and world pose into a
 * free ghost, growing the pool when every ghost is in use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[DisallowMultipleComponent]
public sealed class SpriteGhostTrail : MonoBehaviour
{
    [Header("Source")]
    [SerializeField] private SpriteRenderer source;
    /// <summary>
    /// When set, the ghost draws one order above the source and sortingOrderOffset is ignored.
    /// </summary>
    [SerializeField] private bool renderAboveSource = false;
    [SerializeField] private int sortingOrderOffset;

    [Header("Life / Fade")]
    [SerializeField, Range(0f, 1f)] private float globalAlpha = 0.25f;
    [SerializeField] private AnimationCurve alphaOverLife = new AnimationCurve(
        new Keyframe(0f, 1f, 0f, -6f),
        new Keyframe(0.25f, 0.35f, -1.5f, -1f),
        new Keyframe(1f, 0f, 0f, 0f)
    );

    [Header("Roll presets")]
    [SerializeField] private float lifeFast = 0.14f;
    [SerializeField] private float lifeSlow = 0.12f;

    [Header("Emission (distance-based)")]
    [SerializeField] private bool distanceBased = true;
    [SerializeField] private float stepFastUnits = 0.020f;
    [SerializeField] private float stepSlowUnits = 0.028f;

    /// <summary>
    /// In distance mode a ghost is still emitted after this many seconds even if the sprite stands
    /// still.
    /// </summary>
    [SerializeField] private float fallbackMaxInterval = 0.040f;
    [SerializeField] private float maxSamplesPerSecond = 180f;

    [Header("Pool / Order")]
    [SerializeField] private int poolSize = 64;
    [SerializeField] private bool parentUnderSameGroup = true;

    /// <summary>
    /// A struct, so TickPool and SpawnOne edit a copy and must write it back into the list.
    /// </summary>
    private struct Ghost
    {
        public GameObject go;
        public SpriteRenderer sr;
        public float life;
        public float t;
        public bool alive;
    }

    private readonly List<Ghost> _pool = new List<Ghost>(128);
    private Transform _poolRoot;

    private bool _rollActive;
    private float _phaseLeft;
    private bool _fastPhase;
    private float _curLife;
    private float _curStepUnits;

    private Vector3 _lastEmitPos;
    private float _timeSinceEmit;
    private float _minInterval;

    /// <summary>
    /// Holds the slow phase length until the fast phase runs out.
    /// </summary>
    private float _slowLeftCached;

    void Awake()
    {
        if (!source) source = GetComponentInChildren<SpriteRenderer>();

        if (!_poolRoot)
        {
            _poolRoot = new GameObject(name + ".GhostPool").transform;
            var group = GetComponentInParent<SortingGroup>();
            // Keeping ghosts outside this transform stops them following the character; under the
            // same SortingGroup they sort with it, unless the group sits on this object itself.
            _poolRoot.SetParent(parentUnderSameGroup && group && group.transform != transform
                ? group.transform : transform.parent);
            _poolRoot.localPosition = Vector3.zero;
        }

        // Only used when distanceBased is off; 180 per second gives about 0.0056 s between ghosts,
        // and values of 1 or less fall back to 0.008 s.
        _minInterval = (maxSamplesPerSecond > 1f) ? (1f / maxSamplesPerSecond) : 0.008f;
        WarmPool();
    }

    // The pool sits outside this object, so it would outlive it.
    void OnDestroy()
    {
        if (_poolRoot) Destroy(_poolRoot.gameObject);
    }

    void Update()
    {
        // Runs before the roll guard, so ghosts already placed keep fading after the roll ends or
        // the source is disabled.
        TickPool(Time.deltaTime);

        if (!_rollActive || !source || !source.enabled) return;

        _phaseLeft -= Time.deltaTime;
        // Time overshooting the fast phase is not carried into the slow phase; the slow phase
        // running out ends the roll.
        if (_phaseLeft <= 0f)
        {
            if (_fastPhase)
            {
                _fastPhase = false;
                _phaseLeft = _slowLeftCached;
                _curLife = lifeSlow;
                _curStepUnits = stepSlowUnits;
            }
            else
            {
                _rollActive = false;
                return;
            }
        }

        _timeSinceEmit += Time.deltaTime;

        Vector3 pos = source.transform.position;
        float moved = Vector3.Distance(pos, _lastEmitPos);

        // With a step of 0.020, moving 0.025 units in one frame emits a ghost, and standing still
        // emits one every 0.040 s.
        bool emitByDistance = distanceBased && (moved >= _curStepUnits || _timeSinceEmit >= fallbackMaxInterval);
        bool emitByTime = !distanceBased && (_timeSinceEmit >= _minInterval);

        if (emitByTime || emitByDistance)
        {
            SpawnOne(_curLife);
            _lastEmitPos = pos;
            _timeSinceEmit = 0f;
        }
    }

    public void BeginRoll(float fastDuration, float slowDuration)
    {
        if (!source) return;

        _rollActive = true;
        _fastPhase = true;
        // Negative lengths clamp to zero, so a zero fast phase switches to slow on the next
        // Update.
        _phaseLeft = Mathf.Max(0f, fastDuration);
        _slowLeftCached = Mathf.Max(0f, slowDuration);

        _curLife = lifeFast;
        _curStepUnits = stepFastUnits;

        _lastEmitPos = source.transform.position;
        _timeSinceEmit = 0f;

        // The first ghost appears at once at the start position, not after the first step.
        SpawnOne(_curLife);
    }

    public void EndRoll()
    {
        _rollActive = false;
    }

    private void WarmPool()
    {
        while (_pool.Count < poolSize)
        {
            var go = new GameObject("ghost");
            go.transform.SetParent(_poolRoot, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.enabled = false;
            _pool.Add(new Ghost { go = go, sr = sr, life = 0f, t = 0f, alive = false });
        }
    }

    private void TickPool(float dt)
    {
        for (int i = 0; i < _pool.Count; i++)
        {
            var g = _pool[i];
            if (!g.alive) continue;

            g.t += dt;
            // Normalised age; life 0.14 and t 0.07 give u 0.5, and a life near zero jumps straight
            // to the curve's end.
            float u = (g.life > 1e-4f) ? Mathf.Clamp01(g.t / g.life) : 1f;

            var c = g.sr.color;
            c.a = globalAlpha * alphaOverLife.Evaluate(u);
            g.sr.color = c;

            if (g.t >= g.life)
            {
                g.alive = false;
                g.sr.enabled = false;
            }

            _pool[i] = g;
        }
    }

    private void SpawnOne(float life)
    {
        if (!source) return;

        int idx = -1;
        for (int i = 0; i < _pool.Count; i++) if (!_pool[i].alive) { idx = i; break; }
        if (idx < 0)
        {
            // With 64 ghosts all alive this sets poolSize to 72 and adds 8, and the larger size
            // stays.
            poolSize = Mathf.Max(poolSize + 8, _pool.Count + 8);
            WarmPool();
            idx = _pool.FindIndex(g => !g.alive);
            if (idx < 0) return;
        }

        var g = _pool[idx];

        Transform t = source.transform;
        g.go.layer = source.gameObject.layer;
        g.sr.sprite = source.sprite;
        g.sr.flipX = source.flipX;
        g.sr.flipY = source.flipY;

        g.sr.sharedMaterial = source.sharedMaterial;
        g.sr.sortingLayerID = source.sortingLayerID;

        g.sr.sortingOrder = renderAboveSource
            ? (source.sortingOrder + 1)
            : (source.sortingOrder + sortingOrderOffset);

        g.sr.renderingLayerMask = source.renderingLayerMask;

        // The ghost keeps this pose while the source moves on.
        g.go.transform.position = t.position;
        g.go.transform.rotation = t.rotation;
        g.go.transform.localScale = t.lossyScale;

        var c = g.sr.color;
        // Full alpha until the next TickPool sets the curve value.
        c.a = 1f;
        g.sr.color = c;

        g.life = life;
        g.t = 0f;
        g.alive = true;
        g.sr.enabled = true;

        _pool[idx] = g;
    }
}
