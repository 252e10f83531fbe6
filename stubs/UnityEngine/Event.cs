// Stand-in for Unity's UnityEngine.Event, EventType and EventModifiers (not Unity's code): the event OnGUI handles.
using System;

namespace UnityEngine
{
    public enum EventType
    {
        /// <summary>
        /// Only part of Unity's EventType list is defined here; the values present keep Unity's
        /// numbers, so Used is 12.
        /// </summary>
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12,
        [Obsolete("Use KeyDown")] keyDown = 4,
    }

    [Flags]
    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8 }

    public sealed class Event
    {
        public static Event current { get; set; }
        internal Vector3? screenPosition;   // Input.mousePosition while this event is handled
        public EventType type { get; set; }
        public int button { get; set; }
        public KeyCode keyCode { get; set; }
        public EventModifiers modifiers { get; set; }
        // GUI convention: y grows downwards.
        public Vector2 delta { get; set; }
        public Vector2 mousePosition { get; set; }
        public bool alt { get { return (modifiers & EventModifiers.Alt) != 0; } }
        public bool shift { get { return (modifiers & EventModifiers.Shift) != 0; } }
        public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
        public bool isMouse { get { return type <= EventType.MouseDrag; } }
        public void Use() { type = EventType.Used; }
    }
}
