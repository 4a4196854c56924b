// Plain stand-in of the Unity engine (UnityEngine): game objects, components, transforms and the
// player loop that calls the scripts, with no rendering, physics or sound. Only the members that
// the game's scripts and its host call are here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Checks only for a null reference. Unity also treats destroyed objects as false.
        /// </summary>
        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null);

        /// <summary>Copies a game object with its components and children under a parent.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = original.Copy();
            copy.name = original.name + "(Clone)";
            copy.transform.parent = parent;
            return copy;
        }
    }

    public class GameObject : Object
    {
        List<Component> components = new List<Component>();
        bool active = true;

        /// <summary>A RectTransform among the types becomes the object's transform, as for UI.</summary>
        public GameObject(string name = "New Game Object", params Type[] types)
        {
            this.name = name;
            Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type type in types.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                Attach((Component)Activator.CreateInstance(type));
            }
        }

        public Transform transform => (Transform)components[0];

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) { active = value; }

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : Component
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
            {
                found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour script)
            {
                PlayerLoop.Add(script);
            }
            return component;
        }

        internal GameObject Copy()
        {
            GameObject copy = (GameObject)MemberwiseClone();
            copy.components = new List<Component>();
            foreach (Component component in components)
            {
                copy.Attach(component.Clone());
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.Copy().transform.parent = copy.transform;
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    public class Transform : Component
    {
        Transform parentTransform;
        List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                // Only the parent link changes and localPosition is kept. Unity's parent setter
                // instead keeps the world position and changes the local one.
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Matches a direct child's name only. Unity's Transform.Find also takes "a/b" paths.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

        /// <summary>
        /// Adds Euler angles component by component. Unity composes the rotations as quaternions.
        /// </summary>
        public void Rotate(Vector3 eulers)
        {
            Vector3 now = localRotation.eulerAngles;
            localRotation = Quaternion.Euler(now.x + eulers.x, now.y + eulers.y, now.z + eulers.z);
        }

        internal override Component Clone()
        {
            Transform copy = (Transform)base.Clone();
            copy.parentTransform = null;
            copy.children = new List<Transform>();
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
    }

    public class Camera : Behaviour { }

    public class Animator : Behaviour
    {
        public float speed = 1;
    }

    public class AudioClip : Object { }

    public class Sprite : Object { }

    /// <summary>Keeps the play state of its clip; nothing is heard.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    /// <summary>A rotation kept as its Euler angles in degrees.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity => new Quaternion();
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        public static bool GetMouseButtonUp(int button) => PlayerLoop.mouseButtonUp == button;
    }

    public static class Application
    {
        public static void Quit() { PlayerLoop.quitting = true; }
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        /// <summary>
        /// NextDouble is below 1, so max is never returned. Unity's float Range includes max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft parses here, so properties and single-quoted strings are also accepted.
        /// Unity's JsonUtility fills only serializable fields.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    /// <summary>
    /// The engine's frame loop, run by the host: Awake when a script is added, Start once before its
    /// first Update, Update every frame, then the tweens advance.
    /// </summary>
    public static class PlayerLoop
    {
        static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        internal static int mouseButtonUp = -1;
        internal static volatile bool quitting;

        internal static void Add(MonoBehaviour script)
        {
            scripts.Add(script);
            Call(script, "Awake");
        }

        /// <summary>Empties the scene: no scripts, no tweens, time at 0.</summary>
        public static void Reset()
        {
            scripts.Clear();
            Tween.tweens.Clear();
            Time.time = 0;
            mouseButtonUp = -1;
            quitting = false;
        }

        /// <summary>GetMouseButtonUp(button) holds for the next frame.</summary>
        public static void ReleaseMouseButton(int button) { mouseButtonUp = button; }

        /// <summary>Runs one frame; false once Application.Quit has ended the loop.</summary>
        public static bool RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour script in scripts.Where(s => !s.started).ToList())
            {
                script.started = true;
                Call(script, "Start");
            }
            // Update is called for every script, even when it is disabled or its object is
            // inactive. Unity skips those.
            foreach (MonoBehaviour script in scripts.ToList())
            {
                Call(script, "Update");
            }
            Tween.AdvanceAll(deltaTime);
            mouseButtonUp = -1;
            if (quitting)
            {
                scripts.ForEach(s => Call(s, "OnApplicationQuit"));
            }
            return !quitting;
        }

        static void Call(MonoBehaviour script, string method)
        {
            try
            {
                script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(script.GetType().Name + "." + method + ": " + e.InnerException);
            }
        }
    }
}
