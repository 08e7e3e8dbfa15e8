/*
 * Plays the game end to end, one test per player-facing job, through a Session that starts on the
 * main menu. Each test sends text commands to Do (click, tap, press and release, wait, mouse,
 * slide), which runs them in order and returns the output they printed. It then checks that
 * output, the Screen and World dumps, element texts found by name, Shows for whether a menu is
 * visible, and objects reached through Session.Player, Get and All. Play enters gameplay first
 * where a test needs it, Place sets an object's position to stage distances, and the Spawn helper
 * adds enemies at chosen points.
 */
using System.Linq;
using Jam;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>One test a job, from the host's start through the keyboard, mouse and menus.</summary>
    public sealed class JobTests
    {
        /// <summary>
        /// The disabled mark appears in the frame of the click, while the scene line only shows in
        /// the output of the following wait, since a load runs at the end of a frame.
        /// </summary>
        [Fact]
        public void J01_StartLoadsGameplayAndDisablesTheButton()
        {
            var s = new Session();
            s.Do("click startButton");
            Assert.Contains("[startButton: Начать] (disabled)", s.Screen);

            Assert.Contains("scene: GamePlayScene", s.Do("wait 0.1"));
            Assert.Equal("Фаза: Подготовка", s.Text("phaseLabel"));
        }

        /// <summary>
        /// The attribution overlay must stay open when its own text is clicked and close on the
        /// backdrop or the close button; Text gives null once the element is no longer found, which
        /// is how closing is checked.
        /// </summary>
        [Fact]
        public void J02_AttributionClosesOnBackdropOrButtonButNotOnItsText()
        {
            var s = new Session();
            s.Do("click attribButton", "click attribText");
            Assert.NotNull(s.Text("attribText"));

            s.Do("click attribOverlay");
            Assert.Null(s.Text("attribText"));

            s.Do("click attribButton", "click attribCloseButton");
            Assert.Null(s.Text("attribText"));
        }

        /// <summary>
        /// Closing is checked two ways: the key list leaves the Screen dump after the close button,
        /// and after a backdrop click the close button itself is no longer found.
        /// </summary>
        [Fact]
        public void J03_ControlsListTheKeysAndClose()
        {
            var s = new Session();
            s.Do("click controlsButton");
            Assert.Contains("Tab — навыки", s.Screen);

            s.Do("click controlsCloseButton");
            Assert.DoesNotContain("Tab — навыки", s.Screen);

            s.Do("click controlsButton", "click controlsOverlay");
            Assert.Null(s.Text("controlsCloseButton"));
        }

        /// <summary>
        /// Four link clicks must print four https addresses, and the sfx link is also checked by
        /// its exact address.
        /// </summary>
        [Fact]
        public void J04_LinksOpenTheirPages()
        {
            var s = new Session();
            string printed = s.Do("click attribButton", "click linkDev", "click linkArt", "click linkMusic", "click linkSfx");
            Assert.Equal(4, printed.Split('\n').Count(l => l.StartsWith("open url: https://")));
            Assert.Contains("open url: https://soundeffects.example/pixelcombat", printed);
        }

        /// <summary>
        /// After Quit sets the engine's quit flag, Host.Run is expected to refuse further commands
        /// and return false.
        /// </summary>
        [Fact]
        public void J05_QuitEndsTheProgram()
        {
            var s = new Session();
            Assert.Contains("quit", s.Do("click quitButton"));
            Assert.True(Engine.QuitRequested);
            Assert.False(s.Host.Run("screen"));
        }

        /// <summary>
        /// The value 0.5 shows as 50% and reaches SoundDirector; opening the pause menu in gameplay
        /// then checks that its slider and label still read 0.50 and 50% after the scene change.
        /// </summary>
        [Fact]
        public void J06_VolumeSlidersSetAndShowTheVolumes()
        {
            var s = new Session();
            s.Do("slide masterSlider 0.5");
            Assert.Equal("50%", s.Text("masterValueLabel"));
            Assert.Equal(0.5f, SoundDirector.I.GetMaster01());

            s.Play().Do("tap esc");
            Assert.Contains("masterSlider = 0.50", s.Screen);
            Assert.Equal("50%", s.Text("masterValueLabel"));

            s.Do("slide sfxSlider 0.25");
            Assert.Equal(0.25f, SoundDirector.I.GetSfx01());
            // The click is scaled by master and sfx: 0.8 x 0.5 x 0.25.
            Assert.Contains("audio: click vol 0.1", s.Do("click resumeButton"));
        }

        /// <summary>
        /// One second walking left from x 0 is expected to end near x -4, about four units a
        /// second; half a second of sprinting up covers about as much, so sprint about doubles the
        /// speed and must spend stamina.
        /// </summary>
        [Fact]
        public void J07_MoveSprintAndSlowZone()
        {
            var s = new Session().Play();
            s.Do("press a", "wait 1", "release a", "wait 0.1");
            Assert.InRange(Session.Player.transform.position.x, -4.2f, -3.8f);

            s.Do("press w", "press shift", "wait 0.5", "release w", "release shift", "wait 0.1");
            Assert.InRange(Session.Player.transform.position.y, -3f + 3.8f, -3f + 4.2f);
            Assert.True(Session.Player.Stam < 100f);

            // From x 5 on the same row, half a second to the right is expected to cover only 1.5
            // to 1.7 units, against about 2 at the walking speed measured above.
            Session.Place(Session.Player, 5f, -3f);
            s.Do("wait 0.1", "press d", "wait 0.5", "release d", "wait 0.1");
            Assert.InRange(Session.Player.transform.position.x, 5f + 1.5f, 5f + 1.7f);
        }

        /// <summary>
        /// Holding d gives the dash its direction. Stamina starts at 100, so 55 afterwards means a
        /// dash costs 45, compared to one decimal place.
        /// </summary>
        [Fact]
        public void J08_DashCostsStaminaAndLeavesGhosts()
        {
            var s = new Session().Play();
            s.Do("press d", "tap space");
            Assert.Equal(55f, Session.Player.Stam, 1);
            Assert.Contains("Player.GhostPool/ghost", s.World);

            s.Do("release d", "wait 0.7");
            Assert.True(Session.Player.transform.position.x > 8f);

            // A dash right after the first is held back by the cooldown, so stamina must not drop
            // by another 45.
            s.Do("tap space");
            Assert.True(Session.Player.Stam > 55f - 1f, "the cooldown holds a second dash back");

            // A bare object with a sorting group, a sprite and the trail checks the ghost pool
            // outside the player: a roll begun at the origin leaves a ghost there with the hero
            // sprite, and it stays at (0, 0) after the hero moves to x 3.
            var hero = new GameObject("Hero");
            hero.AddComponent<UnityEngine.Rendering.SortingGroup>();
            hero.AddComponent<SpriteRenderer>().sprite = new Sprite { name = "hero" };
            hero.AddComponent<SpriteGhostTrail>().BeginRoll(1f, 0f);
            Session.Place(hero.transform, 3f, 0f);
            Assert.Contains("Hero.GhostPool/ghost (0.00, 0.00) hero", s.World);

            // The ghost pool is its own object named after the owner, and it must be removed once
            // the player is destroyed.
            Object.Destroy(Session.Player.gameObject);
            s.Do("wait 0.1");
            Assert.DoesNotContain(Engine.Objects, go => go.name == "Player.GhostPool");
        }

        /// <summary>
        /// The enemy stands at x 2 between the player and the aim at (9, -3). Half a second of fire
        /// spends 5 of 20 rounds, a burn sphere shows at x 2.5, and the damage number printed over
        /// the enemy has one decimal.
        /// </summary>
        [Fact]
        public void J09_WeaponBurnsAtTheCursorThenReloads()
        {
            var s = new Session().Play();
            var enemy = Spawn(1, 2f, -3f);
            s.Do("mouse 9 -3", "press lmb", "wait 0.5", "release lmb");
            Assert.Equal("15/20", s.Text("ammoLabel"));
            Assert.Contains("Player/Weapon/Sphere (2.50, -3.00) burn", s.World);
            Assert.True(enemy.Hp < enemy.HpMax);
            Assert.Matches(@"^: -\d+\.\d$", s.Screen.Split('\n').First(l => l.StartsWith(": -")));

            // Two seconds later the magazine is reloading with 2s shown, and 1.5 s after that it
            // is full again.
            s.Do("wait 2");
            Assert.Equal("Перезарядка:", s.Text("ammoLabel"));
            Assert.Equal("2s", s.Text("ammoHintLabel"));

            s.Do("wait 1.5");
            Assert.Equal("20/20", s.Text("ammoLabel"));
        }

        /// <summary>
        /// The strike lands at the cursor, starts a 6s cooldown shown in the skill labels, hurts
        /// the enemy within half a second, and its object is gone by the time the cooldown is over.
        /// </summary>
        [Fact]
        public void J10_StrikeDropsAtTheCursorAndCoolsDown()
        {
            var s = new Session().Play();
            var enemy = Spawn(1, 3f, -1f);
            s.Do("mouse 3 -1", "tap rmb");
            Assert.Contains("Strike(Clone)/Rig/Sphere (3.00, -1.00) strike", s.World);
            Assert.Equal("Способность:", s.Text("skillLabel"));
            Assert.Equal("6s", s.Text("skillHintLabel"));

            s.Do("wait 0.5");
            Assert.True(enemy.Hp < enemy.HpMax);

            s.Do("wait 6");
            Assert.Equal("Способность: готова", s.Text("skillLabel"));
            Assert.DoesNotContain("Strike(Clone)", s.World);
        }

        [Fact]
        public void J11_WavesRestThenFightThenAdvance()
        {
            var s = new Session().Play();
            // Moving the player to (0, -40) keeps it out of the way while the wave runs on its own
            // timers.
            Session.Place(Session.Player, 0f, -40f);
            Assert.Equal("Волна: 1/3", s.Text("waveLabel"));

            // The 5 s rest ends with combat music and the combat phase; one enemy then appears
            // about 10 units to either side, and 25 s later wave 2 of 3 begins with a new rest.
            Assert.Contains("audio: music_combat", s.Do("wait 5"));
            Assert.Equal("Фаза: Бой", s.Text("phaseLabel"));
            s.Do("wait 0.1");
            Assert.Single(Session.All<Enemy>());
            Assert.InRange(Mathf.Abs(Session.All<Enemy>()[0].transform.position.x), 9.5f, 10f);

            s.Do("wait 25");
            Assert.Equal("Волна: 2/3", s.Text("waveLabel"));
            Assert.Equal("Фаза: Подготовка", s.Text("phaseLabel"));
        }

        [Fact]
        public void J12_EnemiesReachTheAltarChaseHitAndPayOnDeath()
        {
            var s = new Session().Play();
            // With the player off at (-10, -5), an enemy placed at (3, 0) goes to the altar at the
            // origin; reaching it grows the altar by 10% and removes the enemy.
            Session.Place(Session.Player, -10f, -5f);
            Spawn(1, 3f, 0f);
            s.Do("wait 2");
            Assert.Equal("Рост алтаря: 10%", s.Text("altarLabel"));
            Assert.Empty(Session.All<Enemy>());

            // An enemy placed beside the player on the row y -3 must chase and hit within 2.5 s,
            // then head back toward the origin once the player moves off to (-10, 5).
            Session.Place(Session.Player, 0f, -3f);
            var chaser = Spawn(1, 3f, -3f);
            s.Do("wait 2.5");
            Assert.True(Session.Player.Hp < 100f);

            Session.Place(Session.Player, -10f, 5f);
            var before = Vector3.Distance(chaser.transform.position, Vector3.zero);
            s.Do("wait 1.5");
            Assert.True(Vector3.Distance(chaser.transform.position, Vector3.zero) < before, "it gives up and returns");

            // Killing a level-one enemy pays 3 points.
            chaser.TakeDamage(100f);
            s.Do("wait 0.1");
            Assert.Equal("Очки: 3", s.Text("pointsLabel"));

            // Given a move speed of 0.3, an enemy that noticed the player at (9.5, 0) is expected
            // to keep chasing after the player steps out to 13.5, and to be past x 4 after 5 s.
            var slow = Spawn(1, 2f, 0f);
            var def = ScriptableObject.CreateInstance<EnemyDefSO>();
            def.moveSpeed = 0.3f;
            slow.ApplyDef(def);
            Session.Place(Session.Player, 9.5f, 0f);
            s.Do("wait 0.1");
            Session.Place(Session.Player, 13.5f, 0f);
            s.Do("wait 5");
            Assert.True(slow.transform.position.x > 4f, "a slow but steady chase goes on");
        }

        [Fact]
        public void J13_BossFacesCastsMeleesAndItsDeathWins()
        {
            var s = new Session();
            // Wave1 is changed before Play, so the first wave after its 5 s rest uses the boss
            // spawner, with level at most 3 and wave value fixed at 3, and brings a single boss
            // facing down.
            var first = s.Host.Asset<WaveDefSO>("Wave1");
            first.useBossSpawner = true;
            first.maxEnemyLevel = 3;
            first.minWaveValue = first.maxWaveValueEnd = 3;
            s.Play().Do("wait 5.2");

            var boss = Session.All<Enemy>().Single();
            Assert.True(boss.IsBoss);
            Assert.Contains("Boss(Clone)/Body (0.00, 6.", s.World);
            Assert.Contains("boss_down", s.World);

            // With the player at (6, 6.5), to the right of the boss near y 6, the boss sprite
            // turns to boss_right, and within a second its cast reaches the player.
            Session.Place(Session.Player, 6f, 6.5f);
            s.Do("wait 0.1");
            Assert.Contains("boss_right", s.World);

            s.Do("wait 1");
            Assert.True(Session.Player.Hp < 100f, "the strike hits the player");

            // Placed right next to the player, the boss must melee within 1.5 s; its death then
            // sets the end title.
            Session.Place(boss, 6f, 5.8f);
            float hp = Session.Player.Hp;
            s.Do("wait 1.5");
            Assert.True(Session.Player.Hp < hp, "the boss melees when close");

            boss.TakeDamage(1000f);
            s.Do("wait 0.1");
            Assert.Equal("Босс повержен!", s.Text("titleLabel"));
        }

        [Fact]
        public void J14_AltarRestoresForPointsAndFills()
        {
            var s = new Session().Play();
            var altar = Session.Get<Altar>();
            // At 0% growth a press of e near the altar restores nothing, so all 7 points stay.
            Session.Player.AddPoints(7);
            Session.Place(Session.Player, 0f, -1.5f);
            s.Do("wait 0.1", "tap e");
            Assert.Equal("Очки: 7", s.Text("pointsLabel"));

            // 0.3 of damage brings growth to 30% and the altar_1 sprite; one restore takes off 10%
            // for 5 points, 30 to 20 and 7 to 2, and a second is refused with 2 of 5 points.
            altar.Damage01(0.3f);
            Assert.Contains("Altar (0.00, 0.00) altar_1", s.World);
            s.Do("tap e");
            Assert.Equal("Рост алтаря: 20%", s.Text("altarLabel"));
            Assert.Equal("Очки: 2", s.Text("pointsLabel"));
            Assert.Equal("Восстановление: 10% = 5 очков", s.Text("altarCostLabel"));

            s.Do("tap e");
            Assert.Equal("Не хватает очков на восстановление: 2/5", s.Text("statusLabel"));
            Assert.Equal("Рост алтаря: 20%", s.Text("altarLabel"));

            // Damage up to full growth ends the game with the altar title.
            altar.Damage01(1f);
            s.Do("wait 0.1");
            Assert.Equal("Алтарь заполнен", s.Text("titleLabel"));
        }

        /// <summary>
        /// After death the game over title shows and a held movement key no longer moves the player
        /// from x 0.
        /// </summary>
        [Fact]
        public void J15_DeathShowsGameOverAndStopsInput()
        {
            var s = new Session().Play();
            Session.Player.TakeDamage(1000f);
            s.Do("wait 0.1");
            Assert.Equal("Вы умерли", s.Text("titleLabel"));

            s.Do("press d", "wait 0.5");
            Assert.Equal(0f, Session.Player.transform.position.x);
        }

        [Fact]
        public void J16_GameOverRestartsOrLeavesToTheMenu()
        {
            // Restart reloads gameplay with full health and no game over menu; the main menu
            // button goes back to the boot scene, where the bootstrapper and sound director must
            // each exist once and the start button is back.
            var s = new Session().Play();
            Session.Player.TakeDamage(1000f);
            Assert.Contains("scene: GamePlayScene", s.Do("wait 0.1", "click restartButton", "wait 0.1"));
            Assert.Equal("Здоровье: 100/100", s.Text("hpLabel"));
            Assert.False(s.Shows("GameOverMenu"));

            Session.Player.TakeDamage(1000f);
            Assert.Contains("scene: BootScene", s.Do("wait 0.1", "click mainMenuButton", "wait 0.1"));
            Assert.Single(Session.All<AppBootstrapper>());
            Assert.Single(Session.All<SoundDirector>());
            Assert.NotNull(s.Text("startButton"));
        }

        [Fact]
        public void J17_EscPausesAndFirstClosesAnOverlay()
        {
            // While paused the phase timer label must not change over 2 s; after resume it must.
            var s = new Session().Play();
            s.Do("tap esc");
            Assert.True(s.Shows("PauseMenu"));
            string time = s.Text("phaseTimeLabel");
            s.Do("wait 2");
            Assert.Equal(time, s.Text("phaseTimeLabel"));

            s.Do("click resumeButton", "wait 2");
            Assert.False(s.Shows("PauseMenu"));
            Assert.NotEqual(time, s.Text("phaseTimeLabel"));

            // Esc with the stats menu open closes only that menu and does not pause, so the time
            // scale stays 1.
            s.Do("tap tab", "tap esc");
            Assert.False(s.Shows("StatsMenu"));
            Assert.False(s.Shows("PauseMenu"));
            Assert.Equal(1f, Time.timeScale);

            // Disabling and re-enabling the pause menu object must leave it still answering
            // SetPaused.
            var pause = Session.Get<PauseMenuController>().gameObject;
            pause.SetActive(false);
            pause.SetActive(true);
            Session.Get<GameplayFlowController>().SetPaused(true);
            s.Do("wait 0.1");
            Assert.True(s.Shows("PauseMenu"));
        }

        [Fact]
        public void J18_SkillShopAtTheStatue()
        {
            var s = new Session().Play();
            // At (-6, 3) tab opens the skill shop instead of the stats menu and stops time; its
            // three cards differ and none can be bought with 0 points.
            Session.Place(Session.Player, -6f, 3f);
            s.Do("wait 0.1", "tap tab");
            Assert.True(s.Shows("SkillShopMenu"));
            Assert.Equal(0f, Time.timeScale);
            var titles = new[] { s.Text("card0Title"), s.Text("card1Title"), s.Text("card2Title") };
            Assert.Equal(3, titles.Distinct().Count());
            Assert.Contains("[card0Buy: Купить] (disabled)", s.Screen);

            // With 100 points a reroll costs 3, and buying card 1 then takes its shown price from
            // the remaining 97 and reports 1/5.
            Session.Player.AddPoints(100);
            s.Do("click closeButton", "tap tab", "click rerollButton");
            Assert.Equal("Реролл (-3)", s.Text("statusLabel"));

            string title = s.Text("card1Title");
            string cost = s.Text("card1Cost").Replace("Цена: ", "");
            s.Do("click card1Buy");
            Assert.Equal($"{title}: 1/5 (-{cost})", s.Text("statusLabel"));
            Assert.Equal($"Очки: {97 - int.Parse(cost)}", s.Text("pointsLabel"));

            s.Do("click closeButton");
            Assert.False(s.Shows("SkillShopMenu"));
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void J19_StatsShowCurrentBaseBonusAndPicks()
        {
            // A fresh player shows base values with no bonus; after offer 0 is bought through the
            // shop directly, the stats row of that offer's stat must count one pick, and the
            // switch maps each stat to that row's label name.
            var s = new Session().Play();
            s.Do("tap tab");
            Assert.Equal("100 ( 100 + 0 )", s.Text("hpMaxValue"));
            Assert.Equal("x1 ( +0% )", s.Text("dmgValue"));
            s.Do("click closeButton");

            var shop = Session.Get<PlayerSkillShop>();
            Session.Player.AddPoints(100);
            shop.RollAllIfNeeded();
            var bought = shop.GetOffer(0);
            shop.TryBuyOffer(0);
            s.Do("tap tab");
            string picks = bought.stat switch
            {
                StatId.HpMax => "hpMaxPicks", StatId.HpRegenPerSec => "hpRegenPicks", StatId.StaminaMax => "stamMaxPicks",
                StatId.StaminaRegenPerSec => "stamRegenPicks", StatId.MoveSpeed => "moveSpeedPicks",
                StatId.DamageMult => "dmgPicks", StatId.AttackSpeedMult => "atkSpdPicks",
                StatId.ReloadSpeedMult => "reloadPicks", StatId.AmmoMult => "ammoPicks", _ => "aoePicks"
            };
            Assert.Equal("x1", s.Text(picks));

            s.Do("click closeButton");
            // A second stats menu, created inactive and attached after the purchase, must show the
            // same pick count.
            var go = new GameObject("LateStats");
            go.SetActive(false);
            var doc = go.AddComponent<UnityEngine.UIElements.UIDocument>();
            doc.visualTreeAsset = Session.Get<StatsMenuController>().GetComponent<UnityEngine.UIElements.UIDocument>().visualTreeAsset;
            var late = go.AddComponent<StatsMenuController>();
            go.SetActive(true);
            late.Attach(Session.Player, shop);
            late.Show();
            s.Do("wait 0.1");
            Assert.Equal("x1", s.Text(picks));
        }

        [Fact]
        public void J20_HudShowsThePlayerAltarAndWave()
        {
            // After 10 damage and 4 points the HUD shows 90/100, full stamina, 0% altar, wave 1 of
            // 3, the full 5 s rest and the last damage taken.
            var s = new Session().Play();
            Session.Player.TakeDamage(10f);
            Session.Player.AddPoints(4);
            s.Do("wait 0.1");
            Assert.Equal("Здоровье: 90/100", s.Text("hpLabel"));
            Assert.Equal("Выносливость: 100/100", s.Text("staminaLabel"));
            Assert.Equal("Очки: 4", s.Text("pointsLabel"));
            Assert.Equal("Рост алтаря: 0%", s.Text("altarLabel"));
            Assert.Equal("Волна: 1/3", s.Text("waveLabel"));
            Assert.Equal("Время: 5s / 5s", s.Text("phaseTimeLabel"));
            Assert.Equal("Получен урон: 10", s.Text("statusLabel"));

            // Sprinting down for 0.45 s spends some stamina but not all, and the label shows it
            // rounded up to a whole number.
            s.Do("press shift", "press s", "wait 0.45", "release s", "release shift");
            Assert.InRange(Session.Player.Stam, 1f, 95f);
            Assert.Equal($"Выносливость: {Mathf.CeilToInt(Session.Player.Stam)}/100", s.Text("staminaLabel"));
        }

        [Fact]
        public void J21_WorldBarsFollowAndShowTheLastDamage()
        {
            var s = new Session().Play();
            // The player's bar is the first child of the last root child; half a second walking
            // right must move it 170 to 190 px across the screen.
            var bar = Session.Get<WorldBarsController>().GetComponent<UnityEngine.UIElements.UIDocument>()
                .rootVisualElement.Children.Last().Children[0];
            float left = bar.style.left;
            s.Do("press d", "wait 0.5", "release d");
            Assert.InRange(bar.style.left - left, 170f, 190f);

            // A 12.5 damage number shows over the player and is gone 2 s later.
            Session.Player.TakeDamage(12.5f);
            s.Do("wait 0.1");
            Assert.Contains(": -12.5", s.Screen);
            s.Do("wait 2");
            Assert.DoesNotContain(": -12.5", s.Screen);

            // This scene makes its enemy before the bars controller, which must still give that
            // enemy one bar under the last root child.
            Engine.RegisterScene("EnemyFirst", () =>
            {
                new GameObject("Imp").AddComponent<Enemy>();
                var bars = new GameObject("Bars");
                bars.AddComponent<UnityEngine.UIElements.UIDocument>();
                bars.AddComponent<WorldBarsController>();
            });
            UnityEngine.SceneManagement.SceneManager.LoadScene("EnemyFirst");
            s.Do("wait 0.1");
            Assert.Single(Session.Get<WorldBarsController>().GetComponent<UnityEngine.UIElements.UIDocument>()
                .rootVisualElement.Children.Last().Children);
        }

        [Fact]
        public void J22_MusicFollowsTheMoodAndSfxHoldBackRepeats()
        {
            var s = new Session();
            // Gameplay starts with the rest music at volume 0.8, looping.
            Assert.Contains("audio: music_rest vol 0.8 loop", s.Do("click startButton", "wait 0.1"));

            // Two altar hits in the same frame must print the altar_hit sound only once.
            Session.Get<Altar>().Damage01(0.1f);
            Session.Get<Altar>().Damage01(0.1f);
            Assert.Single(s.Lines, l => l.StartsWith("audio: altar_hit vol 1"));

            // Death switches to the game over music; the player's hit sound has a pitch within 0.9
            // to 1.1, a half 3D blend and linear falloff out to 25 units.
            Session.Player.TakeDamage(1000f);
            Assert.Contains("audio: music_gameover vol 0.8", s.Lines);
            var hit = Session.Player.transform.Find("Sfx Hit").GetComponent<AudioSource>();
            Assert.InRange(hit.pitch, 0.9f, 1.1f);
            Assert.Equal(0.5f, hit.spatialBlend);
            Assert.Equal(25f, hit.maxDistance);
            Assert.Equal(AudioRolloffMode.Linear, hit.rolloffMode);
        }

        /// <summary>
        /// Spawns through the spawner named EnemySpawner with both level bounds set to the given
        /// level, takes the last listed enemy as the new one and moves it to (x, y).
        /// </summary>
        static Enemy Spawn(int level, float x, float y)
        {
            var spawner = Session.All<EnemySpawner>().First(sp => sp.name == "EnemySpawner");
            Assert.True(spawner.TrySpawnBest(level, level, out _));
            var enemy = Session.All<Enemy>().Last();
            Session.Place(enemy, x, y);
            return enemy;
        }
    }
}
