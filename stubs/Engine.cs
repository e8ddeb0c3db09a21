// Stand-in for the Unity engine (UnityEngine): objects, components, transforms, frames, scenes,
// prefabs and resources. A plain stand-in, not a rebuilt engine: nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        private string m_name;
        internal bool m_destroyed;

        public virtual string name { get => m_name; set => m_name = value; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.m_destroyed, bNull = b is null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static GameObject Instantiate(GameObject original) => Engine.Clone(original);

        /// <summary>
        /// In this stub, destruction happens at once: the object compares equal to null straight
        /// away and OnDestroy runs now. Unity delays destruction until after the current Update
        /// loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is Component component)
            {
                Engine.Kill(component);
                component.gameObject.m_components.Remove(component);
                return;
            }
            var gameObject = (GameObject)obj;
            gameObject.transform.SetParent(null);
            Engine.s_roots.Remove(gameObject);
            Engine.Kill(gameObject);
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            (obj as GameObject ?? ((Component)obj).gameObject).m_keepOnLoad = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_active = true;
        internal bool m_keepOnLoad;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            // New GameObjects get a RectTransform here, unlike Unity, which gives objects made
            // from code a plain Transform.
            Engine.Attach(this, new RectTransform());
            Engine.s_roots.Add(this);
        }

        public Transform transform => (Transform)m_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only a flag changes in this stub, while Unity also runs OnEnable or OnDisable, and Awake
        /// on first activation.
        /// </summary>
        public void SetActive(bool value) => m_active = value;

        public T GetComponent<T>() where T : class => m_components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() where T : class => m_components.OfType<T>().ToArray();

        /// <summary>
        /// Inactive children are searched too, unlike Unity's default, which skips inactive
        /// objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class
        {
            return GetComponent<T>() ?? transform.m_children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));

        /// <summary>
        /// Awake runs here even on an inactive object, and empty public or serialized fields first
        /// get new child objects. Unity waits for activation and leaves such fields null.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            Engine.Attach(this, component);
            Engine.Wire(component);
            Engine.Call(component, "Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent => m_parent;
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        // There are no world positions here, so worldPositionStays changes nothing.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (m_parent != null) m_parent.m_children.Remove(this);
            else Engine.s_roots.Remove(gameObject);
            m_parent = parent;
            if (parent != null) parent.m_children.Add(this);
            else if (!gameObject.m_destroyed) Engine.s_roots.Add(gameObject);
        }
    }

    public class RectTransform : Transform { }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub, so setting it runs no OnEnable or OnDisable as Unity's
        /// property does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;
    }

    public sealed class Animator : Behaviour
    {
        public string currentState { get; private set; }

        // Clips have no length here: a clip ends on the next frame, then onClipEnd runs.
        public void Play(string stateName, Action onClipEnd = null)
        {
            currentState = stateName;
            Engine.s_clips.Add((this, onClipEnd, Engine.s_frame));
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "1.0.0.0";
        public static string persistentDataPath = Path.GetTempPath();
        public static readonly List<string> openedURLs = new List<string>();

        /// <summary>
        /// Records and logs the address instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url)
        {
            openedURLs.Add(url);
            Debug.Log("OpenURL " + url);
        }
    }

    public struct Touch
    {
        public Vector2 position;
    }

    public static class Input
    {
        private static Touch[] s_touches = new Touch[0];

        public static int touchCount => s_touches.Length;
        public static Touch GetTouch(int index) => s_touches[index];

        /// <summary>Stands in for the fingers on the screen until the next call.</summary>
        public static void SetTouches(params Vector2[] positions) => s_touches = positions.Select(p => new Touch { position = p }).ToArray();
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject))
            {
                return Engine.s_prefabs.TryGetValue(path, out var prefab) ? prefab as T : null;
            }
            if (typeof(T) == typeof(Sprite))
            {
                // Any path gives a new Sprite in this stub and never null, unlike Unity, which
                // returns null for a missing asset.
                return new Sprite { name = path } as T;
            }
            string file = new[] { ".json", ".txt" }.Select(e => Path.Combine(AppContext.BaseDirectory, "Resources", path + e)).FirstOrDefault(File.Exists);
            return file == null ? null : new TextAsset { name = path, text = File.ReadAllText(file) } as T;
        }
    }

    public sealed class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    /// <summary>
    /// The player loop, scenes and prefabs: what Unity itself does around the game's scripts.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> s_roots = new List<GameObject>();
        internal static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
        internal static readonly List<(Animator animator, Action onEnd, long frame)> s_clips = new List<(Animator, Action, long)>();
        internal static long s_frame;
        private static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        private static string s_pendingScene;

        public static IReadOnlyList<GameObject> roots => s_roots;

        /// <summary>The roots of the loaded scene: those not kept by DontDestroyOnLoad.</summary>
        public static IEnumerable<GameObject> sceneRoots => s_roots.Where(r => !r.m_keepOnLoad);

        public static void RegisterScene(string sceneName, Action build) => s_scenes[sceneName] = build;

        /// <summary>Takes the object out of the scene: it becomes an asset that Resources.Load finds.</summary>
        public static void RegisterPrefab(string path, GameObject prefab)
        {
            s_roots.Remove(prefab);
            s_prefabs[path] = prefab;
        }

        public static void LoadScene(string sceneName) => s_pendingScene = sceneName;

        /// <summary>Destroys every object and forgets what is pending: a new start of the player.</summary>
        public static void Reset()
        {
            foreach (var root in s_roots.ToArray()) Object.Destroy(root);
            s_prefabs.Clear();
            s_clips.Clear();
            s_pendingScene = null;
            DG.Tweening.DOTween.s_tweens.Clear();
        }

        /// <summary>One frame of dt seconds; input, such as a tap, is handled first.</summary>
        public static void Frame(float dt, Action input = null)
        {
            s_frame++;
            Time.deltaTime = dt;
            input?.Invoke();
            var behaviours = new List<MonoBehaviour>();
            foreach (var root in s_roots.ToArray()) CollectActive(root, behaviours);
            foreach (var behaviour in behaviours.Where(b => b != null && b.enabled && !b.m_started))
            {
                behaviour.m_started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in behaviours.Where(b => b != null && b.enabled && b.gameObject.activeInHierarchy)) Call(behaviour, "Update");

            var ended = s_clips.Where(c => c.frame < s_frame).ToList();
            s_clips.RemoveAll(c => c.frame < s_frame);
            foreach (var clip in ended.Where(c => c.animator != null)) clip.onEnd?.Invoke();

            DG.Tweening.DOTween.Step(dt);

            if (s_pendingScene != null)
            {
                string sceneName = s_pendingScene;
                s_pendingScene = null;
                foreach (var root in s_roots.Where(r => !r.m_keepOnLoad).ToArray()) Object.Destroy(root);
                s_scenes[sceneName]();
            }
        }

        private static void CollectActive(GameObject gameObject, List<MonoBehaviour> into)
        {
            if (!gameObject.m_active) return;
            into.AddRange(gameObject.m_components.OfType<MonoBehaviour>().Where(b => b.enabled));
            foreach (var child in gameObject.transform.m_children.ToArray()) CollectActive(child.gameObject, into);
        }

        internal static void Attach(GameObject gameObject, Component component)
        {
            component.gameObject = gameObject;
            gameObject.m_components.Add(component);
        }

        internal static void Call(Component component, string method)
        {
            if (!(component is MonoBehaviour)) return;
            for (var type = component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
            {
                var info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (info != null)
                {
                    info.Invoke(component, null);
                    return;
                }
            }
        }

        internal static void Kill(GameObject gameObject)
        {
            foreach (var child in gameObject.transform.m_children.ToArray()) Kill(child.gameObject);
            foreach (var component in gameObject.m_components.ToArray()) Kill(component);
            gameObject.m_destroyed = true;
        }

        internal static void Kill(Component component)
        {
            if (component.m_destroyed) return;
            if (component is MonoBehaviour) Call(component, "OnDestroy");
            component.m_destroyed = true;
        }

        /// <summary>The fields a scene would set: public or [SerializeField], from the type down to Component.</summary>
        private static FieldInfo[] SerializedFields(Type type)
        {
            if (!s_fields.TryGetValue(type, out var fields))
            {
                var list = new List<FieldInfo>();
                for (var t = type; t != typeof(Component); t = t.BaseType)
                {
                    list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))));
                }
                s_fields[type] = fields = list.ToArray();
            }
            return fields;
        }

        /// <summary>
        /// Stands in for the scene file: each empty field that holds a GameObject or a component gets
        /// a new child of that name, carrying that component.
        /// </summary>
        internal static void Wire(Component component)
        {
            foreach (var field in SerializedFields(component.GetType()))
            {
                if (field.GetValue(component) != null || field.FieldType.IsAbstract) continue;
                if (field.FieldType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(field.FieldType)) continue;
                var child = new GameObject(field.Name);
                child.transform.SetParent(component.transform, false);
                object value = child;
                if (typeof(Transform).IsAssignableFrom(field.FieldType)) value = child.transform;
                else if (field.FieldType != typeof(GameObject)) value = child.AddComponent(field.FieldType);
                field.SetValue(component, value);
            }
        }

        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(original, map);
            foreach (var pair in map.Where(p => p.Key is Component))
            {
                foreach (var field in SerializedFields(pair.Key.GetType()))
                {
                    object value = field.GetValue(pair.Key);
                    // Only references to cloned objects, alone or in lists, are remapped. Any
                    // other reference value, such as a List<int>, is shared by clone and original,
                    // unlike Unity, which copies serialized values.
                    if (value is Object obj && map.TryGetValue(obj, out var mapped)) value = mapped;
                    else if (value is IList list && !(value is Array) && field.FieldType.GetGenericArguments().FirstOrDefault()?.IsSubclassOf(typeof(Object)) == true)
                    {
                        var newList = (IList)Activator.CreateInstance(field.FieldType);
                        foreach (var item in list) newList.Add(item is Object o && map.TryGetValue(o, out var m) ? m : item);
                        value = newList;
                    }
                    field.SetValue(pair.Value, value);
                }
            }
            copy.name = original.name + "(Clone)";
            // Awake runs on every cloned component, inactive ones included, while Unity calls
            // Awake only on objects active in the hierarchy.
            foreach (var component in map.Values.OfType<Component>().ToArray()) Call(component, "Awake");
            return copy;
        }

        private static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { m_active = original.m_active };
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var component in original.m_components.Skip(1))
            {
                var newComponent = (Component)Activator.CreateInstance(component.GetType());
                Attach(copy, newComponent);
                map[component] = newComponent;
            }
            foreach (var child in original.transform.m_children)
            {
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }
    }
}
