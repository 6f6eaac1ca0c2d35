// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): scenes are the builders registered with
// Engine.RegisterScene; loads run at the start of the next frame (see Engine).
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        Engine.SceneData Data => Engine.SceneByHandle(m_Handle);
        public int handle => m_Handle;
        public string name => Data?.name;
        public string path => Data?.path;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.isLoaded ?? false;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects() => Data?.roots.Select(t => t.gameObject).ToArray() ?? Array.Empty<GameObject>();
        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public bool Equals(Scene other) => other.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static void RaiseSceneLoaded(Scene s, LoadSceneMode m) { try { sceneLoaded?.Invoke(s, m); } catch (Exception e) { Debug.LogException(e); } }
        internal static void RaiseSceneUnloaded(Scene s) { try { sceneUnloaded?.Invoke(s); } catch (Exception e) { Debug.LogException(e); } }
        internal static void RaiseActiveSceneChanged(Scene a, Scene b) { try { activeSceneChanged?.Invoke(a, b); } catch (Exception e) { Debug.LogException(e); } }

        public static int sceneCount => Engine.LoadedScenes.Count;
        public static Scene GetActiveScene() => new Scene(Engine.ActiveSceneData.handle);
        public static bool SetActiveScene(Scene scene) => Engine.SetActiveScene(Engine.SceneByHandle(scene.handle));
        public static Scene GetSceneAt(int index) => new Scene(Engine.LoadedScenes[index].handle);
        public static Scene GetSceneByName(string name) =>
            new Scene(Engine.LoadedScenes.FirstOrDefault(s => string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase) || s.path == name)?.handle ?? 0);
        public static Scene GetSceneByPath(string scenePath) =>
            new Scene(Engine.LoadedScenes.FirstOrDefault(s => string.Equals(s.path, scenePath, StringComparison.OrdinalIgnoreCase))?.handle ?? 0);
        public static Scene GetSceneByBuildIndex(int buildIndex) =>
            new Scene(Engine.LoadedScenes.FirstOrDefault(s => s.buildIndex == buildIndex)?.handle ?? 0);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(sceneBuildIndex, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            int i = Engine.FindRegisteredScene(sceneName);
            if (i < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            return Engine.QueueLoad(i, mode);
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (Engine.RegisteredScenePath(sceneBuildIndex) == null)
            {
                Debug.LogError("Cannot load scene: Invalid scene name (empty string) and invalid build index " + sceneBuildIndex);
                return null;
            }
            return Engine.QueueLoad(sceneBuildIndex, mode);
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) => Unload(Engine.SceneByHandle(scene.handle));
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        static AsyncOperation Unload(Engine.SceneData sd)
        {
            if (sd == null || !sd.isLoaded) { Debug.LogError("Scene to unload is invalid"); return null; }
            if (Engine.LoadedScenes.Count <= 1) { Debug.LogWarning("Unloading the last loaded scene is not supported."); return null; }
            return Engine.QueueUnload(sd);
        }

    }
}
