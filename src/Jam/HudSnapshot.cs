/*
 * Carries one frame's HUD values from the game to HudController as an immutable struct passed by
 * in. It has two constructors. The shorter one leaves out the wave data and sets it to zero with
 * the Rest phase. The longer one also takes the wave number, total, phase and phase timers.
 * UpgradesCount is stored by both but is not drawn by HudController.SetSnapshot.
 */
namespace Jam
{
    public readonly struct HudSnapshot
    {
        public readonly float PlayerHp;
        public readonly float PlayerHpMax;
        public readonly float PlayerStamina;
        public readonly float PlayerStaminaMax;
        public readonly int Points;
        public readonly int UpgradesCount;
        /// <summary>
        /// A 0..1 value that the HUD inverts and shows as the altar growth percent.
        /// </summary>
        public readonly float Altar01;

        // waves
        public readonly int WaveNumber;
        public readonly int WavesTotal;
        public readonly WavePhase Phase;
        /// <summary>
        /// Seconds left in the current phase; the HUD rounds it up and shows negative values as 0.
        /// </summary>
        public readonly float PhaseLeft;
        public readonly float PhaseTotal;

        public readonly string StatusLine;
        public readonly int AltarRestoreCost;
        /// <summary>
        /// A 0..1 fraction that the HUD shows as a whole percent next to AltarRestoreCost.
        /// </summary>
        public readonly float AltarRestoreAmount01;

        /// <summary>
        /// Built with the shorter constructor, so it has no waves, the Rest phase and an empty
        /// status line.
        /// </summary>
        public static readonly HudSnapshot Empty = new HudSnapshot(0f, 0f, 0f, 0f, 0, 0, 0f, "", 0, 0f);

        /// <summary>
        /// Use this constructor when no wave system is feeding the HUD.
        /// </summary>
        public HudSnapshot(float hp, float hpMax, float stam, float stamMax, int points, int upgrades, float altar01,
            string statusLine, int altarRestoreCost, float altarRestoreAmount01)
        {
            PlayerHp = hp;
            PlayerHpMax = hpMax;
            PlayerStamina = stam;
            PlayerStaminaMax = stamMax;
            Points = points;
            UpgradesCount = upgrades;
            Altar01 = altar01;

            WaveNumber = 0;
            WavesTotal = 0;
            // With phase Rest the HUD phase label shows the preparation text.
            Phase = WavePhase.Rest;
            PhaseLeft = 0f;
            PhaseTotal = 0f;

            // A null status line becomes empty here, while the longer constructor stores it as
            // given.
            StatusLine = statusLine ?? "";
            AltarRestoreCost = altarRestoreCost;
            AltarRestoreAmount01 = altarRestoreAmount01;
        }

        public HudSnapshot(float hp, float hpMax, float stamina, float staminaMax, int points, int upgrades, float altar01,
            int waveNumber, int wavesTotal, WavePhase phase, float phaseLeft, float phaseTotal,
            string statusLine, int altarRestoreCost, float altarRestoreAmount01)
        {
            PlayerHp = hp;
            PlayerHpMax = hpMax;
            PlayerStamina = stamina;
            PlayerStaminaMax = staminaMax;
            Points = points;
            UpgradesCount = upgrades;
            Altar01 = altar01;

            // The wave number and total are shown raw as number/total, so their range is up to the
            // caller.
            WaveNumber = waveNumber;
            WavesTotal = wavesTotal;
            Phase = phase;
            PhaseLeft = phaseLeft;
            PhaseTotal = phaseTotal;

            StatusLine = statusLine;
            AltarRestoreCost = altarRestoreCost;
            AltarRestoreAmount01 = altarRestoreAmount01;
        }
    }
}
