using System.Collections.Generic;
using Jam;
using UnityEngine;

/// <summary>
/// Persistent owner of music and sound effects; lives in BootScene and survives scene loads.
/// </summary>
public sealed class SoundDirector : MonoBehaviour
{
    public static SoundDirector I { get; private set; }

    [SerializeField] MusicBank musicBank;
    [SerializeField] SfxBank sfxBank;
    [SerializeField] AudioSource musicSource;
    [SerializeField] AudioSource uiSource;

    [Header("Volumes")]
    [SerializeField, Range(0f, 1f)] float master01 = 1f;
    [SerializeField, Range(0f, 1f)] float music01 = 0.8f;
    [SerializeField, Range(0f, 1f)] float sfx01 = 1f;

    MusicTag _musicTag = MusicTag.None;
    readonly Dictionary<SfxId, float> _lastPlayed = new Dictionary<SfxId, float>();

    void Awake()
    {
        // A second copy arriving with a reloaded BootScene destroys itself, as AppBootstrapper does.
        if (I != null && I != this)
        {
            Destroy(gameObject);
            return;
        }

        I = this;
        DontDestroyOnLoad(gameObject);

        if (!musicSource) musicSource = gameObject.AddComponent<AudioSource>();
        if (!uiSource) uiSource = gameObject.AddComponent<AudioSource>();
    }

    void OnDestroy()
    {
        if (I == this)
            I = null;
    }

    public float GetMaster01() => master01;
    public float GetMusic01() => music01;
    public float GetSfx01() => sfx01;

    public void SetMaster01(float v)
    {
        master01 = Mathf.Clamp01(v);
        ApplyMusicVolume();
    }

    public void SetMusic01(float v)
    {
        music01 = Mathf.Clamp01(v);
        ApplyMusicVolume();
    }

    public void SetSfx01(float v) => sfx01 = Mathf.Clamp01(v);

    void ApplyMusicVolume()
    {
        if (musicSource) musicSource.volume = master01 * music01;
    }

    public void PlayMusic(MusicTag tag, bool loop = true, bool restart = true)
    {
        if (!musicSource || !musicBank) return;
        // Without restart, a track of the same mood that is still playing carries on.
        if (!restart && tag == _musicTag && musicSource.isPlaying) return;
        if (!musicBank.TryPick(tag, out var clip)) return;

        _musicTag = tag;
        musicSource.Stop();
        musicSource.clip = clip;
        musicSource.loop = loop;
        ApplyMusicVolume();
        musicSource.Play();
    }

    public void PlaySfx(SfxId id, Vector3 position, Transform follow = null, bool ignoreCooldown = false)
    {
        if (!TryTake(id, ignoreCooldown, out var e, out var clip)) return;

        var go = new GameObject("Sfx " + id);
        go.transform.position = position;
        // A followed source moves with its owner, so a hit on a running enemy stays on it.
        if (follow) go.transform.SetParent(follow, true);

        var src = go.AddComponent<AudioSource>();
        src.clip = clip;
        src.volume = master01 * sfx01 * e.volume01;
        src.pitch = PickPitch(e);
        src.spatialBlend = e.positional ? e.spatialBlend : 0f;
        src.minDistance = e.minDistance;
        src.maxDistance = e.maxDistance;
        src.rolloffMode = e.rolloff;
        src.Play();
        Destroy(go, Mathf.Max(0.1f, clip.length / Mathf.Max(0.01f, Mathf.Abs(src.pitch))));
    }

    public void PlayUiSfx(SfxId id)
    {
        if (!uiSource || !TryTake(id, false, out var e, out var clip)) return;
        uiSource.pitch = PickPitch(e);
        uiSource.volume = master01 * sfx01;
        uiSource.PlayOneShot(clip, e.volume01);
    }

    /// <summary>
    /// Finds the entry and a clip, and holds back a repeat inside the entry's cooldown; the
    /// cooldown runs on unscaled time so menus that freeze time still play their clicks.
    /// </summary>
    bool TryTake(SfxId id, bool ignoreCooldown, out SfxBank.Entry e, out AudioClip clip)
    {
        clip = null;
        if (!sfxBank || !sfxBank.TryGet(id, out e)) { e = default; return false; }
        clip = SfxBank.PickClip(e.clips);
        if (!clip) return false;

        float now = Time.unscaledTime;
        if (!ignoreCooldown && e.cooldown > 0f && _lastPlayed.TryGetValue(id, out var last) && now - last < e.cooldown)
            return false;
        _lastPlayed[id] = now;
        return true;
    }

    static float PickPitch(SfxBank.Entry e) => Random.Range(e.pitchRange.x, e.pitchRange.y);
}
