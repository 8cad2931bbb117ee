// Stand-in for the Unity engine: scenes (none are written; LoadScene records the name)
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly string sceneName;

        internal Scene(string name)
        {
            sceneName = name;
        }

        public string name
        {
            get { return sceneName; }
        }
    }

    public static class SceneManager
    {
        // Stand-in only: the last scene asked for.
        public static string LastLoaded { get; internal set; }

        public static void LoadScene(string sceneName)
        {
            LastLoaded = sceneName;
        }
    }
}
