using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Example;
using Jam;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>A fresh run of the host example, driven by its typed commands.</summary>
    public sealed class Session
    {
        public readonly List<string> Lines = new List<string>();
        public readonly Host Host;

        public Session()
        {
            Host = new Host(Lines.Add);
        }

        /// <summary>Runs commands and returns what they printed.</summary>
        public string Do(params string[] commands)
        {
            int from = Lines.Count;
            foreach (var c in commands) Host.Run(c);
            return string.Join("\n", Lines.Skip(from));
        }

        /// <summary>Starts the game from the main menu.</summary>
        public Session Play()
        {
            Do("click startButton", "wait 0.1");
            return this;
        }

        public string Screen => Host.Screen();
        public string World => Host.World();

        /// <summary>The text of a shown label or button.</summary>
        public string Text(string name)
        {
            var m = Regex.Match(Screen, $@"^\[?{name}: (.*?)\]?( \(disabled\))?$", RegexOptions.Multiline);
            return m.Success ? m.Groups[1].Value : null;
        }

        public bool Shows(string document) => Screen.Contains("== " + document);

        public static T Get<T>() where T : Object => Object.FindFirstObjectByType<T>(FindObjectsInactive.Include);
        public static T[] All<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.None);

        public static Player Player => Get<Player>();

        public static void Place(Component c, float x, float y) => c.transform.position = new Vector3(x, y, 0f);

        public static object Field(object target, string name)
            => target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

        public static void SetField(object target, string name, object value)
            => target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
