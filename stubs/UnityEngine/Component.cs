// Stand-in for Unity's Component, Behaviour and MonoBehaviour (UnityEngine): script base classes and the message calls made on them.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;
        // Message state: Awake sent, OnEnable sent (and not yet OnDisable), Start sent, waiting for a build to end.
        internal bool awoken;
        internal bool live;
        internal bool started;
        internal bool pending;

        public Component()
        {
            owner = GameObject.constructing;
        }

        public GameObject gameObject
        {
            // After Destroy the owner field stays set, so gameObject and transform still answer
            // here; in Unity, reading them on a destroyed component throws
            // MissingReferenceException.
            get { return owner; }
        }

        public Transform transform
        {
            get { return (object)owner == null ? null : owner.transform; }
        }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public Component GetComponent(System.Type type)
        {
            return owner.GetComponent(type);
        }

        public Component GetComponent(string type)
        {
            return owner.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return owner.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return owner.GetComponentsInChildren<T>();
        }

        public Component[] GetComponentsInChildren(System.Type type)
        {
            return owner.GetComponentsInChildren(type);
        }

        public void SendMessage(string methodName)
        {
            owner.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value)
        {
            owner.SendMessage(methodName, value);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            owner.SendMessage(methodName, value, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            owner.SendMessage(methodName, options);
        }
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        public virtual bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                Messages.Sync(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabled && (object)owner != null && owner.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs the routine at once up to its first yield; the frame loop resumes it.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartRoutine(routine, null);
        }

        // Starts the parameterless IEnumerator method of that name; StopCoroutine(name) can stop it.
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, null, false);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine = (IEnumerator)Messages.Invoke(this, m, null);
            return StartRoutine(routine, methodName);
        }

        /// <summary>
        /// Only the by-name form exists here; Unity also has StopCoroutine overloads taking the
        /// Coroutine or the IEnumerator, and StopAllCoroutines.
        /// </summary>
        public void StopCoroutine(string methodName)
        {
            CoroutineScheduler.Stop(this, methodName);
        }

        private Coroutine StartRoutine(IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            if (destroyed || (object)owner == null || owner.isPrefab || !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return CoroutineScheduler.Start(this, routine, methodName);
        }
    }

    // Unity messages: methods found by name on the component's class and its base classes, private ones included.
    internal static class Messages
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<System.ValueTuple<System.Type, string>, MethodInfo> messageCache = new Dictionary<System.ValueTuple<System.Type, string>, MethodInfo>();
        private static readonly Dictionary<System.Type, Dictionary<string, MethodInfo[]>> cache = new Dictionary<System.Type, Dictionary<string, MethodInfo[]>>();

        // The methods of that name, most derived first, each overridden method once.
        private static MethodInfo[] Methods(System.Type type, string name)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!cache.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo[]>();
                cache[type] = byName;
            }
            MethodInfo[] found;
            if (!byName.TryGetValue(name, out found))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                HashSet<MethodInfo> seen = new HashSet<MethodInfo>();
                for (System.Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Declared))
                    {
                        if (m.Name == name && !m.IsGenericMethodDefinition && seen.Add(m.GetBaseDefinition()))
                        {
                            list.Add(m);
                        }
                    }
                }
                found = list.ToArray();
                byName[name] = found;
            }
            return found;
        }

        // The method a message with this value calls: one taking the value, else a parameterless one.
        internal static MethodInfo Find(System.Type type, string name, object value, bool hasValue)
        {
            MethodInfo[] methods = Methods(type, name);
            if (hasValue && value != null)
            {
                foreach (MethodInfo m in methods)
                {
                    ParameterInfo[] p = m.GetParameters();
                    if (p.Length == 1 && p[0].ParameterType.IsInstanceOfType(value))
                    {
                        return m;
                    }
                }
            }
            foreach (MethodInfo m in methods)
            {
                if (m.GetParameters().Length == 0)
                {
                    return m;
                }
            }
            if (hasValue && value == null)
            {
                foreach (MethodInfo m in methods)
                {
                    ParameterInfo[] p = m.GetParameters();
                    if (p.Length == 1 && (!p[0].ParameterType.IsValueType || System.Nullable.GetUnderlyingType(p[0].ParameterType) != null))
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        // Calls a script method; an exception is logged and the game goes on, as in Unity.
        internal static object Invoke(Component c, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return null;
            }
        }

        // Sends a parameterless message (Awake, Start, Update...); a coroutine form (IEnumerator Start) is started.
        internal static void Call(Component c, string name)
        {
            MethodInfo m;
            System.ValueTuple<System.Type, string> key = new System.ValueTuple<System.Type, string>(c.GetType(), name);
            if (!messageCache.TryGetValue(key, out m))
            {
                m = Find(c.GetType(), name, null, false);
                messageCache[key] = m;
            }
            if (m == null)
            {
                return;
            }
            IEnumerator routine = Invoke(c, m, null) as IEnumerator;
            MonoBehaviour mb = c as MonoBehaviour;
            if (routine != null && (object)mb != null && !mb.destroyed)
            {
                mb.StartCoroutine(routine);
            }
        }

        internal static void SendMessage(GameObject g, string name, object value, SendMessageOptions options)
        {
            if (g.destroyed || !g.activeInHierarchy)
            {
                return;
            }
            bool received = false;
            foreach (Component c in g.components.ToArray())
            {
                if (c.destroyed)
                {
                    continue;
                }
                MethodInfo m = Find(c.GetType(), name, value, true);
                if (m != null)
                {
                    received = true;
                    Invoke(c, m, m.GetParameters().Length == 0 ? null : new object[] { value });
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + name + " has no receiver!");
            }
        }

        internal static bool Enabled(Component c)
        {
            Behaviour b = c as Behaviour;
            return (object)b == null || b.enabled;
        }

        // Brings a component's messages up to date with its object's activation and its enabled flag:
        // Awake on first activation, then OnEnable/OnDisable; deactivation stops its coroutines.
        internal static void Sync(Component c)
        {
            GameObject g = c.owner;
            if (c.destroyed || c.pending || (object)g == null || g.isPrefab || g.destroyed)
            {
                return;
            }
            if (!g.activeInHierarchy)
            {
                if (c.live)
                {
                    c.live = false;
                    Call(c, "OnDisable");
                }
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb != null)
                {
                    CoroutineScheduler.StopAll(mb);
                }
                return;
            }
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
                Sync(c);
                return;
            }
            bool enabled = Enabled(c);
            if (enabled && !c.live)
            {
                c.live = true;
                Call(c, "OnEnable");
            }
            else if (!enabled && c.live)
            {
                c.live = false;
                Call(c, "OnDisable");
            }
        }

        internal static void SyncTree(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
            {
                Sync(c);
            }
            foreach (Transform child in g.transform.children.ToArray())
            {
                SyncTree(child.owner);
            }
        }
    }
}
