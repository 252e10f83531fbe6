// Stand-in for Vectrosity's VectorLine (not Vectrosity's code): keeps the points and state src sets;
// nothing is drawn, the geometry (splines, rects, ellipses, lengths, points along the line) is real.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete }
    public enum Joins { Fill, Weld, None }
    public enum Visibility { Dynamic, Static, Always, None }
    public enum Brightness { Fog, None }

    public class VectorLine
    {
        static readonly List<VectorLine> all = new List<VectorLine>();
        static GameObject vectorCam;
        static VectorLine() { Host.OnReset += () => { all.Clear(); vectorCam = null; }; }

        Vector2[] points;
        int version, distVersion = -1;
        float[] distances;          // cumulative length at the end of each segment
        GameObject owner;           // VectorManager.ObjectSetup: the line dies with this object
        readonly LineType lineType;
        readonly string name;

        public bool active = true;
        public Material material;
        public float lineWidth;
        public int depth;
        public float capLength;
        public GameObject vectorObject;
        public Color color { get; set; }

        /// <summary>Host: the text of the last MakeText (null if none) and where it stands on screen.</summary>
        public string HostText { get; private set; }
        public Vector2 HostTextPosition => textPosition + (vectorObject != null ? (Vector2)vectorObject.transform.position : Vector2.zero);
        Vector2 textPosition;

        public VectorLine(string name, Vector2[] points, Material material, float width)
            : this(name, points, Color.white, material, width, LineType.Discrete) { }
        public VectorLine(string name, Vector2[] points, Color color, Material material, float width)
            : this(name, points, color, material, width, LineType.Discrete) { }
        public VectorLine(string name, Vector2[] points, Material material, float width, LineType lineType, Joins joins)
            : this(name, points, Color.white, material, width, lineType) { }

        public VectorLine(string name, Vector2[] points, Color color, Material material, float width, LineType lineType)
        {
            this.name = name;
            this.points = points ?? new Vector2[0];
            this.material = material;
            lineWidth = width;
            this.lineType = lineType;
            SetColor(color);
            SetCamera();
            vectorObject = new GameObject(name);
            all.Add(this);
        }

        /// <summary>Host: lines not yet destroyed (by Destroy, their vectorObject's or their ObjectSetup object's destruction).</summary>
        public static IEnumerable<VectorLine> HostAll
        {
            get
            {
                foreach (var l in all.ToArray())
                    if ((object)l.owner != null && l.owner == null) { var dead = l; Destroy(ref dead); }
                all.RemoveAll(l => l.vectorObject == null);
                return all.ToArray();
            }
        }

        public Vector2[] points2 { get { return points; } set { points = value ?? new Vector2[0]; version++; } }

        int SegmentCount => lineType == LineType.Continuous ? Mathf.Max(0, points.Length - 1) : points.Length / 2;
        Vector2 SegStart(int s) => lineType == LineType.Continuous ? points[s] : points[s * 2];
        Vector2 SegEnd(int s) => lineType == LineType.Continuous ? points[s + 1] : points[s * 2 + 1];

        /// <summary>Makes the line ready to hold n points, keeping the ones it has.</summary>
        void EnsurePoints(int n)
        {
            if (points.Length < n) System.Array.Resize(ref points, n);
            version++;
        }

        // Vectrosity sets up its own camera for lines; src finds it by the name "VectorCam".
        public static void SetCamera()
        {
            if (vectorCam != null) return;
            vectorCam = new GameObject("VectorCam");
            vectorCam.AddComponent<Camera>();
            Object.DontDestroyOnLoad(vectorCam);
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line == null) return;
            all.Remove(line);
            if (line.vectorObject != null) Object.Destroy(line.vectorObject);
            line = null;
        }

        internal void SetOwner(GameObject go) { owner = go; }

        public void Draw() { }

        /// <summary>Sets the points from startIndex on to zero (unused segments of zero length).</summary>
        public void ZeroPoints(int startIndex = 0)
        {
            for (int i = startIndex; i < points.Length; i++) points[i] = Vector2.zero;
            version++;
        }

        public void SetColor(Color c) { color = c; }

        public void SetColorsSmooth(Color[] colors)
        {
            if (colors.Length > 0) color = colors[0];
        }

        public void SetTextureScale(float scale, float offset = 0f) { }

        public void Resize(Vector2[] newPoints) { points2 = newPoints; }

        public void MakeText(string text, Vector2 position, float size, bool uppercaseOnly)
        {
            HostText = text == null ? null : (uppercaseOnly ? text.ToUpperInvariant() : text);
            textPosition = position;
        }

        /// <summary>Rectangle outline; rect.x/rect.y is the top-left corner, the rect extends down (screen y up).</summary>
        public void MakeRect(Rect rect)
        {
            Vector2 a = new Vector2(rect.x, rect.y), b = new Vector2(rect.x + rect.width, rect.y);
            Vector2 c = new Vector2(rect.x + rect.width, rect.y - rect.height), d = new Vector2(rect.x, rect.y - rect.height);
            WriteOutline(new[] { a, b, c, d, a });
        }

        public void MakeEllipse(Vector2 origin, float xRadius, float yRadius, int segments, float pointRotation)
        {
            var outline = new Vector2[segments + 1];
            for (int i = 0; i <= segments; i++)
            {
                float ang = (pointRotation + 360f * i / segments) * Mathf.Deg2Rad;
                outline[i] = origin + new Vector2(Mathf.Cos(ang) * xRadius, Mathf.Sin(ang) * yRadius);
            }
            WriteOutline(outline);
        }

        // A chain of points written as the line's segments: one after the other (continuous) or in pairs (discrete).
        void WriteOutline(Vector2[] chain)
        {
            int segs = chain.Length - 1;
            if (lineType == LineType.Continuous)
            {
                EnsurePoints(chain.Length);
                for (int i = 0; i < chain.Length; i++) points[i] = chain[i];
            }
            else
            {
                EnsurePoints(segs * 2);
                for (int i = 0; i < segs; i++) { points[i * 2] = chain[i]; points[i * 2 + 1] = chain[i + 1]; }
            }
        }

        public void MakeSpline(Vector2[] splinePoints, bool loop)
        {
            MakeSpline(splinePoints, lineType == LineType.Continuous ? points.Length - 1 : points.Length / 2, 0, loop);
        }

        /// <summary>Uniform Catmull-Rom curve through the control points, in the given number of segments from point index on.</summary>
        public void MakeSpline(Vector2[] splinePoints, int segments, int index, bool loop)
        {
            int n = splinePoints.Length;
            if (segments < 1 || n == 0) return;
            var chain = new Vector2[segments + 1];
            int spans = loop ? n : n - 1;
            for (int i = 0; i <= segments; i++)
            {
                if (spans < 1) { chain[i] = splinePoints[0]; continue; }
                float t = (float)i / segments * spans;
                int k = Mathf.Min((int)t, spans - 1);
                float u = t - k;
                chain[i] = CatmullRom(Ctrl(splinePoints, k - 1, loop), Ctrl(splinePoints, k, loop),
                    Ctrl(splinePoints, k + 1, loop), Ctrl(splinePoints, k + 2, loop), u);
            }
            if (lineType == LineType.Continuous)
            {
                EnsurePoints(index + chain.Length);
                for (int i = 0; i < chain.Length; i++) points[index + i] = chain[i];
            }
            else
            {
                EnsurePoints(index + segments * 2);
                for (int i = 0; i < segments; i++) { points[index + i * 2] = chain[i]; points[index + i * 2 + 1] = chain[i + 1]; }
            }
        }

        static Vector2 Ctrl(Vector2[] p, int i, bool loop)
        {
            int n = p.Length;
            if (loop) return p[((i % n) + n) % n];
            if (i < 0) return p[0] * 2f - p[Mathf.Min(1, n - 1)];          // mirrored ends keep the curve's ends straight
            if (i >= n) return p[n - 1] * 2f - p[Mathf.Max(n - 2, 0)];
            return p[i];
        }

        static Vector2 CatmullRom(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float u)
        {
            float u2 = u * u, u3 = u2 * u;
            return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
        }

        /// <summary>Measures the segments as they are now; GetLength and GetPoint use these distances.</summary>
        public void SetDistances()
        {
            int segs = SegmentCount;
            distances = new float[segs];
            float sum = 0;
            for (int s = 0; s < segs; s++) { sum += Vector2.Distance(SegStart(s), SegEnd(s)); distances[s] = sum; }
            distVersion = version;
        }

        void CheckDistances() { if (distances == null || distVersion != version) SetDistances(); }

        public float GetLength()
        {
            CheckDistances();
            return distances.Length == 0 ? 0f : distances[distances.Length - 1];
        }

        /// <summary>The point the given distance along the line (clamped to its ends).</summary>
        public Vector2 GetPoint(float distance)
        {
            CheckDistances();
            int segs = distances.Length;
            if (segs == 0) return points.Length > 0 ? points[0] : Vector2.zero;
            if (distance <= 0) return SegStart(0);
            for (int s = 0; s < segs; s++)
            {
                if (distance > distances[s] && s < segs - 1) continue;
                float start = s == 0 ? 0f : distances[s - 1], len = distances[s] - start;
                float f = len > 0 ? Mathf.Clamp01((distance - start) / len) : 1f;
                return Vector2.Lerp(SegStart(s), SegEnd(s), f);
            }
            return SegEnd(segs - 1);
        }

        public Vector2 GetPoint01(float fraction) { return GetPoint(fraction * GetLength()); }

        public override string ToString() { return name; }
    }
}
