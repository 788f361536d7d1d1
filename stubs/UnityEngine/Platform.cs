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

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public enum KeyCode
    {
        None = 0, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        E = 101, Q = 113, R = 114, W = 119,
        KeypadEnter = 271,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly bool[] buttons = new bool[3];
        static readonly bool[] buttonsNow = new bool[3];

        public static Vector3 mousePosition { get; set; }

        /// <summary>The player presses a key: it is down during the next frame, then released.</summary>
        public static void PressKey(KeyCode key) { pending.Add(key); }

        /// <summary>The player holds or releases a mouse button from the next frame on.</summary>
        public static void SetMouseButton(int button, bool pressed) { buttons[button] = pressed; }

        internal static void BeginFrame()
        {
            down.Clear();
            down.UnionWith(pending);
            pending.Clear();
            for (var i = 0; i < 3; i++) buttonsNow[i] = buttons[i];
        }

        internal static void Reset()
        {
            pending.Clear();
            down.Clear();
            for (var i = 0; i < 3; i++) buttons[i] = buttonsNow[i] = false;
        }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        /// <summary>By name: a digit is its key on the number row.</summary>
        public static bool GetKeyDown(string name)
        {
            return GetKeyDown(name.Length == 1 && char.IsDigit(name[0]) ? KeyCode.Alpha0 + (name[0] - '0') : (KeyCode)Enum.Parse(typeof(KeyCode), name, true));
        }
        public static bool GetMouseButton(int button) { return buttonsNow[button]; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        /// <summary>
        /// Width and height change at once and fullscreen is ignored in this stub, while Unity
        /// applies a resolution switch only after the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
        }
    }

    public enum RuntimePlatform
    {
        WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13,
    }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate = -1;
        /// <summary>As in the editor: the Assets folder (beside the program).</summary>
        public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Assets"); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Read from an environment variable or the machine name, unlike Unity, which derives the
        /// identifier from the device.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get { return Environment.GetEnvironmentVariable("UNITY_DEVICE_ID") ?? "device-" + Environment.MachineName; }
        }
    }

    public static class Debug
    {
        /// <summary>Errors and exceptions logged since the last ClearErrors; tests look here.</summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>Whether plain logs and warnings are printed.</summary>
        public static bool Verbose = Environment.GetEnvironmentVariable("UNITY_VERBOSE") == "1";

        /// <summary>
        /// Plain logs and warnings print only when Verbose is set, unlike Unity, which always
        /// writes them to its log.
        /// </summary>
        public static void Log(object message) { if (Verbose) Console.WriteLine(message); }
        public static void LogWarning(object message) { if (Verbose) Console.WriteLine("warning: " + message); }

        public static void LogError(object message)
        {
            Errors.Add(Convert.ToString(message));
            Console.Error.WriteLine("error: " + message);
        }


        public static void LogException(Exception exception)
        {
            Errors.Add(exception.ToString());
            Console.Error.WriteLine("exception: " + exception);
        }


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

        /// <summary>
        /// Every set writes the whole file at once, while Unity keeps changes in memory until Save
        /// is called or the application quits.
        /// </summary>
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

    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5;

        public static Camera main
        {
            get
            {
                return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
            }
        }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>
        /// Always maps as an orthographic camera over the whole screen, while in Unity a
        /// perspective camera projects differently and the pixel sizes follow the camera's viewport
        /// rect.
        /// </summary>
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
    }
}
