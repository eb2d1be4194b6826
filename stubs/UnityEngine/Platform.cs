// Stand-in for the phone as Unity shows it to the scripts: Application (an Android build), PlayerPrefs kept in a file,
// Screen, SystemInfo, Input, Camera, Debug, ScreenCapture (no renderer: a blank PNG), and the art and sound
// components (Sprite, Texture2D, SpriteRenderer, AudioSource, Canvas). PLAYER_DATA names the phone's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        // An Android phone; only a test sets another
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        // スクリプトのアセンブリ（Assembly-CSharp）の版
        public static string version
        {
            get { return AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "Assembly-CSharp").GetName().Version.ToString(3); }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Path.GetFullPath(Environment.GetEnvironmentVariable("PLAYER_DATA") ?? "player-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Unlike Unity, which gives a separate cache folder, this returns the same data folder.
        /// </summary>
        public static string temporaryCachePath { get { return persistentDataPath; } }

        public static void OpenURL(string url)
        {
            Console.WriteLine("[OpenURL] " + url);
        }

        public static void Quit()
        {
            Console.WriteLine("[Application.Quit]");
            PlayerPrefs.Save();
            Host.QuitRequested = true;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> prefs;
        static string file;

        static Dictionary<string, string> Prefs
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (prefs == null || file != path)
                {
                    file = path;
                    prefs = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                }
                return prefs;
            }
        }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static string GetString(string key) { return Prefs.TryGetValue(key, out string value) ? value : string.Empty; }
        public static void SetString(string key, string value) { Prefs[key] = value; }

        public static void Save()
        {
            File.WriteAllText(file ?? Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonSerializer.Serialize(Prefs));
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed sizes, unlike Unity, which reports the actual screen. The blank
        /// screenshot takes these sizes.
        /// </summary>
        public static int width { get { return 640; } }
        public static int height { get { return 1136; } }
        public static float dpi { get { return 326f; } }
        public static bool fullScreen { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Google Pixel 3a"; } }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key)
        {
            return key == Host.keyDown;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main
        {
            // There is no check that the camera is enabled, unlike Unity's Camera.main, which
            // gives the first enabled camera tagged MainCamera.
            get { return GameObject.FindGameObjectsWithTag("MainCamera").FirstOrDefault()?.GetComponent<Camera>(); }
        }
    }

    public sealed class Canvas : Behaviour
    {
    }

    public sealed class AudioSource : Behaviour
    {
        public float volume = 1f;

        /// <summary>
        /// The body is empty: no sound plays, unlike Unity.
        /// </summary>
        public void Play()
        {
        }
    }

    public sealed class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public sealed class Texture2D : Object
    {
        public int width, height;
        public FilterMode filterMode;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // PNG のヘッダから幅と高さを読む
        public bool LoadImage(byte[] data)
        {
            // This only reads a PNG's size and keeps no pixels. A JPEG, which Unity's LoadImage
            // also decodes, gives false here.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
            {
                return false;
            }
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Rect rect;
        public Vector2 pivot;

        public Bounds bounds
        {
            // The bounds are always centred on zero, unlike Unity, where they move with the pivot.
            get { return new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0)); }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The texture argument is ignored, unlike Unity, which keeps it as the sprite's
            // texture.
            return new Sprite { rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
        }
    }

    public static class ScreenCapture
    {
        // 描画はないので、画面の大きさの白紙の PNG を書く
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.Combine(Application.persistentDataPath, filename);
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + Screen.width * 3];
                Array.Fill(row, (byte)255, 1, row.Length - 1);
                for (int y = 0; y < Screen.height; y++)
                {
                    z.Write(row);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", BigEndian((uint)Screen.width).Concat(BigEndian((uint)Screen.height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            File.WriteAllBytes(path, png.ToArray());
            Debug.Log("[ScreenCapture] " + path);
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            png.Write(BigEndian((uint)data.Length));
            png.Write(body);
            png.Write(BigEndian(~crc));
        }

        static byte[] BigEndian(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
