// Stand-in for the Unity engine's SceneManager. Scenes are not written: LoadSceneAsync completes on
// the next frame by destroying every object not kept by DontDestroyOnLoad, making the named scene
// active and raising sceneLoaded, where a run (the host, a test) creates what that scene holds.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        internal int handle;
        public string name { get; internal set; }

        public bool Equals(Scene other) { return name == other.name && handle == other.handle; }
        public override bool Equals(object o) { return o is Scene s && Equals(s); }
        public override int GetHashCode() { return (name ?? "").GetHashCode() ^ handle; }
        public static bool operator ==(Scene a, Scene b) { return a.Equals(b); }
        public static bool operator !=(Scene a, Scene b) { return !a.Equals(b); }
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        static int loads;
        static Scene active = new Scene { name = "" };

        internal static readonly Scene DontDestroyOnLoadScene = new Scene { name = "DontDestroyOnLoad", handle = -1 };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return active; }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return new AsyncOperation().Schedule(() => LoadScene(sceneName));
        }

        public static void LoadScene(string sceneName)
        {
            Engine.UnloadScene();
            active = new Scene { name = sceneName, handle = ++loads };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        /// <summary>Back to the empty first scene, with no one listening (Engine.Reset).</summary>
        internal static void Reset()
        {
            active = new Scene { name = "" };
            sceneLoaded = null;
        }
    }
}
