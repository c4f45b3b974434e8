// Stand-in for Unity's UnityEngine.SceneManagement: the host registers the scenes in build order,
// each a name and a builder; a load takes effect at the end of the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public string path { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static int active = -1;
        static int pending = -1;

        /// <summary>The host's side: the next scene of the build order, or a new builder for a name
        /// already there.</summary>
        public static void Register(string name, Action build)
        {
            int index = scenes.FindIndex(scene => scene.name == name);
            if (index >= 0)
                scenes[index] = (name, build);
            else
                scenes.Add((name, build));
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = scenes[active].name, path = PathOf(active) };
        }

        static string PathOf(int index) => "Assets/Scenes/" + scenes[index].name + ".unity";

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= scenes.Count)
                Engine.Log(new ArgumentException("Scene with build index " + sceneBuildIndex + " couldn't be loaded"));
            else
                pending = sceneBuildIndex;
        }

        public static void LoadScene(string sceneName)
        {
            int index = scenes.FindIndex(scene => scene.name == sceneName);
            if (index < 0)
                index = scenes.FindIndex(scene => PathOf(scenes.IndexOf(scene)) == sceneName);
            if (index < 0)
                Engine.Log(new ArgumentException("Scene '" + sceneName + "' couldn't be loaded"));
            else
                pending = index;
        }

        /// <summary>Destroys the old scene, builds the new one, then wakes its scripts.</summary>
        internal static void ApplyPending()
        {
            if (pending < 0)
                return;
            active = pending;
            pending = -1;
            Engine.Clear();
            Engine.building++;
            try
            {
                scenes[active].build();
            }
            finally
            {
                Engine.building--;
            }
            Engine.Wake();
        }
    }
}
