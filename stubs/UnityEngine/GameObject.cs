// Stand-in for Unity's GameObject (UnityEngine): a named, tagged holder of components with activation, look-ups and SendMessage.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // The object whose AddComponent is constructing a component (so the component knows its owner at once).
        internal static GameObject constructing;

        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal string tagName = "Untagged";
        internal bool isPrefab;
        private readonly Transform ownTransform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            objectName = name ?? "";
            isPrefab = Host.prefabDepth > 0;
            if (!isPrefab)
            {
                Host.objects.Add(this);
            }
            ownTransform = (Transform)AddComponentInternal(typeof(Transform), false);
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag
        {
            get { return tagName; }
            // Any string is stored here; Unity's setter throws a UnityException when the tag is
            // not defined in the project's tags.
            set { tagName = value; }
        }

        /// <summary>
        /// Any int is kept here; Unity's setter rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }

        public bool CompareTag(string tag)
        {
            return tagName == tag;
        }

        public bool activeSelf
        {
            get { return activeSelfFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = ownTransform; (object)t != null; t = t.parentTransform)
                {
                    if (!t.owner.activeSelfFlag || t.owner.destroyed)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            // A destroyed object ignores the call here; in Unity, calling SetActive on a destroyed
            // GameObject throws MissingReferenceException.
            if (activeSelfFlag == value || destroyed)
            {
                return;
            }
            activeSelfFlag = value;
            Messages.SyncTree(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponentInternal(typeof(T), true);
        }

        public Component AddComponent(System.Type componentType)
        {
            return AddComponentInternal(componentType, true);
        }

        internal Component AddComponentInternal(System.Type type, bool withRequired)
        {
            if (withRequired)
            {
                foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    if (r.required != null && !r.required.IsAbstract && GetComponent(r.required) == null)
                    {
                        AddComponentInternal(r.required, true);
                    }
                }
            }
            GameObject previous = constructing;
            constructing = this;
            Component c;
            try
            {
                c = (Component)System.Activator.CreateInstance(type, true);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            finally
            {
                constructing = previous;
            }
            c.owner = this;
            Cloner.FillSerializedDefaults(c);
            components.Add(c);
            if (c is Transform)
            {
                // The transform has no messages: it is live from the start.
                c.awoken = c.live = c.started = true;
                if (!isPrefab)
                {
                    Host.components.Add(c);
                }
                return c;
            }
            if (!isPrefab)
            {
                Host.components.Add(c);
                // While a Host.Build is running, Awake and OnEnable wait in the pending list for
                // FlushPending; Unity's AddComponent sends Awake before it returns.
                if (Host.deferDepth > 0)
                {
                    c.pending = true;
                    Host.pending.Add(c);
                }
                else
                {
                    Messages.Sync(c);
                }
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(System.Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        // By class name, as Unity's GetComponent(string).
        public Component GetComponent(string type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T)
                {
                    result.Add((T)(object)c);
                }
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            List<Component> found = new List<Component>();
            CollectInChildren(typeof(T), found, true);
            return found.Count > 0 ? (T)(object)found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<Component> found = new List<Component>();
            CollectInChildren(typeof(T), found, false);
            T[] result = new T[found.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (T)(object)found[i];
            }
            return result;
        }

        public Component[] GetComponentsInChildren(System.Type type)
        {
            List<Component> found = new List<Component>();
            CollectInChildren(type, found, false);
            return found.ToArray();
        }

        // This object and its descendants, depth first; inactive objects are left out, as Unity's default does.
        internal void CollectInChildren(System.Type type, List<Component> found, bool firstOnly)
        {
            if (!activeInHierarchy)
            {
                return;
            }
            Collect(this, type, found, firstOnly);
        }

        private static void Collect(GameObject g, System.Type type, List<Component> found, bool firstOnly)
        {
            if (!g.activeSelfFlag || g.destroyed)
            {
                return;
            }
            foreach (Component c in g.components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                {
                    found.Add(c);
                    if (firstOnly)
                    {
                        return;
                    }
                }
            }
            foreach (Transform child in g.transform.children)
            {
                Collect(child.owner, type, found, firstOnly);
                if (firstOnly && found.Count > 0)
                {
                    return;
                }
            }
        }

        // An active scene object by name; a name with '/' is a path from a root object ("UI/Canvas/InteractionUI").
        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            bool fromRoot = name.StartsWith("/");
            string path = fromRoot ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject g in Host.objects.ToArray())
            {
                if (g.destroyed || g.objectName != first || (slash >= 0 && (object)g.transform.parentTransform != null))
                {
                    continue;
                }
                if (fromRoot && (object)g.transform.parentTransform != null)
                {
                    continue;
                }
                GameObject found = g;
                if (slash >= 0)
                {
                    Transform t = g.transform.Find(path.Substring(slash + 1));
                    found = (object)t == null ? null : t.owner;
                }
                if ((object)found != null && found.activeInHierarchy)
                {
                    return found;
                }
            }
            return null;
        }

        public void SendMessage(string methodName)
        {
            Messages.SendMessage(this, methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            Messages.SendMessage(this, methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            Messages.SendMessage(this, methodName, value, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            Messages.SendMessage(this, methodName, null, options);
        }
    }
}
