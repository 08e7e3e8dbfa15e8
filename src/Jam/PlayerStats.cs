/*
 * Holds the player's tunable base stats and the live health, stamina and time-since-damage values
 * that change during play. The base values are copied once into private fields the first time
 * CaptureBaseIfNeeded runs. After that, ApplyMods rebuilds every modified stat from that copy and
 * a StatMods set, so applying upgrades over and over does not stack. ResetRuntime fills health and
 * stamina to their maximums, and Tick drains or regenerates them each frame. GetBase and
 * GetCurrent let callers compare the captured base with the value now in effect for each StatId.
 */
using System;
using UnityEngine;

namespace Jam
{
    /// <summary>
    /// Serializable so Unity saves the public tuning fields; the NonSerialized runtime and base
    /// fields are not saved.
    /// </summary>
    [Serializable]
    public sealed class PlayerStats
    {
        [Header("Движение (база)")]
        public float moveSpeed = 4.0f;
        public float sprintMul = 2.0f;

        [Header("ХП (база)")]
        public float hpMax = 100f;
        public float hpRegenPerSec = 3f;
        public float regenDelayAfterDamage = 1.2f;

        [Header("Выносливость (база)")]
        public float staminaMax = 100f;
        public float staminaRegenPerSec = 20f;
        public float sprintDrainPerSec = 35f;
        public float dashCost = 45f;

        [Header("Оружейные мульты (база)")]
        public float damageMult = 1f;
        public float attackSpeedMult = 1f;
        public float reloadSpeedMult = 1f;
        public float ammoMult = 1f;
        public float aoeRadiusMult = 1f;

        // runtime
        [NonSerialized] public float hp;
        [NonSerialized] public float stamina;
        /// <summary>
        /// Seconds since the last NotifyDamage; health regeneration waits until this reaches
        /// regenDelayAfterDamage.
        /// </summary>
        [NonSerialized] public float sinceDamage;

        // --- baseline snapshot (чтобы не было дрейфа) ---
        [NonSerialized] private bool _baseCaptured;

        [NonSerialized] private float _baseMoveSpeed;
        [NonSerialized] private float _baseHpMax;
        [NonSerialized] private float _baseHpRegen;
        [NonSerialized] private float _baseStamMax;
        [NonSerialized] private float _baseStamRegen;

        [NonSerialized] private float _baseDamageMult;
        [NonSerialized] private float _baseAtkSpdMult;
        [NonSerialized] private float _baseReloadMult;
        [NonSerialized] private float _baseAmmoMult;
        [NonSerialized] private float _baseAoeMult;

        /// <summary>
        /// Starting a sprint needs at least 10 stamina, but keeping one needs only more than 0.5,
        /// so a sprint does not flicker on and off at low stamina.
        /// </summary>
        public bool CanStartSprint(float startThreshold = 10f) => stamina >= startThreshold;
        public bool CanKeepSprint(float keepThreshold = 0.5f) => stamina > keepThreshold;

        /// <summary>
        /// Runs before any mods are applied, so the copied values are the unmodified inspector
        /// values; later calls return at once.
        /// </summary>
        public void CaptureBaseIfNeeded()
        {
            if (_baseCaptured) return;

            _baseCaptured = true;

            _baseMoveSpeed = moveSpeed;

            _baseHpMax = hpMax;
            _baseHpRegen = hpRegenPerSec;

            _baseStamMax = staminaMax;
            _baseStamRegen = staminaRegenPerSec;

            _baseDamageMult = damageMult;
            _baseAtkSpdMult = attackSpeedMult;
            _baseReloadMult = reloadSpeedMult;
            _baseAmmoMult = ammoMult;
            _baseAoeMult = aoeRadiusMult;
        }

        public void ResetRuntime()
        {
            hp = hpMax;
            stamina = staminaMax;
            // 999 is far past any regen delay, so health regenerates right away after a reset.
            sinceDamage = 999f;
        }

        public void NotifyDamage() => sinceDamage = 0f;

        public bool CanSprint(float eps = 0.5f) => stamina > eps;
        /// <summary>
        /// A zero or negative cost always succeeds without touching stamina; otherwise nothing is
        /// spent unless the full cost is available.
        /// </summary>
        public bool TrySpendStamina(float cost)
        {
            if (cost <= 0f) return true;
            if (stamina < cost) return false;
            stamina -= cost;
            return true;
        }

        /// <summary>
        /// Example: base hpMax 100, hp 50 and Add[HpMax] 20 give hpMax 120, and keepHpStamPercent
        /// keeps hp at 50% of the new maximum, so 60; MultAdd[DamageMult] 0.25 gives damageMult 1 *
        /// 1.25 = 1.25. Calling it again with the same mods gives the same result, because
        /// everything is rebuilt from the base.
        /// </summary>
        public void ApplyMods(StatMods mods, bool keepHpStamPercent = true)
        {
            // КРИТИЧНО: иначе GetBase может вернуть не базу
            CaptureBaseIfNeeded();

            // The fill ratios are taken before the maximums change; a zero maximum counts as full.
            float hp01 = (keepHpStamPercent && hpMax > 0f) ? (hp / hpMax) : 1f;
            float sta01 = (keepHpStamPercent && staminaMax > 0f) ? (stamina / staminaMax) : 1f;

            // IMPORTANT: всегда применяем к BASE, а не к текущему состоянию
            hpMax = _baseHpMax + mods.Add[(int)StatId.HpMax];
            hpRegenPerSec = _baseHpRegen + mods.Add[(int)StatId.HpRegenPerSec];

            staminaMax = _baseStamMax + mods.Add[(int)StatId.StaminaMax];
            staminaRegenPerSec = _baseStamRegen + mods.Add[(int)StatId.StaminaRegenPerSec];

            moveSpeed = _baseMoveSpeed + mods.Add[(int)StatId.MoveSpeed];

            // MultAdd values are fractions added to 1 and then multiplied by the base, so two +10%
            // upgrades summed into 0.2 give 1.2, not 1.21.
            damageMult = _baseDamageMult * (1f + mods.MultAdd[(int)StatId.DamageMult]);
            attackSpeedMult = _baseAtkSpdMult * (1f + mods.MultAdd[(int)StatId.AttackSpeedMult]);
            reloadSpeedMult = _baseReloadMult * (1f + mods.MultAdd[(int)StatId.ReloadSpeedMult]);
            ammoMult = _baseAmmoMult * (1f + mods.MultAdd[(int)StatId.AmmoMult]);
            aoeRadiusMult = _baseAoeMult * (1f + mods.MultAdd[(int)StatId.AoERadiusMult]);

            // Negative Add values can push a maximum below zero, so it is floored at 1 to keep
            // health and stamina meaningful.
            hpMax = Mathf.Max(1f, hpMax);
            staminaMax = Mathf.Max(1f, staminaMax);

            if (keepHpStamPercent)
            {
                hp = Mathf.Clamp(hp01 * hpMax, 0f, hpMax);
                stamina = Mathf.Clamp(sta01 * staminaMax, 0f, staminaMax);
            }
            else
            {
                hp = Mathf.Clamp(hp, 0f, hpMax);
                stamina = Mathf.Clamp(stamina, 0f, staminaMax);
            }
        }

        /// <summary>
        /// dt of zero or less, such as when the game is paused, changes nothing, including the
        /// damage timer.
        /// </summary>
        public void Tick(float dt, bool sprinting, bool dashing)
        {
            if (dt <= 0f) return;

            sinceDamage += dt;

            // dash не ест stamina и не попадает под drain/regen logic
            if (!dashing)
            {
                if (sprinting)
                    stamina = Mathf.Max(0f, stamina - sprintDrainPerSec * dt);
                else
                    stamina = Mathf.Min(staminaMax, stamina + staminaRegenPerSec * dt);
            }

            // Health regenerates only once the delay has passed, only while alive, and only up to
            // hpMax; a dead player at 0 hp stays at 0.
            if (sinceDamage >= regenDelayAfterDamage && hp > 0f && hp < hpMax)
                hp = Mathf.Min(hpMax, hp + hpRegenPerSec * dt);
        }

        /// <summary>
        /// Capturing first means that calling this before any ApplyMods returns the current
        /// inspector values rather than zeros.
        /// </summary>
        public float GetBase(StatId id)
        {
            CaptureBaseIfNeeded();

            return id switch
            {
                StatId.HpMax => _baseHpMax,
                StatId.HpRegenPerSec => _baseHpRegen,
                StatId.StaminaMax => _baseStamMax,
                StatId.StaminaRegenPerSec => _baseStamRegen,
                StatId.MoveSpeed => _baseMoveSpeed,
                StatId.DamageMult => _baseDamageMult,
                StatId.AttackSpeedMult => _baseAtkSpdMult,
                StatId.ReloadSpeedMult => _baseReloadMult,
                StatId.AmmoMult => _baseAmmoMult,
                StatId.AoERadiusMult => _baseAoeMult,
                _ => 0f
            };
        }

        /// <summary>
        /// Does not capture the base, so it always reads the live fields.
        /// </summary>
        public float GetCurrent(StatId id)
        {
            return id switch
            {
                StatId.HpMax => hpMax,
                StatId.HpRegenPerSec => hpRegenPerSec,
                StatId.StaminaMax => staminaMax,
                StatId.StaminaRegenPerSec => staminaRegenPerSec,
                StatId.MoveSpeed => moveSpeed,
                StatId.DamageMult => damageMult,
                StatId.AttackSpeedMult => attackSpeedMult,
                StatId.ReloadSpeedMult => reloadSpeedMult,
                StatId.AmmoMult => ammoMult,
                StatId.AoERadiusMult => aoeRadiusMult,
                _ => 0f
            };
        }
    }
}
