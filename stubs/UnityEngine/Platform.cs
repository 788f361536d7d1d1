// Stand-in for the Unity engine's platform classes: Time follows Engine's frames; Input, Screen and
// Camera are plain data the host or a test sets where the player would act; PlayerPrefs are kept in
// a file in the folder PlayerPrefs.Folder names (the UNITY_DATA environment variable, or a folder
// beside the program); Debug prints and keeps the errors it saw.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time; } }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        LeftShift = 304, RightShift = 303, LeftControl = 306, RightControl = 305, LeftAlt = 308, RightAlt = 307,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly bool[] buttons = new bool[3];
        static readonly bool[] buttonsLast = new bool[3];
        static readonly bool[] buttonsNow = new bool[3];

        public static Vector3 mousePosition { get; set; }
        public static bool anyKey { get { return held.Count > 0 || buttonsNow.Any(b => b); } }
        public static bool anyKeyDown { get { return down.Count > 0; } }
        public static bool touchSupported { get { return false; } }
        public static int touchCount { get { return 0; } }

        /// <summary>The player presses a key: it is down during the next frame, then released.</summary>
        public static void PressKey(KeyCode key) { pending.Add(key); }

        /// <summary>The player holds or releases a mouse button from the next frame on.</summary>
        public static void SetMouseButton(int button, bool pressed) { buttons[button] = pressed; }

        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            foreach (var k in pending) { down.Add(k); held.Add(k); }
            pending.Clear();
            for (var i = 0; i < 3; i++)
            {
                buttonsLast[i] = buttonsNow[i];
                buttonsNow[i] = buttons[i];
            }
        }

        internal static void EndFrame()
        {
            foreach (var k in down) { held.Remove(k); up.Add(k); }
        }

        internal static void Reset()
        {
            pending.Clear(); down.Clear(); held.Clear(); up.Clear();
            for (var i = 0; i < 3; i++) buttons[i] = buttonsLast[i] = buttonsNow[i] = false;
        }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetKeyDown(string name) { return GetKeyDown(ToKey(name)); }
        public static bool GetKey(string name) { return GetKey(ToKey(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(ToKey(name)); }
        public static bool GetMouseButton(int button) { return buttonsNow[button]; }
        public static bool GetMouseButtonDown(int button) { return buttonsNow[button] && !buttonsLast[button]; }
        public static bool GetMouseButtonUp(int button) { return !buttonsNow[button] && buttonsLast[button]; }
        public static float GetAxis(string axisName) { return 0; }

        static KeyCode ToKey(string name)
        {
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            if (name == "enter") return KeyCode.KeypadEnter;
            if (name.StartsWith("[") && name.EndsWith("]") && name.Length == 3 && char.IsDigit(name[1])) return KeyCode.Keypad0 + (name[1] - '0');
            return (KeyCode)Enum.Parse(typeof(KeyCode), name.Replace(" ", ""), true);
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static float dpi { get { return 96; } }
        public static bool fullScreen { get; set; }

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17,
    }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate = -1;
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static string version { get { return "1.0"; } }
        /// <summary>As in the editor: the Assets folder (beside the program).</summary>
        public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Assets"); } }
        public static string persistentDataPath { get { return PlayerPrefs.Folder; } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static bool runInBackground { get; set; }
        public static event Action quitting;

        public static void Quit()
        {
            quitting?.Invoke();
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return Environment.GetEnvironmentVariable("UNITY_DEVICE_ID") ?? "device-" + Environment.MachineName; }
        }
        public static string deviceModel { get { return "stand-in"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Errors and exceptions logged since the last ClearErrors; tests look here.</summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>Whether plain logs and warnings are printed.</summary>
        public static bool Verbose = Environment.GetEnvironmentVariable("UNITY_VERBOSE") == "1";

        public static void Log(object message) { if (Verbose) Console.WriteLine(message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { if (Verbose) Console.WriteLine("warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }

        public static void LogError(object message)
        {
            Errors.Add(Convert.ToString(message));
            Console.Error.WriteLine("error: " + message);
        }

        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }

        public static void LogException(Exception exception)
        {
            Errors.Add(exception.ToString());
            Console.Error.WriteLine("exception: " + exception);
        }

        public static void LogException(Exception exception, Object context) { LogException(exception); }

        public static void Assert(bool condition, object message = null)
        {
            if (!condition) LogError("Assertion failed: " + message);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0) { }
    }

    public static class PlayerPrefs
    {
        static string folder;
        static Dictionary<string, JsonElement> values;

        /// <summary>The folder the prefs file lives in; tests set a temporary one.</summary>
        public static string Folder
        {
            get
            {
                return folder ?? (folder = Environment.GetEnvironmentVariable("UNITY_DATA")
                                           ?? Path.Combine(AppContext.BaseDirectory, "PlayerData"));
            }
            set
            {
                folder = value;
                values = null;
            }
        }

        static string FilePath { get { return Path.Combine(Folder, "PlayerPrefs.json"); } }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values != null) return values;
                values = File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, JsonElement>();
                return values;
            }
        }

        /// <summary>Forgets what is in memory, so the next read comes from the file, as after a restart.</summary>
        public static void Reload() { values = null; }

        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0)
        {
            return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5;
        public float fieldOfView = 60;
        public float depth;
        public Color backgroundColor = Color.black;
        public CameraClearFlags clearFlags = CameraClearFlags.SolidColor;
        public int cullingMask = -1;

        public static Camera main
        {
            get
            {
                return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
            }
        }

        public static Camera[] allCameras { get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); } }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var unit = orthographicSize * 2 / pixelHeight;
            var local = new Vector3((p.x - pixelWidth / 2f) * unit, (p.y - pixelHeight / 2f) * unit, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var unit = orthographicSize * 2 / pixelHeight;
            var local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            return new Vector3(local.x / unit + pixelWidth / 2f, local.y / unit + pixelHeight / 2f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            return ScreenToWorldPoint(new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z));
        }

        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            var s = WorldToScreenPoint(w);
            return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
    }
}
