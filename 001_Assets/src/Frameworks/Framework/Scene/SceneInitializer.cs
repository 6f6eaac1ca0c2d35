/*
 * Adds scenes to the running game additively and only once. AddSceneOnceAsync turns the asset path
 * into a scene name with AssetsLoader.PathToSceneName, checks the loaded scenes for that name, and
 * asks AssetsLoader to add the scene only when no match exists. AdditiveScene starts loading the
 * Global additive scene without waiting for it.
 */
using System.Threading.Tasks;
using Framework.Resource;
using UnityEngine.SceneManagement;

namespace Framework.Scene
{
    public static class SceneInitializer
    {
        public static void AdditiveScene()
        {
            // Returns at once, before the Global scene has finished loading.
            LoadAdditiveScene();
        }

        public static async void LoadAdditiveScene()
        {
            await AddSceneOnceAsync("Assets/Scenes/Additive/Global.unity");
        }
        
        public static async Task AddSceneOnceAsync(string keyPath)
        {
            if (IsSceneAdded(AssetsLoader.PathToSceneName(keyPath)))
            {
                return;
            }
            
            await AssetsLoader.AddSceneAsync(keyPath);
        }

        public static bool IsSceneAdded(string sceneName)
        {
            return GetSceneByName(sceneName, out _);
        }
        
        public static bool GetSceneByName(string sceneName, out UnityEngine.SceneManagement.Scene scene)
        {
            // Checks every scene SceneManager holds now; the first match by name wins, so with
            // duplicate names the lowest index is returned.
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                scene = SceneManager.GetSceneAt(i);
                if (scene.name == sceneName)
                {
                    return true;
                }
            }

            scene = default;
            return false;
        }
    }
}
