// Stand-in for the Unity engine's Input System: actions bound to keyboard and mouse controls whose
// state the host sets, raising started, performed and canceled as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }

    public abstract class InputDevice
    {
        readonly HashSet<string> _held = new HashSet<string>();

        /// <summary>The host's side: holds or lets go of a control such as "space" or "leftButton".</summary>
        public void SetHeld(string control, bool held)
        {
            if (held) _held.Add(control);
            else _held.Remove(control);
        }

        internal bool IsHeld(string control) => _held.Contains(control);
        internal void Clear() => _held.Clear();
    }

    public sealed class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();
    }

    public sealed class Vector2Control
    {
        Vector2 _value;

        public Vector2 ReadValue() => _value;
        public void SetValue(Vector2 value) => _value = value;
    }

    public sealed class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control();
    }

    public sealed class InputAction : IDisposable
    {
        static readonly List<InputAction> s_enabled = new List<InputAction>();

        readonly List<string> _bindings = new List<string>();
        readonly List<(string part, string path)> _parts = new List<(string, string)>();
        bool _active;
        Vector2 _last;

        public string name { get; }
        public InputActionType type { get; }

        public event Action<CallbackContext> started, performed, canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) _bindings.Add(binding);
        }

        public void AddBinding(string path) => _bindings.Add(path);

        public CompositeSyntax AddCompositeBinding(string composite) => new CompositeSyntax(this);

        public readonly struct CompositeSyntax
        {
            readonly InputAction _action;

            internal CompositeSyntax(InputAction action) { _action = action; }

            public CompositeSyntax With(string part, string path)
            {
                _action._parts.Add((part, path));
                return this;
            }
        }

        public void Enable()
        {
            if (!s_enabled.Contains(this)) s_enabled.Add(this);
        }

        public void Disable()
        {
            if (!s_enabled.Remove(this)) return;
            if (_active) Raise(canceled, false, false, true, Vector2.zero);
            _active = false;
            _last = Vector2.zero;
        }

        public void Dispose() => Disable();

        internal static void UpdateAll()
        {
            foreach (var a in s_enabled.ToArray())
            {
                try { a.Update(); }
                catch (Exception e) { Engine.Output($"Exception in {a.name}: {e}"); }
            }
        }

        internal static void ResetAll()
        {
            s_enabled.Clear();
            Keyboard.current.Clear();
            Mouse.current.Clear();
            Mouse.current.position.SetValue(Vector2.zero);
        }

        static bool Held(string path)
        {
            int slash = path.IndexOf('/');
            string device = path.Substring(0, slash), control = path.Substring(slash + 1);
            return device == "<Mouse>" ? Mouse.current.IsHeld(control) : Keyboard.current.IsHeld(control);
        }

        bool PartHeld(string part) => _parts.Exists(p => p.part == part && Held(p.path));

        void Update()
        {
            Vector2 v;
            if (_parts.Count > 0)
            {
                v = new Vector2((PartHeld("Right") ? 1f : 0f) - (PartHeld("Left") ? 1f : 0f),
                    (PartHeld("Up") ? 1f : 0f) - (PartHeld("Down") ? 1f : 0f)).normalized;
            }
            else
            {
                v = _bindings.Exists(Held) ? new Vector2(1f, 0f) : Vector2.zero;
            }

            bool on = v.sqrMagnitude > 0f;
            if (on && !_active)
            {
                _active = true;
                Raise(started, true, false, false, v);
                Raise(performed, false, true, false, v);
            }
            else if (on && v != _last && type == InputActionType.Value)
            {
                Raise(performed, false, true, false, v);
            }
            else if (!on && _active)
            {
                _active = false;
                Raise(canceled, false, false, true, v);
            }
            _last = v;
        }

        void Raise(Action<CallbackContext> handlers, bool s, bool p, bool c, Vector2 v)
            => handlers?.Invoke(new CallbackContext(s, p, c, _parts.Count > 0 ? v : (object)v.x));

        public readonly struct CallbackContext
        {
            readonly object _value;

            internal CallbackContext(bool started, bool performed, bool canceled, object value)
            {
                this.started = started;
                this.performed = performed;
                this.canceled = canceled;
                _value = value;
            }

            public bool started { get; }
            public bool performed { get; }
            public bool canceled { get; }

            public T ReadValue<T>() where T : struct => (T)_value;
        }
    }
}
