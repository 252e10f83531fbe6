// Stand-in for Unity's UnityEngine.Application and Resources (not Unity's code): levels are the scenes the
// Host registered; Resources.Load returns what the Host registered under a path.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public static string loadedLevelName { get; internal set; } = "";
        public static bool isEditor { get { return false; } }
        public static string persistentDataPath { get { return Host.DataPath; } }

        // Takes effect at the end of the frame.
        public static void LoadLevel(string name) { Host.pendingLevel = name; }

        public static void OpenURL(string url) { Record("OpenURL " + url); }
        public static void Quit() { Record("Quit"); }
        static void Record(string line) { Host.Recorded.Add(line); Host.Out.WriteLine("[Application] " + line); }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            Object o;
            return Host.resources.TryGetValue(path, out o) && o ? o : null;
        }
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object o = Load(path);
            return systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }
    }
}
