// Engine stand-in: scenes (SceneManager building the scenes the host registered, Scene) and UnityWebRequest.Result.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }

        public string name => SceneManager.names.TryGetValue(handle, out string n) ? n : null;
        public GameObject[] GetRootGameObjects() => Engine.RootTransforms(handle).Select(t => t.gameObject).ToArray();
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string> { [0] = "" };
        internal static readonly List<int> loaded = new List<int> { 0 };
        static readonly List<Action> pending = new List<Action>();
        static int nextHandle = 1;
        internal static int? buildingScene;
        internal static int activeHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Builds a registered scene at once and raises sceneLoaded.</summary>
        internal static Scene Build(string name, LoadSceneMode mode)
        {
            int handle = nextHandle++;
            names[handle] = name;
            loaded.Add(handle);
            int? outer = buildingScene;
            buildingScene = handle;
            try
            {
                builders[name]();
            }
            finally
            {
                buildingScene = outer;
            }
            var scene = new Scene(handle);
            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }

        /// <summary>
        /// The mode only reaches sceneLoaded here: LoadSceneMode.Single unloads none of the scenes
        /// already loaded and does not make the new scene active, whereas Unity closes all loaded
        /// scenes on a Single load and activates the new one.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            pending.Add(() =>
            {
                Build(sceneName, mode);
                op.isDone = true;
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            pending.Add(() =>
            {
                foreach (GameObject root in scene.GetRootGameObjects())
                {
                    Engine.DestroyNow(root);
                }
                loaded.Remove(scene.handle);
                op.isDone = true;
            });
            return op;
        }

        /// <summary>Frame start: runs the loads and unloads asked for during the last frame.</summary>
        internal static bool RunPending()
        {
            Action[] work = pending.ToArray();
            pending.Clear();
            foreach (Action a in work)
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return work.Length > 0;
        }

        internal static void Reset()
        {
            pending.Clear();
            loaded.RemoveAll(h => h != 0);
            activeHandle = 0;
            sceneLoaded = null;
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        /// <summary>
        /// Unity's Result also has InProgress (0) and DataProcessingError (4), which this stub
        /// leaves out; the three values kept here match Unity's numbers.
        /// </summary>
        public enum Result { Success = 1, ConnectionError, ProtocolError }
    }
}
