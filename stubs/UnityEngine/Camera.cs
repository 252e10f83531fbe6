// Stand-in for Unity's UnityEngine.Camera and UnityEngine.Screen (not Unity's code): an orthographic
// camera looking along its +Z; conversions between world, viewport (0..1) and screen (pixels, y up) points.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        // Unity sets these from the window; the host sets them here (default 1024x768).
        public static int width { get; set; } = 1024;
        public static int height { get; set; } = 768;
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();
        static Camera() { Host.OnReset += () => all.Clear(); }
        public Camera() { all.Add(this); }

        public float orthographicSize = 5f;   // half the view height in world units
        public float nearClipPlane = 0.3f;
        public int cullingMask = -1;          // layers this camera renders (isVisible honours it)

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c == null);
                foreach (var c in all)
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(l.x / (2 * orthographicSize * aspect) + 0.5f, l.y / (2 * orthographicSize) + 0.5f, l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var l = new Vector3((v.x - 0.5f) * 2 * orthographicSize * aspect, (v.y - 0.5f) * 2 * orthographicSize, v.z);
            return transform.position + transform.rotation * l;
        }
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));

        // Whether a world-space rectangle on the given layer is in this camera's view.
        internal bool Sees(Rect world, int layer)
        {
            if ((cullingMask & (1 << layer)) == 0) return false;
            Vector3 c = WorldToViewportPoint(world.center);
            float hw = world.width / (4 * orthographicSize * aspect), hh = world.height / (4 * orthographicSize);
            return c.x + hw >= 0 && c.x - hw <= 1 && c.y + hh >= 0 && c.y - hh <= 1;
        }
    }
}
