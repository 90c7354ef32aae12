// Stand-in for Unity's scene manager (not its code). Scenes are the host's to build: LoadScene takes
// effect at the end of the frame, a Single load destroys every root object not kept by
// DontDestroyOnLoad, and sceneLoaded tells the host to build the new scene's objects.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene activeScene;
        static (string name, LoadSceneMode mode)? pending;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => activeScene;

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => pending = (sceneName, mode);

        internal static void FinishLoad()
        {
            if (pending == null) return;
            var (name, mode) = pending.Value;
            pending = null;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var root in PlayerLoop.roots.Where(r => !r.persistent).ToArray()) PlayerLoop.DestroyNow(root);
            }
            activeScene = new Scene { name = name };
            sceneLoaded?.Invoke(activeScene, mode);
        }

        internal static void Reset()
        {
            activeScene = default;
            pending = null;
            sceneLoaded = null;
        }
    }
}
