// Stand-in for the Unity engine: Application, Screen, SystemInfo and Input, plus a minimal PNG writer.
// Device values come from Stubs.HostSettings: "platform" (RuntimePlatform name, default Android), "language"
// (SystemLanguage name, default English) and "keyboard-height" (pixels of the on-screen keyboard, shown on a mobile
// platform while an InputField has focus; default 40% of the screen). The host sets persistentDataPath and SetResolution.
// Stand-in-only Input feeders (host and tests; each takes effect in the next EngineLoop.Step):
//   Input.SetMouse(Vector3 position, bool down)  mouse position and left button held; a release makes
//                                                  GetMouseButtonUp(0) true until the end of the next frame.
//   Input.PressKey(KeyCode key)                    GetKey(key) true for the next frame only.
//   Input.SetTouches(params Touch[] touches)      the touches of the next frame only.
//   Input.SetScroll(Vector2 delta)                 mouseScrollDelta of the next frame only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Stubs;

namespace UnityEngine
{
    /// <summary>
    /// Platform, language and keyboard height are read from HostSettings on each access, and Input
    /// holds the fed values in static fields until EndFrame clears the one-frame ones; Clear also
    /// drops the mouse position and the held button.
    /// </summary>
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum SystemLanguage { Dutch = 6, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Portuguese = 28, Russian = 30, Spanish = 34, Unknown = 42 }

    public static class Application
    {
        static string dataPath;

        public static string persistentDataPath
        {
            get { return dataPath ?? Path.Combine(Path.GetTempPath(), "unity-persistent"); }
            set { dataPath = value; }
        }
        public static RuntimePlatform platform { get { return Enum.Parse<RuntimePlatform>(HostSettings.Get("platform", "Android")); } }
        public static SystemLanguage systemLanguage { get { return Enum.Parse<SystemLanguage>(HostSettings.Get("language", "English")); } }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string s, LogType type) { logMessageReceived?.Invoke(s, "", type); }

        public static void CaptureScreenshot(string filename)
        {
            // Unity captures the rendered frame; this writes a fully transparent black PNG of the
            // current Screen size, because the pixel buffer is left all zero.
            File.WriteAllBytes(filename, PngCodec.Encode(Screen.width, Screen.height, new byte[Screen.width * Screen.height * 4]));
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public static class TouchScreenKeyboard
    {
        public static bool visible
        {
            get
            {
                return (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                    && EngineLoop.AllObjects().Any(g => g.activeInHierarchy && g.GetComponents<UI.InputField>().Any(f => f.isFocused));
            }
        }
        public static Rect area
        {
            get
            {
                float h = HostSettings.Has("keyboard-height") ? float.Parse(HostSettings.Get("keyboard-height", ""), CultureInfo.InvariantCulture) : Screen.height * 0.4f;
                return visible ? new Rect(0, 0, Screen.width, h) : new Rect();
            }
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            // Unity derives this from the device; here it is the lower-case hex SHA-1 of
            // persistentDataPath, so it changes whenever the host sets another path.
            get { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Application.persistentDataPath))).ToLowerInvariant(); }
        }
    }

    // rgba: width*height RGBA bytes, rows bottom-up as in Unity textures.
    internal static class PngCodec
    {
        internal static byte[] Encode(int w, int h, byte[] rgba)
        {
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                raw.Write(rgba, y * w * 4, w * 4);
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            Be(ihdr, 0, w); Be(ihdr, 4, h);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Be(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            Be(head, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head);
            s.Write(data);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var c = new byte[4];
            Be(c, 0, (int)~crc);
            s.Write(c);
        }
    }

    public enum KeyCode { None = 0, Escape = 27 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static Vector3 mouse;
        static bool held, released;
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static Touch[] touchList = new Touch[0];
        static Vector2 scroll;

        public static void SetMouse(Vector3 position, bool down) { mouse = position; released |= held && !down; held = down; }
        public static void PressKey(KeyCode key) { keys.Add(key); }
        public static void SetTouches(params Touch[] touches) { touchList = touches ?? new Touch[0]; }
        public static void SetScroll(Vector2 delta) { scroll = delta; }

        internal static void EndFrame()
        {
            released = false;
            keys.Clear();
            touchList = new Touch[0];
            scroll = Vector2.zero;
        }
        internal static void Clear()
        {
            EndFrame();
            mouse = Vector3.zero;
            held = false;
        }

        public static Vector3 mousePosition { get { return mouse; } }
        public static Vector2 mouseScrollDelta { get { return scroll; } }
        /// <summary>
        /// Only button 0 can report a release here; Unity reports releases for the right and middle
        /// buttons as well.
        /// </summary>
        public static bool GetMouseButtonUp(int button) { return button == 0 && released; }
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static int touchCount { get { return touchList.Length; } }
        public static Touch GetTouch(int index) { return touchList[index]; }
    }
}
