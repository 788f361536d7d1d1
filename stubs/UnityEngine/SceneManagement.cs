// Stand-in for the Unity engine's SceneManager. Scenes are not written: LoadSceneAsync completes on
// the next frame by destroying every object not kept by DontDestroyOnLoad, making the named scene
// active and raising sceneLoaded, where a run (the host, a test) creates what that scene holds.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded { get { return name != null; } }
        public bool IsValid() { return name != null; }

        public bool Equals(Scene other) { return name == other.name && buildIndex == other.buildIndex; }
        public override bool Equals(object o) { return o is Scene s && Equals(s); }
        public override int GetHashCode() { return (name ?? "").GetHashCode() ^ buildIndex; }
        public static bool operator ==(Scene a, Scene b) { return a.Equals(b); }
        public static bool operator !=(Scene a, Scene b) { return !a.Equals(b); }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static int loads;
        static Scene active = new Scene { name = "", buildIndex = 0 };

        internal static readonly Scene DontDestroyOnLoadScene = new Scene { name = "DontDestroyOnLoad", buildIndex = -1 };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount { get { return 1; } }

        public static Scene GetActiveScene() { return active; }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return new AsyncOperation().Schedule(() => Load(sceneName, mode));
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { Load(sceneName, mode); }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            var old = active;
            if (mode == LoadSceneMode.Single)
            {
                Engine.UnloadScene();
                sceneUnloaded?.Invoke(old);
            }
            active = new Scene { name = sceneName, buildIndex = ++loads };
            activeSceneChanged?.Invoke(old, active);
            sceneLoaded?.Invoke(active, mode);
        }

        /// <summary>Back to the empty first scene, with no one listening (Engine.Reset).</summary>
        internal static void Reset()
        {
            active = new Scene { name = "", buildIndex = 0 };
            sceneLoaded = null;
        }
    }
}
