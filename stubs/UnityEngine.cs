// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.Events): game objects and components
// with their Awake/Start/OnDestroy messages, frames and coroutines, and the few engine services the scripts call.
// Host holds the calls that the engine's player loop makes; the program that plays the engine calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine {
    public class Object {
        /// <summary>
        /// Destroys at once, where Unity defers destruction to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var gameObject = obj as GameObject;
            if (gameObject != null) {
                foreach (var item in gameObject.m_components.ToArray())
                    Destroy(item);
                Host.m_objects.Remove(gameObject);
            }

            var component = obj as Component;
            if (component != null && component.gameObject.m_components.Remove(component))
                component.Send("OnDestroy");
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> m_components = new List<Component>();

        public string name;
        public bool activeSelf { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            Host.m_objects.Add(this);
        }

        public T AddComponent<T>() where T : Component
        {
            var component = Activator.CreateInstance<T>();
            component.gameObject = this;
            m_components.Add(component);
            if (activeSelf)
                component.Wake();
            return component;
        }

        public T GetComponent<T>() where T : Component => m_components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// No OnEnable, OnDisable or Update is ever sent here, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) {
                foreach (var component in m_components.ToArray())
                    component.Wake();
            }
        }
    }

    public class Component : Object {
        internal bool m_awoken, m_started;

        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        internal void Wake()
        {
            if (!m_awoken) {
                m_awoken = true;
                Send("Awake");
            }
        }

        internal void Send(string message)
        {
            var method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null)
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class MonoBehaviour : Component {
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                Host.m_coroutines.Add(routine);
        }
    }

    public static class Host {
        internal static readonly List<GameObject> m_objects = new List<GameObject>();
        internal static readonly List<IEnumerator> m_coroutines = new List<IEnumerator>();

        //Start for the components not yet started, then one step of each running coroutine
        public static void Frame()
        {
            foreach (var component in m_objects.Where(o => o.activeSelf).SelectMany(o => o.m_components).ToList()) {
                if (!component.m_started) {
                    component.m_started = true;
                    component.Send("Start");
                }
            }

            // Yielded values are ignored: each frame moves every coroutine one step, so a
            // WaitForSeconds would not wait as it does in Unity.
            foreach (var routine in m_coroutines.ToList()) {
                if (!routine.MoveNext())
                    m_coroutines.Remove(routine);
            }
        }

        //the player closes: every object is destroyed
        public static void Quit()
        {
            foreach (var gameObject in m_objects.ToList())
                Object.Destroy(gameObject);
            m_coroutines.Clear();
        }
    }

    public static class Debug {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine(message); }
        public static void LogFormat(string format, params object[] args) { Console.WriteLine(format, args); }
    }

    public static class Application {
        public static bool isEditor { get { return false; } }
        public static string persistentDataPath { get; set; }
    }

    public class TextAsset : Object {
        public string text { get; internal set; }
    }

    public static class Resources {
        public static T Load<T>(string path) where T : Object
        {
            // Reads the first file named path, with any extension, from a Resources folder beside
            // the program and returns a TextAsset, so any other T gives null. A missing folder
            // throws here, while Unity returns null for a missing asset.
            var file = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), path + ".*").FirstOrDefault();
            return file == null ? null : new TextAsset() { text = File.ReadAllText(file) } as T;
        }
    }

    public static class JsonUtility {
        /// <summary>
        /// Unlike Unity's JsonUtility, enums are written as names, not numbers, and public
        /// properties are serialized too.
        /// </summary>
        private static readonly JsonSerializerOptions m_options = new JsonSerializerOptions() {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() }
        };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, m_options);

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), m_options);
    }

    public class Texture2D : Object {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public struct Rect {
        public Rect(float x, float y, float width, float height) { }
    }

    public struct Vector2 {
        public Vector2(float x, float y) { }
    }

    public class Animator : Component {
        //the state last played
        public string state { get; private set; }

        public void Play(string stateName) { state = stateName; }
    }
}

namespace UnityEngine.UI {
    public class Image : Component {
        public Sprite sprite;
    }

    public class Text : Component {
        public string text;
    }
}

namespace UnityEngine.Events {
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
