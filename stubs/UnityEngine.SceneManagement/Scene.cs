// Stand-in for the Unity engine: Scene (a loaded scene, by name). The active scene's root objects are the scene's
// root GameObjects that are not kept across loads by DontDestroyOnLoad (those live apart, as in Unity).
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly string m_Name;

        internal Scene(string name)
        {
            m_Name = name;
        }

        public bool isLoaded
        {
            get { return m_Name != null && m_Name == SceneManager.activeSceneName; }
        }

        public GameObject[] GetRootGameObjects()
        {
            if (!isLoaded)
            {
                return new GameObject[0];
            }
            return FrameLoop.GetRootGameObjects().Where(g => !g.dontDestroyOnLoad).ToArray();
        }

        public override string ToString()
        {
            return m_Name;
        }
    }
}
