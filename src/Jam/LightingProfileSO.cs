/*
 * Named lighting preset holding an id, an HDR global light color and intensity, and a transition
 * duration.
 */
using UnityEngine;

namespace Jam
{
    [CreateAssetMenu(menuName = "Jam/Lighting Profile", fileName = "LightingProfile")]
    public sealed class LightingProfileSO : ScriptableObject
    {
        [Header("Айди")]
        public string id;

        [Header("Глобальный свет")]
        [ColorUsage(true, true)] public Color globalColor = Color.white;
        [Range(0f, 5f)] public float globalIntensity = 0.35f;

        [Header("Переход")]
        [Range(0f, 5f)] public float transition = 0.6f;
    }
}
