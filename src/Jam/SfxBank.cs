/*
 * Asset mapping sound effect ids to clip sets with playback settings: volume, pitch range, 3D
 * falloff and an anti-spam cooldown. Lookups scan the entries in order and return the first match,
 * and PickClip chooses one clip at random.
 */
using UnityEngine;

namespace Jam
{
    [CreateAssetMenu(menuName = "Jam/Audio/Sfx Bank")]
    public sealed class SfxBank : ScriptableObject
    {
        /// <summary>
        /// Entry is a struct, so TryGet hands out a copy; setting its fields does not change the
        /// asset's entry.
        /// </summary>
        [System.Serializable]
        public struct Entry
        {
            public SfxId id;

            [Header("Clips")]
            public AudioClip[] clips;

            [Header("Levels")]
            [Range(0f, 1f)] public float volume01;

            public Vector2 pitchRange;

            [Header("3D")]
            public bool positional;
            [Range(0f, 1f)] public float spatialBlend;
            public float minDistance;
            public float maxDistance;
            public AudioRolloffMode rolloff;

            [Header("Anti spam")]
            [Min(0f)] public float cooldown;
        }
        public Entry[] entries;

        /// <summary>
        /// Returns false with a default entry when entries is null or holds no matching id; with
        /// duplicate ids the earliest wins.
        /// </summary>
        public bool TryGet(SfxId id, out Entry e)
        {
            if (entries != null)
            {
                for (int i = 0; i < entries.Length; i++)
                {
                    if (entries[i].id == id)
                    {
                        e = entries[i];
                        return true;
                    }
                }
            }
            e = default;
            return false;
        }

        /// <summary>
        /// Returns null for a missing or empty array, and a single clip skips the random call. The
        /// int overload of Random.Range excludes its upper bound, so every index is reachable.
        /// </summary>
        public static AudioClip PickClip(AudioClip[] clips)
        {
            if (clips == null || clips.Length == 0) return null;
            if (clips.Length == 1) return clips[0];
            return clips[UnityEngine.Random.Range(0, clips.Length)];
        }
    }
}
