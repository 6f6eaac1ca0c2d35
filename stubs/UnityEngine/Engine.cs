// Stand-in for the Unity engine host itself (no Unity source): holds every GameObject, runs the player loop and the
// lifecycle messages, clones objects for Instantiate, loads the scenes the host registers and finds registered assets.
//
// Public hooks (for the host, the tests and the other stand-ins):
//   Step(frames)                  run whole frames: main-thread SynchronizationContext queue, scene loads, FixedUpdate
//                                 (0.02 s steps, as often as due), Start + Update, Invoke, coroutines, LateUpdate,
//                                 WaitForEndOfFrame, then pending Destroy. Each frame is 1/60 s, scaled by Time.timeScale.
//   Build(action)                 runs action with Awake/OnEnable held back until it returns (as a scene load does).
//   RegisterScene(path, build)    a scene for SceneManager: build() creates its objects (from the real classes).
//   RegisterAsset(location, obj)  an asset for Resources / YooAsset; a GameObject given here becomes a prefab template.
//   Prefab(name)                  a new prefab template root (outside every scene, no lifecycle); parent children to it
//                                 before adding their components.
//   LoadAsset(location, type)     a registered asset, a TextAsset or a ScriptableObject (its fields as JSON) read from the
//                                 repo's Assets/ folder, or a placeholder.
//   Placeholder(type, name)       a blank object of an art type (Sprite, Texture2D, AudioClip, Material...).
//   RepoRoot                      the folder holding Assembly-CSharp.csproj.
//   FixedUpdated / Updated / LateUpdated / FrameEnded
//                                 raised after the FixedUpdate, Update and LateUpdate passes and at the end of each
//                                 frame, for stand-ins that tick with the loop (physics, tweens, MEC, UniRx, Spine).
//   Reset()                       destroys every object and scene (for tests) and drops work still awaiting on the loop; Resetting is raised first.
//   QuitRequested, OpenedUrls     what Application.Quit / OpenURL recorded.
// Component fields copied by Instantiate follow Unity's rule (public or [SerializeField], not [NonSerialized], of a
// serializable type); in stand-in classes (this assembly) private fields of a serializable type are copied too.
// A null list, array or [Serializable] class comes back empty, as from Unity's serializer; components of Odin's
// Serialized* bases have every such field copied, whatever its type.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        public static event Action FixedUpdated, Updated, LateUpdated, FrameEnded, Resetting;
        public static bool QuitRequested { get; internal set; }
        public static readonly List<string> OpenedUrls = new List<string>();

        static int s_NextId;
        internal static int NextInstanceId() => Interlocked.Decrement(ref s_NextId);

        // ---------------------------------------------------------------- objects
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<Component> s_Loop = new List<Component>();
        static readonly List<Component> s_StartQueue = new List<Component>();
        static readonly List<(Object obj, float time)> s_PendingDestroy = new List<(Object, float)>();
        static int s_Defer;
        static readonly List<GameObject> s_DeferredObjects = new List<GameObject>();
        static readonly HashSet<GameObject> s_DeferredSet = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
        static void Defer(GameObject go) { if (s_DeferredSet.Add(go)) s_DeferredObjects.Add(go); }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            for (int i = 0; i < s_GameObjects.Count; i++)
            {
                var g = s_GameObjects[i];
                if (!g.m_Destroyed && !InAsset(g)) yield return g;
            }
        }
        static bool InAsset(GameObject g) => g.transform.root.m_GameObject.m_IsAsset;

        internal static void AddGameObject(GameObject go)
        {
            EnsureContext();
            s_GameObjects.Add(go);
            var sd = s_Building ?? ActiveSceneData;
            go.m_Scene = sd;
            sd.roots.Add(go.transform);
            if (s_Defer > 0) Defer(go);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go == null || go.m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (type == typeof(Transform)) return go.transform;
            if (type == typeof(RectTransform))
            {
                if (go.transform is RectTransform rt) return rt;
                return ReplaceTransform(go);
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && go.GetComponent(t) == null) AddComponent(go, t);
            var c = CreateComponent(go, type);
            if (s_Defer > 0) Defer(go);
            else SyncOne(c, go.activeInHierarchy);
            return c;
        }

        static Component CreateComponent(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (Messages.Of(type).InLoop) s_Loop.Add(c); else c.m_Started = true;
            return c;
        }

        static RectTransform ReplaceTransform(GameObject go)
        {
            var old = go.transform;
            var rt = new RectTransform { m_GameObject = go };
            rt.CopyFrom(old);
            rt.m_Parent = old.m_Parent;
            rt.m_Children.AddRange(old.m_Children);
            foreach (var ch in rt.m_Children) ch.m_Parent = rt;
            var siblings = old.m_Parent != null ? old.m_Parent.m_Children : go.m_Scene?.roots;
            if (siblings != null) { int i = siblings.IndexOf(old); if (i >= 0) siblings[i] = rt; }
            go.m_Components[0] = rt;
            old.m_Destroyed = true;
            return rt;
        }

        // ---------------------------------------------------------------- lifecycle
        internal sealed class Messages
        {
            /// <summary>
            /// Only these nine messages are looked up for the loop. Unity's player loop also sends
            /// others, such as OnApplicationPause and OnApplicationFocus, which get no call from
            /// this table.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
            public bool InLoop => Start != null || Update != null || FixedUpdate != null || LateUpdate != null;
            static readonly ConcurrentDictionary<Type, Messages> s_Cache = new ConcurrentDictionary<Type, Messages>();
            public static Messages Of(Type t) => s_Cache.GetOrAdd(t, type => new Messages
            {
                Awake = Find(type, "Awake"), OnEnable = Find(type, "OnEnable"), Start = Find(type, "Start"),
                Update = Find(type, "Update"), FixedUpdate = Find(type, "FixedUpdate"), LateUpdate = Find(type, "LateUpdate"),
                OnDisable = Find(type, "OnDisable"), OnDestroy = Find(type, "OnDestroy"),
                OnApplicationQuit = Find(type, "OnApplicationQuit"),
            });
            internal static MethodInfo Find(Type type, string name, params Type[] args)
            {
                for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    var m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
                    if (m != null && !m.IsAbstract) return m;
                }
                return null;
            }
        }

        internal static object Call(Object target, MethodInfo m, params object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? null : args, null); }
            catch (Exception e) { Debug.LogException(e, target); return null; }
        }

        // Brings one component in line with its GameObject's state: Awake once when first active, OnEnable/OnDisable.
        static void SyncOne(Component c, bool active)
        {
            if (c.m_Destroyed) return;
            var msg = Messages.Of(c.GetType());
            if (active)
            {
                if (!c.m_Awoken)
                {
                    c.m_Awoken = true;
                    Call(c, msg.Awake);
                    if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy) return;
                }
                if (c.IsEnabledFlag && !c.m_EnabledCalled)
                {
                    c.m_EnabledCalled = true;
                    if (!c.m_Started && !c.m_StartQueued) { c.m_StartQueued = true; s_StartQueue.Add(c); }
                    Call(c, msg.OnEnable);
                }
                else if (!c.IsEnabledFlag && c.m_EnabledCalled)
                {
                    c.m_EnabledCalled = false;
                    Call(c, msg.OnDisable);
                }
            }
            else
            {
                // a deactivated GameObject stops its behaviours' coroutines, enabled or not
                if (c.m_Awoken && c is MonoBehaviour mb) StopCoroutines(mb, _ => true);
                if (c.m_EnabledCalled)
                {
                    c.m_EnabledCalled = false;
                    Call(c, msg.OnDisable);
                }
            }
        }

        internal static void SyncComponent(Component c)
        {
            if (s_Defer > 0) { Defer(c.m_GameObject); return; }
            SyncOne(c, c.m_GameObject.activeInHierarchy);
        }

        internal static void SyncLifecycle(GameObject go)
        {
            if (s_Defer > 0) { Defer(go); return; }
            SyncTree(go);
        }

        static void SyncTree(GameObject go)
        {
            if (go.m_Destroyed) return;
            bool active = go.activeInHierarchy;
            foreach (var c in go.m_Components.ToArray())
            {
                SyncOne(c, active);
                if (go.m_Destroyed) return;
                if (active != go.activeInHierarchy) return; // the message changed the state; that change synced the tree
            }
            foreach (var ch in go.transform.m_Children.ToArray()) SyncTree(ch.m_GameObject);
        }

        /// <summary>Runs build with Awake/OnEnable held back until it returns, then sends them to what it created.</summary>
        public static void Build(Action build)
        {
            EnsureContext();
            s_Defer++;
            try { build(); }
            finally { EndDefer(); }
        }

        static void EndDefer()
        {
            if (--s_Defer > 0) return;
            var list = s_DeferredObjects.ToArray();
            s_DeferredObjects.Clear();
            s_DeferredSet.Clear();
            foreach (var go in list) SyncTree(go);
        }

        static void RunStarts()
        {
            if (s_StartQueue.Count == 0) return;
            var batch = s_StartQueue.ToArray();
            s_StartQueue.Clear();
            foreach (var c in batch)
            {
                c.m_StartQueued = false;
                if (c.m_Destroyed || c.m_Started || !c.m_EnabledCalled || DestroyDue(c)) continue;
                c.m_Started = true;
                var r = Call(c, Messages.Of(c.GetType()).Start);
                if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e, "Start");
            }
        }

        /// <summary>Destroyed at the frame's end (Destroy called before its Start): Unity starts no such behaviour.</summary>
        static bool DestroyDue(Component c) => s_PendingDestroy.Any(p => p.time <= Time.s_Time + 1e-6f
            && (p.obj == c || p.obj is GameObject g && c.transform.IsChildOf(g.transform)));

        static void RunPass(Func<Messages, MethodInfo> pick)
        {
            int n = s_Loop.Count;
            for (int i = 0; i < n; i++)
            {
                var c = s_Loop[i];
                if (c.m_Destroyed || !c.m_Started || !c.m_EnabledCalled) continue;
                var m = pick(Messages.Of(c.GetType()));
                if (m != null) Call(c, m);
            }
        }

        internal static void SendApplicationQuit()
        {
            foreach (var go in LiveGameObjects().ToArray())
                if (go.activeInHierarchy)
                    foreach (var c in go.m_Components.ToArray())
                    {
                        var m = Messages.Of(c.GetType()).OnApplicationQuit;
                        if (m != null && c.IsEnabledFlag) Call(c, m);
                    }
        }

        internal static void SendMessageNow(Object target, string method, params object[] args)
        {
            if (target is GameObject go) { foreach (var c in go.m_Components.ToArray()) SendMessageNow(c, method, args); return; }
            var types = args.Select(a => a?.GetType() ?? typeof(object)).ToArray();
            var m = Messages.Find(target.GetType(), method, types);
            if (m == null && args.Length > 0) m = Messages.Find(target.GetType(), method);
            if (m == null) return;
            Call(target, m, m.GetParameters().Length == 0 ? Array.Empty<object>() : args);
        }

        internal static object InvokeByName(Object target, string method, object arg)
        {
            var m = (arg != null ? Messages.Find(target.GetType(), method, arg.GetType()) : null) ?? Messages.Find(target.GetType(), method);
            if (m == null) { Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + method + " couldn't be called."); return null; }
            return Call(target, m, m.GetParameters().Length == 0 ? Array.Empty<object>() : new[] { arg });
        }

        // ---------------------------------------------------------------- destroy
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj == null) return;
            s_PendingDestroy.Add((obj, Time.s_Time + Math.Max(0f, t)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
                    break;
                case Component c: DestroyComponent(c); break;
                default:
                    SendMessageNow(obj, "OnDisable");
                    SendMessageNow(obj, "OnDestroy");
                    obj.m_Destroyed = true;
                    break;
            }
        }

        /// <summary>
        /// The component is removed even when another component on the same object names its type
        /// in RequireComponent. Unity refuses such a removal and logs an error.
        /// </summary>
        static void DestroyComponent(Component c)
        {
            var msg = Messages.Of(c.GetType());
            if (c.m_EnabledCalled) { c.m_EnabledCalled = false; Call(c, msg.OnDisable); }
            if (c is MonoBehaviour mb) { StopCoroutines(mb, _ => true); CancelInvoke(mb, null); }
            if (c.m_Awoken) Call(c, msg.OnDestroy);
            c.m_Destroyed = true;
            c.m_GameObject.m_Components.Remove(c);
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = Subtree(go).ToList();
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c.m_EnabledCalled && !c.m_Destroyed)
                    {
                        c.m_EnabledCalled = false;
                        if (c is MonoBehaviour mb) StopCoroutines(mb, _ => true);
                        Call(c, Messages.Of(c.GetType()).OnDisable);
                    }
            foreach (var g in all)
            {
                foreach (var c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    if (c is MonoBehaviour mb) { StopCoroutines(mb, _ => true); CancelInvoke(mb, null); }
                    if (c.m_Awoken) Call(c, Messages.Of(c.GetType()).OnDestroy);
                    c.m_Destroyed = true;
                }
                g.m_Destroyed = true;
            }
            var t = go.transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else go.m_Scene?.roots.Remove(t);
        }

        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (var ch in go.transform.m_Children.ToArray())
                foreach (var g in Subtree(ch.m_GameObject)) yield return g;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go == null || go.m_Destroyed) return;
            if (go.transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_Scene?.roots.Remove(go.transform);
            go.m_Scene = DontDestroyScene;
            go.m_Scene.roots.Add(go.transform);
        }

        // ---------------------------------------------------------------- hierarchy and lookups
        internal static void SetParent(Transform t, Transform parent, bool worldPositionStays)
        {
            var go = t.m_GameObject;
            if (ReferenceEquals(parent, t.m_Parent)) return;
            if (parent != null && parent.IsChildOf(t))
            {
                Debug.LogError("Cannot make '" + t.name + "' a child of itself or of its own child.");
                return;
            }
            var wp = t.position; var wr = t.rotation; var ws = t.lossyScale;
            bool wasActive = go.activeInHierarchy;
            var oldScene = SceneDataOf(go);
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else go.m_Scene?.roots.Remove(t);
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
                go.m_Scene = null;
            }
            else
            {
                t.m_Parent = null;
                go.m_Scene = oldScene ?? (s_Building ?? ActiveSceneData);
                go.m_Scene.roots.Add(t);
            }
            if (worldPositionStays)
            {
                t.position = wp;
                t.rotation = wr;
                var ps = parent != null ? parent.lossyScale : Vector3.one;
                t.localScale = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
            }
            if (wasActive != go.activeInHierarchy) SyncLifecycle(go);
        }

        internal static List<Transform> RootList(GameObject go) => go.m_Scene?.roots;

        internal static IEnumerable<Component> ComponentsInChildren(GameObject go, Type type, bool includeInactive)
        {
            if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) yield break;
            foreach (var c in go.m_Components.ToArray()) if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            foreach (var ch in go.transform.m_Children.ToArray())
                foreach (var c in ComponentsInChildren(ch.m_GameObject, type, includeInactive)) yield return c;
        }

        internal static IEnumerable<Component> ComponentsInParent(GameObject go, Type type, bool includeInactive)
        {
            for (var t = go.transform; t != null; t = t.m_Parent)
            {
                var g = t.m_GameObject;
                if (!includeInactive && !g.activeInHierarchy) continue;
                foreach (var c in g.m_Components.ToArray()) if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var go in LiveGameObjects().ToArray())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type == typeof(GameObject) || type == typeof(Object)) { yield return go; if (type == typeof(GameObject)) continue; }
                foreach (var c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static GameObject FindGameObject(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rootOnly = name.StartsWith("/");
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var go in LiveGameObjects())
            {
                if (go.name != parts[0] || !go.activeInHierarchy) continue;
                if (rootOnly && go.transform.m_Parent != null) continue;
                if (parts.Length == 1) return go;
                var t = go.transform.Find(parts[1]);
                if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
            }
            return null;
        }

        // ---------------------------------------------------------------- Instantiate
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                var src = original as GameObject ?? ((Component)original).m_GameObject;
                var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                GameObject root;
                s_Defer++;
                try
                {
                    root = CloneTree(src, map);
                    foreach (var pair in map.ToArray())
                        if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, map);
                    root.name = src.name + "(Clone)";
                    if (parent != null) SetParent(root.transform, parent, false);
                    if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation.Value; }
                    else if (parent != null && worldSpace) { root.transform.position = src.transform.position; root.transform.rotation = src.transform.rotation; }
                    Defer(root);
                }
                finally { EndDefer(); }
                return original is GameObject ? root : map[original];
            }
            var type = original.GetType();
            Object copy;
            try { copy = (Object)Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { copy = (Object)RuntimeHelpers.GetUninitializedObject(type); copy.m_InstanceID = NextInstanceId(); }
            CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            if (src.transform is RectTransform) ReplaceTransform(go);
            go.layer = src.layer; go.tag = src.tag; go.hideFlags = src.hideFlags;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.transform.CopyFrom(src.transform);
            map[src] = go; map[src.transform] = go.transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = CreateComponent(go, c.GetType());
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                map[c] = nc;
            }
            foreach (var ch in src.transform.m_Children)
            {
                var cg = CloneTree(ch.m_GameObject, map);
                cg.m_Scene?.roots.Remove(cg.transform);
                cg.m_Scene = null;
                cg.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cg.transform);
            }
            return go;
        }

        static readonly HashSet<Type> s_StopTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(RectTransform) };
        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        static FieldInfo[] SerializedFields(Type type) => s_Fields.GetOrAdd(type, t0 =>
        {
            var list = new List<FieldInfo>();
            for (var t = t0; t != null && !s_StopTypes.Contains(t); t = t.BaseType)
            {
                bool stub = t.Assembly == typeof(Engine).Assembly;
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!stub && !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (!IsSerializable(f.FieldType) && !OdinSerialized(t0)) continue;
                    list.Add(f);
                }
            }
            return list.ToArray();
        });

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) { var e = t.GetElementType(); return t.GetArrayRank() == 1 && !e.IsArray && !IsList(e) && IsSerializable(e); }
            if (IsList(t)) { var e = t.GetGenericArguments()[0]; return !e.IsArray && !IsList(e) && IsSerializable(e); }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsPointer) return false;
            var ns = t.Namespace ?? "";
            if (ns == "System" || ns.StartsWith("System.")) return false;
            if (ns == "UnityEngine" && t.IsValueType) return true;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        // Odin's SerializedMonoBehaviour / SerializedScriptableObject also serialize what Unity can't (jagged arrays,
        // dictionaries): their public and [SerializeField] fields are all copied.
        static bool OdinSerialized(Type t) => typeof(Sirenix.OdinInspector.SerializedMonoBehaviour).IsAssignableFrom(t)
            || typeof(Sirenix.OdinInspector.SerializedScriptableObject).IsAssignableFrom(t);

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            var odin = s_InOdin;
            if (depth == 0) s_InOdin = OdinSerialized(src.GetType());
            try
            {
                foreach (var f in s_InOdin && depth > 0 ? OdinFields(src.GetType()) : SerializedFields(src.GetType()))
                    f.SetValue(dst, CloneValue(f.GetValue(src), map, depth) ?? Empty(f.FieldType, depth));
            }
            finally { if (depth == 0) s_InOdin = odin; }
        }

        // Inside an Odin-serialized component Odin also serializes nested objects of classes without [Serializable]
        // (an AI table's actions and requirements): each clone gets its own copy of their public and [SerializeField] fields.
        static bool s_InOdin;
        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_OdinFields = new ConcurrentDictionary<Type, FieldInfo[]>();
        static FieldInfo[] OdinFields(Type type) => s_OdinFields.GetOrAdd(type, t0 =>
        {
            var list = new List<FieldInfo>();
            for (var t = t0; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        list.Add(f);
            return list.ToArray();
        });
        static bool OdinClass(Type t) => s_InOdin && t.IsClass && !typeof(Delegate).IsAssignableFrom(t)
            && !(t.Namespace ?? "").StartsWith("System") && t.Assembly != typeof(Engine).Assembly;

        // Unity's serializer has no null for a list, an array or a [Serializable] class: it reads back an empty one.
        static object Empty(Type t, int depth)
        {
            if (depth > 10 || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || !IsSerializable(t)) return null;
            if (t.IsArray) return t.GetArrayRank() == 1 ? Array.CreateInstance(t.GetElementType(), 0) : null;
            if (IsList(t)) return Activator.CreateInstance(t);
            if (t.IsValueType || t.IsAbstract || t.GetConstructor(Type.EmptyTypes) == null) return null;
            var o = Activator.CreateInstance(t);
            foreach (var f in SerializedFields(t))
                if (f.GetValue(o) == null) f.SetValue(o, Empty(f.FieldType, depth + 1));
            return o;
        }

        static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal) return value;
            if (depth > 10) return value;
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                var a = (Array)value;
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (IsList(t))
            {
                var l = (IList)value;
                var r = (IList)Activator.CreateInstance(t, l.Count);
                foreach (var e in l) r.Add(CloneValue(e, map, depth + 1));
                return r;
            }
            if (value is IDictionary d && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var r = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d) r[CloneValue(e.Key, map, depth + 1)] = CloneValue(e.Value, map, depth + 1);
                return r;
            }
            if (!IsSerializable(t) && !OdinClass(t)) return value;
            if (t.IsValueType && (t.Namespace == "UnityEngine")) return value;
            object copy;
            if (t.IsValueType) copy = value; // already a boxed copy
            else
            {
                try { copy = Activator.CreateInstance(t, true); }
                catch (MissingMethodException) { copy = RuntimeHelpers.GetUninitializedObject(t); }
            }
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }

        // ---------------------------------------------------------------- coroutines and Invoke
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started because the routine is null."); return null; }
            if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var co in s_Coroutines)
                if (!co.m_Done && co.m_Owner == (object)owner && match(co)) co.m_Done = true;
        }

        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Owner.m_Destroyed) { co.m_Done = true; return; }
                var top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.m_Owner); co.m_Done = true; return; }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { co.m_Done = true; return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = y;
                co.m_ResumeFrame = Time.s_FrameCount + 1;
                if (y is WaitForSeconds ws) co.m_WaitUntil = Time.s_Time + ws.m_Seconds;
                return;
            }
        }

        // kind: 0 = the normal pass after Update, 2 = end of frame
        static void RunCoroutines(int kind)
        {
            int n = s_Coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                var co = s_Coroutines[i];
                if (co.m_Done) continue;
                var w = co.m_Wait;
                bool ready;
                switch (kind)
                {
                    case 2: ready = w is WaitForEndOfFrame; break;
                    default:
                        if (w is WaitForEndOfFrame) ready = false;
                        else if (Time.s_FrameCount < co.m_ResumeFrame) ready = false;
                        else if (w is WaitForSeconds) ready = Time.s_Time >= co.m_WaitUntil;
                        else if (w is AsyncOperation op) ready = op.isDone;
                        else if (w is Coroutine other) ready = other.m_Done;
                        else ready = true;
                        break;
                }
                if (ready) Advance(co);
            }
        }

        sealed class InvokeEntry { public MonoBehaviour owner; public string method; public float time, repeat; public bool dead; }
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) =>
            s_Invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.s_Time + Math.Max(0, time), repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (var e in s_Invokes) if (e.owner == (object)owner && (method == null || e.method == method)) e.dead = true;
        }

        static void RunInvokes()
        {
            foreach (var e in s_Invokes.ToArray())
            {
                if (e.dead || Time.s_Time < e.time) continue;
                if (e.owner.m_Destroyed) { e.dead = true; continue; }
                if (e.repeat > 0) e.time += e.repeat; else e.dead = true;
                InvokeByName(e.owner, e.method, null);
            }
            s_Invokes.RemoveAll(e => e.dead);
        }

        // ---------------------------------------------------------------- main-thread context
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback cb, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            // Set by Reset: work still awaiting from before it is dropped, as leaving play mode drops it in Unity.
            internal volatile bool retired;
            public override void Post(SendOrPostCallback d, object state) { if (!retired) m_Queue.Enqueue((d, state)); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (retired) return;
                if (Thread.CurrentThread.ManagedThreadId == s_MainThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
            public void Pump()
            {
                int n = m_Queue.Count;
                while (n-- > 0 && m_Queue.TryDequeue(out var item))
                {
                    try { item.cb(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
        static MainThreadContext s_Context = new MainThreadContext();
        static int s_MainThread;

        internal static bool OnMainThread => s_MainThread == 0 || Thread.CurrentThread.ManagedThreadId == s_MainThread;

        // Runs action now when called on the loop's thread, else queues it for the next frame.
        internal static void RunOnMainThread(Action action)
        {
            if (Thread.CurrentThread.ManagedThreadId == s_MainThread && SynchronizationContext.Current == s_Context) action();
            else s_Context.Post(_ => action(), null);
        }

        static void EnsureContext()
        {
            if (SynchronizationContext.Current != s_Context)
            {
                SynchronizationContext.SetSynchronizationContext(s_Context);
                s_MainThread = Thread.CurrentThread.ManagedThreadId;
            }
        }

        // ---------------------------------------------------------------- frame loop
        public static void Step(int frames = 1)
        {
            EnsureContext();
            RunInitializers(false);
            for (int f = 0; f < frames; f++) Frame();
        }

        static void Frame()
        {
            float dt = FrameTime;
            Time.s_FrameCount++;
            Time.s_UnscaledDeltaTime = dt;
            Time.s_DeltaTime = dt * Time.s_TimeScale;
            Time.s_UnscaledTime += dt;
            Time.s_Time += Time.s_DeltaTime;
            Time.AdvanceRealtime(dt);

            s_Context.Pump();
            RunSceneOps();
            RunInitializers(true);

            // Fixed steps catch up with no cap, unlike Unity's Time.maximumDeltaTime. At timeScale
            // 1, time is 0.0167 after frame 1 (no step), then 0.0333 and 0.05, giving one 0.02 s
            // step on each of those frames, about five steps per six frames. At timeScale 10, one
            // 0.1667 s frame runs eight.
            while (Time.s_FixedTime + Time.s_FixedDeltaTime <= Time.s_Time + 1e-6f)
            {
                Time.s_FixedTime += Time.s_FixedDeltaTime;
                Time.s_InFixedStep = true;
                try
                {
                    RunStarts();
                    RunPass(m => m.FixedUpdate);
                    Raise(FixedUpdated);
                }
                finally { Time.s_InFixedStep = false; }
            }

            RunStarts();
            RunPass(m => m.Update);
            Raise(Updated);
            RunInvokes();
            RunCoroutines(0);
            RunPass(m => m.LateUpdate);
            Raise(LateUpdated);
            RunCoroutines(2);
            Raise(FrameEnded);
            RunPendingDestroys();
            Compact();
        }

        static void Raise(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
            {
                try { h(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void RunPendingDestroys()
        {
            if (s_PendingDestroy.Count == 0) return;
            var due = s_PendingDestroy.Where(p => p.time <= Time.s_Time + 1e-6f).ToArray();
            s_PendingDestroy.RemoveAll(p => p.time <= Time.s_Time + 1e-6f);
            foreach (var p in due) DestroyNow(p.obj);
        }

        static void Compact()
        {
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Loop.RemoveAll(c => c.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        static bool s_BeforeInitDone, s_AfterInitDone;
        static void RunInitializers(bool after)
        {
            if (after ? s_AfterInitDone : s_BeforeInitDone) return;
            if (after) s_AfterInitDone = true; else s_BeforeInitDone = true;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Only the assembly named Assembly-CSharp is scanned, while Unity runs these
                // methods from every loaded script assembly.
                if (asm.GetName().Name != "Assembly-CSharp") continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        // Every load type other than AfterSceneLoad runs together in this one
                        // early pass, in reflection order. Unity runs SubsystemRegistration,
                        // AfterAssembliesLoaded, BeforeSplashScreen and BeforeSceneLoad as
                        // separate stages, in that order.
                        if (a == null || (a.loadType == RuntimeInitializeLoadType.AfterSceneLoad) != after) continue;
                        try { m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                        catch (Exception e) { Debug.LogException(e); }
                    }
            }
        }

        public static void Reset()
        {
            EnsureContext();
            Raise(Resetting);
            foreach (var sd in s_Loaded.Concat(new[] { s_DontDestroy }).Where(s => s != null).ToArray())
                foreach (var r in sd.roots.ToArray()) DestroyNow(r.m_GameObject);
            s_Loaded.Clear();
            s_Active = null;
            s_DontDestroy = null;
            s_SceneOps.Clear();
            s_PendingDestroy.Clear();
            s_StartQueue.Clear();
            s_Invokes.Clear();
            s_Coroutines.Clear();
            s_DeferredObjects.Clear();
            s_DeferredSet.Clear();
            s_Defer = 0;
            Compact();
            QuitRequested = false;
            OpenedUrls.Clear();
            Time.s_TimeScale = 1f;
            s_Context.retired = true;
            s_Context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        // ---------------------------------------------------------------- scenes
        internal sealed class SceneData
        {
            public int handle;
            public string name = "", path = "";
            public int buildIndex = -1;
            public bool isLoaded;
            public readonly List<Transform> roots = new List<Transform>();
        }

        static readonly List<(string path, Action build)> s_Registered = new List<(string, Action)>();
        static readonly Dictionary<int, SceneData> s_AllScenes = new Dictionary<int, SceneData>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static SceneData s_Active, s_DontDestroy, s_Building;
        static int s_NextSceneHandle;
        internal static float s_LevelLoadTime;

        static SceneData NewScene(string path, int buildIndex)
        {
            var sd = new SceneData { handle = ++s_NextSceneHandle, path = path ?? "", name = Path.GetFileNameWithoutExtension(path ?? ""), buildIndex = buildIndex };
            s_AllScenes[sd.handle] = sd;
            return sd;
        }

        internal static SceneData ActiveSceneData
        {
            get
            {
                if (s_Active == null)
                {
                    s_Active = s_Loaded.FirstOrDefault();
                    if (s_Active == null) { s_Active = NewScene("", -1); s_Active.isLoaded = true; s_Loaded.Add(s_Active); }
                }
                return s_Active;
            }
        }

        static SceneData DontDestroyScene
        {
            get
            {
                if (s_DontDestroy == null) { s_DontDestroy = NewScene("DontDestroyOnLoad", -1); s_DontDestroy.isLoaded = true; }
                return s_DontDestroy;
            }
        }

        internal static SceneData SceneDataOf(GameObject go) => go.transform.root.m_GameObject.m_Scene;
        internal static Scene SceneOf(GameObject go) => new Scene(SceneDataOf(go)?.handle ?? 0);
        internal static SceneData SceneByHandle(int handle) => handle != 0 && s_AllScenes.TryGetValue(handle, out var sd) ? sd : null;
        internal static IReadOnlyList<SceneData> LoadedScenes { get { _ = ActiveSceneData; return s_Loaded; } }

        public static void RegisterScene(string path, Action build)
        {
            int i = s_Registered.FindIndex(r => string.Equals(r.path, path, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) s_Registered[i] = (path, build); else s_Registered.Add((path, build));
        }

        internal static int FindRegisteredScene(string nameOrPath)
        {
            if (string.IsNullOrEmpty(nameOrPath)) return -1;
            int i = s_Registered.FindIndex(r => string.Equals(r.path, nameOrPath, StringComparison.OrdinalIgnoreCase));
            if (i < 0) i = s_Registered.FindIndex(r => string.Equals(r.path, nameOrPath + ".unity", StringComparison.OrdinalIgnoreCase)
                || string.Equals(r.path, "Assets/" + nameOrPath + ".unity", StringComparison.OrdinalIgnoreCase));
            if (i < 0) i = s_Registered.FindIndex(r => string.Equals(Path.GetFileNameWithoutExtension(r.path), nameOrPath, StringComparison.OrdinalIgnoreCase));
            return i;
        }
        internal static string RegisteredScenePath(int buildIndex) => buildIndex >= 0 && buildIndex < s_Registered.Count ? s_Registered[buildIndex].path : null;

        sealed class SceneOp { public AsyncOperation op; public int buildIndex = -1; public LoadSceneMode mode; public SceneData unload; }
        static readonly List<SceneOp> s_SceneOps = new List<SceneOp>();

        internal static AsyncOperation QueueLoad(int buildIndex, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_SceneOps.Add(new SceneOp { op = op, buildIndex = buildIndex, mode = mode });
            return op;
        }

        internal static AsyncOperation QueueUnload(SceneData sd)
        {
            var op = new AsyncOperation();
            s_SceneOps.Add(new SceneOp { op = op, unload = sd });
            return op;
        }

        // Runs the loads and unloads queued before this frame, in order; one waiting for allowSceneActivation holds the rest.
        static void RunSceneOps()
        {
            // A load or unload finishes whole in the first frame that reaches it, including its
            // Awake, OnEnable and sceneLoaded calls. Unity spreads an asynchronous load over
            // several frames.
            int n = s_SceneOps.Count;
            while (n-- > 0 && s_SceneOps.Count > 0)
            {
                var so = s_SceneOps[0];
                if (so.unload == null && !so.op.allowSceneActivation) { so.op.m_Progress = 0.9f; return; }
                s_SceneOps.RemoveAt(0);
                if (so.unload != null) UnloadScene(so.unload);
                else LoadSceneNow(so.buildIndex, so.mode);
                so.op.Complete();
                s_Context.Pump();
            }
        }

        static void UnloadScene(SceneData sd)
        {
            if (!sd.isLoaded) return;
            foreach (var r in sd.roots.ToArray()) DestroyNow(r.m_GameObject);
            sd.isLoaded = false;
            s_Loaded.Remove(sd);
            if (s_Active == sd)
            {
                s_Active = s_Loaded.FirstOrDefault();
                if (s_Active != null) SceneManager.RaiseActiveSceneChanged(new Scene(sd.handle), new Scene(s_Active.handle));
            }
            SceneManager.RaiseSceneUnloaded(new Scene(sd.handle));
        }

        static void LoadSceneNow(int buildIndex, LoadSceneMode mode)
        {
            RunInitializers(false);
            var (path, build) = s_Registered[buildIndex];
            if (mode == LoadSceneMode.Single)
                foreach (var old in s_Loaded.ToArray()) UnloadScene(old);
            var sd = NewScene(path, buildIndex);
            s_Loaded.Add(sd);
            var prev = s_Active;
            if (mode == LoadSceneMode.Single || s_Active == null) s_Active = sd;
            s_Defer++;
            var building = s_Building;
            s_Building = sd;
            try { build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_Building = building; }
            sd.isLoaded = true;
            EndDefer();
            if (mode == LoadSceneMode.Single) s_LevelLoadTime = Time.s_Time;
            if (s_Active == sd) SceneManager.RaiseActiveSceneChanged(new Scene(prev?.handle ?? 0), new Scene(sd.handle));
            SceneManager.RaiseSceneLoaded(new Scene(sd.handle), mode);
        }

        internal static bool SetActiveScene(SceneData sd)
        {
            if (sd == null || !sd.isLoaded || sd == s_DontDestroy) return false;
            var prev = ActiveSceneData;
            s_Active = sd;
            if (prev != sd) SceneManager.RaiseActiveSceneChanged(new Scene(prev.handle), new Scene(sd.handle));
            return true;
        }


        // ---------------------------------------------------------------- assets
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<(Type, string), Object> s_Placeholders = new Dictionary<(Type, string), Object>();

        public static void RegisterAsset(string location, Object asset)
        {
            if (asset is GameObject go && !go.m_IsAsset) MakeAsset(go);
            // a registered asset replaces what was read from the repo's files at that location (with or without extension)
            foreach (var k in s_Assets.Keys.Where(k => string.Equals(NoExt(k), NoExt(Norm(location)), StringComparison.OrdinalIgnoreCase)).ToList())
                s_Assets.Remove(k);
            s_Assets[Norm(location)] = asset;
        }

        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            MakeAsset(go);
            return go;
        }

        static void MakeAsset(GameObject go)
        {
            if (go.transform.m_Parent != null) SetParent(go.transform, null, true);
            go.m_Scene?.roots.Remove(go.transform);
            go.m_Scene = null;
            go.m_IsAsset = true;
            SyncLifecycle(go);
        }

        static string Norm(string location) => (location ?? "").Replace('\\', '/');
        static string NoExt(string p) { int s = p.LastIndexOf('/'), d = p.LastIndexOf('.'); return d > s ? p.Substring(0, d) : p; }

        /// <summary>The asset at a location: a registered one, a TextAsset from the repo's files, a placeholder for art, else null.</summary>
        public static Object LoadAsset(string location, Type type)
        {
            type ??= typeof(Object);
            var loc = Norm(location);
            if (!s_Assets.TryGetValue(loc, out var a))
            {
                var key = s_Assets.Keys.FirstOrDefault(k => string.Equals(NoExt(k), NoExt(loc), StringComparison.OrdinalIgnoreCase) && Fits(s_Assets[k], type));
                a = key != null ? s_Assets[key] : null;
            }
            if (a != null)
            {
                if (type.IsInstanceOfType(a)) return a;
                if (a is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                var file = FindDataFile(loc);
                if (file != null)
                {
                    var ta = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
                    s_Assets[loc] = ta;
                    return ta;
                }
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && FindDataFile(loc) is { } data)
            {
                // A ScriptableObject shipped as a data file: its serialized fields as JSON, loaded once per location.
                var so = (ScriptableObject)Activator.CreateInstance(type, true);
                Newtonsoft.Json.JsonConvert.PopulateObject(File.ReadAllText(data), so, new Newtonsoft.Json.JsonSerializerSettings
                    { ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace });
                so.name = Path.GetFileNameWithoutExtension(loc);
                SendMessageNow(so, "Awake");
                SendMessageNow(so, "OnEnable");
                s_Assets[loc] = so;
                return so;
            }
            if (IsArt(type)) return Placeholder(type, Path.GetFileNameWithoutExtension(loc));
            return null;
        }

        static bool Fits(Object a, Type type) => type.IsInstanceOfType(a) || (a is GameObject && typeof(Component).IsAssignableFrom(type));

        internal static string FindDataFile(string loc)
        {
            var root = RepoRoot;
            var full = Path.Combine(root, loc);
            if (File.Exists(full)) return full;
            var dir = Path.GetDirectoryName(full);
            if (Directory.Exists(dir))
            {
                var name = Path.GetFileName(full);
                foreach (var f in Directory.EnumerateFiles(dir, name + ".*"))
                    if (!f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) return f;
            }
            return null;
        }

        static bool IsArt(Type t) => typeof(Object).IsAssignableFrom(t) && t != typeof(Object) && !t.IsAbstract && t != typeof(GameObject)
            && !typeof(Component).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t) && t != typeof(TextAsset);

        /// <summary>A blank object of an art type, one per type and name.</summary>
        public static Object Placeholder(Type type, string name)
        {
            lock (s_Placeholders)
            {
                if (s_Placeholders.TryGetValue((type, name), out var p) && p) return p;
                Object o;
                try { o = (Object)Activator.CreateInstance(type, true); }
                catch (MissingMethodException) { o = (Object)RuntimeHelpers.GetUninitializedObject(type); o.m_InstanceID = NextInstanceId(); }
                o.name = name;
                s_Placeholders[(type, name)] = o;
                return o;
            }
        }

        internal static IEnumerable<KeyValuePair<string, Object>> RegisteredAssets => s_Assets;

        static string s_RepoRoot;
        public static string RepoRoot
        {
            get
            {
                if (s_RepoRoot != null) return s_RepoRoot;
                foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                        if (File.Exists(Path.Combine(d.FullName, "Assembly-CSharp.csproj"))) return s_RepoRoot = d.FullName;
                return s_RepoRoot = Directory.GetCurrentDirectory();
            }
        }
    }
}
