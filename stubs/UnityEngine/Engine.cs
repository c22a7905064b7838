// Stand-in for the Unity player loop and its services (Time, Input, Debug, Resources): the host
// calls Engine.Frame() once a frame, and Engine.Screen() gives the text that a frame would show.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        static readonly FrameContext context = new FrameContext();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<GameObject> ActiveObjects() => roots.ToList().SelectMany(r => r.Tree()).Where(o => !o.destroyed);

        static bool Live(MonoBehaviour b) => !b.destroyed && b.gameObject.activeInHierarchy;

        // Runs one frame: pending Starts, Updates, LateUpdates, a physics step, queued
        // continuations, pending destroys; then the clock moves on.
        public static void Frame()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                var behaviours = ActiveObjects().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
                foreach (var b in behaviours.Where(b => !b.started && Live(b)))
                {
                    b.started = true;
                    Send(b, "Start");
                }
                foreach (var message in new[] { "Update", "LateUpdate" })
                {
                    foreach (var b in behaviours.Where(b => b.started && Live(b)))
                    {
                        Send(b, message);
                    }
                }
                // Physics steps once a frame, after LateUpdate, and no FixedUpdate message is ever
                // sent; Unity steps physics in its fixed-rate loop, ahead of Update.
                foreach (var body in ActiveObjects().SelectMany(o => o.components.OfType<Rigidbody2D>()).ToList())
                {
                    body.Step(Time.deltaTime);
                }
                context.Run();
                // Destroyed objects leave at the end of the frame as in Unity, but no OnDestroy or
                // OnDisable message is sent to them, as Unity would send.
                foreach (var obj in toDestroy.ToList())
                {
                    Remove(obj);
                }
                toDestroy.Clear();
                Input.held.Clear();
                Time.time += Time.deltaTime;
                Time.frameCount++;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        // Starts a new, empty scene.
        public static void Reset()
        {
            foreach (var root in roots.ToList())
            {
                Remove(root);
            }
            toDestroy.Clear();
            context.Clear();
            Resources.assets.Clear();
            Input.held.Clear();
            Time.time = 0;
            Time.frameCount = 0;
        }

        static void Remove(Object obj)
        {
            if (obj is GameObject go)
            {
                if (go.transform.parentTransform is null)
                {
                    roots.Remove(go);
                }
                else
                {
                    go.transform.parentTransform.children.Remove(go.transform);
                }
                foreach (var t in go.transform.children.ToList())
                {
                    Remove(t.gameObject);
                }
                go.components.ForEach(c => c.destroyed = true);
                go.transform.destroyed = true;
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        // Awake for every component not yet awake, once its object is active in the scene.
        internal static void Wake(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (var b in go.Tree().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
            {
                if (!b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
            }
        }

        // Unity's messages are found by name, at any access level; an exception is logged and the
        // frame goes on.
        static void Send(MonoBehaviour b, string message)
        {
            if (!messages.TryGetValue((b.GetType(), message), out var method))
            {
                for (var t = b.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(b.GetType(), message)] = method;
            }
            try
            {
                method?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        // Every active, visible text in hierarchy order, with the colour of an Image on the same
        // object, and the position of every Rigidbody2D body.
        public static string Screen()
        {
            var screen = new StringBuilder();
            foreach (var go in ActiveObjects())
            {
                foreach (var text in go.components.OfType<TMPro.TMP_Text>().Where(t => t.alpha > 0 && !string.IsNullOrEmpty(t.text)))
                {
                    screen.Append(text.text);
                    if (text.color != Color.black)
                    {
                        screen.Append($" [{text.color.Hex()}]");
                    }
                    var image = go.GetComponent<UI.Image>();
                    if (image != null)
                    {
                        screen.Append($" [image {image.color.Hex()}]");
                    }
                    screen.AppendLine();
                }
                foreach (var body in go.components.OfType<Rigidbody2D>())
                {
                    screen.AppendLine($"{go.name} at ({body.position.x:0.0}, {body.position.y:0.0})");
                }
            }
            return screen.ToString();
        }

        // Continuations of awaits made in a frame resume in a later frame, on the frame's thread.
        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public override SynchronizationContext CreateCopy() => this;

            internal void Run()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                {
                    try
                    {
                        item.Item1(item.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            internal void Clear() => queue.Clear();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float fixedTime => time;
        /// <summary>
        /// The step is a fixed 1/60 s, so 60 frames move time on by 1; Unity reports the measured
        /// length of the last frame.
        /// </summary>
        public static float deltaTime => 1f / 60;
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { Return, LeftShift, RightShift, D, M, O }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        // The host presses keys for the next frame.
        public static void Press(params KeyCode[] keys) => held.UnionWith(keys);

        public static bool GetKey(KeyCode key) => held.Contains(key);
        /// <summary>
        /// Keys given to Press count for one frame only, since held is cleared after each Frame,
        /// and GetKey reports them just as GetKeyDown does; in Unity GetKey stays true for as long
        /// as the key is down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => held.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // Makes the object a prefab asset, outside the scene, loadable under this name.
        public static void Add(string path, GameObject asset)
        {
            Engine.roots.Remove(asset);
            asset.asset = true;
            assets[path] = asset;
        }

        public static Object Load(string path) => assets.TryGetValue(path, out var asset) ? asset : null;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}
