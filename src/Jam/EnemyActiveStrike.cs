/*
 * Gives an enemy a cooldown-gated ability cast at the player's current position. TryCast succeeds
 * only when the cooldown has run out, all references are set and the target lies between
 * minCastDist and castRange. It then spawns the strike prefab there, initialises it with the
 * enemy's root as owner and neutral multipliers, plays the skill sound and restarts the cooldown.
 * Update counts the cooldown down.
 */
using UnityEngine;

namespace Jam
{
    [DisallowMultipleComponent]
    public sealed class EnemyActiveStrike : MonoBehaviour
    {
        [SerializeField] private Enemy enemy;

        [Header("Ability")]
        [SerializeField] private ActiveStrikeDefSO def;
        [SerializeField] private ActiveStrikeInstance prefab;

        [Header("AI usage")]
        [SerializeField, Min(0f)] private float castRange = 10f;
        [SerializeField, Min(0f)] private float minCastDist = 1.2f;
        [SerializeField, Range(0f, 0.5f)] private float aimLead = 0.15f;

        /// <summary>
        /// Starts at zero, so the ability is ready on spawn.
        /// </summary>
        private float _cdLeft;

        public bool IsReady => _cdLeft <= 0f;

        private void Reset()
        {
            enemy = GetComponentInParent<Enemy>();
        }

        private void Awake()
        {
            if (!enemy) enemy = GetComponentInParent<Enemy>();
        }

        private void Update()
        {
            if (_cdLeft > 0f) _cdLeft = Mathf.Max(0f, _cdLeft - Time.deltaTime);
        }

        public bool TryCast(Player target)
        {
            if (!IsReady) return false;
            if (!def || !prefab || !enemy || !target) return false;

            Vector2 myPos = enemy.transform.position;
            Vector2 tPos = target.transform.position;

            Vector2 to = tPos - myPos;
            float d = to.magnitude;
            if (d > castRange) return false;
            // With range 10 and minimum 1.2, a target 0.8 away is refused as too close and one 11
            // away as too far.
            if (d < minCastDist) return false;

            // cast по текущей позиции цели
            var inst = Object.Instantiate(prefab, new Vector3(tPos.x, tPos.y, 0f), Quaternion.identity);

            inst.Init(
                ownerRoot: enemy.transform.root,
                useDef: def,
                worldPos: tPos,
                damageMult: 1f,
                attackSpeedMult: 1f,
                aoeRadiusMult: 1f
            );

            if (SoundDirector.I) SoundDirector.I.PlaySfx(SfxId.Skill, new Vector3(tPos.x, tPos.y, 0f));

            _cdLeft = Mathf.Max(0.05f, def.baseCooldown);
            return true;
        }
    }
}
