/*
 * Chooses one of four directional sprites from a look direction by picking the dominant axis, and
 * holds the previous choice near diagonals so the sprite does not flicker.
 */
using UnityEngine;

namespace Jam
{
    [DisallowMultipleComponent]
    public sealed class BossFacingSprite : MonoBehaviour
    {
        [Header("Refs")]
        [SerializeField] private SpriteRenderer sr;

        [Header("Sprites (4)")]
        [SerializeField] private Sprite up;
        [SerializeField] private Sprite down;
        [SerializeField] private Sprite left;
        [SerializeField] private Sprite right;

        [Header("Tuning")]
        [SerializeField, Range(0f, 0.5f)] private float axisHysteresis = 0.1f;

        private void Reset()
        {
            sr = GetComponentInChildren<SpriteRenderer>(true);
        }

        // Держим последний выбранный фейсинг.
        private enum Facing { Up, Down, Left, Right }
        private Facing _last = Facing.Down;

        public void ApplyLook(Vector2 dir)
        {
            if (!sr) return;
            // Near-zero directions carry no heading, so the sprite is left as it is.
            if (dir.sqrMagnitude < 0.000001f) return;

            dir.Normalize();
            float ax = Mathf.Abs(dir.x);
            float ay = Mathf.Abs(dir.y);

            // гистерезис по оси: около диагонали оставляем прошлый фейсинг
            if (Mathf.Abs(ax - ay) < axisHysteresis)
            {
                ApplyFacing(_last);
                return;
            }

            // With axisHysteresis 0.1, the direction (1, 0.8) normalises to about (0.78, 0.62);
            // the gap 0.16 clears the band, x dominates and Right is chosen.
            Facing f = ax > ay
                ? (dir.x >= 0f ? Facing.Right : Facing.Left)
                : (dir.y >= 0f ? Facing.Up : Facing.Down);
            _last = f;
            ApplyFacing(f);
        }

        private void ApplyFacing(Facing f)
        {
            // Left and right have their own sprites, so any flip is cleared; a facing with no
            // sprite assigned keeps the current one.
            sr.flipX = false;
            switch (f)
            {
                case Facing.Up:    if (up)    sr.sprite = up;    break;
                case Facing.Down:  if (down)  sr.sprite = down;  break;
                case Facing.Left:  if (left)  sr.sprite = left;  break;
                case Facing.Right: if (right) sr.sprite = right; break;
            }
        }
    }
}
