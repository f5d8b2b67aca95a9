// Stand-in for the Unity engine, written for this project: scenes by build index, loaded at the end
// of the frame by the builders that the host registered.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly int index;

        internal Scene(int buildIndex) { index = buildIndex + 1; }

        public int buildIndex { get { return index - 1; } }
        public string name { get { return Engine.SceneName(buildIndex); } }

        public static bool operator ==(Scene a, Scene b) { return a.index == b.index; }
        public static bool operator !=(Scene a, Scene b) { return a.index != b.index; }
        public override bool Equals(object other) { return other is Scene s && s == this; }
        public override int GetHashCode() { return index; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static void Reset()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
        }

        /// <summary>
        /// Every load is reported as LoadSceneMode.Single here, while Unity passes Additive for
        /// additive loads.
        /// </summary>
        internal static void RaiseLoaded(Scene scene) { if (sceneLoaded != null) sceneLoaded(scene, LoadSceneMode.Single); }
        internal static void RaiseUnloaded(Scene scene) { if (sceneUnloaded != null) sceneUnloaded(scene); }

        public static Scene GetActiveScene() { return new Scene(Engine.activeScene); }
        public static Scene GetSceneByName(string name) { return new Scene(Engine.SceneIndex(name)); }
        public static void LoadScene(int sceneBuildIndex) { Engine.RequestLoad(sceneBuildIndex); }
        public static void LoadScene(string sceneName) { Engine.RequestLoad(Engine.SceneIndex(sceneName)); }
    }
}
