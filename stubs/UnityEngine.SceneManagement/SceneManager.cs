// Stand-in for the Unity engine: SceneManager. There are no scene files: LoadScene unloads the open scene (its root
// objects not marked DontDestroyOnLoad are destroyed at the end of the frame), makes the named scene the active one
// and raises sceneLoaded, where the host (the example program, a test) builds that scene's objects. Loading the
// scene that is already open reloads it the same way. The first scene is named "Game".
using System;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static string activeSceneName = "Game";

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return new Scene(activeSceneName);
        }

        public static void LoadScene(string sceneName)
        {
            bool reload = sceneName == activeSceneName;
            Debug.Log("SceneManager.LoadScene(\"" + sceneName + "\")" + (reload ? ": reloading the open scene" : ": unloading \"" + activeSceneName + "\""));
            foreach (GameObject root in FrameLoop.GetRootGameObjects())
            {
                if (!root.dontDestroyOnLoad)
                {
                    Object.Destroy(root);
                }
            }
            activeSceneName = sceneName;
            if (sceneLoaded != null)
            {
                sceneLoaded(GetActiveScene(), LoadSceneMode.Single);
            }
        }
    }
}
