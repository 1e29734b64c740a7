// Stand-in for Unity's engine: scene objects, behaviours and the frame loop that runs Start, Update and
// coroutines on a game clock that advances a fixed step a frame. Written from what the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        public string name;
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
            Engine.Objects.Add(this);
        }

        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        // Public string fields start as "", as Unity's serializer gives them.
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            foreach (FieldInfo field in type.GetFields().Where(f => f.FieldType == typeof(string) && f.GetValue(component) == null))
            {
                field.SetValue(component, "");
            }
            _components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        internal IEnumerable<Component> Components => _components;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Quaternion rotation { get; set; } = new Quaternion(0, 0, 0, 1);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Step(routine);
        }
    }

    public class WaitForSeconds
    {
        public readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public class AsyncOperation
    {
        internal readonly Task Work;

        internal AsyncOperation(Task work)
        {
            Work = work;
        }
    }

    // The engine's part: a host builds a scene after NewScene, then runs it for some game time.
    public static class Engine
    {
        public const float FrameTime = 0.02f;
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        /// <summary>
        /// Coroutines keep stepping here after their object is deactivated, unlike Unity, which
        /// stops a behaviour's coroutines when its GameObject is deactivated.
        /// </summary>
        private static readonly List<(IEnumerator Routine, Func<bool> Ready)> _waiting = new List<(IEnumerator, Func<bool>)>();
        private static readonly HashSet<MonoBehaviour> _started = new HashSet<MonoBehaviour>();

        public static float Time { get; private set; }
        public static bool Quit { get; internal set; }

        public static void NewScene()
        {
            Objects.Clear();
            _waiting.Clear();
            _started.Clear();
            Time = 0;
            Quit = false;
        }

        public static void Run(float seconds)
        {
            // The clock moves 0.02 s a frame whatever real time passes, unlike Unity, whose time
            // follows real frame time; Run(2) is 100 frames.
            for (float end = Time + seconds; Time < end && !Quit; Time += FrameTime)
            {
                Frame();
            }
        }

        private static void Frame()
        {
            List<(IEnumerator Routine, Func<bool> Ready)> waiting = _waiting.ToList();
            List<MonoBehaviour> live = Objects.Where(o => o.activeSelf).SelectMany(o => o.Components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in live.Where(b => b.enabled && _started.Add(b)).ToList())
            {
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in live.Where(b => b.enabled && _started.Contains(b)))
            {
                Call(behaviour, "Update");
            }
            foreach ((IEnumerator Routine, Func<bool> Ready) due in waiting.Where(w => w.Ready()))
            {
                _waiting.Remove(due);
                Step(due.Routine);
            }
        }

        private static void Call(MonoBehaviour behaviour, string method)
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Guard(() => info?.Invoke(behaviour, null));
        }

        internal static void Step(IEnumerator routine)
        {
            Guard(() =>
            {
                if (!routine.MoveNext())
                {
                    return;
                }
                float until = Time + ((routine.Current as WaitForSeconds)?.Seconds ?? 0);
                AsyncOperation operation = routine.Current as AsyncOperation;
                // Yielding an AsyncOperation makes this check block the frame in Wait until the
                // task ends, unlike Unity, which keeps running frames and resumes the coroutine
                // once the operation is done.
                _waiting.Add((routine, () => operation != null ? operation.Work.Wait(-1) : Time >= until - 1e-4f));
            });
        }

        // An exception in a script is printed and the loop goes on, as in Unity.
        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine((e as TargetInvocationException)?.InnerException ?? e);
            }
        }
    }
}
