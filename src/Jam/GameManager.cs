using UnityEngine;

namespace Jam
{
    /// <summary>
    /// Gameplay scene hub: hands the player and altar to the rest of the scene, gathers the HUD
    /// snapshot, pays rewards and sells altar restores. It must awake before everything it serves.
    /// </summary>
    public sealed class GameManager : MonoBehaviour
    {
        public static GameManager I { get; private set; }

        [SerializeField] Player player;
        [SerializeField] Altar altar;
        [SerializeField] WaveDirector waves;
        [SerializeField] HudController hud;

        bool _hudDirty;
        int _drawnHp = -1;
        int _drawnStam = -1;

        public Player Player => player;
        public Altar Altar => altar;

        void Awake()
        {
            I = this;
            if (!player) player = FindFirstObjectByType<Player>();
            if (!altar) altar = FindFirstObjectByType<Altar>();
            if (!waves) waves = FindFirstObjectByType<WaveDirector>();
            if (!hud) hud = FindFirstObjectByType<HudController>();
        }

        void OnEnable()
        {
            if (waves)
            {
                waves.OnPhaseChanged += OnPhaseChanged;
                waves.OnHudDirty += OnHudDirty;
            }
            if (altar) altar.OnValueChanged += OnAltarChanged;
            if (player) player.OnInteractPressed += OnInteract;
        }

        void OnDisable()
        {
            if (waves)
            {
                waves.OnPhaseChanged -= OnPhaseChanged;
                waves.OnHudDirty -= OnHudDirty;
            }
            if (altar) altar.OnValueChanged -= OnAltarChanged;
            if (player) player.OnInteractPressed -= OnInteract;
        }

        void OnDestroy()
        {
            if (I == this)
                I = null;
        }

        // Hp and stamina regenerate and drain without an event of their own, so besides the merged
        // requests LateUpdate redraws when either, rounded up as the HUD shows it, has changed.
        void LateUpdate()
        {
            if (_hudDirty || (player && (Mathf.CeilToInt(player.Hp) != _drawnHp
                || Mathf.CeilToInt(player.Stam) != _drawnStam)))
                PushHud();
        }

        /// <summary>
        /// A forced refresh redraws now; otherwise requests within a frame are merged into one
        /// redraw in LateUpdate.
        /// </summary>
        public void RequestHudRefresh(bool force)
        {
            if (force) PushHud();
            else _hudDirty = true;
        }

        public void AddReward(int points)
        {
            if (player) player.AddPoints(points);
        }

        void PushHud()
        {
            _hudDirty = false;
            if (!hud || !player) return;

            _drawnHp = Mathf.CeilToInt(player.Hp);
            _drawnStam = Mathf.CeilToInt(player.Stam);

            var s = new HudSnapshot(player.Hp, player.HpMax, player.Stam, player.StamMax, player.Points,
                player.UpgradesCount, altar ? altar.Value01 : 0f,
                waves ? waves.WaveNumber : 0, waves ? waves.WavesTotal : 0,
                waves ? waves.Phase : WavePhase.Rest, waves ? waves.PhaseLeft : 0f, waves ? waves.PhaseTotal : 0f,
                player.StatusLine, RestoreCost, RestoreAmount01);
            hud.SetSnapshot(in s);
        }

        int RestoreCost => waves ? waves.AltarRestoreCost : 0;
        float RestoreAmount01 => waves ? waves.AltarRestoreAmount01 : 0f;

        void OnPhaseChanged(WavePhase phase)
        {
            if (altar) altar.SetPhase(phase);
        }

        void OnHudDirty() => RequestHudRefresh(false);

        void OnAltarChanged(float _) => RequestHudRefresh(false);

        void OnInteract()
        {
            if (!player.TryGetNearAltar(out var a) || !a || a.Value01 >= 1f) return;

            int cost = RestoreCost;
            if (!player.TrySpendPoints(cost))
            {
                player.SetStatusLine($"Не хватает очков на восстановление: {player.Points}/{cost}");
                return;
            }

            a.Heal01(RestoreAmount01);
            player.SetStatusLine($"Алтарь восстановлен (-{cost})");
        }
    }
}
