/*
 * Maps each music tag to a list of clips and hands out one clip per request. The lookup is built
 * from the serialized entries in OnEnable, or lazily on the first pick.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Jam/Audio/Music Bank")]
public sealed class MusicBank : ScriptableObject
{
    [System.Serializable]
    public struct Entry
    {
        public MusicTag tag;
        public AudioClip[] clips;
        public bool shuffle;
    }

    public Entry[] entries;
    Dictionary<MusicTag, Entry> _map;

    void OnEnable()
    {
        _map = new Dictionary<MusicTag, Entry>();
        if (entries == null) return;
        foreach (var e in entries)
            _map[e.tag] = e;
    }

    public bool TryPick(MusicTag tag, out AudioClip clip)
    {
        clip = null;
        if (_map == null) OnEnable();
        if (!_map.TryGetValue(tag, out var e)) return false;
        if (e.clips == null || e.clips.Length == 0) return false;
        // Random.Range with ints excludes its upper bound, so the index is 0 to Length-1. Without
        // shuffle, or with a single clip, the first clip is used.
        if (e.shuffle && e.clips.Length > 1)
            clip = e.clips[Random.Range(0, e.clips.Length)];
        else
            clip = e.clips[0];
        // False when the chosen slot holds no clip.
        return clip != null;
    }
}
