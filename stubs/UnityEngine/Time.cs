// Stand-in for Unity's UnityEngine.Time (not Unity's code): the Host's simulated clock (frames of 1/60 s).
namespace UnityEngine
{
    public static class Time
    {
        internal static float unscaled;
        static float scale = 1f;
        // Scaled time; inside FixedUpdate the fixed-step time and delta (as the step began), as in Unity.
        public static float time { get { return (float)(Host.inFixed ? Host.fixedTime : Host.time); } }
        public static float deltaTime { get { return Host.inFixed ? Host.fixedStep : unscaled * scale; } }
        public static float fixedTime { get { return (float)Host.fixedTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get { return scale; } set { scale = value < 0 ? 0 : value; } }
        // Advances by the frame time whatever timeScale is.
        public static float realtimeSinceStartup { get { return (float)Host.realTime; } }
        public static int frameCount { get; internal set; }
    }
}
