// Stand-in for the Unity player loop: the host's side of the engine. It registers scene builders,
// runs one frame at a time (lifecycle callbacks in Unity's order, coroutines, Invoke, the main-thread
// await context, Destroy at the end of the frame, scene loads) and copies objects for Instantiate.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<int, Action> sceneBuilders = new Dictionary<int, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> callbacks = new Dictionary<(Type, string), MethodInfo>();
        private static readonly MainThreadContext context = new MainThreadContext();
        internal static int pendingScene = -1;
        private static bool building;

        public static int frameCount { get; private set; }

        /// <summary>Registers the code that builds scene <paramref name="index"/>, as the scene file would.</summary>
        public static void RegisterScene(int index, Action build) => sceneBuilders[index] = build;

        /// <summary>
        /// Runs one frame of 1/60 s. <paramref name="input"/> is the host's input for this frame (keys
        /// typed, clicks); it runs first, as Unity's event system does.
        /// </summary>
        public static void RunFrame(Action input = null)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            frameCount++;
            Time.BeginFrame(FrameTime);
            if (input != null) Safely(input);

            foreach (var c in components.ToArray())
            {
                if (c.live && !c.started && !c.destroyed)
                {
                    c.started = true;
                    Call(c, "Start");
                }
            }
            // Only Update runs each frame. Unity also calls FixedUpdate and LateUpdate, which this
            // loop never calls.
            foreach (var c in components.ToArray())
            {
                if (c.live && c.started && !c.destroyed) Call(c, "Update");
            }
            foreach (var due in invokes.Where(i => i.time <= Time.time).ToArray())
            {
                invokes.Remove(due);
                if (!due.owner.destroyed) Call(due.owner, due.method);
            }
            foreach (var routine in coroutines.ToArray())
            {
                if (!routine.stopped && routine.yieldedFrame < frameCount && routine.Ready()) Step(routine);
            }
            coroutines.RemoveAll(c => c.stopped);
            context.Pump();
            EndFrame();
            Input.EndFrame();
        }

        /// <summary>Destroys every object, the kept ones too, and clears all pending work (between tests).</summary>
        public static void Reset()
        {
            pendingScene = -1;
            pendingDestroy.AddRange(objects.Where(o => o.transform.parent == null));
            EndFrame();
            coroutines.Clear();
            invokes.Clear();
            context.Clear();
            Time.timeScale = 1f;
            AudioListener.pause = false;
            Application.quitRequested = false;
        }

        private static void EndFrame()
        {
            while (pendingDestroy.Count > 0 || pendingScene >= 0)
            {
                while (pendingDestroy.Count > 0)
                {
                    var obj = pendingDestroy[0];
                    pendingDestroy.RemoveAt(0);
                    DestroyNow(obj);
                }
                if (pendingScene >= 0)
                {
                    int index = pendingScene;
                    pendingScene = -1;
                    foreach (var root in objects.Where(o => o.transform.parent == null && !o.dontDestroyOnLoad).ToArray()) DestroyNow(root);
                    Build(() => sceneBuilders[index]());
                }
            }
        }

        /// <summary>Runs <paramref name="build"/> with callbacks held back, then wakes what it made.</summary>
        private static void Build(Action build)
        {
            int first = objects.Count;
            bool wasBuilding = building;
            building = true;
            try { build(); }
            finally { building = wasBuilding; }
            foreach (var root in objects.Skip(first).Where(o => o.transform.parent == null || objects.IndexOf(o.transform.parent.gameObject) < first).ToArray())
            {
                Refresh(root);
            }
        }

        internal static void Destroy(Object obj)
        {
            if (!(obj is null) && !obj.destroyed && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is Component component)
            {
                Kill(component);
                component.owner.components.Remove(component);
                return;
            }
            var go = (GameObject)obj;
            var all = Subtree(go).ToList();
            foreach (var c in all.SelectMany(g => g.components).Where(c => c.live).ToArray()) { c.live = false; Call(c, "OnDisable"); }
            foreach (var g in all)
            {
                foreach (var c in g.components.ToArray()) Kill(c);
                g.destroyed = true;
                objects.Remove(g);
            }
            go.transform.parentTransform?.children.Remove(go.transform);
        }

        private static void Kill(Component c)
        {
            if (c.destroyed) return;
            if (c.live) { c.live = false; Call(c, "OnDisable"); }
            if (c.awoken) Call(c, "OnDestroy");
            c.destroyed = true;
            components.Remove(c);
            StopCoroutines(c);
        }

        internal static void StopCoroutines(Component owner)
        {
            foreach (var routine in coroutines.Where(r => ReferenceEquals(r.owner, owner))) routine.stopped = true;
        }

        private static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToArray())
                foreach (var g in Subtree(child.gameObject)) yield return g;
        }

        /// <summary>
        /// Brings the components below <paramref name="go"/> in line with their active and enabled
        /// state: Awake once, OnEnable and OnDisable on each change; deactivation stops coroutines.
        /// </summary>
        internal static void Refresh(GameObject go)
        {
            if (building || go.destroyed) return;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is Behaviour b) || c.destroyed) continue;
                bool active = go.activeInHierarchy;
                if (active && !c.awoken)
                {
                    c.awoken = true;
                    Call(c, "Awake");
                }
                bool shouldLive = go.activeInHierarchy && b.enabled && !c.destroyed;
                if (shouldLive && !c.live)
                {
                    c.live = true;
                    Call(c, "OnEnable");
                }
                else if (!shouldLive && c.live)
                {
                    c.live = false;
                    Call(c, "OnDisable");
                }
                if (!go.activeInHierarchy) StopCoroutines(c);
            }
            foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void Call(Component c, string method)
        {
            if (!callbacks.TryGetValue((c.GetType(), method), out var info))
            {
                for (var t = c.GetType(); t != null && info == null; t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                callbacks[(c.GetType(), method)] = info;
            }
            if (info == null) return;
            try { info.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        private static void Safely(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        private static void Step(Coroutine coroutine)
        {
            bool more;
            try { more = coroutine.routine.MoveNext(); }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                coroutine.stopped = true;
                return;
            }
            coroutine.yielded = coroutine.routine.Current;
            coroutine.yieldedFrame = frameCount;
            coroutine.yieldedTime = Time.time;
        }

        /// <summary>A copy of <paramref name="source"/>'s hierarchy for Instantiate, woken under its new parent.</summary>
        internal static GameObject Clone(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject copy = null;
            Build(() =>
            {
                copy = CloneTree(source, map);
                foreach (var pair in map.Where(p => p.Key is Behaviour).ToArray()) CopyFields(pair.Key, pair.Value, map);
                copy.name = source.name + "(Clone)";
                copy.transform.SetParent(parent);
            });
            return copy;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { activeSelfFlag = source.activeSelfFlag };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            ((RectTransform)copy.transform).anchoredPosition = ((RectTransform)source.transform).anchoredPosition;
            // Only Behaviour components are copied, whereas Unity's Instantiate copies every
            // component on the object.
            foreach (var c in source.components.OfType<Behaviour>())
            {
                var added = (Behaviour)copy.AddComponent(c.GetType());
                added.enabled = c.enabled;
                map[c] = added;
            }
            foreach (var child in source.transform.children) CloneTree(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        /// <summary>Copies the fields Unity serializes: public or [SerializeField], not readonly or static.</summary>
        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (var t = source.GetType(); t != typeof(Behaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    if (TryCopy(f.GetValue(source), map, out object value)) f.SetValue(target, value);
                }
            }
        }

        private static bool TryCopy(object value, Dictionary<object, object> map, out object copy)
        {
            copy = value;
            switch (value)
            {
                case null:
                case string _:
                    return true;
                case Object obj:
                    if (map.TryGetValue(obj, out var mapped)) copy = mapped;
                    return true;
                case UnityEventBase unityEvent:
                    copy = unityEvent.Copy(map);
                    return true;
                case Delegate _:
                    return false;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                        if (TryCopy(array.GetValue(i), map, out var item)) newArray.SetValue(item, i);
                    copy = newArray;
                    return true;
            }
            var type = value.GetType();
            if (type.IsValueType) return true;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                    if (TryCopy(item, map, out var itemCopy)) list.Add(itemCopy);
                copy = list;
                return true;
            }
            if (!type.IsDefined(typeof(SerializableAttribute), false)) return false;
            copy = Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return true;
        }

        /// <summary>Unity's synchronization context: continuations run on the main thread during a frame.</summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            /// <summary>
            /// Send runs the callback at once on the calling thread. Unity's context passes a call
            /// from another thread to the main thread and waits for it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);

            /// <summary>Runs what was posted before this frame's pump; what these post waits a frame.</summary>
            public void Pump()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--) Safely(() => item.Item1(item.Item2));
            }

            public void Clear() => queue.Clear();
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object yielded;
        internal int yieldedFrame;
        internal float yieldedTime;
        internal bool stopped;

        internal bool Ready()
        {
            switch (yielded)
            {
                case WaitForSeconds wait: return Time.time - yieldedTime >= wait.seconds;
                case WaitUntil until: return until.predicate();
                case AsyncOperation operation: return operation.isDone;
                // A yielded Coroutine or IEnumerator lands here and the routine resumes the next
                // frame, without running or awaiting it. Unity runs a yielded IEnumerator as a
                // nested coroutine and waits for a yielded Coroutine to finish.
                default: return true;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class CustomYieldInstruction { }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
