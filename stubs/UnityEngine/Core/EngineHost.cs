// Stand-in only, not a Unity API: the host loop that plays the Unity player's part for the example and the tests.
// Reset() clears the engine; SetBuildScenes/RegisterScene/RegisterResource/SetLayerName give it what the editor
// would have built; Boot() runs the [RuntimeInitializeOnLoadMethod]s and loads build scene 0; Frame() runs one frame:
// fixed steps (FixedUpdate, rigidbodies moved, WaitForFixedUpdate), Start, Update, Invoke, coroutines, async
// continuations, LateUpdate, WaitForEndOfFrame, deferred destroys and scene loads. Contacts are the run's to give:
// SendMessage("OnCollisionEnter", new Collision(...)) and ModifyContacts(...). QuitRequested is set by
// Application.Quit, Paused by Debug.Break; EditMode makes Application.isPlaying false.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>
        /// All engine state lives in these static lists; Frame walks them phase by phase, iterating
        /// copies so a message may add or remove entries mid-walk. Components get a creation number
        /// from Attach, and Sorted orders them by execution order and then by that number, where
        /// Unity leaves equal execution orders in no set order. Destroyed objects and components
        /// are marked at once but only swept from the lists at the end of a frame.
        /// </summary>
        internal struct PendingInvoke { public MonoBehaviour owner; public string method; public float time, repeat; }

        internal static readonly List<Object> s_Objects = new List<Object>();
        internal static readonly List<Component> s_Components = new List<Component>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();
        internal static readonly List<(Object obj, float time)> s_PendingDestroy = new List<(Object, float)>();
        internal static readonly List<AsyncOperation> s_PendingOps = new List<AsyncOperation>();
        internal static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>();
        static readonly MainThreadContext s_Context = new MainThreadContext();
        static long s_Seq;
        static bool s_OrderDirty;
        internal static bool s_InFrame;
        static int s_Suspended;

        public static bool QuitRequested { get; internal set; }
        // Set by Debug.Break (the editor's pause button); the loop keeps running.
        public static bool Paused { get; set; }
        // Edit mode, as in the editor outside play mode: Application.isPlaying is false.
        public static bool EditMode { get; set; }

        // Destroys everything immediately and clears scenes, resources, time, coroutines, registrations and the quit flag;
        // installs the main-thread SynchronizationContext on the calling thread (the loop's thread from then on).
        public static void Reset()
        {
            foreach (var o in s_Objects.ToArray())
                if (o is GameObject go && !go.m_Destroyed && go.transform.m_Parent == null) DestroyGameObject(go);
            foreach (var o in s_Objects) o.m_Destroyed = true;
            s_Objects.Clear(); s_Components.Clear(); s_Coroutines.Clear(); s_Invokes.Clear();
            s_PendingDestroy.Clear(); s_PendingOps.Clear(); s_Resources.Clear();
            s_Context.Clear();
            SynchronizationContext.SetSynchronizationContext(s_Context);
            SceneManager.ResetScenes();
            Time.ResetTime();
            Physics.ResetPhysics();
            LayerMask.ResetLayers();
            PlayerPrefs.Forget();
            Application.ResetEvents();
            QuitRequested = false; Paused = false; EditMode = false;
        }

        public static void SetBuildScenes(params string[] names) => SceneManager.s_BuildScenes = names.ToList();
        public static void RegisterScene(string name, Action build) => SceneManager.s_Builders[name] = build;
        public static void SetLayerName(int layer, string name) => LayerMask.s_Names[layer] = name;

        // Registers an asset for Resources.Load. A GameObject becomes a prefab: outside every scene, active again,
        // never updated (build it inactive so that its components are not awoken).
        public static void RegisterResource(string path, Object asset)
        {
            s_Resources[path] = asset;
            if (asset is GameObject go)
                foreach (var t in go.transform.SelfAndDescendants()) t.gameObject.m_IsAsset = true;
            if (asset is GameObject g) { g.m_ActiveSelf = true; g.m_Scene = 0; }
        }

        public static void Boot()
        {
            SynchronizationContext.SetSynchronizationContext(s_Context);
            {
                LoadPluginAssemblies();
                var methods = AppDomain.CurrentDomain.GetAssemblies().Where(ReferencesEngine)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                    .Where(x => x.a != null && x.m.GetParameters().Length == 0).ToList();
                void Run(RuntimeInitializeLoadType type)
                {
                    foreach (var (m, a) in methods)
                        if (a.loadType == type)
                            try { m.Invoke(null, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                }
                Run(RuntimeInitializeLoadType.SubsystemRegistration);
                Run(RuntimeInitializeLoadType.AfterAssembliesLoaded);
                Run(RuntimeInitializeLoadType.BeforeSplashScreen);
                Run(RuntimeInitializeLoadType.BeforeSceneLoad);
                if (SceneManager.s_BuildScenes.Count > 0) SceneManager.LoadNow(SceneManager.s_BuildScenes[0], LoadSceneMode.Single);
                Run(RuntimeInitializeLoadType.AfterSceneLoad);
            }
        }

        static bool ReferencesEngine(Assembly a) => a.GetReferencedAssemblies().Any(n => n.Name == "UnityEngine");

        static void LoadPluginAssemblies()
        {
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            // Assemblies that reference UnityEngine are loaded from the program's folder so Boot
            // can find their initializers; files that fail to read or load are skipped without a
            // message.
            foreach (var path in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    using var pe = new System.Reflection.PortableExecutable.PEReader(File.OpenRead(path));
                    if (!pe.HasMetadata) continue;
                    var md = System.Reflection.Metadata.PEReaderExtensions.GetMetadataReader(pe);
                    if (!md.IsAssembly || loaded.Contains(md.GetString(md.GetAssemblyDefinition().Name))) continue;
                    if (md.AssemblyReferences.Any(h => md.GetString(md.GetAssemblyReference(h).Name) == "UnityEngine"))
                        Assembly.LoadFrom(path);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Every frame gets the fixed step as its delta, where Unity measures real frame time.
        /// </summary>
        public static void Frame() => Frame(Time.fixedDeltaTime);

        public static void Frame(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(s_Context);
            s_InFrame = true;
            try
            {
                Time.BeginFrame(deltaTime);
                // Start also runs before each fixed step and before Update, so a component added
                // mid-frame starts before its first FixedUpdate or Update, as in Unity.
                RunStarts();
                while (Time.NextFixedStep())
                {
                    RunStarts();
                    Call("FixedUpdate");
                    if (Physics.autoSimulation) Physics.Simulate(Time.fixedDeltaTime);
                    ResumeCoroutines(Coroutine.Wait.Fixed);
                }
                Time.EndFixedSteps();
                RunStarts();
                Call("Update");
                RunInvokes();
                ResumeCoroutines(Coroutine.Wait.Frame);
                s_Context.RunPending();
                Call("LateUpdate");
                ResumeCoroutines(Coroutine.Wait.EndOfFrame);
                // An operation whose allowSceneActivation is false stays queued and is checked
                // again each frame, as Unity holds such a load.
                foreach (var op in s_PendingOps.ToArray())
                    if (op.allowSceneActivation) { s_PendingOps.Remove(op); op.Complete(); }
                RunDestroys();
                SceneManager.RunPendingLoad();
                s_Objects.RemoveAll(o => o.m_Destroyed);
                s_Components.RemoveAll(c => c.m_Destroyed);
            }
            finally
            {
                s_InFrame = false;
            }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !QuitRequested; i++) Frame();
        }

        public static void RunFor(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end - 1e-5f && !QuitRequested) Frame();
        }

        // Messages
        static Component[] Sorted()
        {
            if (s_OrderDirty)
            {
                var sorted = s_Components.OrderBy(c => Messages.ExecutionOrder(c.GetType())).ThenBy(c => c.m_Seq).ToList();
                s_Components.Clear(); s_Components.AddRange(sorted);
                s_OrderDirty = false;
            }
            return s_Components.ToArray();
        }

        static void RunStarts()
        {
            foreach (var c in Sorted())
                if (!c.m_Started && c.IsLive && c.IsEnabledSelf && c.m_Awoken)
                {
                    c.m_Started = true;
                    Messages.Invoke(c, "Start");
                }
        }

        static void Call(string message)
        {
            foreach (var c in Sorted())
                if (c.m_Started && c.IsLive && c.IsEnabledSelf && Messages.Has(c.GetType(), message)) Messages.Invoke(c, message);
        }

        internal static void SendToAll(string message)
        {
            foreach (var c in Sorted())
                if (c.IsLive && Messages.Has(c.GetType(), message)) Messages.Invoke(c, message);
        }

        static void ResumeCoroutines(Coroutine.Wait phase)
        {
            foreach (var c in s_Coroutines.ToArray())
                if (c.Ready(phase)) c.Step();
        }

        static void RunInvokes()
        {
            for (int i = 0; i < s_Invokes.Count; i++)
            {
                var inv = s_Invokes[i];
                if (inv.time > Time.time) continue;
                if (inv.owner == null) { s_Invokes.RemoveAt(i--); continue; }
                if (inv.repeat > 0f) { inv.time += inv.repeat; s_Invokes[i] = inv; }
                else s_Invokes.RemoveAt(i--);
                int count = s_Invokes.Count;
                Messages.Invoke(inv.owner, inv.method);
                // If the invoked method removed entries, i steps back by that many so none is
                // skipped; e.g. i = 3 with 5 entries and 2 removed gives i = 1.
                if (s_Invokes.Count < count) i = Math.Max(-1, i - (count - s_Invokes.Count));
            }
        }

        static void RunDestroys()
        {
            foreach (var p in s_PendingDestroy.ToArray())
                if (p.time <= Time.time + 1e-6f)
                {
                    s_PendingDestroy.Remove(p);
                    if (!p.obj.m_Destroyed) p.obj.DestroyNow();
                }
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (var o in s_Objects.ToArray())
                if (o is GameObject g && !g.m_Destroyed && !g.m_IsAsset) yield return g;
        }

        // Lifecycle
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type != null && typeof(Transform).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInstanceOfType(go.transform) && type != typeof(Transform))
            {
                var t = (Transform)Activator.CreateInstance(type, true);
                go.ReplaceTransform(t);
                Attach(go, t);
                Cloner.ApplyDefaults(t);
                if (go.activeInHierarchy && !go.m_IsAsset && s_Suspended == 0) Wake(t);
                return t;
            }
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || typeof(Transform).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent failed: " + type + " is not a component that can be added.");
                return null;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
            {
                Debug.LogWarning("The component " + type.Name + " can't be added because " + go.name + " already contains the same component.");
                return null;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && go.GetComponent(t) == null && !t.IsAbstract) AddComponent(go, t);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(go, c);
            Cloner.ApplyDefaults(c);
            // Awake and OnEnable wait while a scene is being built and never run for prefab
            // assets.
            if (go.activeInHierarchy && !go.m_IsAsset && s_Suspended == 0) Wake(c);
            return c;
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.m_GameObject = go;
            if (!(c is Transform)) go.m_Components.Add(c);
            c.m_Seq = ++s_Seq;
            s_Components.Add(c);
            s_OrderDirty = true;
        }

        static void Wake(Component c)
        {
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Messages.Invoke(c, "Awake");
            }
            if (!c.m_EnableCalled && c.IsLive && c.IsEnabledSelf)
            {
                c.m_EnableCalled = true;
                Messages.Invoke(c, "OnEnable");
            }
        }

        static void Sleep(Component c)
        {
            if (!c.m_EnableCalled) return;
            c.m_EnableCalled = false;
            Messages.Invoke(c, "OnDisable");
        }

        // The objects of a subtree that are active in themselves down the chain from go.
        static IEnumerable<GameObject> ActiveChain(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf)
                    foreach (var g in ActiveChain(child.gameObject)) yield return g;
        }

        internal static void Activate(GameObject go)
        {
            if (go.m_IsAsset || s_Suspended > 0) return;
            foreach (var g in ActiveChain(go).ToArray())
                foreach (var c in g.m_Components.ToArray())
                    if (!c.m_Destroyed && g.activeInHierarchy) Wake(c);
        }

        internal static void Deactivate(GameObject go)
        {
            if (go.m_IsAsset) return;
            foreach (var g in ActiveChain(go).ToArray())
            {
                foreach (var c in g.m_Components.ToArray()) if (!c.m_Destroyed) Sleep(c);
                foreach (var co in s_Coroutines.ToArray()) if (co.m_Owner != null && co.m_Owner.m_GameObject == g) co.Stop();
            }
        }

        // A scene's content is built whole, then woken, as a loaded scene is: Awake and OnEnable after the builder returns.
        internal static void BuildScene(Action build)
        {
            // Nothing is woken while the builder runs; with nested builds, only the outermost one
            // wakes the live root objects.
            s_Suspended++;
            try { build(); }
            finally { s_Suspended--; }
            if (s_Suspended == 0)
                foreach (var go in LiveGameObjects().ToArray())
                    if (go.transform.m_Parent == null && go.activeInHierarchy) Activate(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.IsLive || !b.m_Awoken) return;
            if (b.m_Enabled) Wake(b); else Sleep(b);
        }

        internal static void SendToSubtree(Transform t, string message)
        {
            foreach (var d in t.SelfAndDescendants().ToArray())
                foreach (var c in d.gameObject.m_Components.ToArray())
                    if (c is MonoBehaviour && c.IsLive) Messages.Invoke(c, message);
        }

        internal static void ParentChanged(Transform t, Transform old, bool wasActive)
        {
            SendToSubtree(t, "OnTransformParentChanged");
            foreach (var p in new[] { old, t.m_Parent })
                if (p != null)
                    foreach (var c in p.gameObject.m_Components.ToArray())
                        if (c is MonoBehaviour && c.IsLive) Messages.Invoke(c, "OnTransformChildrenChanged");
            bool now = t.gameObject.activeInHierarchy;
            if (now && !wasActive) Activate(t.gameObject);
            else if (!now && wasActive) Deactivate(t.gameObject);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            Sleep(c);
            if (c.m_Awoken) Messages.Invoke(c, "OnDestroy");
            Forget(c);
            c.m_GameObject?.m_Components.Remove(c);
        }

        static void Forget(Component c)
        {
            c.m_Destroyed = true;
            foreach (var co in s_Coroutines.ToArray()) if (co.m_Owner == c) co.Stop();
            s_Invokes.RemoveAll(i => ReferenceEquals(i.owner, c));
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            if (go.activeInHierarchy) Deactivate(go);
            var all = go.transform.SelfAndDescendants().Select(t => t.gameObject).ToArray();
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (!c.m_Destroyed && c.m_Awoken && !(c is Transform)) Messages.Invoke(c, "OnDestroy");
            var parent = go.transform.m_Parent;
            foreach (var g in all)
            {
                foreach (var c in g.m_Components.ToArray()) Forget(c);
                g.m_Destroyed = true;
            }
            if (parent != null)
            {
                parent.m_Children.Remove(go.transform);
                foreach (var c in parent.gameObject.m_Components.ToArray())
                    if (c is MonoBehaviour && c.IsLive) Messages.Invoke(c, "OnTransformChildrenChanged");
            }
        }

        internal static void RequestQuit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            SendToAll("OnApplicationQuit");
        }
    }
}

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // The physics engine's part, played by the run: hands contacts to Physics.ContactModifyEvent.
        public static void ModifyContacts(params ModifiableContactPair[] pairs) => Physics.RaiseContactModify(pairs);
    }
}
