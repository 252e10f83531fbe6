// Stand-in for Unity's UnityEngine.Debug and Gizmos (not Unity's code): log lines go to Host.Out; drawing is a no-op.
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Host.Out.WriteLine(message ?? "Null"); }
        public static void LogWarning(object message) { Host.Out.WriteLine("Warning: " + (message ?? "Null")); }
        public static void LogError(object message) { Host.Out.WriteLine("Error: " + (message ?? "Null")); }
        /// <summary>
        /// Draws nothing in this stub; Unity draws it in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    // Editor-only drawing: OnDrawGizmos is never called.
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }
}
