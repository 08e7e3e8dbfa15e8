// Stand-in for the Unity engine's UI Toolkit: documents built from .uxml files, elements found by
// name, buttons, sliders, pointer-down events and the scheduler. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum Position { Relative, Absolute }
    public enum Overflow { Visible, Hidden }
    public enum PickingMode { Position, Ignore }
    public enum TrickleDown { NoTrickleDown, TrickleDown }

    public delegate void EventCallback<in TEvent>(TEvent evt);

    /// <summary>The style members the scripts set, as plain values.</summary>
    public sealed class Style
    {
        public DisplayStyle display;
        public Position position;
        public Overflow overflow;
        public float left, top, right, bottom, width, height, fontSize, unityTextOutlineWidth;
        public float borderTopLeftRadius, borderTopRightRadius, borderBottomLeftRadius, borderBottomRightRadius;
        public Color backgroundColor, color, unityTextOutlineColor;
        public TextAnchor unityTextAlign;
        public FontStyle unityFontStyleAndWeight;
    }

    public abstract class EventBase
    {
        public VisualElement target { get; internal set; }
    }

    public sealed class PointerDownEvent : EventBase
    {
    }

    public sealed class ChangeEvent<T> : EventBase
    {
        public T newValue { get; internal set; }
    }

    public interface IVisualElementScheduledItem
    {
        IVisualElementScheduledItem ExecuteLater(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        void Pause();
    }

    public sealed class Scheduler
    {
        readonly VisualElement _owner;

        internal Scheduler(VisualElement owner) { _owner = owner; }

        public IVisualElementScheduledItem Execute(Action action)
        {
            var item = new ScheduledItem { owner = _owner, action = action, due = VisualElement.Now };
            VisualElement.Scheduled.Add(item);
            return item;
        }
    }

    sealed class ScheduledItem : IVisualElementScheduledItem
    {
        internal VisualElement owner;
        internal Action action;
        internal long due, interval = -1;
        internal bool paused;

        public IVisualElementScheduledItem ExecuteLater(long delayMs)
        {
            due = VisualElement.Now + delayMs;
            return this;
        }

        public IVisualElementScheduledItem Every(long intervalMs)
        {
            interval = intervalMs;
            return this;
        }

        public void Pause()
        {
            paused = true;
            VisualElement.Scheduled.Remove(this);
        }
    }

    public class VisualElement
    {
        internal static readonly List<ScheduledItem> Scheduled = new List<ScheduledItem>();
        internal static long Now;

        readonly List<VisualElement> _children = new List<VisualElement>();
        readonly List<(Type type, Delegate handler)> _callbacks = new List<(Type, Delegate)>();
        internal UIDocument document;
        bool _enabledSelf = true;

        public string name { get; set; }
        public PickingMode pickingMode { get; set; }
        public Style style { get; } = new Style();
        public VisualElement parent { get; private set; }
        public IReadOnlyList<VisualElement> Children => _children;
        public Scheduler schedule => new Scheduler(this);

        public bool enabledInHierarchy => _enabledSelf && (parent == null || parent.enabledInHierarchy);

        /// <summary>Shown when neither it nor a parent has display None.</summary>
        public bool Shown => style.display != DisplayStyle.None && (parent == null || parent.Shown);

        internal UIDocument Document => parent != null ? parent.Document : document;

        public void Add(VisualElement child)
        {
            child.RemoveFromHierarchy();
            child.parent = this;
            _children.Add(child);
        }

        public void RemoveFromHierarchy()
        {
            parent?._children.Remove(this);
            parent = null;
        }

        public void SetEnabled(bool value) => _enabledSelf = value;

        /// <summary>
        /// Does nothing in this stub; in Unity Focus gives the element keyboard focus when it can
        /// be focused.
        /// </summary>
        public void Focus()
        {
        }

        public T Q<T>(string name = null) where T : VisualElement
        {
            foreach (var child in _children)
            {
                if (child is T t && (name == null || child.name == name)) return t;
                var r = child.Q<T>(name);
                if (r != null) return r;
            }
            return null;
        }

        /// <summary>
        /// The trickle-down argument is ignored here, and every callback runs on the upward pass in
        /// SendEvent; Unity runs trickle-down callbacks as the event travels down from the root to
        /// the target.
        /// </summary>
        public void RegisterCallback<TEvent>(EventCallback<TEvent> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEvent : EventBase
            => _callbacks.Add((typeof(TEvent), callback));

        public void UnregisterCallback<TEvent>(EventCallback<TEvent> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEvent : EventBase
        {
            int i = _callbacks.FindIndex(c => c.type == typeof(TEvent) && Equals(c.handler, callback));
            if (i >= 0) _callbacks.RemoveAt(i);
        }

        /// <summary>Sends an event to this element, then to each parent in turn.</summary>
        public void SendEvent<TEvent>(TEvent evt) where TEvent : EventBase
        {
            evt.target = this;
            for (var e = this; e != null; e = e.parent)
                foreach (var (type, handler) in e._callbacks.ToArray())
                    if (type == typeof(TEvent)) ((EventCallback<TEvent>)handler)(evt);
        }

        internal static void RunScheduler(long nowMs)
        {
            Now = nowMs;
            foreach (var item in Scheduled.ToArray())
            {
                var doc = item.owner.Document;
                if (!doc)
                {
                    Scheduled.Remove(item);
                    continue;
                }
                if (item.paused || !doc.isActiveAndEnabled || nowMs < item.due) continue;
                if (item.interval < 0) Scheduled.Remove(item);
                else item.due = nowMs + item.interval;
                item.action();
            }
        }

        internal static void ResetScheduler()
        {
            Scheduled.Clear();
            Now = 0;
        }
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; } = "";
    }

    public sealed class Label : TextElement
    {
    }

    public sealed class Button : TextElement
    {
        public event Action clicked;

        /// <summary>A press as the pointer makes it: pointer-down, then the click when enabled.</summary>
        public void Click()
        {
            SendEvent(new PointerDownEvent());
            if (enabledInHierarchy) clicked?.Invoke();
        }
    }

    public sealed class Slider : VisualElement
    {
        float _value;
        readonly List<EventCallback<ChangeEvent<float>>> _changed = new List<EventCallback<ChangeEvent<float>>>();

        public float lowValue { get; set; }
        public float highValue { get; set; } = 10f;

        public float value
        {
            get => _value;
            set
            {
                float previous = _value;
                SetValueWithoutNotify(value);
                if (previous == _value) return;
                var evt = new ChangeEvent<float> { target = this, newValue = _value };
                foreach (var h in _changed.ToArray()) h(evt);
            }
        }

        public void SetValueWithoutNotify(float newValue) => _value = Mathf.Clamp(newValue, lowValue, highValue);

        public void RegisterValueChangedCallback(EventCallback<ChangeEvent<float>> callback) => _changed.Add(callback);
        public void UnregisterValueChangedCallback(EventCallback<ChangeEvent<float>> callback) => _changed.Remove(callback);
    }

    /// <summary>A layout read from a .uxml file: VisualElement, Label, Button and Slider.</summary>
    public sealed class VisualTreeAsset : Object
    {
        XElement _xml;

        public static VisualTreeAsset LoadFromFile(string path)
            => new VisualTreeAsset { name = System.IO.Path.GetFileNameWithoutExtension(path), _xml = XElement.Load(path) };

        public void CloneTree(VisualElement target)
        {
            foreach (var e in _xml.Elements()) target.Add(Build(e));
        }

        static VisualElement Build(XElement x)
        {
            string Attr(string n) => (string)x.Attribute(n);
            float Num(string n, float d) => Attr(n) is string s ? float.Parse(s, System.Globalization.CultureInfo.InvariantCulture) : d;

            // Tags other than these four become a plain VisualElement, and only name, text and the
            // three slider values are read; Unity's UXML loader builds every known element type
            // and also applies attributes such as style and class.
            VisualElement ve = x.Name.LocalName switch
            {
                "Label" => new Label { text = Attr("text") ?? "" },
                "Button" => new Button { text = Attr("text") ?? "" },
                "Slider" => new Slider { lowValue = Num("low-value", 0f), highValue = Num("high-value", 10f) },
                _ => new VisualElement()
            };
            ve.name = Attr("name");
            if (ve is Slider s) s.SetValueWithoutNotify(Num("value", s.lowValue));
            foreach (var e in x.Elements()) ve.Add(Build(e));
            return ve;
        }
    }

    public sealed class UIDocument : MonoBehaviour
    {
        public VisualTreeAsset visualTreeAsset;
        public float sortingOrder;
        VisualElement _root;

        public VisualElement rootVisualElement
        {
            get
            {
                if (_root == null)
                {
                    _root = new VisualElement { document = this };
                    visualTreeAsset?.CloneTree(_root);
                }
                return _root;
            }
        }
    }
}
