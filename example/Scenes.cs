// The host example's scenes and prefabs: what Unity's scene and prefab files would hold, built in
// code on the engine stand-in, with the fields a scene sets filled in as the inspector would.
using System.Reflection;
using Jam;
using UnityEngine;
using UnityEngine.UIElements;

namespace Example
{
    public sealed partial class Host
    {
        /// <summary>
        /// These are built once by BuildPrefabs in the constructor, before any scene loads, and
        /// handed to spawners and strikes in the gameplay scene.
        /// </summary>
        Enemy _enemyPrefab, _bossPrefab;
        ActiveStrikeInstance _strikePrefab;

        /// <summary>
        /// SetParent with false keeps local values, and localPosition is set after it, so x and y
        /// are relative to the parent, or world coordinates at the root.
        /// </summary>
        static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(x, y, 0f);
            return go;
        }

        /// <summary>Adds a component and sets its serialized fields, given as name, value pairs.</summary>
        static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            // Fields come in pairs, with i stepping 0, 2, 4. Add<CircleCollider2D>(go, "radius",
            // 0.4f, "isTrigger", false) sets two fields, and the value must already have the
            // field's type.
            var c = go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                var f = typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                f.SetValue(c, fields[i + 1]);
            }
            return c;
        }

        SpriteRenderer Body(GameObject go, string sprite) => Add<SpriteRenderer>(go, "sprite", Art(sprite));

        static CircleCollider2D Circle(GameObject go, float radius, bool trigger = false)
            => Add<CircleCollider2D>(go, "radius", radius, "isTrigger", trigger);

        /// <summary>
        /// The sorting order decides which menu Find searches first and Screen prints last: Hud 0,
        /// then PauseMenu 10 up to StatsMenu 13.
        /// </summary>
        void Document(GameObject go, string view, float sortingOrder)
            => Add<UIDocument>(go, "visualTreeAsset", _views[view], "sortingOrder", sortingOrder);

        /// <summary>A menu object: its document and its controller.</summary>
        void Menu<T>(string name, string view, float sortingOrder) where T : MonoBehaviour
        {
            var go = Obj(name);
            Document(go, view, sortingOrder);
            Add<T>(go);
        }

        /// <summary>
        /// The strike prefab is built first because the boss's EnemyActiveStrike takes
        /// _strikePrefab. Its hierarchy is Strike/Rig/Sphere.
        /// </summary>
        void BuildPrefabs()
        {
            var strike = Obj("Strike");
            Engine.MakePrefab(strike);
            var rig = Obj("Rig", strike.transform);
            var sphere = Obj("Sphere", rig.transform);
            Body(sphere, "strike");
            Add<SpinZ>(sphere);
            // The rig on Rig drives the Sphere's renderer. ActiveStrikeInstance on the root gets
            // that rig and a hitbox added to the root itself.
            var strikeRig = Add<MatchWeaponRig>(rig, "sphere", sphere.GetComponent<SpriteRenderer>());
            _strikePrefab = Add<ActiveStrikeInstance>(strike, "rig", strikeRig, "hitbox", Add<DamageCircleHitbox>(strike));

            // Enemy and boss share one builder. The boss differs in collider radius (0.6 against
            // 0.35), its melee definition, and the strike, facing and brain parts.
            _enemyPrefab = BuildEnemy("Enemy", "EnemyMelee", false);
            _bossPrefab = BuildEnemy("Boss", "BossMelee", true);
        }

        Enemy BuildEnemy(string name, string melee, bool boss)
        {
            var root = Obj(name);
            Engine.MakePrefab(root);
            Add<Rigidbody2D>(root);
            Circle(root, boss ? 0.6f : 0.35f);
            var enemy = Add<Enemy>(root, "isBoss", boss);
            Add<NavAgent2D>(root);
            var bodyGo = Obj("Body", root.transform);
            var body = Body(bodyGo, boss ? "boss_down" : "enemy");
            Add<VisualBob>(bodyGo);
            var weapon = Obj("Weapon", root.transform);
            // The weapon child carries the rig, the hitbox and the melee weapon together; the
            // melee definition is named by the caller.
            Add<EnemyWeaponRig>(weapon);
            Add<DamageCircleHitbox>(weapon);
            var meleeWeapon = Add<EnemyMeleeWeapon>(weapon, "def", _assets[melee]);
            Add<EnemyChaseToAltar>(root);
            if (boss)
            {
                // BossBrain is given the enemy, melee weapon, strike and facing components, so all
                // of them are added before it.
                var strike = Add<EnemyActiveStrike>(root, "def", _assets["BossStrike"], "prefab", _strikePrefab);
                var facing = Add<BossFacingSprite>(root, "sr", body, "up", Art("boss_up"), "down", Art("boss_down"),
                    "left", Art("boss_left"), "right", Art("boss_right"));
                Add<BossBrain>(root, "enemy", enemy, "melee", meleeWeapon, "strike", strike, "facing", facing);
            }
            return enemy;
        }

        void BuildBootScene()
        {
            Add<AppBootstrapper>(Obj("AppBootstrapper"));
            // The sound director takes both banks by asset key from the loaded data.
            Add<SoundDirector>(Obj("SoundDirector"), "musicBank", _assets["MusicBank"], "sfxBank", _assets["SfxBank"]);
            MainCamera();
            Menu<MainMenuController>("MainMenu", "MainMenu", 0f);
        }

        static void MainCamera()
        {
            var cam = Obj("Main Camera");
            // The tag lets Camera.main, which PointAt uses, find this camera. A z of -10 puts it
            // in front of the z = 0 plane where Obj places everything.
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0f, 0f, -10f);
            Add<Camera>(cam, "orthographicSize", 6f);
        }

        void BuildGamePlayScene()
        {
            Add<GameManager>(Obj("GameManager"));
            MainCamera();

            // One Hud object carries the document and three controllers that share it.
            var hud = Obj("Hud");
            Document(hud, "Hud", 0f);
            Add<HudController>(hud);
            Add<AmmoHudController>(hud);
            Add<WorldBarsController>(hud);

            var altarGo = Obj("Altar");
            // The altar starts on altar_0 and holds four stage sprites. Its consume trigger
            // (radius 0.6) sits inside its interact zone (radius 1.8), both centred on the altar
            // at the origin.
            var altar = Add<Altar>(altarGo, "sr", Body(altarGo, "altar_0"),
                "sprites", new[] { Art("altar_0"), Art("altar_1"), Art("altar_2"), Art("altar_3") });
            var consume = Obj("Consume", altarGo.transform);
            Circle(consume, 0.6f, true);
            Add<AltarConsumeTrigger>(consume);
            var zone = Obj("InteractZone", altarGo.transform);
            Circle(zone, 1.8f, true);
            Add<AltarInteractZone>(zone);

            // The player starts at (0, -3), three units below the altar.
            var playerGo = Obj("Player", null, 0f, -3f);
            Add<Rigidbody2D>(playerGo);
            Circle(playerGo, 0.4f);
            var player = Add<Player>(playerGo);
            Add<PlayerSkillShop>(playerGo, "catalog", _assets["SkillCatalog"]);
            Add<PlayerActiveStrike>(playerGo, "def", _assets["PlayerStrike"], "prefab", _strikePrefab);
            Body(Obj("Body", playerGo.transform), "player");
            Add<SpriteGhostTrail>(playerGo);
            // The player weapon mirrors the strike rig: the hitbox sits on Weapon, the rig drives
            // the "burn" sphere, and PlayerMatchWeapon gets the rig.
            var weapon = Obj("Weapon", playerGo.transform);
            var sphere = Obj("Sphere", weapon.transform);
            Body(sphere, "burn");
            Add<DamageCircleHitbox>(weapon);
            var rig = Add<MatchWeaponRig>(weapon, "sphere", sphere.GetComponent<SpriteRenderer>());
            Add<PlayerMatchWeapon>(weapon, "def", _assets["PlayerMatch"], "rig", rig);

            var statue = Obj("AngelStatue", null, -6f, 3f);
            Add<AngelStatue>(statue);
            Body(statue, "statue");
            var statueZone = Obj("Zone", statue.transform);
            Circle(statueZone, 1.5f, true);
            Add<AngelStatueInteractZone>(statueZone);

            var slow = Obj("SlowZone", null, 5f, -3f);
            // A 3 by 2 box centred at (5, -3).
            Add<BoxCollider2D>(slow, "size", new Vector2(3f, 2f));
            Add<SlowZone>(slow);

            var normalDefs = new[] { (EnemyDefSO)_assets["Imp"], (EnemyDefSO)_assets["Brute"] };
            // Four spawners at the corners (±10, ±5) share the enemy prefab and the Imp and Brute
            // definitions. The boss spawner at (0, 6.5) offers only Boss.
            foreach (var (x, y) in new[] { (-10f, 5f), (10f, 5f), (-10f, -5f), (10f, -5f) })
                Add<EnemySpawner>(Obj("EnemySpawner", null, x, y), "enemyPrefab", _enemyPrefab, "defs", normalDefs);
            var bossSpawner = Add<EnemySpawner>(Obj("BossSpawner", null, 0f, 6.5f), "enemyPrefab", _bossPrefab,
                "defs", new[] { (EnemyDefSO)_assets["Boss"] });

            // The wave director gets the boss spawner and three waves in play order.
            Add<WaveDirector>(Obj("Waves"), "bossSpawner", bossSpawner,
                "waves", new[] { (WaveDefSO)_assets["Wave1"], (WaveDefSO)_assets["Wave2"], (WaveDefSO)_assets["BossWave"] });

            // The menus sort above the Hud at 0, with the stats menu on top at 13.
            Menu<PauseMenuController>("PauseMenu", "PauseMenu", 10f);
            Menu<GameOverMenuController>("GameOverMenu", "GameOver", 11f);
            Menu<SkillShopMenuController>("SkillShopMenu", "SkillShop", 12f);
            Menu<StatsMenuController>("StatsMenu", "Stats", 13f);

            // Flow is added last and gets the player and altar directly.
            Add<GameplayFlowController>(Obj("Flow"), "player", player, "altar", altar);
        }
    }
}
