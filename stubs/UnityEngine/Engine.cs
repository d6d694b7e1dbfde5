// Stand-in for the Unity engine: its frame loop, scene loading and game time, for the start and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Object> doomed = new();
        internal static readonly List<Coroutine> coroutines = new();
        private static readonly Dictionary<string, Action> builders = new();
        internal static string pendingScene;

        public static string Scene { get; private set; }

        /// <summary>
        /// Every line that the stand-in printed since the last quit: clips played, scenes loaded, Debug.Log.
        /// </summary>
        public static readonly List<string> Log = new();

        internal class Coroutine
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            private int frame;
            private float resumeAt;

            public bool Due => Time.frameCount > frame && Time.time >= resumeAt;

            public bool Step()
            {
                if (!routine.MoveNext())
                {
                    return false;
                }

                frame = Time.frameCount;
                resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
                return true;
            }
        }

        internal static void Print(string line)
        {
            Log.Add(line);
            Console.WriteLine(line);
        }

        public static void Register(string scene, Action build) => builders[scene] = build;

        /// <summary>
        /// Destroys every object not kept by DontDestroyOnLoad, then builds the scene at once.
        /// </summary>
        public static void Load(string scene)
        {
            foreach (var gameObject in objects.Where(o => !Root(o).kept).ToList())
            {
                Kill(gameObject);
            }

            Scene = scene;
            Print("scene " + scene);
            builders[scene]();
        }

        /// <summary>
        /// The live components of type T, in the order their objects were made.
        /// </summary>
        public static IEnumerable<T> Find<T>() => objects.SelectMany(o => o.components).OfType<T>();

        /// <summary>
        /// Sets a script's field by name, as the engine does with [SerializeField] fields when it loads a scene.
        /// </summary>
        public static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SetValue(target, value);

        /// <summary>
        /// One frame: Start, Update, coroutines, then destroys and scene loads, then time moves on.
        /// </summary>
        public static void Frame()
        {
            var live = Find<MonoBehaviour>().Where(b => b.awoken && b.gameObject.activeSelf).ToList();
            foreach (var behaviour in live.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }

            foreach (var behaviour in live.Where(b => b.gameObject.activeSelf))
            {
                behaviour.Send("Update");
            }

            foreach (var coroutine in coroutines.ToList())
            {
                if (coroutine.owner.destroyed || coroutine.Due && !coroutine.Step())
                {
                    coroutines.Remove(coroutine);
                }
            }

            foreach (var obj in doomed.ToList())
            {
                if (obj is GameObject gameObject)
                {
                    Kill(gameObject);
                }

                obj.destroyed = true;
            }

            doomed.Clear();
            if (pendingScene != null)
            {
                var scene = pendingScene;
                pendingScene = null;
                Load(scene);
            }

            Time.frameCount++;
            Time.time += Time.deltaTime;
        }

        /// <summary>
        /// OnApplicationQuit, then every object is destroyed and time starts again from 0.
        /// </summary>
        public static void Quit()
        {
            foreach (var behaviour in Find<MonoBehaviour>().Where(b => b.awoken).ToList())
            {
                behaviour.Send("OnApplicationQuit");
            }

            foreach (var gameObject in objects.ToList())
            {
                Kill(gameObject);
            }

            coroutines.Clear();
            doomed.Clear();
            Log.Clear();
            pendingScene = null;
            Scene = null;
            Time.time = 0f;
            Time.frameCount = 0;
        }

        internal static GameObject Root(Object obj)
        {
            var transform = obj is Component component ? component.transform : ((GameObject)obj).transform;
            while (transform.parent != null)
            {
                transform = transform.parent;
            }

            return transform.gameObject;
        }

        private static void Kill(GameObject gameObject)
        {
            if (gameObject.destroyed)
            {
                return;
            }

            foreach (var child in objects.Where(o => o.transform.parent?.gameObject == gameObject).ToList())
            {
                Kill(child);
            }

            if (gameObject.activeSelf)
            {
                foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().Where(b => b.awoken))
                {
                    behaviour.Send("OnDisable");
                }
            }

            gameObject.destroyed = true;
            gameObject.components.ForEach(c => c.destroyed = true);
            objects.Remove(gameObject);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }

        /// <summary>
        /// Game time, never the wall clock: one step of 1/targetFrameRate a frame (60 a second while it is unset).
        /// </summary>
        public static float deltaTime => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Loads at the end of the frame, through the builder registered for that name.
        /// </summary>
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
    }
}
