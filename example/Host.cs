// The host example: it does the host's part on the engine stand-in. It loads the views and data,
// registers and loads the scenes, runs frames, feeds keyboard and mouse from typed commands and
// prints the shown documents and sprites as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace Example
{
    public sealed partial class Host
    {
        /// <summary>
        /// Every simulated frame advances time by this fixed step. Wait turns seconds into a frame
        /// count with it, so 0.5 s is RoundToInt(0.5 * 60) = 30 frames.
        /// </summary>
        const float FrameTime = 1f / 60f;

        /// <summary>
        /// Files load in this order. Value resolves a ScriptableObject field by looking its name up
        /// in _assets, so a file whose assets name other assets must come after the file that
        /// defines them.
        /// </summary>
        static readonly string[] DataFiles =
        {
            "SkillDefSO", "SkillCatalogSO", "WaveDefSO", "EnemyDefSO", "MatchWeaponDefSO",
            "ActiveStrikeDefSO", "EnemyMeleeWeaponDefSO", "MusicBank", "SfxBank"
        };

        /// <summary>
        /// Maps the words typed after press, release and tap to keyboard control names. Any word
        /// missing here, other than lmb and rmb, is reported as an unknown key.
        /// </summary>
        static readonly Dictionary<string, string> Keys = new Dictionary<string, string>
        {
            ["w"] = "w", ["a"] = "a", ["s"] = "s", ["d"] = "d", ["up"] = "upArrow", ["down"] = "downArrow",
            ["left"] = "leftArrow", ["right"] = "rightArrow", ["shift"] = "leftShift", ["space"] = "space",
            ["e"] = "e", ["tab"] = "tab", ["esc"] = "escape"
        };

        /// <summary>
        /// Holds every data asset under its JSON key. It is filled by LoadData and read by Asset,
        /// Value and the scene builders; a later asset with the same key replaces the earlier
        /// entry.
        /// </summary>
        readonly Dictionary<string, ScriptableObject> _assets = new Dictionary<string, ScriptableObject>();
        /// <summary>
        /// These caches back Art and Clip, so all requests for one name share one object.
        /// </summary>
        readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
        readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
        /// <summary>
        /// Views are keyed by uxml file name without extension, so "MainMenu.uxml" becomes the view
        /// "MainMenu" that Document looks up.
        /// </summary>
        readonly Dictionary<string, VisualTreeAsset> _views = new Dictionary<string, VisualTreeAsset>();

        public Host(Action<string> output = null)
        {
            // The engine is reset before any asset or object is made, so nothing created below is
            // cleared by it.
            Engine.Reset();
            // A null output falls back to console lines. Every message below, including the
            // scene-loaded notice, goes through Engine.Output.
            Engine.Output = output ?? Console.WriteLine;
            string dir = AppContext.BaseDirectory;
            // Files are read from a Data folder beside the running program. A missing file throws
            // from File.ReadAllText and stops construction.
            foreach (var file in DataFiles) LoadData(Path.Combine(dir, "Data", file + ".json"));
            foreach (var file in Directory.GetFiles(Path.Combine(dir, "UI"), "*.uxml"))
                _views[Path.GetFileNameWithoutExtension(file)] = VisualTreeAsset.LoadFromFile(file);

            // Prefabs come after the data because BuildEnemy reads the melee and strike
            // definitions from _assets.
            BuildPrefabs();
            Engine.RegisterScene("BootScene", BuildBootScene);
            Engine.RegisterScene("GamePlayScene", BuildGamePlayScene);
            // The handler is subscribed before the first load, so the boot scene's own load is
            // printed too.
            SceneManager.sceneLoaded += (scene, _) => Engine.Output("scene: " + scene.name);
            SceneManager.LoadScene("BootScene");
            // Two frames run before the constructor returns, so the first command meets a boot
            // scene that has already been updated.
            Engine.Frame(FrameTime);
            Engine.Frame(FrameTime);
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException, and an asset of another type throws
        /// InvalidCastException.
        /// </summary>
        public T Asset<T>(string name) where T : ScriptableObject => (T)_assets[name];

        /// <summary>Runs one command line; false once the session should end.</summary>
        public bool Run(string line)
        {
            // Splits on spaces only, so "mouse 2 3" gives mouse, 2, 3. Blank lines and lines
            // starting with # are skipped, which lets command scripts carry notes.
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            string arg = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "press": Hold(arg, true); break;
                case "release": Hold(arg, false); break;
                // Holds the key for exactly one frame, then releases it for one more, so the game
                // sees both a press frame and a release frame; two frames pass in all.
                case "tap":
                    Hold(arg, true);
                    Engine.Frame(FrameTime);
                    Hold(arg, false);
                    Engine.Frame(FrameTime);
                    break;
                // Takes world coordinates, not pixels. A missing number reads as 0, and a word
                // that is not a number throws FormatException from float.Parse.
                case "mouse": PointAt(Num(words, 1), Num(words, 2)); break;
                case "wait": Wait(Num(words, 1)); break;
                case "click": Click(arg); break;
                case "slide":
                    // Sets the value directly: "slide Music 0.5" sets the shown slider named Music
                    // to 0.5. The element name is the second word and the value is the third.
                    if (Find(arg) is Slider slider) slider.value = Num(words, 2);
                    else Engine.Output("no shown element " + arg);
                    break;
                case "screen": Engine.Output(Screen()); break;
                case "world": Engine.Output(World()); break;
                case "quit": return false;
                default: Engine.Output("unknown command: " + line); break;
            }
            // Also returns false when game code asked to quit during this command, which ends the
            // caller's loop.
            return !Engine.QuitRequested;
        }

        /// <summary>
        /// Parses with the invariant culture, so "0.5" reads the same under any locale.
        /// </summary>
        static float Num(string[] words, int i)
            => words.Length > i ? float.Parse(words[i], CultureInfo.InvariantCulture) : 0f;

        public void Wait(float seconds)
        {
            // Rounds to whole frames: 0.01 s is 0.6 frames and runs 1, while 0.005 s is 0.3 and
            // runs none. A negative time runs none as well.
            int frames = Mathf.RoundToInt(seconds / FrameTime);
            for (int i = 0; i < frames && !Engine.QuitRequested; i++) Engine.Frame(FrameTime);
        }

        void Hold(string key, bool held)
        {
            // lmb and rmb go to the mouse buttons; every other name must be in Keys.
            if (key == "lmb" || key == "rmb") Mouse.current.SetHeld(key == "lmb" ? "leftButton" : "rightButton", held);
            else if (Keys.TryGetValue(key, out var control)) Keyboard.current.SetHeld(control, held);
            else Engine.Output("unknown key: " + key);
        }

        void PointAt(float x, float y)
        {
            // With no main camera the command does nothing. Otherwise the world point is projected
            // to screen space, so the game reads the cursor as resting over it.
            var cam = Camera.main;
            if (cam) Mouse.current.position.SetValue(cam.WorldToScreenPoint(new Vector3(x, y, 0f)));
        }

        void Click(string name)
        {
            // Buttons get a click. Any other shown element gets a bare PointerDownEvent instead.
            var e = Find(name);
            if (e == null) Engine.Output("no shown element " + name);
            else if (e is Button b) b.Click();
            else e.SendEvent(new PointerDownEvent());
        }

        /// <summary>The shown documents, top-most last.</summary>
        static List<UIDocument> Shown()
        {
            // Inactive or disabled documents, and those with a hidden root, are dropped. Sorting
            // ascending puts PauseMenu (10) before SkillShopMenu (12). List.Sort is not stable, so
            // documents with equal orders may come in either order.
            var docs = new List<UIDocument>(UnityEngine.Object.FindObjectsByType<UIDocument>(FindObjectsSortMode.None));
            docs.RemoveAll(d => !d.isActiveAndEnabled || !d.rootVisualElement.Shown);
            docs.Sort((a, b) => a.sortingOrder.CompareTo(b.sortingOrder));
            return docs;
        }

        static VisualElement Find(string name)
        {
            var docs = Shown();
            // Searches from the top-most document down, so a name found in two documents resolves
            // to the one drawn on top.
            for (int i = docs.Count - 1; i >= 0; i--)
            {
                var found = FindShown(docs[i].rootVisualElement, name);
                if (found != null) return found;
            }
            return null;
        }

        static VisualElement FindShown(VisualElement e, string name)
        {
            // A hidden element hides its whole subtree, so its children are not searched. The
            // search is depth first and takes the first match in child order.
            if (!e.Shown) return null;
            if (e.name == name) return e;
            foreach (var c in e.Children)
                if (FindShown(c, name) is VisualElement found) return found;
            return null;
        }

        public static string Screen()
        {
            var sb = new StringBuilder();
            foreach (var doc in Shown())
            {
                // Each document starts with a "== " heading carrying its object's name, from
                // bottom to top.
                sb.Append("== ").Append(doc.gameObject.name).Append('\n');
                Print(doc.rootVisualElement, sb);
            }
            return sb.ToString().TrimEnd('\n');
        }

        static void Print(VisualElement e, StringBuilder sb)
        {
            if (!e.Shown) return;
            // Only buttons, labels and sliders print a line, but the shown children of any element
            // still print. A disabled button Play reading Start gives "[Play: Start] (disabled)";
            // a slider at 0.5 gives "Music = 0.50".
            if (e is Button b) sb.Append($"[{b.name}: {b.text}]{(b.enabledInHierarchy ? "" : " (disabled)")}\n");
            else if (e is Label l) sb.Append($"{l.name}: {l.text}\n");
            else if (e is Slider s) sb.Append(string.Format(CultureInfo.InvariantCulture, "{0} = {1:0.00}\n", s.name, s.value));
            foreach (var c in e.Children) Print(c, sb);
        }

        public static string World()
        {
            var sb = new StringBuilder();
            // Lists every active object with an enabled SpriteRenderer by its full parent path and
            // world position. For example, the player's body prints "Player/Body (0.00, -3.00)
            // player", and a renderer with no sprite prints "-".
            foreach (var go in Engine.Objects)
            {
                var sr = go.GetComponent<SpriteRenderer>();
                if (!go.activeInHierarchy || sr == null || !sr.enabled) continue;
                string path = go.name;
                for (var t = go.transform.parent; t != null; t = t.parent) path = t.gameObject.name + "/" + path;
                var p = go.transform.position;
                sb.Append(string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.00}, {2:0.00}) {3}\n",
                    path, p.x, p.y, sr.sprite ? sr.sprite.name : "-"));
            }
            return sb.ToString().TrimEnd('\n');
        }

        // ---------- data ----------

        void LoadData(string path)
        {
            // The type is looked up by file name in the assembly holding MusicBank, first without
            // a namespace and then under Jam.
            var type = typeof(MusicBank).Assembly.GetType(Path.GetFileNameWithoutExtension(path))
                ?? typeof(MusicBank).Assembly.GetType("Jam." + Path.GetFileNameWithoutExtension(path));
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            // Each top-level JSON property is one asset. Its name becomes both the object's name
            // and its key, and Fill runs inside LoadAsset's callback.
            foreach (var asset in doc.RootElement.EnumerateObject())
            {
                var so = Engine.LoadAsset(type, o => Fill(o, asset.Value));
                so.name = asset.Name;
                _assets[asset.Name] = so;
            }
        }

        /// <summary>Sets fields by name: numbers, text, enums by name, clips and assets by name.</summary>
        void Fill(object target, JsonElement json)
        {
            foreach (var p in json.EnumerateObject())
            {
                // Public and private instance fields both match, but private fields declared on a
                // base class are not found. A name with no field throws InvalidDataException
                // naming the type and field.
                var f = target.GetType().GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f == null) throw new InvalidDataException($"{target.GetType().Name} has no field {p.Name}");
                f.SetValue(target, Value(f.FieldType, p.Value));
            }
        }

        object Value(Type t, JsonElement v)
        {
            // Types are tried in this order, and anything else that is not an array is built as a
            // nested object. For example, [1.5, 2] becomes Vector2(1.5, 2). Enum names must match
            // exactly or Enum.Parse throws.
            if (t == typeof(float)) return v.GetSingle();
            if (t == typeof(int)) return v.GetInt32();
            if (t == typeof(bool)) return v.GetBoolean();
            if (t == typeof(string)) return v.GetString();
            if (t.IsEnum) return Enum.Parse(t, v.GetString());
            if (t == typeof(Vector2)) return new Vector2(v[0].GetSingle(), v[1].GetSingle());
            if (t == typeof(AudioClip)) return Clip(v.GetString());
            // Asset references are resolved by name, so the referenced asset must already be
            // loaded.
            if (typeof(ScriptableObject).IsAssignableFrom(t)) return _assets[v.GetString()];
            if (t.IsArray)
            {
                // The array is sized from the JSON and each item goes through the same conversion,
                // so arrays of nested objects or asset references work too.
                var arr = Array.CreateInstance(t.GetElementType(), v.GetArrayLength());
                int i = 0;
                foreach (var item in v.EnumerateArray()) arr.SetValue(Value(t.GetElementType(), item), i++);
                return arr;
            }
            // A struct is filled on the boxed instance that is returned, so its fields are kept.
            var obj = Activator.CreateInstance(t);
            Fill(obj, v);
            return obj;
        }

        /// <summary>A blank placeholder sprite, one per name.</summary>
        Sprite Art(string name)
        {
            // Every renderer asking for one name gets the same Sprite, and World prints that name.
            if (!_sprites.TryGetValue(name, out var s)) _sprites[name] = s = new Sprite { name = name };
            return s;
        }

        /// <summary>A silent placeholder clip, one per name.</summary>
        AudioClip Clip(string name)
        {
            // Each clip reports one second, which SoundDirector divides by pitch when it schedules
            // the effect's removal.
            if (!_clips.TryGetValue(name, out var c)) _clips[name] = c = new AudioClip { name = name, length = 1f };
            return c;
        }
    }
}
