// Stand-in for Unity's SceneManager (UnityEngine.SceneManagement): each scene's content comes from a builder that the host registers.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        internal static void Register(string name, Action build) => Engine._sceneBuilders[name] = build;

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.LoadScene(sceneName, mode);
    }
}
