// Stand-in for the Unity engine's services and components that the scripts call: Application,
// PlayerPrefs (kept in a file of the program's folder), Debug, Resources, Animator, Camera
// (renders nothing), Canvas, CanvasGroup, LineRenderer, Texture2D (PNG in, JPG out, through the
// Stb packages), GUI, WWW (over HttpClient, which honours http_proxy) and the Android bridge
// classes (never reached off Android).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum RuntimePlatform { LinuxEditor, Android }

    public static class Application
    {
        public static bool quitRequested;
        public static string openedURL;

        /// <summary>
        /// Fixed values here: the platform is always LinuxEditor and isEditor true on any machine,
        /// so code for Android never runs.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxEditor; } }
        public static bool isEditor { get { return true; } }
        public static string productName { get { return "Drawing Lessons"; } }
        public static string dataPath { get { return Folder("Assets"); } }
        public static string temporaryCachePath { get { return Folder("Cache"); } }

        internal static string Folder(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "DrawingLessons", name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Nothing quits: the flag is set and a line printed, leaving the host to stop; Unity
        /// closes the player and ignores the call in the Editor.
        /// </summary>
        public static void Quit()
        {
            quitRequested = true;
            Console.WriteLine("Application.Quit");
        }

        /// <summary>
        /// No browser opens; the address is only stored and printed.
        /// </summary>
        public static void OpenURL(string url)
        {
            openedURL = url;
            Console.WriteLine("Application.OpenURL: " + url);
        }
    }

    /// <summary>Kept in the program's folder (PlayerPrefs.txt, a key=value a line): read at first use,
    /// written when a value is set.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, int> ints;

        static string FilePath { get { return Path.Combine(Application.Folder(""), "PlayerPrefs.txt"); } }

        static Dictionary<string, int> Ints()
        {
            if (ints == null)
            {
                ints = new Dictionary<string, int>();
                string path = FilePath;
                if (File.Exists(path))
                    foreach (string[] pair in File.ReadAllLines(path).Select(line => line.Split('=')))
                        ints[pair[0]] = int.Parse(pair[1]);
            }
            return ints;
        }

        public static int GetInt(string key, int defaultValue = 0) { return Ints().TryGetValue(key, out int v) ? v : defaultValue; }

        public static void SetInt(string key, int value)
        {
            Ints()[key] = value;
            File.WriteAllLines(FilePath, ints.Select(p => p.Key + "=" + p.Value));
        }

        /// <summary>Forgets the values read, so that the next use reads the file of the folder then set.</summary>
        internal static void Unload() { ints = null; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine("Log: " + message); }
        public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public TextAsset(string text) { this.text = text; }
    }

    /// <summary>Prefabs the host registers, and the text files under Resources/ in the output folder.</summary>
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Add(string path, GameObject prefab)
        {
            prefab.isAsset = true;
            prefab.transform.SetParent(null, false);
            assets[path] = prefab;
        }

        public static Object Load(string path)
        {
            if (assets.TryGetValue(path, out Object o))
                return o;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            foreach (string ext in new[] { ".xml", ".txt" })
                if (File.Exists(file + ext))
                    return new TextAsset(File.ReadAllText(file + ext));
            return null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
    }

    public struct AnimatorStateInfo { public float length; }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }
        /// <summary>
        /// The state info is always empty, so length is 0; Unity gives the length of the current
        /// state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo(); }
    }

    public class Material : Object { }

    public class Collider : Component
    {
        /// <summary>
        /// Always misses and leaves hit empty; Unity tests the ray against the collider's shape.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { hit = new RaycastHit(); return false; }
    }

    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0, 0, 1, 1);
        public Matrix4x4 projectionMatrix = Matrix4x4.identity;
        public RenderTexture targetTexture;

        public static Camera main { get { return Scene.Live().Find(go => go.tag == "MainCamera")?.GetComponent<Camera>(); } }
        public void ResetProjectionMatrix() { projectionMatrix = Matrix4x4.identity; }
        public void Render() { } // no renderer: the target keeps nothing drawn
        /// <summary>
        /// Returns the point unchanged; Unity projects it through the camera's view and projection.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(new Vector3(position.x, position.y, 0), Vector3.forward); }
    }

    public class Canvas : Behaviour { public float planeDistance = 100; }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class LineRenderer : Behaviour
    {
        readonly List<Vector3> points = new List<Vector3>();
        public float startWidth, endWidth;
        public Color startColor, endColor;
        public Material material;
        public int sortingOrder;

        public int positionCount
        {
            get { return points.Count; }
            set { while (points.Count < value) points.Add(Vector3.zero); points.RemoveRange(value, points.Count - value); }
        }

        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public Vector3 GetPosition(int index) { return points[index]; }
    }

    public enum TextureFormat { RGB24, ARGB32 }
    public enum RenderTextureFormat { ARGB32 }

    public class Texture : Object { }

    /// <summary>RGBA pixels, row 0 at the bottom as in Unity.</summary>
    public class Texture2D : Texture
    {
        byte[] pixels;
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        /// <summary>
        /// The format and mip-chain arguments are ignored: pixels are always held as RGBA bytes.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        /// <summary>
        /// Returns true whenever it returns; Unity returns false for data it cannot decode.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            width = img.Width;
            height = img.Height;
            pixels = Flip(img.Data);
            return true;
        }

        byte[] Flip(byte[] rows)
        {
            byte[] r = new byte[rows.Length];
            int stride = width * 4;
            for (int y = 0; y < height; y++)
                Buffer.BlockCopy(rows, y * stride, r, (height - 1 - y) * stride, stride);
            return r;
        }

        public Color GetPixel(int x, int y)
        {
            int i = (y * width + x) * 4;
            return new Color(pixels[i] / 255f, pixels[i + 1] / 255f, pixels[i + 2] / 255f, pixels[i + 3] / 255f);
        }

        public void SetPixel(int x, int y, Color c)
        {
            int i = (y * width + x) * 4;
            pixels[i] = (byte)(c.r * 255);
            pixels[i + 1] = (byte)(c.g * 255);
            pixels[i + 2] = (byte)(c.b * 255);
            pixels[i + 3] = (byte)(c.a * 255);
        }

        // The active render target holds nothing drawn (no renderer), so the pixels stay blank.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        public byte[] EncodeToJPG(int quality)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new ImageWriter().WriteJpg(Flip(pixels), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
                return ms.ToArray();
            }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        /// <summary>
        /// The size, depth and format are ignored and no pixels are held.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot is ignored and not stored.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class GUIStyleState { public Color textColor; }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
    }

    public static class GUI
    {
        /// <summary>The labels drawn by this frame's OnGUI calls.</summary>
        public static readonly List<string> labels = new List<string>();
        /// <summary>
        /// Nothing is drawn and the position and style are ignored; only the text is recorded.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { labels.Add(text); }
    }

    /// <summary>A download on a background task; a coroutine may yield it.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient();
        volatile bool done;
        float m_progress;
        byte[] m_bytes = new byte[0];
        string m_error;

        public WWW(string url)
        {
            Task.Run(() => Fetch(url));
        }

        async Task Fetch(string url)
        {
            try
            {
                using (HttpResponseMessage resp = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    if (!resp.IsSuccessStatusCode)
                        m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    else
                    {
                        long total = resp.Content.Headers.ContentLength ?? 0;
                        MemoryStream ms = new MemoryStream();
                        Stream s = await resp.Content.ReadAsStreamAsync();
                        byte[] buf = new byte[16384];
                        int n;
                        while ((n = await s.ReadAsync(buf, 0, buf.Length)) > 0)
                        {
                            ms.Write(buf, 0, n);
                            if (total > 0)
                                m_progress = (float)ms.Length / total;
                        }
                        m_bytes = ms.ToArray();
                    }
                }
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
            m_progress = 1;
            done = true;
        }

        public bool isDone { get { return done; } }
        public float progress { get { return m_progress; } }
        public string error { get { return done ? m_error : null; } }
        public byte[] bytes { get { return m_bytes; } }
        public int bytesDownloaded { get { return m_bytes.Length; } }

        public Texture2D texture
        {
            get
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(m_bytes);
                return tex;
            }
        }

        public override bool keepWaiting { get { return !done; } }
    }

    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { throw new PlatformNotSupportedException(className); }
        public void Call(string methodName, params object[] args) { }
        public void CallStatic(string methodName, params object[] args) { }
        public T GetStatic<T>(string fieldName) { return default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
