// Stand-in for the maker's framework (CoreFramework): directors, controllers, factories, the state
// machine and the extension helpers, written from what the game's files call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>Kept across scenes; a subclass registers the services the game fetches.</summary>
    public abstract class GlobalDirector : MonoBehaviour
    {
        private static readonly Dictionary<Type, object> s_services = new Dictionary<Type, object>();

        public static T Service<T>() where T : class => s_services.TryGetValue(typeof(T), out var service) ? (T)service : null;

        protected static void RegisterService<T>(T service) where T : class => s_services[typeof(T)] = service;

        protected abstract void OnRegisteringServices();

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            s_services.Clear();
            OnRegisteringServices();
        }
    }

    /// <summary>One a scene: makes its factories, starts the scene and runs its controllers.</summary>
    public abstract class LocalDirector : MonoBehaviour
    {
        private readonly List<Factory> m_factories = new List<Factory>();
        private readonly List<Controller> m_controllers = new List<Controller>();

        protected abstract void OnRegisteringLocalServices();

        protected abstract void StartInitialisedState();

        protected void RegisterFactory(Factory factory) => m_factories.Add(factory);

        public T GetFactory<T>() where T : Factory => m_factories.OfType<T>().FirstOrDefault();

        internal void AddController(Controller controller) => m_controllers.Add(controller);

        private void Start()
        {
            OnRegisteringLocalServices();
            foreach (var factory in m_factories)
            {
                factory.m_ownerDirector = this;
                factory.OnCompleteInitialisation();
            }
            StartInitialisedState();
        }

        private void Update()
        {
            foreach (var controller in m_controllers.ToArray()) controller.Update();
        }

        private void OnDestroy()
        {
            foreach (var controller in m_controllers) controller.OnDispose();
        }
    }

    public abstract class Controller
    {
        protected LocalDirector m_localDirector;

        protected Controller(LocalDirector localDirector)
        {
            m_localDirector = localDirector;
            localDirector.AddController(this);
        }

        public virtual void Update() { }

        public virtual void OnDispose() { }
    }

    public abstract class SceneController : Controller
    {
        protected AudioService m_audioService;
        protected SceneService m_sceneService;

        protected SceneController(LocalDirector localDirector, MonoBehaviour view, string sceneName) : base(localDirector)
        {
            m_audioService = GlobalDirector.Service<AudioService>();
            m_sceneService = GlobalDirector.Service<SceneService>();
        }
    }

    public abstract class Factory
    {
        protected internal LocalDirector m_ownerDirector;

        protected internal virtual void OnCompleteInitialisation() { }
    }

    public abstract class FSMData
    {
        internal readonly Dictionary<(int action, int from), int> m_transitions = new Dictionary<(int, int), int>();

        protected void AddTransitionInfo(Enum action, Enum from, Enum to)
        {
            m_transitions[(Convert.ToInt32(action), Convert.ToInt32(from))] = Convert.ToInt32(to);
        }
    }

    public sealed class FSM<T> where T : FSMData, new()
    {
        private readonly T m_data = new T();
        private readonly Dictionary<int, (Action start, Action update, Action end)> m_bindings = new Dictionary<int, (Action, Action, Action)>();
        private int m_state = -1;

        public void AddStateBinding(Enum state, Action start, Action update = null, Action end = null)
        {
            m_bindings[Convert.ToInt32(state)] = (start, update, end);
        }

        public void Start<TState>(TState state) where TState : Enum => Enter(Convert.ToInt32(state));

        public void Update()
        {
            if (m_bindings.TryGetValue(m_state, out var binding)) binding.update.SafeInvoke();
        }

        /// <summary>Follows the transition declared for this action from the current state, if any.</summary>
        public void ExecuteAction(Enum action)
        {
            if (!m_data.m_transitions.TryGetValue((Convert.ToInt32(action), m_state), out int next)) return;
            if (m_bindings.TryGetValue(m_state, out var binding)) binding.end.SafeInvoke();
            Enter(next);
        }

        public int GetCurrentState() => m_state;

        private void Enter(int state)
        {
            m_state = state;
            if (m_bindings.TryGetValue(state, out var binding)) binding.start.SafeInvoke();
        }
    }

    public static class Extensions
    {
        public static void SafeSetActive(this GameObject gameObject, bool active)
        {
            if (gameObject != null) gameObject.SetActive(active);
        }

        public static void SafeToggleActive(this GameObject gameObject)
        {
            if (gameObject != null) gameObject.SetActive(!gameObject.activeSelf);
        }

        public static void SafeInvoke(this Action action) => action?.Invoke();

        public static void SafeInvoke<T>(this Action<T> action, T arg) => action?.Invoke(arg);

        public static void PlayAnimation(this Animator animator, string stateName, Action onComplete = null) => animator.Play(stateName, onComplete);
    }

    public static class ResourceUtils
    {
        public static GameObject LoadAndInstantiateGameObject(string path, string name)
        {
            var instance = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(path));
            instance.name = name;
            return instance;
        }
    }

    public static class StringExtension
    {
        public static string FormatURL(string text) => Uri.EscapeDataString(text);
    }
}
