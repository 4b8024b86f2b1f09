// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): not the engine, only the members
// that this project's scripts call, written from those calls so that the scripts build and run
// outside the editor. Engine is the host's side: the scene's objects and the frame loop.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// A live copy of the original's object, with its components and children and their field
        /// values; a field that points into the original points into the copy.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Engine.Copy(source, null, copies);
            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                if (pair.Key is Component && !(pair.Key is Transform)) Engine.CopyFields(pair.Key, pair.Value, copies);
            }
            Engine.Awaken(copy);
            return (T)copies[original];
        }

        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) Engine.Remove(go);
        }

        // The host loads one scene only, so nothing is ever unloaded.
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>The live components of type T whose objects are active in the hierarchy.</summary>
        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return Engine.scene.Where(go => go.Live && go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool template;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = Attach(new Transform());
            Engine.scene.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        // A prefab and its children are templates: copied, never run.
        internal bool Live => !template && (transform.parent == null || transform.parent.gameObject.Live);

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = Attach(new T());
            if (Live) Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>Calls the named method, public or private, on every script of this object.</summary>
        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour script in components.OfType<MonoBehaviour>().ToList()) Engine.Send(script, methodName);
        }

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parent_transform;

        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return parent_transform; }
            set
            {
                parent_transform?.children.Remove(this);
                parent_transform = value;
                value?.children.Add(this);
            }
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        /// <summary>An orthographic view: the screen's height spans twice the size.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float units = 2f * orthographicSize / Screen.height;
            Vector3 centre = transform.position;
            return new Vector3(centre.x + (position.x - Screen.width / 2f) * units, centre.y + (position.y - Screen.height / 2f) * units, centre.z + position.z);
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool enabled { get; set; } = true;
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        // The sound device's part: the clip is named, not heard.
        public void PlayOneShot(AudioClip clip)
        {
            System.Console.WriteLine("sound: " + clip.name);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public class HideInInspectorAttribute : System.Attribute { }

    public enum KeyCode { Escape }

    // Set by the host.
    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    // Set by the host; a pressed key is down for the next frame only.
    public static class Input
    {
        private static readonly HashSet<KeyCode> keys_down = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key)
        {
            return keys_down.Contains(key);
        }

        public static void PressKey(KeyCode key)
        {
            keys_down.Add(key);
        }

        internal static void ReleaseKeys()
        {
            keys_down.Clear();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; set; }
    }

    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        public static int Range(int min, int max)
        {
            return generator.Next(min, max);
        }
    }

    public static class Application
    {
        public static event System.Action quitting;

        public static void OpenURL(string url)
        {
            System.Console.WriteLine("open URL: " + url);
        }

        public static void Quit()
        {
            System.Console.WriteLine("quit");
            quitting?.Invoke();
        }
    }

    /// <summary>
    /// The engine's part that runs the scene: Awake when a script is added or instantiated, Start
    /// once before its first Update, Update each frame while its object is active.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        /// <summary>Empties the scene, as loading a new one does.</summary>
        public static void NewScene()
        {
            scene.Clear();
            started.Clear();
            Input.ReleaseKeys();
        }

        /// <summary>An object that Instantiate copies and that takes no part in frames.</summary>
        public static GameObject Prefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.template = true;
            return prefab;
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            List<MonoBehaviour> scripts = scene.Where(go => go.Live && go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour script in scripts)
            {
                if (started.Add(script)) Send(script, "Start");
            }
            foreach (MonoBehaviour script in scripts)
            {
                if (script.gameObject.activeInHierarchy && scene.Contains(script.gameObject)) Send(script, "Update");
            }
            Input.ReleaseKeys();
        }

        // Unity calls its messages by name, and scripts may declare them private.
        internal static void Send(Component component, string message)
        {
            MethodInfo method = component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal static void Remove(GameObject go)
        {
            scene.Remove(go);
            foreach (Transform child in go.transform.children) Remove(child.gameObject);
        }

        internal static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            copy.transform.parent = parent;
            copy.transform.position = source.transform.position;
            copy.transform.localScale = source.transform.localScale;
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            foreach (Component component in source.components.Where(c => !(c is Transform)))
            {
                copies[component] = copy.Attach((Component)System.Activator.CreateInstance(component.GetType()));
            }
            foreach (Transform child in source.transform.children) Copy(child.gameObject, copy.transform, copies);
            return copy;
        }

        internal static void CopyFields(Object source, Object copy, Dictionary<Object, Object> copies)
        {
            copy.name = source.name;
            for (System.Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(source);
                    if (value is Object reference && copies.TryGetValue(reference, out Object inside)) value = inside;
                    field.SetValue(copy, value);
                }
            }
        }

        internal static void Awaken(GameObject go)
        {
            go.SendMessage("Awake");
            foreach (Transform child in go.transform.children.ToList()) Awaken(child.gameObject);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
    }
}
