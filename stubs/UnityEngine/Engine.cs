// Stand-in for the Unity player loop: scenes, the frame, messages, coroutines, destroys and Instantiate,
// with the small host API (Engine) that host/ and tests use to drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<GameObject> _roots = new List<GameObject>();
        private static readonly List<(string name, Action build)> _scenes = new List<(string, Action)>();
        private static readonly List<(Object obj, float time)> _destroys = new List<(Object, float)>();
        internal static readonly List<AsyncOperation> _loads = new List<AsyncOperation>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        private static bool _building;
        private static int _pendingLevel = -1;
        private static float _fixedTime;
        internal static int LoadedLevel = -1;
        internal static bool InFixedUpdate;
        public static bool QuitRequested;
        public static Action<string> Output = Console.WriteLine;

        public static void Print(string line) => Output(line);

        // ---- scenes ----
        public static void RegisterScene(string name, Action build) => _scenes.Add((name, build));
        public static int SceneIndex(string name) => _scenes.FindIndex(s => s.name == name);
        public static string SceneName(int index) => index >= 0 && index < _scenes.Count ? _scenes[index].name : null;
        public static void LoadScene(string name) => LoadScene(SceneIndex(name));

        public static void LoadScene(int index)
        {
            if (index < 0 || index >= _scenes.Count)
            {
                Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (var root in _roots.Where(r => !r._persistent).ToList()) DestroyNow(root);
            LoadedLevel = index;
            var before = new HashSet<GameObject>(_roots);
            _building = true;
            try
            {
                _scenes[index].build();
            }
            finally
            {
                _building = false;
            }
            foreach (var root in _roots.Where(r => !before.Contains(r)).ToList()) Activate(root);
        }

        public static void Reset()
        {
            foreach (var root in _roots.ToList()) DestroyNow(root);
            _roots.Clear();
            _scenes.Clear();
            _destroys.Clear();
            _loads.Clear();
            Screenshot.Pending.Clear();
            _pendingLevel = -1;
            LoadedLevel = -1;
            QuitRequested = false;
            Input.Reset();
            Time.Reset();
            Physics2D.Ignored.Clear();
            _fixedTime = 0;
        }

        internal static void RequestLoad(int index) => _pendingLevel = index;

        // ---- the world ----
        internal static void AddRoot(GameObject go) { if (!_roots.Contains(go)) _roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => _roots.Remove(go);
        public static GameObject[] Roots() => _roots.Where(r => !r._destroyed).ToArray();

        public static GameObject MarkPrefab(GameObject go)
        {
            if (go.activeInHierarchy && !_building) Deactivate(go);
            go.transform.SetParent(null, false);
            _roots.Remove(go);
            go._prefab = true;
            return go;
        }

        internal static IEnumerable<GameObject> AllObjects()
        {
            var stack = new Stack<Transform>();
            foreach (var root in _roots.ToArray().Reverse()) stack.Push(root.transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (t._destroyed) continue;
                yield return t.gameObject;
                for (int i = t._children.Count - 1; i >= 0; i--) stack.Push(t._children[i]);
            }
        }

        public static List<T> FindAll<T>() where T : Component => FindAll(typeof(T)).Cast<T>().ToList();
        internal static List<Component> FindAll(Type type)
        {
            var list = new List<Component>();
            foreach (var root in _roots) Collect(root, type, list);
            return list;
        }

        // active objects only, in hierarchy order, without asking each object up its parents
        private static void Collect(GameObject go, Type type, List<Component> list)
        {
            if (!go._active || go._destroyed || go._prefab) return;
            foreach (var c in go._components)
                if (c && type.IsInstanceOfType(c)) list.Add(c);
            foreach (var t in go.transform._children) Collect(t.gameObject, type, list);
        }

        // ---- activation and messages ----
        internal static void Activate(GameObject go)
        {
            if (_building || !go.activeInHierarchy) return;
            foreach (var c in go._components.ToArray()) Awaken(c);
            foreach (Transform child in go.transform)
                if (child.gameObject._active) Activate(child.gameObject);
        }

        internal static void Awaken(Component c)
        {
            if (_building || !c || !c.gameObject.activeInHierarchy) return;
            if (c is MonoBehaviour mb && !mb._awoken)
            {
                mb._awoken = true;
                Call(mb, "Awake", null, false);
            }
            if (c is Behaviour b)
            {
                if (b.enabled && !b._onEnableCalled && b && b.gameObject.activeInHierarchy) EnableBehaviour(b);
            }
            else if (c) c.OnActivated();
        }

        internal static void EnableBehaviour(Behaviour b)
        {
            if (b is MonoBehaviour mb && !mb._awoken) { Awaken(mb); return; }
            b._onEnableCalled = true;
            if (b is MonoBehaviour m) Call(m, "OnEnable", null, false);
            else b.OnActivated();
        }

        internal static void DisableBehaviour(Behaviour b)
        {
            if (!b._onEnableCalled) return;
            b._onEnableCalled = false;
            if (b is MonoBehaviour m) Call(m, "OnDisable", null, false);
            else b.OnDeactivated();
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                if (c is Behaviour b) DisableBehaviour(b);
                else c.OnDeactivated();
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (Transform child in go.transform) Deactivate(child.gameObject);
        }

        private static MethodInfo Find(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return _methods[(type, name)] = m;
        }

        internal static bool Has(MonoBehaviour mb, string name) => Find(mb.GetType(), name) != null;

        // Calls a message by name (private ones too); an exception is logged as Unity logs it and the frame goes on.
        internal static bool Call(MonoBehaviour mb, string name, object arg, bool withArg)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return false;
            try
            {
                var ps = m.GetParameters();
                var result = m.Invoke(mb, ps.Length == 0 ? null : new[] { withArg || arg != null ? arg : ps[0].DefaultValue is DBNull ? null : ps[0].DefaultValue });
                if (result is IEnumerator routine && mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        // ---- destroys ----
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is null) return;
            _destroys.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj._destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) Deactivate(go);
                    DestroyTree(go);
                    var parent = go.transform.parent;
                    if (parent != null) parent._children.Remove(go.transform);
                    _roots.Remove(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    if (c is Behaviour b) DisableBehaviour(b);
                    else if (c.gameObject.activeInHierarchy) c.OnDeactivated();
                    if (c is MonoBehaviour mb)
                    {
                        mb.StopAllCoroutines();
                        if (mb._awoken) Call(mb, "OnDestroy", null, false);
                    }
                    c.gameObject._components.Remove(c);
                    c._destroyed = true;
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
            foreach (var c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    if (mb._awoken) Call(mb, "OnDestroy", null, false);
                }
                c._destroyed = true;
            }
            go._destroyed = true;
        }

        // ---- the frame ----
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds * 60);
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        public static void Frame()
        {
            // Every frame advances time by exactly 1/60 second, while in Unity's player deltaTime
            // follows the real time that has passed; Run turns seconds into a rounded frame count,
            // so 0.5 s gives 30 frames and 0.008 s gives 0.
            Time.Advance(1f / 60f);
            Input.BeginFrame();
            // Start, also for what another Start switched on
            for (bool started = true; started;)
            {
                started = false;
                foreach (var mb in FindAll<MonoBehaviour>())
                    if (mb && !mb._started && mb.isActiveAndEnabled)
                    {
                        mb._started = started = true;
                        Call(mb, "Start", null, false);
                    }
            }

            _fixedTime += Time.deltaTime;
            while (_fixedTime >= Time.fixedDeltaTime - 1e-6f && Time.timeScale > 0)
            {
                _fixedTime -= Time.fixedDeltaTime;
                InFixedUpdate = true;
                Send("FixedUpdate");
                InFixedUpdate = false;
                Physics2DWorld.Step(Time.fixedDeltaTime);
            }

            Send("Update");
            RunCoroutines(false);
            foreach (var animator in FindAll<Animator>()) animator.Tick();
            Send("LateUpdate");
            RunCoroutines(true);
            Screenshot.WritePending();

            foreach (var d in _destroys.Where(d => d.time <= Time.time).ToList())
            {
                _destroys.Remove(d);
                DestroyNow(d.obj);
            }

            foreach (var op in _loads.ToList())
            {
                // Each Frame here adds a fixed 0.3 to every pending async load's progress, capped
                // at 0.9, while in Unity progress follows the real loading; starting from 0, a
                // load reaches 0.9 on its third Frame, and if it allows scene activation its scene
                // loads at the end of that same Frame.
                op.progress = Math.Min(0.9f, op.progress + 0.3f);
                if (op.progress >= 0.9f && op.allowSceneActivation)
                {
                    _loads.Remove(op);
                    _pendingLevel = op.Level;
                    op.Complete();
                }
            }
            if (_pendingLevel >= 0)
            {
                int level = _pendingLevel;
                _pendingLevel = -1;
                LoadScene(level);
            }
        }

        private static void Send(string message)
        {
            foreach (var mb in FindAll<MonoBehaviour>())
                if (mb && mb._started && mb.isActiveAndEnabled && Has(mb, message)) Call(mb, message, null, false);
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (var mb in FindAll<MonoBehaviour>())
                foreach (var co in mb._coroutines.ToArray())
                    if (!co.Done && mb && co.Ready(endOfFrame)) co.Step(null);
        }

        // ---- host input ----
        public static void SetKey(KeyCode key, bool down) => Input.SetKey(key, down);
        public static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            Frame();
            Input.SetKey(key, false);
        }

        public static bool Click(string name)
        {
            var go = Visible(name);
            return go != null && EventSystems.PointerInput.Click(go);
        }

        public static bool Drag(string name, float dy)
        {
            var go = Visible(name);
            return go != null && EventSystems.PointerInput.Drag(go, dy);
        }

        // The first active object of that name; "a/b" is an object b with an ancestor named a.
        private static GameObject Visible(string path)
        {
            var parts = path.Split('/');
            return AllObjects().FirstOrDefault(g =>
            {
                if (g.name != parts[^1] || !g.activeInHierarchy) return false;
                var t = g.transform.parent;
                for (int i = parts.Length - 2; i >= 0; i--)
                {
                    while (t != null && t.gameObject.name != parts[i]) t = t.parent;
                    if (t == null) return false;
                    t = t.parent;
                }
                return true;
            });
        }

        public static void AddAnimationEvent(Animator animator, string triggerOrState, float seconds, string method) =>
            animator._events.Add((triggerOrState ?? "", seconds, method));

        // ---- Instantiate ----
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent, bool worldStays)
        {
            if (original is null || original._destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                // Cloning an object that is neither a GameObject nor a Component is a member-wise
                // copy here, in which only array fields get copies of their own, one level deep,
                // while Unity copies all of such an object's serialized data.
                var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                foreach (var f in Fields(copy.GetType()))
                    if (f.GetValue(copy) is Array a) f.SetValue(copy, a.Clone());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var sourceGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var newGo = CloneTree(sourceGo, map);
            newGo.name = sourceGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component src) CopyFields(src, (Component)pair.Value, map);
            var t = newGo.transform;
            if (parent != null) t.SetParent(parent, worldStays);
            else AddRoot(newGo);
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            Activate(newGo);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var t = (Transform)Activator.CreateInstance(src.transform.GetType(), true);
            var go = new GameObject(src.name, t) { tag = src.tag, layer = src.layer, _active = src._active };
            map[src] = go;
            map[src.transform] = t;
            foreach (var c in src._components)
            {
                if (c is Transform || !c) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc._gameObject = go;
                go._components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in src.transform)
            {
                var cgo = CloneTree(child.gameObject, map);
                cgo.transform.SetParentRaw(t);
            }
            return go;
        }

        private static readonly Assembly EngineAssembly = typeof(Engine).Assembly;

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || (t == typeof(Behaviour) && f.Name != "_enabled")) continue;
                    bool engineType = t.Assembly == EngineAssembly;
                    if (engineType || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) yield return f;
                }
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType()))
                if (!f.IsInitOnly || src.GetType().Assembly == EngineAssembly) f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        private static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (map.TryGetValue(v, out var mapped)) return mapped;
            switch (v)
            {
                case Object _:
                    return v;
                case Delegate d:
                    if (d.GetInvocationList().Length > 1)
                        return Delegate.Combine(d.GetInvocationList().Select(x => (Delegate)Remap(x, map)).ToArray());
                    return d.Target != null && map.TryGetValue(d.Target, out var target)
                        ? Delegate.CreateDelegate(d.GetType(), target, d.Method) : d;
                case Array a:
                    var na = (Array)a.Clone();
                    map[v] = na;
                    for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                    return na;
                case IList list when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    map[v] = nl;
                    foreach (var x in list) nl.Add(Remap(x, map));
                    return nl;
                // Dictionaries are copied here entry by entry, with the values remapped and the
                // keys kept, although Unity does not serialize dictionaries, so a clone made there
                // keeps the value its own construction gave it.
                case IDictionary dict:
                    var nd = (IDictionary)Activator.CreateInstance(v.GetType());
                    map[v] = nd;
                    foreach (DictionaryEntry e in dict) nd[e.Key] = Remap(e.Value, map);
                    return nd;
            }
            var type = v.GetType();
            // engine classes and the game's [Serializable] values are copied; the rest is shared
            if (type.Assembly == EngineAssembly ? type.IsValueType : !type.IsDefined(typeof(SerializableAttribute), false)) return v;
            var copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
            map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
