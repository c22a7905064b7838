// Stand-in for Unity's Rigidbody2D, Animator and Gizmos, with UnityEngine.UI (Image, Button,
// LayoutRebuilder), UnityEngine.Events (UnityEvent) and UnityEngine.Networking (UnityWebRequest).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float drag;
        public float mass => 1;
        Vector2 force;

        public Vector2 position => transform.position;

        // Degrees about z; turning the body turns its transform.
        public float rotation { get => transform.angle; set => transform.angle = value; }

        public void SetRotation(float angle) => rotation = angle;

        public void AddForce(Vector2 f) => force += f;

        // One physics step: v += F/m dt; v *= 1/(1 + drag dt); position += v dt.
        internal void Step(float dt)
        {
            velocity += force / mass * dt;
            velocity *= 1 / (1 + drag * dt);
            transform.localPosition += (Vector3)(velocity * dt);
            force = Vector2.zero;
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var value) && value;
    }

    // Editor drawing: a player draws nothing.
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    // Texts are shown as they are, so there is no layout to rebuild.
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        readonly List<Action> calls = new List<Action>();

        public void AddListener(Action call) => calls.Add(call);
        public void Invoke() => calls.ToList().ForEach(c => c());
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<Action<T0>> calls = new List<Action<T0>>();

        public void AddListener(Action<T0> call) => calls.Add(call);
        public void Invoke(T0 arg) => calls.ToList().ForEach(c => c(arg));
    }
}

namespace UnityEngine.Networking
{
    // Imported by DatabaseAccessor, never called.
    public class UnityWebRequest
    {
    }
}
