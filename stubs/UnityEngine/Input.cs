// Stand-in for Unity's UnityEngine.Input, Touch and KeyCode (not Unity's code): the Host queues mouse, wheel and
// key input; it is applied at the start of the next frame and each item is also an Event for OnGUI.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly bool[] held = new bool[3], down = new bool[3];
        internal static readonly List<Event> queue = new List<Event>();
        static Vector3 queuedMouse;

        public static Vector3 mousePosition { get; internal set; }
        public static bool GetMouseButtonDown(int button) { return down[button]; }
        /// <summary>
        /// Always 0 in this stub; Unity reports the touches held on a touch screen.
        /// </summary>
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { throw new System.ArgumentException("Index out of bounds."); }

        internal static void Reset()
        {
            queue.Clear(); mousePosition = queuedMouse = new Vector3(0, 0, 0);
            for (int i = 0; i < 3; i++) held[i] = down[i] = false;
        }

        // GUI coordinates: y down from the top of the screen.
        internal static Vector2 Gui(Vector3 p) { return new Vector2(p.x, Screen.height - p.y); }

        internal static void Enqueue(EventType type, int button = 0, Vector2 delta = default(Vector2), KeyCode key = KeyCode.None, EventModifiers mods = 0)
        {
            queue.Add(new Event { type = type, button = button, delta = delta, keyCode = key, modifiers = mods, screenPosition = queuedMouse, mousePosition = Gui(queuedMouse) });
        }

        internal static void Move(Vector2 screen)
        {
            Vector3 old = queuedMouse;
            queuedMouse = new Vector3(screen.x, screen.y, 0);
            int b = held[0] ? 0 : held[1] ? 1 : held[2] ? 2 : -1;
            foreach (Event e in queue) if (e.type == EventType.MouseDown) b = e.button; else if (e.type == EventType.MouseUp && e.button == b) b = -1;
            Enqueue(b >= 0 ? EventType.MouseDrag : EventType.MouseMove, b < 0 ? 0 : b, new Vector2(screen.x - old.x, old.y - screen.y));
        }

        // Applies the queued input to the frame's state and returns the events for OnGUI.
        internal static List<Event> ApplyQueued()
        {
            for (int i = 0; i < 3; i++) down[i] = false;
            var events = new List<Event>(queue);
            queue.Clear();
            foreach (Event e in events)
            {
                if (e.type == EventType.MouseDown) held[e.button] = down[e.button] = true;
                if (e.type == EventType.MouseUp) held[e.button] = false;
            }
            mousePosition = queuedMouse;
            return events;
        }
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    public static partial class Host
    {
        public static void MoveMouse(Vector2 screen) { Input.Move(screen); }
        public static void MouseDown(int button) { Input.Enqueue(EventType.MouseDown, button); }
        public static void MouseUp(int button) { Input.Enqueue(EventType.MouseUp, button); }
        // EventType.ScrollWheel with Event.delta.y = delta.
        public static void Scroll(float delta) { Input.Enqueue(EventType.ScrollWheel, 0, new Vector2(0, delta)); }
        // A KeyDown event, then a KeyUp event, with the modifiers.
        public static void Key(KeyCode key, bool alt = false, bool shift = false)
        {
            EventModifiers m = (alt ? EventModifiers.Alt : 0) | (shift ? EventModifiers.Shift : 0);
            Input.Enqueue(EventType.KeyDown, 0, default(Vector2), key, m);
            Input.Enqueue(EventType.KeyUp, 0, default(Vector2), key, m);
        }
        // The next GUILayout.Button(text) call returns true.
        public static void ClickGUIButton(string text) { GUILayout.clicks.Add(text); }
    }

    public enum KeyCode
    {
        None = 0, Escape = 27, A = 97, B = 98, C = 99, M = 109, R = 114, F1 = 282, F9 = 290,
    }
}
