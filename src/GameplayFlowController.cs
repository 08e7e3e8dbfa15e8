/*
 * Runs one gameplay scene's flow: it listens to the player, the altar and the menus, and switches
 * between playing, paused, skill-shop, stats and game-over states. Each state other than playing
 * freezes the game by setting Time.timeScale to 0 and calling player.SetPaused(true), and
 * ResumeAfterOverlay or SetPaused(false) undoes both. Game over is final: once set, it blocks
 * every later pause, overlay or resume. Restart and main menu hand scene loading to
 * AppBootstrapper.
 */
using UnityEngine;

public sealed class GameplayFlowController : MonoBehaviour
{
    [SerializeField] Jam.Player player;
    [SerializeField] Jam.Altar altar;

    [SerializeField] PauseMenuController pauseMenu;
    [SerializeField] GameOverMenuController gameOverMenu;

    [SerializeField] Jam.SkillShopMenuController skillMenu;
    [SerializeField] Jam.PlayerSkillShop skillShop;

    [SerializeField] Jam.StatsMenuController statsMenu;

    /// <summary>
    /// These flags let the pause and skills keys close an open overlay first, so the two overlays
    /// never stack.
    /// </summary>
    bool _skillsOpen;
    bool _statsOpen;

    bool _paused;
    bool _gameOver;
    public bool GameOver => _gameOver;

    void Awake()
    {
        if (!pauseMenu)
            pauseMenu = FindFirstObjectByType<PauseMenuController>(FindObjectsInactive.Include);
        if (!gameOverMenu)
            gameOverMenu = FindFirstObjectByType<GameOverMenuController>(FindObjectsInactive.Include);
        if (!skillShop)
            skillShop = player
                ? player.GetComponent<Jam.PlayerSkillShop>()
                : FindFirstObjectByType<Jam.PlayerSkillShop>();
        if (!skillMenu)
            skillMenu = FindFirstObjectByType<Jam.SkillShopMenuController>(FindObjectsInactive.Include);
        if (!statsMenu)
            statsMenu = FindFirstObjectByType<Jam.StatsMenuController>(FindObjectsInactive.Include);
    }

    void OnEnable()
    {
        // player and altar must be assigned in the inspector, because Awake only looks up the
        // menus and the shop.
        player.OnDied += OnPlayerDied;
        altar.OnDepleted += OnAltarDepleted;

        player.OnPausePressed += OnPausePressed;
        if (pauseMenu != null)
        {
            pauseMenu.OnResumeClicked += Ui_Resume;
            pauseMenu.OnMainMenuClicked += Ui_MainMenu;
            // Every menu starts hidden, so the scene opens in the playing state.
            pauseMenu.Hide();
        }

        if (gameOverMenu != null)
        {
            gameOverMenu.OnRestartClicked += Ui_Restart;
            gameOverMenu.OnMainMenuClicked += Ui_MainMenu;
            gameOverMenu.Hide();
        }

        player.OnSkillsPressed += OnSkillsPressed;
        if (skillMenu != null)
        {
            skillMenu.OnCloseRequested += CloseSkills;
            skillMenu.Hide();
        }
        if (statsMenu != null)
        {
            statsMenu.OnCloseRequested += CloseStats;
            statsMenu.Hide();
        }
    }


    void OnDisable()
    {
        player.OnSkillsPressed -= OnSkillsPressed;
        player.OnDied -= OnPlayerDied;
        altar.OnDepleted -= OnAltarDepleted;

        player.OnPausePressed -= OnPausePressed;
        if (pauseMenu != null)
        {
            pauseMenu.OnResumeClicked -= Ui_Resume;
            pauseMenu.OnMainMenuClicked -= Ui_MainMenu;
        }

        if (gameOverMenu != null)
        {
            gameOverMenu.OnRestartClicked -= Ui_Restart;
            gameOverMenu.OnMainMenuClicked -= Ui_MainMenu;
        }
        if (skillMenu != null)
        {
            skillMenu.OnCloseRequested -= CloseSkills;
        }
        if (statsMenu != null)
        {
            statsMenu.OnCloseRequested -= CloseStats;
        }
    }

    /// <summary>
    /// Order of checks: game over ignores the key, then an open skills or stats overlay is closed,
    /// and only then does pause toggle.
    /// </summary>
    void OnPausePressed()
    {
        if (_gameOver)
            return;

        if (_skillsOpen)
        {
            CloseSkills();
            return;
        }
        if (_statsOpen)
        {
            CloseStats();
            return;
        }

        TogglePause();
    }

    public void TogglePause() => SetPaused(!_paused);

    public void SetPaused(bool on)
    {
        _paused = on;
        // A time scale of 0 stops time-scaled updates, and the player is also told to stop reading
        // its own input.
        Time.timeScale = on ? 0f : 1f;
        player.SetPaused(on);

        if (pauseMenu != null)
        {
            if (on)
                pauseMenu.Show();
            else
                pauseMenu.Hide();
        }
    }

    void ShowGameOver(string reason)
    {
        // Death and altar depletion can both fire, but only the first reason is shown.
        if (_gameOver)
            return;

        _gameOver = true;
        _paused = false;

        pauseMenu?.Hide();

        Time.timeScale = 0f;
        player.SetPaused(true);

        if (SoundDirector.I != null)
            SoundDirector.I.PlayMusic(MusicTag.GameOver, loop: false);

        gameOverMenu?.Show(reason);
    }
    void OnPlayerDied()
    {
        ShowGameOver("Вы умерли");
    }
    void OnAltarDepleted()
    {
        ShowGameOver("Алтарь заполнен");
    }

    public void Ui_Resume()
    {
        SetPaused(false);
    }

    public void Ui_Restart()
    {
        // This needs AppBootstrapper.I to exist, because the reload goes through that persistent
        // instance.
        Time.timeScale = 1f;
        AppBootstrapper.I.ReloadGameplay();
    }

    public void Ui_MainMenu()
    {
        Time.timeScale = 1f;
        AppBootstrapper.I.LoadMainMenu();
    }

    // ====== Навыки (магазин)
    void OnSkillsPressed()
    {
        if (_gameOver)
            return;

        if (_skillsOpen)
        {
            CloseSkills();
            return;
        }
        if (_statsOpen)
        {
            CloseStats();
            return;
        }

        // Next to a statue the key opens the shop; anywhere else it opens the stats view.
        if (player.TryGetNearStatue(out var st) && st != null)
        {
            OpenSkills();
        }
        else
        {
            OpenStats();
        }
    }

    void OpenSkills()
    {
        _skillsOpen = true;
        // Opening the shop clears any pause, so the player does not return to the pause menu after
        // closing it.
        _paused = false;

        pauseMenu?.Hide();

        Time.timeScale = 0f;
        player.SetPaused(true);

        if (skillShop != null)
            skillShop.RollAllIfNeeded();

        if (skillMenu != null)
        {
            skillMenu.Attach(player, skillShop);
            skillMenu.Show();
        }
    }

    void CloseSkills()
    {
        // This guard keeps a second close request from unfreezing the game.
        if (!_skillsOpen)
            return;
        _skillsOpen = false;
        skillMenu?.Hide();
        ResumeAfterOverlay();
    }

    void OpenStats()
    {
        // Without both the menu and the shop nothing opens, and the game keeps running.
        if (statsMenu == null || skillShop == null)
            return;
        _statsOpen = true;
        Time.timeScale = 0f;
        player.SetPaused(true);
        pauseMenu?.Hide();
        statsMenu.Attach(player, skillShop);
        statsMenu.Show();
    }

    void CloseStats()
    {
        _statsOpen = false;
        statsMenu?.Hide();
        ResumeAfterOverlay();
    }

    void ResumeAfterOverlay()
    {
        // Closing an overlay after game over must leave the game frozen.
        if (_gameOver)
            return;

        Time.timeScale = 1f;
        player.SetPaused(false);
    }

    /// <summary>
    /// A boss win reuses the game-over screen with its own reason text.
    /// </summary>
    public void ShowBossWin()
    {
        ShowGameOver("Босс повержен!");
    }
}
