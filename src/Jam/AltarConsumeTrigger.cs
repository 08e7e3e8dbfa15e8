using UnityEngine;

namespace Jam
{
    /// <summary>
    /// Trigger на алтаре. При входе объекта с Enemy вызывает consume.
    /// Слои НЕ нужны — проверяем наличие компонента.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public sealed class AltarConsumeTrigger : MonoBehaviour
    {
        [SerializeField] private Altar altar;

        private void Reset()
        {
            var col = GetComponent<Collider2D>();
            col.isTrigger = true;
        }

        private void Awake()
        {
            // The altar may sit on a parent object, so the trigger can live on a child collider.
            if (altar == null) altar = GetComponentInParent<Altar>();
            var col = GetComponent<Collider2D>();
            col.isTrigger = true;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (altar == null) return;

            // The enemy is looked up in parents because the entering collider may belong to a
            // child of the enemy.
            var enemy = other.GetComponentInParent<Enemy>();
            if (enemy == null) return;

            // ConsumeAtAltar ignores repeat calls, so several colliders on one enemy cause damage
            // only once.
            enemy.ConsumeAtAltar(altar);
        }
    }
}
