/*
 * Tests the game rules one rule group per fact: stat mods, stamina and regen, the skill shop, the
 * wave director, the altar, the damage hitbox, player damage, the weapon magazine and the audio
 * banks. Each game-level test starts a fresh Session, plays from the main menu and advances time
 * with "wait" commands. Private fields are read and written through Session.Field and
 * Session.SetField. Tests must run one at a time because they share one static world.
 */
using System.Linq;
using Jam;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The rules the jobs rest on, related cases grouped.</summary>
    public sealed class RuleTests
    {
        /// <summary>
        /// Applying the same mods twice gives the same result, so mods are added to the base and
        /// not to the current value. Hp goes from 50 of 100 to 75 of 150 because its fill ratio of
        /// 0.5 is kept.
        /// </summary>
        [Fact]
        public void PlayerStats_ModsApplyToTheBaseAndKeepTheFillRatio()
        {
            var st = new PlayerStats();
            st.ResetRuntime();
            st.hp = 50f;
            var mods = new StatMods();
            mods.Add[(int)StatId.HpMax] = 50f;
            mods.MultAdd[(int)StatId.DamageMult] = 0.25f;

            st.ApplyMods(mods);
            st.ApplyMods(mods);
            Assert.Equal(150f, st.hpMax);
            Assert.Equal(75f, st.hp);
            Assert.Equal(1.25f, st.damageMult);
            // The base stays at 100 after both applications.
            Assert.Equal(100f, st.GetBase(StatId.HpMax));
        }

        /// <summary>
        /// Stamina thresholds: 5 is too little to start a sprint but enough to keep one; 0.5 is too
        /// little to keep one.
        /// </summary>
        [Fact]
        public void PlayerStats_SprintThresholdsDrainAndRegenDelay()
        {
            var st = new PlayerStats();
            st.ResetRuntime();
            st.stamina = 5f;
            Assert.False(st.CanStartSprint());
            Assert.True(st.CanKeepSprint());
            st.stamina = 0.5f;
            Assert.False(st.CanKeepSprint());

            st.stamina = 100f;
            // One second of sprinting drains 35 stamina.
            st.Tick(1f, sprinting: true, dashing: false);
            Assert.Equal(65f, st.stamina);
            // A dashing tick leaves stamina at 65, with neither drain nor regen.
            st.Tick(1f, sprinting: false, dashing: true);
            Assert.Equal(65f, st.stamina);

            st.hp = 50f;
            // After damage, hp is unchanged for the first second and is 1.5 higher half a second
            // later.
            st.NotifyDamage();
            st.Tick(1f, false, false);
            Assert.Equal(50f, st.hp);
            st.Tick(0.5f, false, false);
            Assert.Equal(51.5f, st.hp, 3);
        }

        /// <summary>
        /// Reflection returns the shop's own array, so writing into it changes the live offers.
        /// </summary>
        static SkillDefSO[] Offers(PlayerSkillShop shop) => (SkillDefSO[])Session.Field(shop, "_offer");

        /// <summary>
        /// Vitality costs 6 and a reroll costs 3 before any purchase.
        /// </summary>
        [Fact]
        public void SkillShop_PurchasesApplyAddAndMultSkillsAndInflateCosts()
        {
            var s = new Session().Play();
            var shop = Session.Get<PlayerSkillShop>();
            var catalog = s.Host.Asset<SkillCatalogSO>("SkillCatalog");
            Session.Player.AddPoints(100);
            // Both offer slots are forced so the costs and effects below are known.
            Offers(shop)[0] = catalog.Get(SkillId.Vitality);
            Offers(shop)[1] = catalog.Get(SkillId.Power);
            Assert.Equal(6, shop.BuyCost(Offers(shop)[0]));
            Assert.Equal(3, shop.RerollCost());

            Assert.True(shop.TryBuyOffer(0));
            // Vitality raises HpMax from 100 to 120.
            Assert.Equal(120f, Session.Player.HpMax);
            // 10% of the 6 spent, rounded up, on top of the base cost 8.
            Assert.Equal(9, shop.BuyCost(Offers(shop)[1]));
            // The reroll price also grows after a purchase, from 3 to 4.
            Assert.Equal(4, shop.RerollCost());

            Assert.True(shop.TryBuyOffer(1));
            // Power raises damageMult to 1.2.
            Assert.Equal(1.2f, Session.Player.Stats.damageMult, 3);
            Assert.Equal(100 - 6 - 9, Session.Player.Points);
            Assert.Equal(2, Session.Player.UpgradesCount);
        }

        /// <summary>
        /// Every skill except three is set to its max rank. Each of ten rolls must then offer
        /// exactly those three ids, with none repeated and none maxed.
        /// </summary>
        [Fact]
        public void SkillShop_OffersAreDistinctAndSkipMaxedSkills()
        {
            var s = new Session().Play();
            var shop = Session.Get<PlayerSkillShop>();
            var ranks = (SkillRanks)Session.Field(shop, "ranks");
            var open = new[] { SkillId.Vitality, SkillId.Power, SkillId.Haste };
            foreach (var def in s.Host.Asset<SkillCatalogSO>("SkillCatalog").allSkills)
                if (!open.Contains(def.id)) ranks.Set(def.id, def.maxRank);

            for (int i = 0; i < 10; i++)
            {
                shop.RollAll();
                Assert.Equal(open.OrderBy(x => x), Offers(shop).Select(d => d.id).OrderBy(x => x));
            }

            Session.Player.AddPoints(100);
            var first = Offers(shop)[0];
            // Maxing a skill after it was offered makes the purchase fail with a status message
            // and clears that offer slot.
            ranks.Set(first.id, first.maxRank);
            Assert.False(shop.TryBuyOffer(0));
            Assert.Equal("Навык уже максимальный", Session.Player.StatusLine);
            Assert.Null(shop.GetOffer(0));
        }

        /// <summary>
        /// With zero points, buying fails with the cost in the status line and leaves the rank at
        /// 0.
        /// </summary>
        [Fact]
        public void SkillShop_RefusesPurchaseAndRerollWithoutPoints()
        {
            new Session().Play();
            var shop = Session.Get<PlayerSkillShop>();
            shop.RollAll();
            var offered = Offers(shop).ToArray();
            int cost = shop.BuyCost(offered[0]);

            Assert.False(shop.TryBuyOffer(0));
            Assert.Equal($"Не хватает очков: 0/{cost}", Session.Player.StatusLine);
            Assert.Equal(0, shop.GetRank(offered[0].id));

            // A failed reroll keeps the same offers in the same order.
            Assert.False(shop.TryReroll());
            Assert.Equal("Не хватает очков на реролл: 0/3", Session.Player.StatusLine);
            Assert.Equal(offered, Offers(shop));
        }

        /// <summary>
        /// After 8 seconds only two enemies are alive, one each from the first two spawners.
        /// </summary>
        [Fact]
        public void Waves_BudgetCapsTheLiveCostAndSpawnersTakeTurns()
        {
            var s = new Session().Play();
            Session.Place(Session.Player, 0f, -40f);
            s.Do("wait 8");

            var spawners = Session.All<EnemySpawner>();
            Assert.Equal(2, Session.All<Enemy>().Length);
            Assert.Equal(new[] { 1, 1, 0, 0, 0 }, spawners.Select(sp => sp.ActiveCost));

            // Killing one enemy frees budget. The next spawn comes from the third spawner, not the
            // first, so spawners take turns.
            Session.All<Enemy>()[0].TakeDamage(100f);
            s.Do("wait 1");
            Assert.Equal(2, Session.All<Enemy>().Length);
            Assert.Equal(1, spawners[2].ActiveCost);
        }

        /// <summary>
        /// All three waves are shortened to 0.5 s rest and 1 s combat, so one wave takes 1.5 s.
        /// Wave1 is marked as a boss wave.
        /// </summary>
        [Fact]
        public void Waves_BossWaveWithoutABossSpawnerSpawnsNothingAndTheListLoops()
        {
            var s = new Session();
            foreach (var name in new[] { "Wave1", "Wave2", "BossWave" })
            {
                var w = s.Host.Asset<WaveDefSO>(name);
                w.restDuration = 0.5f;
                w.waveDuration = 1f;
            }
            s.Host.Asset<WaveDefSO>("Wave1").useBossSpawner = true;
            s.Play();
            Session.Place(Session.Player, 0f, -40f);
            // The boss spawner is cleared after Play so the boss wave has no spawner to use.
            Session.SetField(Session.Get<WaveDirector>(), "bossSpawner", null);

            // At 1.2 s the first wave is in combat, yet no enemy exists.
            s.Do("wait 1.2");
            Assert.Equal("Фаза: Бой", s.Text("phaseLabel"));
            Assert.Empty(Session.All<Enemy>());

            // At 4.5 s all three waves have run, 3 × 1.5 s, so the director is back in the rest
            // phase of wave 1 of 3.
            s.Do("wait 3.3");
            Assert.Equal("Волна: 1/3", s.Text("waveLabel"));
            Assert.Equal("Фаза: Подготовка", s.Text("phaseLabel"));
        }

        /// <summary>
        /// Outside combat the altar stays full.
        /// </summary>
        [Fact]
        public void Altar_DecaysInCombatNotifiesInStepsDepletesOnceAndStaysEmpty()
        {
            var s = new Session().Play();
            var altar = Session.Get<Altar>();
            int changes = 0, depleted = 0;
            altar.OnValueChanged += _ => changes++;
            altar.OnDepleted += () => depleted++;

            s.Do("wait 1");
            Assert.Equal(1f, altar.Value01);

            altar.SetPhase(WavePhase.Combat);
            s.Do("wait 1");
            // In combat the value decays, but OnValueChanged fires only once by 2.2 s, not on
            // every frame.
            Assert.True(altar.Value01 < 1f);
            Assert.Equal(0, changes);
            s.Do("wait 1.2");
            Assert.Equal(1, changes);

            // Damage past zero depletes once. More damage and a later heal neither fire OnDepleted
            // again nor lift the value above 0.
            altar.Damage01(2f);
            altar.Damage01(0.5f);
            s.Do("wait 0.1");
            Assert.Equal(1, depleted);
            altar.Heal01(0.5f);
            Assert.Equal(0f, altar.Value01);
        }

        [Fact]
        public void Hitbox_SkipsTheOwnerHitsEachEnemyOncePerPulseAndCapsAtTheBuffer()
        {
            new Session().Play();
            var spawner = Session.Get<EnemySpawner>();
            // Ten enemies are stacked at one point, more than the 8-slot buffer holds.
            for (int i = 0; i < 10; i++) spawner.TrySpawnBest(1, 1, out _);
            var enemies = Session.All<Enemy>();
            foreach (var e in enemies) Session.Place(e, 3f, 3f);

            var go = new GameObject("Hitbox");
            go.SetActive(false);
            var hitbox = go.AddComponent<DamageCircleHitbox>();
            // The buffer size is set while the object is inactive, so it is in place before the
            // component is activated.
            Session.SetField(hitbox, "bufferSize", 8);
            go.SetActive(true);

            // Enemies start at 12 hp. The owner's root is skipped, and the other 7 buffer slots
            // each take 1 damage.
            hitbox.Pulse(new Vector2(3f, 3f), 1f, 1f, ~0, enemies[0].transform.root);
            Assert.Equal(12f, enemies[0].Hp);
            Assert.Equal(7, enemies.Count(e => e.Hp == 11f));

            // With no owner, the first enemy is hit too, and the 7 enemies at 10 hp show the same
            // buffer cap.
            hitbox.Pulse(new Vector2(3f, 3f), 1f, 1f, ~0, null);
            Assert.Equal(11f, enemies[0].Hp);
            Assert.Equal(7, enemies.Count(e => e.Hp == 10f));

            var twoBodies = enemies[0];
            Session.Place(twoBodies, 6f, 3f);
            var second = new GameObject("Second");
            second.transform.SetParent(twoBodies.transform, false);
            second.AddComponent<CircleCollider2D>();
            // Enemy 0 now has two colliders in the circle but loses only 1 hp, so a pulse hits
            // each enemy once.
            hitbox.Pulse(new Vector2(6f, 3f), 1f, 1f, ~0, null, 0.5f, 1f);
            Assert.Equal(10f, twoBodies.Hp);
        }

        [Fact]
        public void PlayerDamage_IFramesKnockbackAndASingleDeath()
        {
            var s = new Session().Play();
            var p = Session.Player;
            int died = 0;
            p.OnDied += () => died++;

            // The second hit lands during the invulnerability window and is ignored, leaving 90
            // hp.
            p.TakeDamage(10f, new Vector2(0f, -4f));
            p.TakeDamage(10f);
            Assert.Equal(90f, p.Hp);
            s.Do("wait 0.1");
            // After 0.1 s the knockback has moved the player above y -2.8.
            Assert.True(p.transform.position.y > -2.8f);

            s.Do("wait 1");
            // After a second the window has ended, so this hit lands.
            p.TakeDamage(10f);
            Assert.Equal(80f, p.Hp);

            s.Do("wait 1");
            p.TakeDamage(500f);
            s.Do("wait 1");
            p.TakeDamage(500f);
            // A second lethal hit does not raise OnDied again.
            Assert.Equal(1, died);
        }

        [Fact]
        public void Weapon_DamageFallsOffOverTheMagazineAndReloadRefillsIt()
        {
            var s = new Session().Play();
            var spawner = Session.Get<EnemySpawner>();
            spawner.TrySpawnBest(1, 1, out _);
            var enemy = Session.All<Enemy>().Single();
            // A 1000 hp definition keeps the enemy alive, and disabling the chase keeps it in
            // place for the shots.
            var tough = ScriptableObject.CreateInstance<EnemyDefSO>();
            tough.maxHp = 1000f;
            enemy.ApplyDef(tough);
            enemy.GetComponent<EnemyChaseToAltar>().enabled = false;
            Session.Place(enemy, 2.5f, -3f);

            s.Do("mouse 2.5 -3", "tap lmb");
            // The first shot deals close to 2 damage.
            Assert.InRange(enemy.LastDamage, 1.99f, 2f);

            s.Do("wait 2.4");
            // By the end of the magazine, damage has fallen to 0.4.
            Assert.Equal(0.4f, enemy.LastDamage, 3);

            // The reload that follows reads ammoMult, which gives 21 rounds.
            Session.Player.Stats.ammoMult = 1.05f;
            s.Do("wait 1.5");
            Assert.Equal(21, Session.Get<PlayerMatchWeapon>().AmmoCurrent);

            s.Host.Asset<MatchWeaponDefSO>("PlayerMatch").reloadTime = 0f;
            // With an instant reload, the magazine is back at 21 after another tap and wait.
            s.Do("tap lmb", "wait 2.7");
            Assert.Equal(21, Session.Get<PlayerMatchWeapon>().AmmoCurrent);
        }

        [Fact]
        public void Banks_PickClipsByTagAndId()
        {
            AudioClip a = new AudioClip { name = "a" }, b = new AudioClip { name = "b" };
            var music = (MusicBank)Engine.LoadAsset(typeof(MusicBank), so => ((MusicBank)so).entries = new[]
            {
                new MusicBank.Entry { tag = MusicTag.Rest, clips = new[] { a } },
                new MusicBank.Entry { tag = MusicTag.Rest, clips = new[] { b, a } },
                new MusicBank.Entry { tag = MusicTag.Combat, clips = new AudioClip[] { null } },
            });
            // Of the two Rest entries, the expected pick is b from the second one.
            Assert.True(music.TryPick(MusicTag.Rest, out var clip));
            Assert.Same(b, clip);
            // A tag whose clips are all null fails, and so does a tag with no entry.
            Assert.False(music.TryPick(MusicTag.Combat, out _));
            Assert.False(music.TryPick(MusicTag.GameOver, out _));

            var sfx = ScriptableObject.CreateInstance<SfxBank>();
            sfx.entries = new[]
            {
                new SfxBank.Entry { id = SfxId.Hit, clips = new[] { a }, volume01 = 0.5f },
                new SfxBank.Entry { id = SfxId.Hit, clips = new[] { b }, volume01 = 1f },
            };
            // With duplicate ids, the first entry wins, with volume 0.5.
            Assert.True(sfx.TryGet(SfxId.Hit, out var e));
            Assert.Equal(0.5f, e.volume01);
            Assert.False(sfx.TryGet(SfxId.Skill, out e));
            // On a miss, the out entry is default, so its clips array is null.
            Assert.Null(e.clips);
            Assert.Null(SfxBank.PickClip(new AudioClip[0]));
        }
    }
}
