// Stand-in for Unity's runtime services: Time, Application, Input, Screen, Resources, SystemInfo,
// Debug, GUI (draws nothing: there is no renderer), WWW over HttpClient, and the yield
// instructions of coroutines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Only 0 or 1, while Unity reports fractional progress as the load goes on.
        /// </summary>
        public float progress { get { return isDone ? 1 : 0; } }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        /// <summary>
        /// Same as time here; in Unity fixedTime moves in steps of the fixed timestep.
        /// </summary>
        public static float fixedTime { get { return time; } }
        /// <summary>
        /// Grows by the simulated step passed to Advance, not by the wall clock as in Unity, and
        /// ignores timeScale.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get { return Engine.FrameCount; } }

        internal static void Advance(float step)
        {
            deltaTime = step * timeScale;
            time += deltaTime;
            realtimeSinceStartup += step;
        }

        internal static void Reset() { deltaTime = 0; time = 0; realtimeSinceStartup = 0; timeScale = 1; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, IPhonePlayer, Android }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static LogCallback logCallback;

        /// <summary>Where saves go: the setting UNITY_PERSISTENT_DATA_PATH, else a folder under the temp folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Always LinuxPlayer whatever the host, unlike Unity, which reports the platform it runs
        /// on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string loadedLevelName { get; private set; } = "";

        /// <summary>Only the last registered callback is kept, as in Unity.</summary>
        public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }

        internal static void Log(string condition, string stackTrace, LogType type) { logCallback?.Invoke(condition, stackTrace, type); }

        /// <summary>There is no browser: the address is written to the log.</summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

        public static AsyncOperation LoadLevelAsync(string name) { loadedLevelName = name; return Engine.LoadLevel(name, false); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Engine.LoadLevel(name, true); }
    }

    public static class Debug
    {
        public static bool Quiet { get; set; }

        static void Write(object message, LogType type, string trace = "")
        {
            if (!Quiet) Console.WriteLine(type + ": " + message);
            Application.Log(message?.ToString(), trace, type);
        }

        /// <summary>
        /// Log and LogError hand the callback an empty stack trace, where Unity passes the caller's
        /// trace.
        /// </summary>
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogException(Exception e) { Write(e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace); }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Touches and the mouse as host/ or a test sets them; a touch's Began or Ended lasts one frame.</summary>
    public static class Input
    {
        static Touch[] current = new Touch[0];
        static readonly bool[] held = new bool[3], pressed = new bool[3];

        public static Touch[] touches { get { return current; } }
        public static int touchCount { get { return current.Length; } }
        public static Touch GetTouch(int index) { return current[index]; }
        public static Vector3 mousePosition { get; set; }
        public static bool GetMouseButton(int button) { return held[button]; }
        public static bool GetMouseButtonDown(int button) { return pressed[button]; }

        /// <summary>Sets the touches that the coming frames see.</summary>
        public static void SetTouches(params Touch[] touches) { current = touches; }

        public static void SetMouseButton(int button, bool down, Vector3 position)
        {
            mousePosition = position;
            pressed[button] = down && !held[button];
            held[button] = down;
        }

        internal static void EndFrame()
        {
            Array.Clear(pressed, 0, pressed.Length);
            var left = new List<Touch>();
            foreach (Touch t in current)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
                Touch n = t;
                if (t.phase == TouchPhase.Began || t.phase == TouchPhase.Moved) { n.phase = TouchPhase.Stationary; n.deltaPosition = Vector2.zero; }
                left.Add(n);
            }
            current = left.ToArray();
        }

        internal static void Reset()
        {
            current = new Touch[0];
            Array.Clear(held, 0, held.Length);
            Array.Clear(pressed, 0, pressed.Length);
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed defaults that tests may set; Unity's width and height are read-only and give the
        /// real screen size.
        /// </summary>
        public static int width { get; set; } = 1024;
        public static int height { get; set; } = 768;
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
        public static string deviceModel { get { return Environment.OSVersion.ToString(); } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
    }

    /// <summary>Loads from the folder Resources beside the program, or the setting UNITY_RESOURCES_PATH:
    /// a .txt or .bytes file gives a TextAsset, a .mat file a Material, a .png file a Texture2D.</summary>
    public static class Resources
    {
        public static string Folder
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "Resources") : path;
            }
        }

        public static Object Load(string path)
        {
            string file = Path.Combine(Folder, path);
            foreach (string ext in new[] { ".txt", ".bytes", ".json", ".xml" })
                if (File.Exists(file + ext)) return new TextAsset(File.ReadAllBytes(file + ext)) { name = Path.GetFileName(path) };
            // The .mat and .png files are not read: the material has no shader and the texture is
            // 1 by 1, whereas Unity loads their contents.
            if (File.Exists(file + ".mat")) return new Material((Shader)null) { name = Path.GetFileName(path) };
            if (File.Exists(file + ".png")) return new Texture2D(1, 1) { name = Path.GetFileName(path) };
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] data) { bytes = data; }
        public byte[] bytes { get; private set; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
    }

    /// <summary>Immediate-mode GUI: there is no renderer, so nothing is drawn.</summary>
    public static class GUI
    {
        public static void Label(Rect position, string text) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
    }

    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    /// <summary>A GET, or a form POST, run with HttpClient.</summary>
    public sealed class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task<HttpResponseMessage> request;
        byte[] data;

        public WWW(string url)
        {
            this.url = url;
            request = client.GetAsync(url);
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            request = client.PostAsync(url, new FormUrlEncodedContent(form.fields));
        }

        public string url { get; private set; }

        public bool isDone { get { return request.IsCompleted; } }

        public string error
        {
            get
            {
                if (!request.IsCompleted) return null;
                if (request.IsFaulted) return request.Exception.GetBaseException().Message;
                if (request.IsCanceled) return "canceled";
                return request.Result.IsSuccessStatusCode ? null : ((int)request.Result.StatusCode).ToString();
            }
        }

        public byte[] bytes
        {
            get
            {
                if (data == null && isDone && error == null) data = request.Result.Content.ReadAsByteArrayAsync().Result;
                return data;
            }
        }

        public string text { get { return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes); } }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }

        /// <summary>
        /// A request still running is left to finish; Unity's Dispose aborts a pending request.
        /// </summary>
        public void Dispose() { if (request.IsCompleted && !request.IsFaulted && !request.IsCanceled) request.Result.Dispose(); }
    }
}
