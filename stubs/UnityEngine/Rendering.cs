// Stand-in for the Unity engine's rendering types (Camera, textures, sprites, materials, meshes, renderers, flares,
// particles, Animator): no pixels are drawn; cameras project points through a plain perspective model of their
// transform, textures keep real pixel arrays that ReadPixels fills with the rendering camera's background
// colour (the blank frame), and PNG files are really encoded and decoded.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public RenderTexture targetTexture;

        [Obsolete] public float fov { get { return fieldOfView; } set { fieldOfView = value; } }

        public static Camera[] allCameras
        {
            get { return EngineLoop.AllObjects().SelectMany(g => g.GetComponents<Camera>()).Where(c => c.isActiveAndEnabled).ToArray(); }
        }

        public static Camera main
        {
            get
            {
                Camera[] all = allCameras;
                // With no active camera tagged MainCamera, this stub falls back to the first
                // active camera. Unity instead returns null.
                return all.FirstOrDefault(c => c.gameObject.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }

        Vector2 Pixels { get { return targetTexture != null ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height); } }
        float Aspect { get { return Pixels.y == 0 ? 1 : Pixels.x / Pixels.y; } }
        float HalfHeight(float z) { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z; }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(l.z);
            return h == 0 ? new Vector3(0.5f, 0.5f, l.z) : new Vector3(l.x / (h * Aspect) * 0.5f + 0.5f, l.y / h * 0.5f + 0.5f, l.z);
        }

        Vector3 ScreenToWorld(Vector3 p)
        {
            float h = HalfHeight(p.z);
            return transform.position + transform.rotation * new Vector3((p.x / Pixels.x * 2 - 1) * h * Aspect, (p.y / Pixels.y * 2 - 1) * h, p.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorld(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, ScreenToWorld(new Vector3(position.x, position.y, farClipPlane)) - near);
        }

        internal static Color FrameColor(RenderTexture target)
        {
            Camera c = allCameras.LastOrDefault(x => x.targetTexture == target);
            return c == null ? Color.black : c.backgroundColor;
        }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Texture2D : Texture
    {
        static Texture2D white;
        Color[] pixels;

        public Texture2D(int width, int height) { Resize(width, height); }

        public static Texture2D whiteTexture { get { return white ?? (white = new Texture2D(4, 4)); } }

        void Resize(int width, int height)
        {
            base.width = width;
            base.height = height;
            pixels = Enumerable.Repeat(Color.white, width * height).ToArray();
        }

        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, pixels.Length); }
        public void Apply() { }

        /// <summary>
        /// Only the width and height of source are used, and every pixel in that block gets one
        /// colour. Unity copies the actually rendered pixels from the active render target,
        /// starting at source.x and source.y.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Color c = Camera.FrameColor(RenderTexture.active);
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, c);
        }

        public byte[] EncodeToPNG()
        {
            byte[] rgba = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = pixels[i];
                float[] ch = { c.r, c.g, c.b, c.a };
                for (int k = 0; k < 4; k++)
                    rgba[i * 4 + k] = (byte)Mathf.RoundToInt(Mathf.Clamp01(ch[k]) * 255);
            }
            return PngCodec.Encode(width, height, rgba);
        }

        static int ReadBe(byte[] d, int i) { return d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]; }

        /// <summary>
        /// Only 8-bit, non-interlaced PNGs of the grey, RGB, grey-alpha or RGBA colour types decode
        /// here. Palette, 16-bit or interlaced PNGs and any JPG data return false, whereas Unity's
        /// LoadImage also accepts JPG data.
        /// </summary>
        public bool LoadImage(byte[] d)
        {
            if (d == null || d.Length < 33 || ReadBe(d, 0) != unchecked((int)0x89504E47))
                return false;
            int w = 0, h = 0, type = -1;
            MemoryStream idat = new MemoryStream();
            for (int i = 8; i + 12 <= d.Length;)
            {
                int len = ReadBe(d, i);
                string t = System.Text.Encoding.ASCII.GetString(d, i + 4, 4);
                if (len < 0 || i + 12 + len > d.Length)
                    return false;
                if (t == "IHDR")
                {
                    w = ReadBe(d, i + 8);
                    h = ReadBe(d, i + 12);
                    type = d[i + 16] == 8 && d[i + 20] == 0 ? d[i + 17] : -1;
                }
                else if (t == "IDAT")
                    idat.Write(d, i + 8, len);
                i += 12 + len;
            }
            int n = type == 0 ? 1 : type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 0, stride = w * n;
            if (n == 0 || w <= 0 || h <= 0)
                return false;
            byte[] f = new byte[(stride + 1) * h], px = new byte[stride * h];
            try
            {
                idat.Position = 0;
                using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress))
                    zs.ReadExactly(f, 0, f.Length);
            }
            catch (Exception)
            {
                return false;
            }
            for (int y = 0; y < h; y++)
                for (int x = 0; x < stride; x++)
                {
                    int filter = f[y * (stride + 1)], a = x >= n ? px[y * stride + x - n] : 0, b = y > 0 ? px[(y - 1) * stride + x] : 0, c = x >= n && y > 0 ? px[(y - 1) * stride + x - n] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int pred = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    px[y * stride + x] = (byte)(f[y * (stride + 1) + 1 + x] + pred);
                }
            Resize(w, h);
            for (int i = 0; i < w * h; i++)
            {
                int o = i * n, g = n > 2 ? 1 : 0;
                pixels[(h - 1 - i / w) * w + i % w] = new Color(px[o] / 255f, px[o + g] / 255f, px[o + 2 * g] / 255f, n % 2 == 0 ? px[o + n - 1] / 255f : 1);
            }
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// The pivot argument is dropped and stored nowhere, unlike Unity, where the sprite keeps
        /// it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
        {
            return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        /// <summary>
        /// Any name yields a shader, which is created and cached on its first request. Unity's
        /// Shader.Find returns null for a name it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!found.TryGetValue(name, out s))
                found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; props = new Dictionary<string, object>(source.props); }

        public Color color { get { object c; return props.TryGetValue("_Color", out c) ? (Color)c : Color.white; } set { props["_Color"] = value; } }
        public void SetMatrix(string name, Matrix4x4 value) { props[name] = value; }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
    }

    public class Renderer : Component
    {
        Material shared;
        int instancedBy;
        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get { return shared; } set { shared = value; instancedBy = 0; } }

        public Material material
        {
            get
            {
                if (shared != null && instancedBy != RuntimeHelpers.GetHashCode(this))
                {
                    shared = new Material(shared) { name = shared.name + " (Instance)" };
                    instancedBy = RuntimeHelpers.GetHashCode(this);
                }
                return shared;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LensFlare : Behaviour
    {
        public float brightness = 1, fadeSpeed = 3;
    }

    public class Projector : Behaviour { }

    public class ParticleSystem : Component { }

    public class Animator : Behaviour { }
}
