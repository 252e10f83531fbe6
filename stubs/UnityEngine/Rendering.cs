// Stand-in for Unity's rendering objects (not Unity's code): Renderer, MeshRenderer, Material, Shader, Texture,
// Texture2D, TextureFormat, ParticleSystem. Nothing is drawn; visibility against the main camera is computed,
// and a Texture2D read from the (blank) screen encodes to a real PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Renderer : Component
    {
        static readonly List<Renderer> all = new List<Renderer>();
        static Renderer() { Host.OnReset += () => all.Clear(); }
        public Renderer() { all.Add(this); }

        public bool enabled = true;
        // World size at scale 1 used for visibility when the object has no Collider2D.
        static readonly Vector2 size = new Vector2(0.32f, 0.32f);
        public bool isVisible { get; private set; }

        Material mat;
        public Material material { get => mat ??= new Material(Shader.Find("Sprites/Default")); set => mat = value; }

        // World rectangle: the object's Collider2D outline if it has one, else size around the position.
        Rect WorldRect()
        {
            var c = GetComponent<Collider2D>();
            if (c != null) return c.WorldRect();
            Vector3 s = transform.lossyScale, p = transform.position;
            float w = Math.Abs(size.x * s.x), h = Math.Abs(size.y * s.y);
            return new Rect(p.x - w / 2, p.y - h / 2, w, h);
        }

        // Called once per frame after LateUpdate: OnBecameVisible/OnBecameInvisible to the object's scripts
        // when the renderer enters/leaves Camera.main's view. Inactive objects turn invisible silently.
        internal static void HostUpdateVisibility()
        {
            all.RemoveAll(r => r == null);
            var cam = Camera.main;
            foreach (var r in all.ToArray())
            {
                if (r == null) continue;
                bool active = r.gameObject.activeInHierarchy;
                // Only Camera.main and the collider or fixed-size rectangle count here, while
                // Unity's isVisible and OnBecameVisible use the renderer's bounds against any
                // camera, the editor's scene view included.
                bool now = active && r.enabled && cam != null && cam.Sees(r.WorldRect(), r.gameObject.layer);
                if (now == r.isVisible) continue;
                r.isVisible = now;
                if (active) r.gameObject.SendMessage(now ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystem : Component { }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            // Any name yields a Shader, created once and reused, whereas Unity's Shader.Find
            // returns null for a shader it cannot find.
            if (!found.TryGetValue(name, out var s) || s == null) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        /// <summary>
        /// The shader argument is ignored and the material keeps no shader, unlike Unity, whose
        /// material renders with the given shader.
        /// </summary>
        public Material(Shader shader) { }
        public void SetColor(string propertyName, Color c) { if (propertyName == "_Color") color = c; else colors[propertyName] = c; }
        public Color GetColor(string propertyName) => propertyName == "_Color" ? color : colors.TryGetValue(propertyName, out var c) ? c : Color.clear;
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        readonly TextureFormat format;
        readonly byte[] pixels; // rows bottom-up, 3 or 4 bytes a pixel
        int Channels => format == TextureFormat.RGB24 ? 3 : 4;

        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipmap = true)
        {
            this.width = width; this.height = height; this.format = format;
            pixels = new byte[width * height * Channels];
        }

        // Copies the rectangle of the screen (always blank: opaque black) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int n = Channels;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int tx = destX + x, ty = destY + y;
                    if (tx < 0 || ty < 0 || tx >= width || ty >= height) continue;
                    int i = (ty * width + tx) * n;
                    pixels[i] = pixels[i + 1] = pixels[i + 2] = 0;
                    if (n == 4) pixels[i + 3] = 255;
                }
        }

        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            int n = Channels, stride = width * n;
            var raw = new byte[(stride + 1) * height];
            for (int y = 0; y < height; y++) // PNG rows go top-down
                Buffer.BlockCopy(pixels, (height - 1 - y) * stride, raw, y * (stride + 1) + 1, stride);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            Be(ihdr, 0, width); Be(ihdr, 4, height);
            ihdr[8] = 8; ihdr[9] = (byte)(n == 3 ? 2 : 6); // bit depth 8, RGB or RGBA
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Be(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            Be(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc(0xFFFFFFFF, head, 4, 4);
            crc = Crc(crc, data, 0, data.Length) ^ 0xFFFFFFFF;
            var c = new byte[4];
            Be(c, 0, (int)crc);
            s.Write(c, 0, 4);
        }

        static uint[] table;
        static uint Crc(uint crc, byte[] b, int off, int len)
        {
            if (table == null)
            {
                table = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint c = i;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    table[i] = c;
                }
            }
            for (int i = off; i < off + len; i++) crc = table[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}
