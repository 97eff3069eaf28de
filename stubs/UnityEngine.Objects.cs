/*
 * Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
 * MonoBehaviour, Transform, RectTransform, Canvas, Font, Resources). It keeps the live objects in
 * memory so that components, hierarchies and lookups behave as the plug-in expects; there is no
 * rendering, layout, physics or scene file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        /// <summary>The engine destroys at the end of the frame; the stand-in destroys at once.</summary>
        public static void Destroy(Object obj)
        {
            ((GameObject)obj).DestroyNow();
        }

        /// <summary>The stand-in loads no scenes, so every object already outlives them.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode)
            where T : Object
        {
            return EngineLoop.Live
                .Where(go => findObjectsInactive == FindObjectsInactive.Include || go.activeInHierarchy)
                .SelectMany(go => go.Components)
                .OfType<T>()
                .ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _destroyed;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform)) || components.Contains(typeof(Canvas));
            transform = (Transform)Attach(rect ? typeof(RectTransform) : typeof(Transform));
            EngineLoop.Live.Add(this);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        internal bool activeInHierarchy =>
            activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // No OnEnable or OnDisable is sent here, unlike Unity, which calls them on the
            // object's behaviours when activity changes.
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>()
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        private Component AddComponent(Type type)
        {
            Component component = Attach(type);
            // Only Awake is called here; Unity also calls OnEnable right after it and Start before
            // the component's first Update.
            EngineLoop.Call(component, "Awake");
            return component;
        }

        private Component Attach(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        /// <summary>Children go first; each MonoBehaviour hears OnDestroy before it is dropped.</summary>
        internal void DestroyNow()
        {
            if (_destroyed)
            {
                return;
            }

            _destroyed = true;
            foreach (Transform child in transform.Children.ToList())
            {
                child.gameObject.DestroyNow();
            }

            foreach (MonoBehaviour behaviour in Components.OfType<MonoBehaviour>().ToList())
            {
                EngineLoop.Call(behaviour, "OnDestroy");
            }

            transform.SetParent(null, false);
            EngineLoop.Live.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null && (includeInactive || t.gameObject.activeInHierarchy))
                {
                    return found;
                }
            }

            return default(T);
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            if (routine.MoveNext())
            {
                // Whatever the routine yields, it resumes once in each later RunFrame, after all
                // Updates. Unity instead waits on the yielded value, so WaitForEndOfFrame resumes
                // after rendering and WaitForSeconds after that time.
                EngineLoop.Running.Add(coroutine);
            }

            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            EngineLoop.Running.Remove(routine);
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            // worldPositionStays is ignored because nothing has a position here; Unity adjusts the
            // local transform to keep the world one when it is true.
            this.parent?.Children.Remove(this);
            this.parent = parent;
            parent?.Children.Add(this);
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>Layout values are stored only; nothing is laid out.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class Font : Object
    {
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new()
        {
            // Any path yields a new empty object carrying that name; Unity returns its real
            // built-in asset and reports an error for an unknown path.
            return new T { name = path };
        }
    }

    /// <summary>
    /// The engine's own part, stand-in only: the live objects, the running coroutines and the
    /// keys pressed, and the frame loop that the host's part drives.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal static readonly List<Coroutine> Running = new List<Coroutine>();
        internal static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Queued = new HashSet<KeyCode>();

        /// <summary>The key goes down in the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            Queued.Add(key);
        }

        /// <summary>
        /// Update on every MonoBehaviour whose GameObject and parents are active, then each running
        /// coroutine resumes once; a coroutine whose object is gone or inactive ends.
        /// </summary>
        public static void RunFrame(float unscaledDeltaTime)
        {
            Time.unscaledDeltaTime = unscaledDeltaTime;
            Pressed.UnionWith(Queued);
            Queued.Clear();

            foreach (MonoBehaviour behaviour in Live.SelectMany(go => go.Components).OfType<MonoBehaviour>().ToList())
            {
                if (Live.Contains(behaviour.gameObject) && behaviour.gameObject.activeInHierarchy)
                {
                    Call(behaviour, "Update");
                }
            }

            foreach (Coroutine coroutine in Running.ToList())
            {
                GameObject owner = coroutine.Owner.gameObject;
                if (!Live.Contains(owner) || !owner.activeInHierarchy || !coroutine.Routine.MoveNext())
                {
                    Running.Remove(coroutine);
                }
            }

            Pressed.Clear();
        }

        /// <summary>Destroys every object, for tests that start from an empty world.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Live.ToList())
            {
                go.DestroyNow();
            }

            Running.Clear();
            Pressed.Clear();
            Queued.Clear();
            Time.unscaledDeltaTime = 0f;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        internal static void Call(object target, string message)
        {
            target.GetType()
                .GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(target, null);
        }
    }
}
