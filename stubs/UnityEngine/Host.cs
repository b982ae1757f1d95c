// Stand-in for what Unity itself does (UnityEngine): loads scenes and runs the frame loop. Not a Unity API: the host (example, tests) drives the game through it.
using System.Collections.Generic;

namespace UnityEngine
{
    // What Unity itself does: loads scenes and runs the frame loop.
    // The host registers scene builders, builds prefabs, feeds input and steps frames; everything else is the game's own code.
    public static class Host
    {
        // The scene: live objects and components in creation order (prefabs are not in it).
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        // Components whose Awake/OnEnable wait for the end of a build (or of an Instantiate).
        internal static readonly List<Component> pending = new List<Component>();
        internal static int deferDepth;
        internal static int prefabDepth;

        private struct Doomed
        {
            internal Object obj;
            internal double time;
        }

        private static readonly List<Doomed> destroyQueue = new List<Doomed>();
        private static readonly Dictionary<string, System.Action> scenes = new Dictionary<string, System.Action>();
        private static double fixedAccumulator;
        private static string prefsFile = "PlayerPrefs.txt";

        // Input the host gives: the pointer, whether it is over UI, and the touches.
        public static Vector3 mousePosition;
        public static bool pointerOverUI;
        public static Touch[] touches = new Touch[0];

        // The file PlayerPrefs reads lazily and writes on Save.
        public static string PlayerPrefsFile
        {
            get { return prefsFile; }
            set
            {
                prefsFile = value;
                PlayerPrefs.Reset();
            }
        }

        // Destroys everything (with OnDisable/OnDestroy) and forgets scenes, time, input and the PlayerPrefs in memory.
        public static void Reset()
        {
            deferDepth = 0;
            prefabDepth = 0;
            pending.Clear();
            UnloadAll();
            objects.Clear();
            components.Clear();
            destroyQueue.Clear();
            scenes.Clear();
            CoroutineScheduler.Clear();
            DG.Tweening.DOTween.Clear();
            Application.levelName = "";
            Application.pendingLevel = null;
            Time.Reset();
            fixedAccumulator = 0;
            Input.Reset();
            mousePosition = Vector3.zero;
            pointerOverUI = false;
            touches = new Touch[0];
            PlayerPrefs.Reset();
        }

        public static void RegisterScene(string name, System.Action build)
        {
            scenes[name] = build;
        }

        // Destroys the current scene's objects and builds the named scene now.
        public static void LoadScene(string name)
        {
            System.Action build;
            if (name == null || !scenes.TryGetValue(name, out build))
            {
                throw new System.ArgumentException("No scene registered as '" + name + "'.");
            }
            UnloadAll();
            Application.levelName = name;
            Build(build);
        }

        // Objects created inside build join the scene; their Awake/OnEnable wait until build returns (in creation order).
        public static void Build(System.Action build)
        {
            deferDepth++;
            try
            {
                build();
            }
            finally
            {
                deferDepth--;
            }
            if (deferDepth == 0)
            {
                FlushPending();
            }
        }

        // Everything created inside build is a prefab: outside the scene, no messages, found by no search.
        public static GameObject Prefab(System.Func<GameObject> build)
        {
            prefabDepth++;
            try
            {
                return build();
            }
            finally
            {
                prefabDepth--;
            }
        }

        // One frame, in Unity's order.
        public static void Frame(float dt = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            // The frame step is used as given; Unity caps Time.deltaTime at Time.maximumDeltaTime.
            Time.deltaTime = dt * Time.timeScale;
            Time.timeExact += Time.deltaTime;
            float frameDelta = Time.deltaTime;

            StartPass();
            if (Time.timeScale > 0f)
            {
                fixedAccumulator += frameDelta;
                // The fixed loop has no limit here and catches up on all the accumulated time; in
                // Unity, Time.maximumDeltaTime bounds how many fixed steps one frame can run.
                while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    SendToAll("FixedUpdate");
                    // Coroutines waiting on WaitForFixedUpdate resume before Physics.Simulate
                    // here; in Unity they resume after the physics step and its trigger and
                    // collision messages.
                    CoroutineScheduler.Run(CoroutineScheduler.FixedStep);
                    Physics.Simulate(Time.fixedDeltaTime);
                }
                Time.deltaTime = frameDelta;
            }
            StartPass();
            SendToAll("Update");
            DG.Tweening.DOTween.Step(Time.deltaTime, dt);
            CoroutineScheduler.Run(CoroutineScheduler.NextFrame);
            SendToAll("LateUpdate");
            Renderer.RenderStep();
            CoroutineScheduler.Run(CoroutineScheduler.EndOfFrame);
            // Pending destroys happen here, after rendering and the end-of-frame coroutines; Unity
            // carries out Object.Destroy after the current Update loop but before rendering.
            ProcessDestroys();
            ProcessLevelLoad();
            Input.EndFrame();
        }

        public static void RunFor(float seconds, float dt = 1f / 60f)
        {
            int frames = (int)System.Math.Ceiling(seconds / dt - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                Frame(dt);
            }
        }

        // Runs frames until cond() holds (true) or maxSeconds have passed (false).
        public static bool RunUntil(System.Func<bool> cond, float maxSeconds, float dt = 1f / 60f)
        {
            double elapsed = 0;
            while (!cond())
            {
                if (elapsed >= maxSeconds - 1e-6)
                {
                    return false;
                }
                Frame(dt);
                elapsed += dt;
            }
            return true;
        }

        // A press or release is seen by GetMouseButtonDown/Up during the next frame only.
        public static void MouseDown(int button = 0)
        {
            Input.down[button] = true;
        }

        public static void MouseUp(int button = 0)
        {
            Input.up[button] = true;
        }

        public static void SetKey(KeyCode key, bool held)
        {
            if (held)
            {
                Input.keys.Add(key);
            }
            else
            {
                Input.keys.Remove(key);
            }
        }

        // Scene objects of the type (GameObjects or components) on active objects, in creation order.
        internal static IEnumerable<Object> FindAll(System.Type type)
        {
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                for (int i = 0; i < objects.Count; i++)
                {
                    if (!objects[i].destroyed && objects[i].activeInHierarchy)
                    {
                        yield return objects[i];
                    }
                }
            }
            for (int i = 0; i < components.Count; i++)
            {
                Component c = components[i];
                if (!c.destroyed && type.IsInstanceOfType(c) && c.owner.activeInHierarchy)
                {
                    yield return c;
                }
            }
        }

        internal static void FlushPending()
        {
            while (pending.Count > 0)
            {
                Component[] batch = pending.ToArray();
                pending.Clear();
                foreach (Component c in batch)
                {
                    c.pending = false;
                }
                foreach (Component c in batch)
                {
                    Messages.Sync(c);
                }
            }
        }

        private static void StartPass()
        {
            foreach (Component c in components.ToArray())
            {
                if (c.live && !c.started && !c.destroyed)
                {
                    c.started = true;
                    Messages.Call(c, "Start");
                }
            }
        }

        // A frame message to every enabled, started component of an active object.
        private static void SendToAll(string message)
        {
            foreach (Component c in components.ToArray())
            {
                if (c.live && c.started && !c.destroyed)
                {
                    Messages.Call(c, message);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            Doomed d;
            d.obj = obj;
            d.time = t > 0f ? Time.timeExact + t : double.NegativeInfinity;
            destroyQueue.Add(d);
        }

        private static void ProcessDestroys()
        {
            for (int round = 0; round < 100; round++)
            {
                List<Object> due = new List<Object>();
                for (int i = 0; i < destroyQueue.Count; i++)
                {
                    if (destroyQueue[i].time <= Time.timeExact + 1e-6)
                    {
                        due.Add(destroyQueue[i].obj);
                        destroyQueue.RemoveAt(i);
                        i--;
                    }
                }
                if (due.Count == 0)
                {
                    return;
                }
                foreach (Object o in due)
                {
                    DestroyNow(o);
                }
            }
        }

        private static void ProcessLevelLoad()
        {
            string level = Application.pendingLevel;
            if (level == null)
            {
                return;
            }
            Application.pendingLevel = null;
            if (!scenes.ContainsKey(level))
            {
                Debug.LogError("Level '" + level + "' couldn't be loaded because it has not been registered.");
                return;
            }
            LoadScene(level);
        }

        // Destroys every scene object, root by root.
        private static void UnloadAll()
        {
            for (int round = 0; round < 10 && objects.Count > 0; round++)
            {
                foreach (GameObject g in objects.ToArray())
                {
                    if (!g.destroyed && (object)g.transform.parentTransform == null)
                    {
                        DestroyNow(g);
                    }
                }
                foreach (GameObject g in objects.ToArray())
                {
                    DestroyNow(g);
                }
            }
            destroyQueue.RemoveAll(d => d.obj.destroyed);
        }

        // Destroys at once: OnDisable then OnDestroy on the components (a GameObject's children too).
        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed)
            {
                return;
            }
            GameObject g = obj as GameObject;
            Component single = obj as Component;
            if ((object)g == null && (object)single == null)
            {
                obj.destroyed = true;
                return;
            }
            if (single is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + single.name + "'. Destroy the GameObject instead.");
                return;
            }
            List<Component> doomed = new List<Component>();
            List<GameObject> tree = new List<GameObject>();
            if ((object)g != null)
            {
                CollectTree(g, tree);
                foreach (GameObject o in tree)
                {
                    doomed.AddRange(o.components);
                }
            }
            else
            {
                doomed.Add(single);
            }
            foreach (Component c in doomed)
            {
                if (c.live && !c.destroyed)
                {
                    c.live = false;
                    Messages.Call(c, "OnDisable");
                }
            }
            foreach (Component c in doomed)
            {
                if (c.awoken && !c.destroyed && !(c is Transform))
                {
                    Messages.Call(c, "OnDestroy");
                }
            }
            foreach (Component c in doomed)
            {
                c.destroyed = true;
                c.owner.components.Remove(c);
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb != null)
                {
                    CoroutineScheduler.StopAll(mb);
                }
            }
            foreach (GameObject o in tree)
            {
                o.destroyed = true;
            }
            if ((object)g != null)
            {
                g.transform.SetParentRaw(null);
            }
            components.RemoveAll(c => c.destroyed);
            objects.RemoveAll(o => o.destroyed);
            pending.RemoveAll(c => c.destroyed);
        }

        private static void CollectTree(GameObject g, List<GameObject> tree)
        {
            tree.Add(g);
            foreach (Transform child in g.transform.children)
            {
                CollectTree(child.owner, tree);
            }
        }
    }
}
