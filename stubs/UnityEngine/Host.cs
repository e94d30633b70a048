// Stands in for the Unity engine: the player loop (messages by name, coroutines, deferred destroys, scene loads) that a host program steps frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The entry a host program drives the stand-in engine with: <see cref="Step"/> runs one frame
    /// (Start, Update, coroutines, LateUpdate, end-of-frame coroutines, destroys), the other members send
    /// the application events Unity sends.
    /// </summary>
    public static class Host
    {
        /// <summary>The scenes of the build, by index (SceneManager takes either the index or the name).</summary>
        public static string[] SceneNames = new string[0];

        /// <summary>Called when a scene loads, after the old scene's objects are gone and before OnLevelWasLoaded: the host creates the scene's objects here.</summary>
        public static event Action<int, string, LoadSceneMode> SceneLoading;

        /// <summary>
        /// Asked by Resources.Load for what no data file gives (a prefab, a sprite): path and type in, the object or null out.
        /// A prefab is best kept under an inactive DontDestroyOnLoad root, so that it runs no messages itself while
        /// Instantiate makes live copies of it, as with Unity's prefab assets.
        /// </summary>
        public static Func<string, Type, Object> ResourceProvider;

        /// <summary>True once Application.Quit was called; the host then calls <see cref="Quit"/>.</summary>
        public static bool QuitRequested { get; internal set; }
        public static bool HasQuit { get; private set; }

        static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> _destroys = new List<KeyValuePair<Object, float>>();
        static readonly List<AsyncOperation> _loads = new List<AsyncOperation>();

        /// <summary>Runs one frame of <paramref name="dt"/> seconds.</summary>
        public static void Step(float dt)
        {
            Time.Advance(dt);
            LoadScenes();
            RunStarts();
            // Step sends no FixedUpdate, which Unity sends on its fixed timestep ahead of Update.
            foreach (var mb in Behaviours()) if (mb._started && mb.isActiveAndEnabled) Call(mb, "Update");
            RunCoroutines(false);
            RunStarts();
            foreach (var mb in Behaviours()) if (mb._started && mb.isActiveAndEnabled) Call(mb, "LateUpdate");
            RunCoroutines(true);
            // Deferred destroys run only after the end-of-frame coroutines, so an object destroyed
            // this frame is still alive when a WaitForEndOfFrame routine resumes. Unity finishes
            // destroys before rendering, which is ahead of its end-of-frame coroutines.
            RunDestroys();
            if (QuitRequested) Quit();
        }

        /// <summary>Fingers on the screen from the next frame on (Input.touchCount); 0 lifts them.</summary>
        public static void SetTouchCount(int count)
        {
            Input._touchCount = count;
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (var mb in Behaviours()) Call(mb, "OnApplicationPause", paused);
        }

        /// <summary>Sends OnApplicationQuit, saves PlayerPrefs and destroys every object, as the player does on exit.</summary>
        public static void Quit()
        {
            if (HasQuit) return;
            HasQuit = true;
            foreach (var mb in Behaviours()) Call(mb, "OnApplicationQuit");
            PlayerPrefs.Save();
            foreach (var go in GameObject._all.Where(g => g.transform.parent == null).ToArray()) go.DestroyNow();
        }

        // ---- messages ----

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            foreach (var go in GameObject._all.ToArray())
            {
                if (!go || !go.activeInHierarchy) continue;
                foreach (var c in go._components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb && mb._awoken) yield return mb;
                }
            }
        }

        static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = type.AssemblyQualifiedName + ":" + name + ":" + argCount;
            MethodInfo m;
            lock (_methods)
            {
                if (_methods.TryGetValue(key, out m)) return m;
                for (var t = type; m == null && t != null && !IsEngine(t); t = t.BaseType)
                {
                    var ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToList();
                    m = ms.FirstOrDefault(x => x.GetParameters().Length == argCount) ?? ms.FirstOrDefault(x => x.GetParameters().Length == 0);
                }
                _methods[key] = m;
            }
            return m;
        }

        /// <summary>Calls the message method of that name if the object has one (private ones too); an IEnumerator result runs as a coroutine.</summary>
        internal static bool Call(Object target, string name, params object[] args)
        {
            var m = Find(target.GetType(), name, args.Length);
            if (m == null) return false;
            try
            {
                var result = m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
                var routine = result as IEnumerator;
                var mb = target as MonoBehaviour;
                // Any message method that returns an IEnumerator starts as a coroutine here,
                // Update and LateUpdate included. Unity runs Start and some event messages as
                // coroutines but rejects an Update coroutine with a script error.
                if (routine != null && mb) StartCoroutine(mb, routine, null);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, target); }
            catch (ArgumentException ex) { Debug.LogException(ex, target); }
            return true;
        }

        internal static bool IsAwake(Object o) { return o._awoken; }

        /// <summary>The stand-in's own types (by namespace, so it holds when compiled together with the game too).</summary>
        internal static bool IsEngine(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal); }

        internal static Dictionary<GameObject, bool> ActiveStates(Transform root)
        {
            var d = new Dictionary<GameObject, bool>();
            Walk(root, t => d[t.gameObject] = t.gameObject.activeInHierarchy);
            return d;
        }

        static void Walk(Transform t, Action<Transform> a)
        {
            a(t);
            foreach (var c in t._children.ToArray()) Walk(c, a);
        }

        /// <summary>Sends Awake/OnEnable or OnDisable to the objects of the tree whose activeInHierarchy changed.</summary>
        internal static void ApplyActivation(Transform root, Dictionary<GameObject, bool> before)
        {
            Walk(root, t =>
            {
                var go = t.gameObject;
                bool was;
                before.TryGetValue(go, out was);
                var now = go.activeInHierarchy;
                if (was == now) return;
                foreach (var c in go._components.ToArray())
                {
                    if (!c) continue;
                    if (now) Activate(c); else Deactivate(c, true, false);
                }
            });
        }

        internal static void Activate(Component c)
        {
            if (!c || !c.gameObject.activeInHierarchy) return;
            if (!c._awoken)
            {
                c._awoken = true;
                Call(c, "Awake");
            }
            var b = c as Behaviour;
            if (b && b.enabled && c.gameObject.activeInHierarchy) Call(c, "OnEnable");
        }

        internal static void Deactivate(Component c, bool wasActive, bool destroying)
        {
            var mb = c as MonoBehaviour;
            if (mb) StopAll(mb);
            if (!c._awoken) return;
            var b = c as Behaviour;
            if (wasActive && b && b.enabled) Call(c, "OnDisable");
            if (destroying) Call(c, "OnDestroy");
        }

        static void RunStarts()
        {
            foreach (var mb in Behaviours())
            {
                if (mb._started || !mb.isActiveAndEnabled) continue;
                mb._started = true;
                Call(mb, "Start");
            }
        }

        internal static ScriptableObject NewScriptableObject(Type type, Action<ScriptableObject> fill)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            if (fill != null) fill(so);
            so._awoken = true;
            Call(so, "Awake");
            Call(so, "OnEnable");
            return so;
        }

        // ---- destroys ----

        internal static void QueueDestroy(Object o, float at)
        {
            _destroys.Add(new KeyValuePair<Object, float>(o, at));
        }

        static void RunDestroys()
        {
            var due = _destroys.Where(p => p.Value <= Time.time).ToList();
            _destroys.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due) if (p.Key) p.Key.DestroyNow();
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { _owner = owner, _routine = routine, _methodName = methodName };
            co._stack.Push(routine);
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co._done)
            {
                var top = co._stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex, co._owner);
                    Finish(co);
                    return;
                }
                if (co._done) return;
                if (!moved)
                {
                    co._stack.Pop();
                    if (co._stack.Count > 0) continue;
                    Finish(co);
                    // Those waiting on this coroutine go on at once.
                    foreach (var waiter in _coroutines.Where(c => c._wait == co).ToArray()) Advance(waiter);
                    return;
                }
                var y = top.Current;
                if (y is IEnumerator) { co._stack.Push((IEnumerator)y); continue; }
                co._wait = y;
                co._frame = Time.frameCount;
                var w = y as WaitForSeconds;
                if (w != null) co._until = Time.time + w._seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            var w = co._wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || co._frame == Time.frameCount) return false;
            if (w is WaitForSeconds) return Time.time >= co._until;
            if (w is Coroutine) return ((Coroutine)w)._done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            return true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in _coroutines.ToArray())
            {
                if (co._done) continue;
                if (!co._owner) { Finish(co); continue; }
                if (Ready(co, endOfFrame)) Advance(co);
            }
        }

        static void Finish(Coroutine co)
        {
            co._done = true;
            _coroutines.Remove(co);
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var co in _coroutines.Where(c => ReferenceEquals(c._owner, owner) && match(c)).ToArray()) Finish(co);
        }

        internal static void StopAll(MonoBehaviour owner) { Stop(owner, c => true); }

        // ---- scenes ----

        internal static AsyncOperation QueueLoad(int index, string name, LoadSceneMode mode)
        {
            if (index < 0 && name != null) index = Array.IndexOf(SceneNames, name);
            // A name missing from SceneNames gives index -1, and an index with no name gets a
            // made-up name such as Scene5 for index 5; either way the load still goes ahead. Unity
            // logs an error for a scene that is not in the build and loads nothing.
            if (name == null) name = index >= 0 && index < SceneNames.Length ? SceneNames[index] : "Scene" + index;
            var op = new AsyncOperation { _sceneIndex = index, _sceneName = name, _mode = mode };
            _loads.Add(op);
            return op;
        }

        static void LoadScenes()
        {
            foreach (var op in _loads.ToArray())
            {
                _loads.Remove(op);
                if (op._mode == LoadSceneMode.Single)
                {
                    foreach (var go in GameObject._all.Where(g => g.transform.parent == null && !g._keepOnLoad).ToArray()) go.DestroyNow();
                    SceneManager._active = new Scene(op._sceneIndex, op._sceneName);
                }
                var handler = SceneLoading;
                if (handler != null) handler(op._sceneIndex, op._sceneName, op._mode);
                if (op._mode == LoadSceneMode.Single)
                    foreach (var mb in Behaviours()) Call(mb, "OnLevelWasLoaded", op._sceneIndex);
                op._progress = 1;
                op._isDone = true;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal string _methodName;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _wait;
        internal int _frame;
        internal float _until;
        internal bool _done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// Ready has no case for this type, so it resumes on the next frame's Update-time coroutine
    /// pass, like a yielded null. In Unity it resumes after the next FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>Yielded, it runs as a nested routine that waits while keepWaiting.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int _sceneIndex;
        internal string _sceneName;
        internal LoadSceneMode _mode;
        internal bool _isDone;
        internal float _progress;
        public bool isDone { get { return _isDone; } }
        /// <summary>
        /// Progress jumps from 0 to 1 when LoadScenes handles the load at the start of the next
        /// Step. Unity's progress can stop at 0.9 while allowSceneActivation is false, a member
        /// this stub lacks.
        /// </summary>
        public float progress { get { return _progress; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
            return Host.StartCoroutine(this, routine, methodName);
        }
        public void StopCoroutine(IEnumerator routine) { Host.Stop(this, c => c._routine == routine); }
        public void StopCoroutine(Coroutine routine) { Host.Stop(this, c => c == routine); }
        public void StopCoroutine(string methodName) { Host.Stop(this, c => c._methodName == methodName); }
        public void StopAllCoroutines() { Host.StopAll(this); }
    }
}
