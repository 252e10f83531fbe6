// Stand-in for Unity's UnityEngine.GUILayout (not Unity's code): records what is laid out in the Repaint pass;
// Button(text) returns true once after the Host's ClickGUIButton(text).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUILayout
    {
        // What the last Repaint pass laid out: "Label: ...", "Button: ...", "BeginHorizontal", "EndHorizontal".
        public static readonly List<string> Items = new List<string>();
        internal static readonly List<string> clicks = new List<string>();

        internal static void Reset() { Items.Clear(); clicks.Clear(); }
        static void Record(string item) { if (Event.current != null && Event.current.type == EventType.Repaint) Items.Add(item); }

        public static void Label(string text) { Record("Label: " + text); }
        public static bool Button(string text)
        {
            Record("Button: " + text);
            return clicks.Remove(text);
        }
        public static void BeginHorizontal() { Record("BeginHorizontal"); }
        public static void EndHorizontal() { Record("EndHorizontal"); }
    }
}
