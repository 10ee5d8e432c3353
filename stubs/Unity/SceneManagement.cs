// Engine stand-in (not Unity): scenes are builders the host registers by name. A load takes effect
// at the end of the frame: the scene's objects are destroyed, except those kept with
// DontDestroyOnLoad, and the builder makes the new scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        /// <summary>The scene loaded last.</summary>
        public static string activeSceneName { get; private set; }

        /// <summary>The host registers what Unity would read from a scene file.</summary>
        public static void Register(string sceneName, Action builder) { builders[sceneName] = builder; }

        public static void LoadScene(string sceneName) { Load(sceneName, new AsyncOperation()); }

        /// <summary>Progress moves on for a frame, then the scene loads at the end of the next one.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            PlayerLoop.endOfFrameAction += () =>
            {
                operation.progress = 0.9f;
                Load(sceneName, operation);
            };
            return operation;
        }

        static void Load(string sceneName, AsyncOperation operation)
        {
            if (!builders.ContainsKey(sceneName)) throw new ArgumentException("Scene '" + sceneName + "' is not registered");
            PlayerLoop.endOfFrameAction += () =>
            {
                Debug.Log("Loading scene " + sceneName);
                PlayerLoop.UnloadScene();
                activeSceneName = sceneName;
                builders[sceneName]();
                operation.progress = 1;
                operation.isDone = true;
            };
        }
    }
}
