// Stand-in for the Unity engine: only the members the scripts and their host call.
// No physics runs and nothing is rendered; AddTorque turns a body for one fixed step.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        // Makes a vector from its three parts
        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        // The distance between two points
        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));

        // The cross product of two vectors
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        // Adds two vectors
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        // Scales a vector by a number
        public static Vector3 operator *(float f, Vector3 v) => new Vector3(f * v.x, f * v.y, f * v.z);

        // Scales a vector by a number
        public static Vector3 operator *(Vector3 v, float f) => f * v;
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        // Makes a rotation from its four parts
        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        // Rotates a vector by the rotation
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = 2 * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }
    }

    public class Transform
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        public Vector3 right => rotation * new Vector3(1, 0, 0);
    }

    public class GameObject
    {
        public string tag = "Untagged";
        public Transform transform = new Transform();
        private List<Component> components = new List<Component>();

        // Adds a new component of the given type to this object
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        // The first component of the given type, or null
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Calls the named method, whatever its access, on each component that has it
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var component in components)
            {
                // A component without the method is skipped silently here, whereas Unity's
                // SendMessage logs an error when no component receives it.
                var method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                method?.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { value });
            }
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        // The first component of the given type on the same object
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // Whether the object is tagged with the given tag
        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    public class MonoBehaviour : Component
    {
    }

    public class Collider : Component
    {
    }

    public class Camera : Component
    {
    }

    public class HingeJoint : Component
    {
        public float angle;
        public float velocity;
    }

    public class Rigidbody : Component
    {
        public float mass = 1;
        public float drag;
        public float angularDrag;
        public bool useGravity = true;
        public Vector3 angularVelocity;

        // Turns the body as one fixed step of 0.02 s under the torque would
        public void AddTorque(Vector3 torque)
        {
            // Unity applies torque over the next physics step through the inertia tensor; this
            // stub changes angularVelocity at once, dividing by mass only.
            angularVelocity = angularVelocity + 0.02f / mass * torque;
        }
    }

    public class Collision
    {
        public Collider collider;
    }

    public class TooltipAttribute : Attribute
    {
        // Marks a field with the text the inspector shows for it
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public static class Debug
    {
        // Prints a message to the console
        public static void Log(object message) => Console.WriteLine(message);

        // Draws nothing: no renderer runs
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }
    }

    public static class Input
    {
        private static HashSet<string> held = new HashSet<string>();
        private static HashSet<string> heldBefore = new HashSet<string>();

        // Called by the host at each frame with the keys held in it
        public static void SetKeys(IEnumerable<string> keys)
        {
            heldBefore = held;
            held = new HashSet<string>(keys);
        }

        // Whether the key is held
        public static bool GetKey(string key) => held.Contains(key);

        // Whether the key became held in this frame
        public static bool GetKeyDown(string key) => held.Contains(key) && !heldBefore.Contains(key);
    }
}
