// Stand-in for Unity's scene management: scenes are built by code that the start registers (Host.RegisterScene).
using System;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal readonly SceneData m_data;
        internal Scene(SceneData data) { m_data = data; }

        public string name { get { return m_data == null ? null : m_data.name; } }
        public int buildIndex { get { return m_data == null ? -1 : m_data.buildIndex; } }
        public bool isLoaded { get { return m_data != null && m_data.isLoaded; } }
        /// <summary>
        /// A default Scene gives an empty array here, and a scene that is not loaded still gives
        /// its roots; Unity throws an ArgumentException for an invalid or unloaded scene.
        /// </summary>
        public GameObject[] GetRootGameObjects() { return m_data == null ? new GameObject[0] : m_data.roots.ToArray(); }

        public static bool operator ==(Scene a, Scene b) { return a.m_data == b.m_data; }
        public static bool operator !=(Scene a, Scene b) { return a.m_data != b.m_data; }
        public override bool Equals(object other) { return other is Scene && ((Scene)other).m_data == m_data; }
        public override int GetHashCode() { return m_data == null ? 0 : m_data.handle; }
    }

    public class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // A load completes at the end of the frame (an async one on a later frame), then sceneLoaded fires.
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.RequestLoad(sceneName, -1, mode, false); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Engine.RequestLoad(null, sceneBuildIndex, mode, false); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Engine.RequestLoad(sceneName, -1, mode, true); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Engine.RequestLoad(null, sceneBuildIndex, mode, true); }

        public static Scene GetActiveScene() { return new Scene(Engine.s_active); }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode)
        {
            if (sceneLoaded == null) return;
            foreach (Delegate d in sceneLoaded.GetInvocationList())
            {
                UnityAction<Scene, LoadSceneMode> handler = (UnityAction<Scene, LoadSceneMode>)d;
                Engine.SafeCall(() => handler(scene, mode));
            }
        }

        internal static void ClearHandlers() { sceneLoaded = null; }
    }
}
