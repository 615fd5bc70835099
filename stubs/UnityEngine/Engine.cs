// Stand-in for Unity's engine core: the object registry, the lifecycle (Awake, OnEnable, Start, Update...), coroutines,
// Invoke timers, Destroy, Instantiate and scene loads, run headless by Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // What a loaded scene holds: its root objects in order.
    internal sealed class SceneData
    {
        static int s_handles;
        public readonly int handle = ++s_handles;
        public readonly string name;
        public readonly int buildIndex;
        public readonly List<GameObject> roots = new List<GameObject>();
        public bool isLoaded;
        public SceneData(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
    }

    internal static class Engine
    {
        sealed class SceneDef { public string name; public int index; public Action build; }
        sealed class PendingLoad { public SceneDef def; public LoadSceneMode mode; public AsyncOperation op; public bool async; public int frame; }
        sealed class InvokeTimer { public MonoBehaviour owner; public string method; public float at, rate; public bool done; }
        sealed class PendingDestroy { public Object obj; public float at; }

        static readonly List<SceneDef> s_defs = new List<SceneDef>();
        internal static readonly List<SceneData> s_scenes = new List<SceneData>();
        internal static SceneData s_dontDestroy = new SceneData("DontDestroyOnLoad", -1) { isLoaded = true };
        internal static SceneData s_active;
        internal static SceneData s_assets = new SceneData("Assets", -1);     // prefabs made by the start: in no scene
        static readonly Stack<SceneData> s_building = new Stack<SceneData>();
        static readonly List<PendingLoad> s_loads = new List<PendingLoad>();
        static bool s_booted;

        static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static int s_order;
        static readonly Stack<List<MonoBehaviour>> s_defer = new Stack<List<MonoBehaviour>>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<InvokeTimer> s_invokes = new List<InvokeTimer>();
        static readonly List<PendingDestroy> s_destroys = new List<PendingDestroy>();

        internal static readonly List<Exception> s_errors = new List<Exception>();
        internal static bool s_quitRequested, s_quitPending, s_inFrame;
        static float s_fixedTime;

        // ---- errors: every call into game code goes through here ----

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            s_errors.Add(e);
            Debug.LogException(e);
        }

        internal static void SafeCall(Action a)
        {
            try { a(); } catch (Exception e) { Report(e); }
        }

        static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (Exception e) { Report(e); return null; }
        }

        // ---- method lookup (any visibility, declared on the script or its bases) ----

        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static MethodInfo FindMethod(Type type, string name, int argc)
        {
            (Type, string, int) key = (type, name, argc);
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Declared))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc) { found = m; break; }
                if (found != null) break;
            }
            s_methods[key] = found;
            return found;
        }

        internal static object Call(MonoBehaviour b, string name)
        {
            MethodInfo m = FindMethod(b.GetType(), name, 0);
            return m == null ? null : Invoke(b, m, null);
        }

        // A method by name with no argument or one (messages, StartCoroutine(string)); found = whether one exists.
        static object CallMessage(MonoBehaviour b, string name, object value, out bool found)
        {
            MethodInfo m1 = FindMethod(b.GetType(), name, 1);
            if (m1 != null)
            {
                Type p = m1.GetParameters()[0].ParameterType;
                if (value == null ? !p.IsValueType : p.IsInstanceOfType(value)) { found = true; return Invoke(b, m1, new object[] { value }); }
            }
            MethodInfo m0 = FindMethod(b.GetType(), name, 0);
            found = m0 != null;
            if (m0 != null) return Invoke(b, m0, null);
            if (m1 != null) Debug.LogError("Failed to call function " + name + " of class " + b.GetType().Name + ": wrong argument");
            return null;
        }

        internal static object CallByName(MonoBehaviour b, string name, object value)
        {
            return CallMessage(b, name, value, out _);
        }

        internal static bool Send(GameObject go, string name, object value)
        {
            bool any = false;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null || b.m_destroyed) continue;
                bool found;
                object r = CallMessage(b, name, value, out found);
                if (found) any = true;
                if (r is IEnumerator && go.activeInHierarchy) StartCoroutine(b, (IEnumerator)r, null);
            }
            return any;
        }

        internal static void SendToAll(string name, object value)
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (b.m_destroyed || !b.m_awoken || !b.gameObject.activeInHierarchy) continue;
                CallMessage(b, name, value, out _);
            }
        }

        // ---- the hierarchy ----

        internal static SceneData TargetScene()
        {
            if (s_building.Count > 0) return s_building.Peek();
            if (s_active == null || !s_scenes.Contains(s_active))
            {
                s_active = new SceneData("Untitled", -1) { isLoaded = true };
                s_scenes.Add(s_active);
            }
            return s_active;
        }

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            if (scene == null || (scene != s_dontDestroy && scene != s_assets && !s_scenes.Contains(scene))) scene = TargetScene();
            go.m_scene = scene;
            scene.roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            if (go.m_scene != null) go.m_scene.roots.Remove(go);
            go.m_scene = null;
        }

        internal static List<GameObject> RootList(GameObject go) { return go.m_scene != null ? go.m_scene.roots : new List<GameObject>(); }

        // As in Unity, only a root object (with its children) is kept; for a child it warns and does nothing.
        internal static void MoveToDontDestroy(GameObject go)
        {
            if (go.transform.m_parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            if (go.m_scene == s_dontDestroy || go.m_scene == s_assets || go.m_destroyed) return;
            RemoveRoot(go);
            go.m_scene = s_dontDestroy;
            s_dontDestroy.roots.Add(go);
        }

        internal static IEnumerable<GameObject> Roots()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (SceneData s in s_scenes) list.AddRange(s.roots);
            list.AddRange(s_dontDestroy.roots);
            return list;
        }

        internal static List<GameObject> Subtree(GameObject go)
        {
            List<GameObject> list = new List<GameObject>();
            AddSubtree(go, list);
            return list;
        }
        static void AddSubtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform c in go.m_transform.m_children) AddSubtree(c.gameObject, list);
        }

        // Every live object, scenes in load order then DontDestroyOnLoad, each in hierarchy order.
        internal static List<GameObject> AllObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject r in Roots()) AddSubtree(r, list);
            return list;
        }

        internal static void Collect(GameObject go, Type type, List<Component> list, bool recursive, bool includeInactive)
        {
            if (recursive && !includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
            if (!recursive) return;
            foreach (Transform t in go.m_transform.m_children) Collect(t.gameObject, type, list, true, includeInactive);
        }

        // includeInactive: inactive objects and prefabs too (Resources.FindObjectsOfTypeAll).
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            List<GameObject> all = AllObjects();
            if (includeInactive) foreach (GameObject r in s_assets.roots) AddSubtree(r, all);
            foreach (GameObject go in all)
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (Component c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // By name, or by path "a/b/c" matched on the trailing names ("/a/b" = from a root); active objects only.
        internal static GameObject Find(string path, Func<GameObject, bool> accept = null)
        {
            if (string.IsNullOrEmpty(path)) return null;
            bool anchored = path.StartsWith("/");
            string[] parts = path.Trim('/').Split('/');
            foreach (GameObject go in AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                Transform t = go.m_transform;
                bool ok = true;
                for (int i = parts.Length - 1; i >= 0; i--)
                {
                    if (t == null || t.name != parts[i]) { ok = false; break; }
                    if (i > 0) t = t.m_parent;
                }
                if (ok && (!anchored || t.m_parent == null) && (accept == null || accept(go))) return go;
            }
            return null;
        }

        // An array whose runtime element type is the asked one (when that is a T), as Unity returns.
        internal static T[] TypedArray<T>(IEnumerable<T> items, Type type) where T : class
        {
            List<T> list = new List<T>(items);
            if (!typeof(T).IsAssignableFrom(type) || type.IsValueType) return list.ToArray();
            T[] result = (T[])Array.CreateInstance(type, list.Count);
            for (int i = 0; i < list.Count; i++) result[i] = list[i];
            return result;
        }

        internal static Transform TransformOf(Object o)
        {
            if (o is GameObject) return ((GameObject)o).transform;
            if (o is Component) return ((Component)o).transform;
            return null;
        }

        // ---- components and the lifecycle ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            // A destroyed GameObject gets a logged error and null here, where Unity throws
            // MissingReferenceException.
            if (go == null || go.m_destroyed) { Debug.LogError("AddComponent on a destroyed GameObject"); return null; }
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && go.GetComponent(t) == null) AddComponent(go, t);
            Component c = Create(go, type);
            Serialization.ApplyDefaults(c);
            Register(c);
            return c;
        }

        static Component Create(GameObject go, Type type)
        {
            Component c;
            GameObject before = Component.s_constructingFor;
            Component.s_constructingFor = go;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            finally { Component.s_constructingFor = before; }
            c.gameObject = go;
            go.m_components.Add(c);
            return c;
        }

        static void Register(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null) return;
            b.m_order = ++s_order;
            s_behaviours.Add(b);
            if (s_defer.Count > 0) { b.m_pending = true; s_defer.Peek().Add(b); }
            else Sync(b);
        }

        // Awake/OnEnable of components created meanwhile wait until the outermost EndDefer.
        internal static void BeginDefer() { s_defer.Push(new List<MonoBehaviour>()); }
        internal static void EndDefer()
        {
            List<MonoBehaviour> list = s_defer.Pop();
            if (s_defer.Count > 0) { s_defer.Peek().AddRange(list); return; }
            foreach (MonoBehaviour b in list) { b.m_pending = false; Sync(b); }
        }

        // Brings a script in line with its object's state: Awake once active, OnEnable/OnDisable with active-and-enabled.
        internal static void Sync(MonoBehaviour b)
        {
            if (b.m_destroyed || b.m_pending) return;
            GameObject go = b.gameObject;
            if (go == null) return;
            bool active = go.activeInHierarchy && !go.m_dying;
            if (active && !b.m_awoken)
            {
                b.m_awoken = true;
                Call(b, "Awake");
                if (b.m_destroyed) return;
                active = go.activeInHierarchy && !go.m_dying;
            }
            bool want = active && b.m_enabled && b.m_awoken;
            if (want && !b.m_onEnabled) { b.m_onEnabled = true; Call(b, "OnEnable"); }
            else if (!want && b.m_onEnabled) { b.m_onEnabled = false; Call(b, "OnDisable"); }
            if (!go.activeInHierarchy) StopCoroutines(b, null, null, null);
        }

        internal static void Refresh(GameObject go)
        {
            foreach (GameObject g in Subtree(go))
                foreach (Component c in g.m_components.ToArray())
                    if (c is MonoBehaviour) Sync((MonoBehaviour)c);
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object o, float t)
        {
            s_destroys.Add(new PendingDestroy { obj = o, at = Time.time + t });
        }

        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            if (o is GameObject) DestroyGameObject((GameObject)o);
            else if (o is Transform) Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
            else if (o is Component) DestroyComponent((Component)o);
            else o.m_destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_dying || go.m_destroyed) return;
            List<GameObject> all = Subtree(go);
            foreach (GameObject g in all) g.m_dying = true;
            foreach (GameObject g in all)
                foreach (Component c in g.m_components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b != null && b.m_onEnabled) { b.m_onEnabled = false; Call(b, "OnDisable"); }
                }
            foreach (GameObject g in all)
                foreach (Component c in g.m_components.ToArray()) Kill(c);
            Transform p = go.m_transform.m_parent;
            if (p != null) p.m_children.Remove(go.m_transform); else RemoveRoot(go);
            foreach (GameObject g in all) g.m_destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null && b.m_onEnabled) { b.m_onEnabled = false; Call(b, "OnDisable"); }
            Kill(c);
            c.gameObject.m_components.Remove(c);
        }

        static void Kill(Component c)
        {
            if (c.m_destroyed) return;
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                StopCoroutines(b, null, null, null);
                CancelInvoke(b, null);
                if (b.m_awoken) Call(b, "OnDestroy");
            }
            c.m_destroyed = true;
        }

        static void DestroyPass()
        {
            for (int guard = 0; guard < 100 && s_destroys.Count > 0; guard++)
            {
                List<PendingDestroy> due = s_destroys.FindAll(d => d.at <= Time.time);
                if (due.Count == 0) break;
                s_destroys.RemoveAll(d => d.at <= Time.time);
                foreach (PendingDestroy d in due) DestroyNow(d.obj);
            }
        }

        // ---- instantiate ----

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            if (original is Component) go = ((Component)original).gameObject;
            if (go == null) return original.CloneShallow();
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            BeginDefer();
            try
            {
                GameObject copy = CopyShell(go, parent, map, true);
                Transform src = go.transform, dst = copy.transform;
                if (parent == null || worldPositionStays) { dst.position = src.position; dst.rotation = src.rotation; }
                foreach (KeyValuePair<object, object> pair in map)
                    if (pair.Key is Component && !(pair.Key is Transform))
                        Serialization.CopyFields((Component)pair.Key, (Component)pair.Value, map);
            }
            finally { EndDefer(); }
            return (Object)map[original];
        }

        static GameObject CopyShell(GameObject src, Transform parent, Dictionary<object, object> map, bool root)
        {
            GameObject dst = new GameObject(root ? src.name + "(Clone)" : src.name, parent, true);
            dst.m_activeSelf = src.m_activeSelf;
            dst.layer = src.layer;
            dst.m_tag = src.m_tag;
            dst.hideFlags = src.hideFlags;
            Transform st = src.transform, dt = dst.transform;
            dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
            map[src] = dst;
            map[st] = dt;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component copy = Create(dst, c.GetType());
                if (c is Behaviour) ((Behaviour)copy).m_enabled = ((Behaviour)c).m_enabled;
                map[c] = copy;
                Register(copy);
            }
            foreach (Transform child in st.m_children) CopyShell(child.gameObject, dt, map, false);
            return dst;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine, string method)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (b.m_destroyed || !b.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_owner = b, m_routine = routine, m_method = method };
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.m_done)
            {
                IEnumerator top = co.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); co.m_done = true; return; }
                if (co.m_done) return;
                if (!more)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) { co.m_done = true; WakeWaiters(co); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator) { co.m_stack.Push((IEnumerator)y); continue; }
                co.m_wait = y;
                co.m_frame = Time.frameCount;
                if (y is WaitForSeconds) co.m_until = Time.time + ((WaitForSeconds)y).m_Seconds;
                return;
            }
        }

        // A coroutine that waits on a finished one goes on at once, as in Unity.
        static void WakeWaiters(Coroutine finished)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
                if (!c.m_done && ReferenceEquals(c.m_wait, finished) && !c.m_owner.m_destroyed && c.m_owner.gameObject.activeInHierarchy)
                    Step(c);
        }

        static bool Ready(Coroutine co)
        {
            if (co.m_frame >= Time.frameCount) return false;
            object w = co.m_wait;
            if (w is WaitForEndOfFrame) return false;
            if (w is WaitForSeconds) return Time.time >= co.m_until;
            if (w is Coroutine) return ((Coroutine)w).m_done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            return true;
        }

        static void CoroutinePass(bool endOfFrame)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done) continue;
                MonoBehaviour b = co.m_owner;
                if (b.m_destroyed || !b.gameObject.activeInHierarchy) { co.m_done = true; continue; }
                bool ready = endOfFrame ? co.m_wait is WaitForEndOfFrame : Ready(co);
                if (ready) Step(co);
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        internal static void StopCoroutines(MonoBehaviour b, Coroutine co, IEnumerator routine, string method)
        {
            foreach (Coroutine c in s_coroutines)
            {
                if (!ReferenceEquals(c.m_owner, b)) continue;
                if (co != null && !ReferenceEquals(c, co)) continue;
                if (routine != null && !ReferenceEquals(c.m_routine, routine)) continue;
                if (method != null && c.m_method != method) continue;
                c.m_done = true;
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour b, string method, float time, float rate)
        {
            s_invokes.Add(new InvokeTimer { owner = b, method = method, at = Time.time + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour b, string method)
        {
            foreach (InvokeTimer t in s_invokes)
                if (ReferenceEquals(t.owner, b) && (method == null || t.method == method)) t.done = true;
        }

        internal static bool IsInvoking(MonoBehaviour b, string method)
        {
            foreach (InvokeTimer t in s_invokes)
                if (!t.done && ReferenceEquals(t.owner, b) && (method == null || t.method == method)) return true;
            return false;
        }

        static void InvokePass()
        {
            foreach (InvokeTimer t in s_invokes.ToArray())
            {
                if (t.done) continue;
                if (t.owner.m_destroyed) { t.done = true; continue; }
                if (Time.time < t.at) continue;
                if (t.rate > 0f) t.at += t.rate; else t.done = true;
                MethodInfo m = FindMethod(t.owner.GetType(), t.method, 0);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + t.owner.GetType().Name + "." + t.method + " couldn't be called."); t.done = true; continue; }
                Invoke(t.owner, m, null);
            }
            s_invokes.RemoveAll(t => t.done);
        }

        // ---- scenes ----

        internal static void RegisterScene(string name, Action build)
        {
            s_defs.Add(new SceneDef { name = name, index = s_defs.Count, build = build });
        }

        static SceneDef FindDef(string name, int index)
        {
            foreach (SceneDef d in s_defs) if (name != null ? d.name == name : d.index == index) return d;
            Debug.LogError("Scene '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings.");
            return null;
        }

        internal static AsyncOperation RequestLoad(string name, int index, LoadSceneMode mode, bool async)
        {
            SceneDef def = FindDef(name, index);
            if (def == null) return null;
            s_booted = true;
            PendingLoad p = new PendingLoad { def = def, mode = mode, async = async, frame = Time.frameCount, op = new AsyncOperation() };
            s_loads.Add(p);
            return p.op;
        }

        static void ProcessLoads()
        {
            while (s_loads.Count > 0)
            {
                PendingLoad p = s_loads[0];
                if (p.async && Time.frameCount <= p.frame) return;
                if (!p.op.allowSceneActivation) { p.op.m_progress = 0.9f; return; }
                s_loads.RemoveAt(0);
                Load(p.def, p.mode, p.op);
            }
        }

        static void Load(SceneDef def, LoadSceneMode mode, AsyncOperation op)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in s_scenes.ToArray()) Unload(s);
                Time.s_levelLoadTime = Time.time;
            }
            SceneData scene = new SceneData(def.name, def.index);
            s_scenes.Add(scene);
            if (mode == LoadSceneMode.Single || s_active == null || !s_scenes.Contains(s_active)) s_active = scene;
            s_building.Push(scene);
            BeginDefer();
            try { def.build(); }
            catch (Exception e) { Report(e); }
            finally
            {
                try { EndDefer(); } finally { s_building.Pop(); }
            }
            scene.isLoaded = true;
            if (op != null) op.Finish();
            SceneManager.RaiseLoaded(new Scene(scene), mode);
        }

        static void Unload(SceneData scene)
        {
            // Twice: an OnDestroy may have made a new object in the closing scene.
            for (int pass = 0; pass < 2; pass++)
                foreach (GameObject go in scene.roots.ToArray()) DestroyGameObject(go);
            scene.isLoaded = false;
            s_scenes.Remove(scene);
            if (s_active == scene) s_active = s_scenes.Count > 0 ? s_scenes[0] : null;
        }

        // ---- the frame ----

        internal static void Frame()
        {
            if (s_quitRequested) return;
            s_inFrame = true;
            try
            {
                if (!s_booted && s_defs.Count > 0) RequestLoad(null, 0, LoadSceneMode.Single, false);
                ProcessLoads();
                Time.Advance();
                Input.BeginFrame();
                StartPass();
                while (s_fixedTime + Time.fixedDeltaTime <= Time.time)
                {
                    s_fixedTime += Time.fixedDeltaTime;
                    UpdatePass("FixedUpdate");
                }
                UpdatePass("Update");
                CoroutinePass(false);
                InvokePass();
                UpdatePass("LateUpdate");
                CoroutinePass(true);
                DestroyPass();
                ProcessLoads();
                s_behaviours.RemoveAll(b => b.m_destroyed);
                Input.EndFrame();
            }
            finally { s_inFrame = false; }
            if (s_quitPending) Quit();
        }

        static void StartPass()
        {
            for (int round = 0; round < 10; round++)
            {
                bool any = false;
                foreach (MonoBehaviour b in s_behaviours.ToArray())
                {
                    if (b.m_destroyed || b.m_pending || !b.m_onEnabled || b.m_started) continue;
                    b.m_started = true;
                    any = true;
                    object r = Call(b, "Start");
                    if (r is IEnumerator && !b.m_destroyed && b.gameObject.activeInHierarchy) StartCoroutine(b, (IEnumerator)r, "Start");
                }
                if (!any) break;
            }
        }

        static void UpdatePass(string name)
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
                if (!b.m_destroyed && b.m_onEnabled && b.m_started) Call(b, name);
        }

        internal static void RequestQuit()
        {
            if (s_inFrame) s_quitPending = true; else Quit();
        }

        static void Quit()
        {
            if (s_quitRequested) return;
            s_quitPending = false;
            SendToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
            s_quitRequested = true;
        }

        internal static GameObject NewPrefab(string name)
        {
            GameObject go = new GameObject(name, null, false);
            AddRoot(go, s_assets);
            return go;
        }

        internal static void Reset()
        {
            foreach (GameObject go in new List<GameObject>(Roots())) DestroyGameObject(go);
            foreach (GameObject go in s_assets.roots.ToArray()) DestroyGameObject(go);
            s_scenes.Clear();
            s_dontDestroy = new SceneData("DontDestroyOnLoad", -1) { isLoaded = true };
            s_assets = new SceneData("Assets", -1);
            s_active = null;
            s_building.Clear();
            s_loads.Clear();
            s_booted = false;
            s_behaviours = new List<MonoBehaviour>();
            s_defer.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroys.Clear();
            s_errors.Clear();
            s_quitRequested = s_quitPending = false;
            s_fixedTime = 0f;
            SceneManager.ClearHandlers();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reload();
        }
    }
}
