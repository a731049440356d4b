// Stand-in for Unity's scene manager (not Unity itself). Scenes are not files here: the host
// registers a builder for each build index. A load reports its progress over a few frames, then
// destroys the old scene's objects, builds the new one, wakes and starts it, and raises
// activeSceneChanged.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public static bool operator ==(Scene a, Scene b) => a.buildIndex == b.buildIndex;
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => buildIndex;
    }

    public static class SceneManager
    {
        static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        static Scene active = new Scene { buildIndex = -1 };
        static AsyncOperation loading;
        static int loadingIndex;

        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>The host's side: what builds the scene of a build index.</summary>
        public static void Register(int buildIndex, Action build) => builders[buildIndex] = build;

        public static Scene GetActiveScene() => active;
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene { buildIndex = buildIndex };

        public static void LoadScene(int buildIndex)
        {
            var old = active;
            Engine.DestroyAll();
            active = GetSceneByBuildIndex(buildIndex);
            Engine.Build(builders[buildIndex]);
            Engine.StartScripts();
            activeSceneChanged?.Invoke(old, active);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            loading = new AsyncOperation();
            loadingIndex = sceneBuildIndex;
            return loading;
        }

        /// <summary>Each frame the load goes 0.3 further, and the frame after it reaches 0.9 the
        /// new scene takes over.</summary>
        internal static void Tick()
        {
            if (loading == null) return;
            if (loading.progress < 0.9f)
            {
                loading.progress = Math.Min(0.9f, loading.progress + 0.3f);
                return;
            }
            var op = loading;
            loading = null;
            LoadScene(loadingIndex);
            op.progress = 1f;
        }

        internal static void Reset()
        {
            loading = null;
            active = new Scene { buildIndex = -1 };
        }
    }
}
