// Stand-in for Unity: the engine's own loop, and the calls a host needs that Unity has no public API for
// (run a frame, register scenes, assets, layers and shaders, set the data folder, press keys).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Component> physical = new List<Component>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        internal static readonly Dictionary<string, int> layers = new Dictionary<string, int>();
        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        internal static readonly List<KeyValuePair<Rect, string>> guiLabels = new List<KeyValuePair<Rect, string>>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        internal static bool building;
        internal static string activeScene = string.Empty;
        static string pendingScene;
        static AsyncOperation pendingOperation;
        static float fixedAccumulator;

        /// <summary>Objects of the scenes and those kept by DontDestroyOnLoad, depth first.</summary>
        public static IEnumerable<GameObject> AllLiveObjects()
        {
            foreach (GameObject root in roots.ToArray())
            {
                foreach (GameObject go in Hierarchy(root))
                    yield return go;
            }
        }

        internal static IEnumerable<GameObject> Hierarchy(GameObject go)
        {
            if (go.destroyed)
                yield break;
            yield return go;
            foreach (Transform child in go.transform.children.ToArray())
            {
                foreach (GameObject g in Hierarchy(child.gameObject))
                    yield return g;
            }
        }

        /// <summary>The floats set by name on the renderer's material (its own copy if it has one).</summary>
        public static IEnumerable<KeyValuePair<string, float>> MaterialFloats(Renderer renderer)
        {
            Material material = renderer._own ?? renderer.sharedMaterial;
            foreach (KeyValuePair<string, int> id in Shader.ids)
            {
                if (material != null && material.floats.TryGetValue(id.Value, out float value))
                    yield return new KeyValuePair<string, float>(id.Key, value);
            }
        }

        /// <summary>Labels GUI.Label drew during the last frame.</summary>
        public static IList<KeyValuePair<Rect, string>> GuiLabels { get { return guiLabels; } }

        public static bool QuitRequested { get; internal set; }

        /// <summary>True after a frame that ended with a scene load, until the next frame runs.</summary>
        public static bool SceneJustLoaded { get; private set; }

        public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }

        public static void RegisterAsset(string path, Object asset) { assets[path] = asset; }

        public static void RegisterLayer(int index, string name) { layers[name] = index; }

        public static void RegisterShader(string name) { Shader.known.Add(name); }

        /// <summary>The persistent data folder; it is made if missing, as Unity makes its own.</summary>
        public static void SetDataPath(string path)
        {
            System.IO.Directory.CreateDirectory(path);
            Application.persistentDataPath = path;
        }

        /// <summary>A root object that is an asset (a prefab): never in a scene, never sent messages.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            bool was = building;
            building = true;
            var go = new GameObject(name, components);
            building = was;
            roots.Remove(go);
            go.isAsset = true;
            return go;
        }

        public static void PressKey(KeyCode key) { keysHeld.Add(key); }

        public static void ReleaseKey(KeyCode key)
        {
            if (keysHeld.Remove(key))
                keysUp.Add(key);
        }

        /// <summary>Adds a state to an animator, as an animator controller would hold it.</summary>
        public static void AddClip(Animator animator, string state, float length, bool loop, params AnimationEvent[] events)
        {
            var clip = new AnimationClip { name = state, length = length, loop = loop };
            clip.events.AddRange(events);
            animator.clips.Add(clip);
        }

        /// <summary>Wires a listener as a scene's data would, so Instantiate rebinds it to the clone.</summary>
        public static void AddPersistentListener(Events.UnityEventBase evt, Delegate call) { evt.persistent.Add(call); }

        /// <summary>Builds the first scene and wakes it, as the player does at start.</summary>
        public static void LoadFirstScene(string name)
        {
            pendingScene = name;
            LoadPendingScene();
        }

        /// <summary>Forgets every object, scene and setting, for a fresh start in the same process.</summary>
        public static void Reset()
        {
            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            physical.Clear();
            destroyQueue.Clear();
            scenes.Clear();
            assets.Clear();
            layers.Clear();
            keysHeld.Clear();
            keysUp.Clear();
            guiLabels.Clear();
            Shader.known.Clear();
            Physics.Reset();
            PlayerPrefs.Unload();
            activeScene = string.Empty;
            pendingScene = null;
            pendingOperation = null;
            fixedAccumulator = 0;
            building = false;
            QuitRequested = false;
            Time.Reset();
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!destroyQueue.Contains(obj))
                destroyQueue.Add(obj);
        }

        internal static void RequestScene(string name, AsyncOperation op)
        {
            pendingScene = name;
            pendingOperation = op;
        }

        #region messages
        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            if (!methods.TryGetValue(key, out MethodInfo found))
            {
                // Private methods of base classes count too, as in Unity.
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length <= 1)
                        {
                            found = m;
                            break;
                        }
                    }
                }
                methods[key] = found;
            }
            return found;
        }

        /// <summary>Calls the named method if the behaviour has one; an exception is logged, as Unity does.</summary>
        internal static object Send(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null)
                return null;
            try
            {
                return m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
                return null;
            }
        }

        static bool Live(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy && mb.gameObject.inScene;
        }

        /// <summary>Awake and OnEnable for the active behaviours under go that have not had them.</summary>
        internal static void Activate(GameObject go)
        {
            if (building || !go.activeInHierarchy || !go.inScene)
                return;
            foreach (GameObject g in Hierarchy(go))
            {
                if (!g.activeInHierarchy)
                    continue;
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                        Wake(mb);
                }
            }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnableSent && mb.gameObject.activeInHierarchy && !mb.destroyed)
            {
                mb.onEnableSent = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (mb.onEnableSent)
            {
                mb.onEnableSent = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (GameObject g in Hierarchy(go))
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        Disable(mb);
                        StopCoroutines(mb, null);
                    }
                }
            }
        }

        /// <summary>Sends the message to every live behaviour of the object, as animation events and triggers do.</summary>
        internal static void SendToObject(GameObject go, string name, object arg)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && Live(mb))
                    Send(mb, name, arg);
            }
        }

        static void Broadcast(string name)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (Live(mb) && mb.started)
                    Send(mb, name);
            }
        }
        #endregion

        #region coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == owner && (methodName == null || co.methodName == methodName))
                    co.done = true;
            }
        }

        static void Step(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext())
                {
                    co.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                co.done = true;
                return;
            }
            co.waitingOn = co.routine.Current;
            co.waitFrame = Time.frameCount;
            if (co.waitingOn is WaitForSeconds w)
                co.resumeTime = Time.time + w.seconds;
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object wait = co.waitingOn;
            if (wait is WaitForEndOfFrame)
                return endOfFrame;
            if (endOfFrame || co.waitFrame >= Time.frameCount)
                return false;
            if (wait is WaitForSeconds)
                return Time.time >= co.resumeTime;
            if (wait is AsyncOperation op)
                return op.isDone;
            if (wait is WWW www)
                return www.isDone;
            if (wait is Coroutine other)
                return other.done;
            return true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.done && (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy))
                    co.done = true;
                if (!co.done && Ready(co, endOfFrame))
                    Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }
        #endregion

        /// <summary>
        /// Runs one frame of deltaTime seconds: Start, fixed steps with physics, Update,
        /// coroutines, animators, OnGUI, end-of-frame coroutines, destroys, then a scene load.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            SceneJustLoaded = false;
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (Live(mb) && !mb.started)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            fixedAccumulator += deltaTime;
            // No cap on the number of fixed steps: a frame of 1 second runs 50 of them, whereas
            // Unity limits a frame's fixed steps through its maximum allowed timestep.
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics.Step();
            }
            // No LateUpdate is broadcast after Update, although Unity calls LateUpdate on every
            // enabled script each frame.
            Broadcast("Update");
            RunCoroutines(false);
            foreach (Component c in physical.ToArray())
            {
                if (c is Animator animator && animator.enabled && !animator.destroyed && animator.gameObject.activeInHierarchy && animator.gameObject.inScene)
                    animator.Advance(deltaTime);
            }
            guiLabels.Clear();
            // OnGUI is sent once per frame here; Unity may call it several times a frame, once per
            // GUI event such as layout and repaint.
            Broadcast("OnGUI");
            RunCoroutines(true);
            DestroyQueued();
            keysUp.Clear();
            if (pendingScene != null)
                LoadPendingScene();
        }

        static void DestroyQueued()
        {
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
            behaviours.RemoveAll(b => b.destroyed);
            physical.RemoveAll(c => c.destroyed);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                    Deactivate(go);
                var all = new List<GameObject>(Hierarchy(go));
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components)
                    {
                        if (c is MonoBehaviour mb && mb.awoken)
                            Send(mb, "OnDestroy");
                    }
                }
                go.transform.SetParent(null, false);
                roots.Remove(go);
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components)
                        c.destroyed = true;
                }
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    StopCoroutines(mb, null);
                    if (mb.awoken)
                        Send(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void LoadPendingScene()
        {
            string name = pendingScene;
            pendingScene = null;
            if (!scenes.TryGetValue(name, out Action builder))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (GameObject root in roots.ToArray())
            {
                if (!root.dontDestroy)
                    DestroyNow(root);
            }
            behaviours.RemoveAll(b => b.destroyed);
            physical.RemoveAll(c => c.destroyed);
            var kept = new HashSet<GameObject>(roots);
            activeScene = name;
            SceneJustLoaded = true;
            building = true;
            try
            {
                builder();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject root in roots.ToArray())
            {
                if (!kept.Contains(root))
                    Activate(root);
            }
            if (pendingOperation != null)
            {
                pendingOperation.isDone = true;
                pendingOperation = null;
            }
        }
    }
}
