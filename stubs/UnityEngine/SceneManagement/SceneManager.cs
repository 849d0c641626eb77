// Stand-in for UnityEngine.SceneManagement: loading a scene destroys what is not kept (DontDestroyOnLoad, DontSave) and gives the active scene a new handle.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int handle { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene _active = new Scene { handle = 1 };

        public static Scene GetActiveScene()
        {
            return _active;
        }

        public static void LoadScene(string sceneName)
        {
            foreach (GameObject go in EngineLoop.Objects.ToArray())
            {
                GameObject root = go.transform.root.gameObject;
                if (!root._dontDestroyOnLoad && (root.hideFlags & HideFlags.DontSave) != HideFlags.DontSave)
                {
                    EngineLoop.DestroyNow(root);
                }
            }
            _active = new Scene { handle = _active.handle + 1 };
        }
    }
}
