// Stand-in for the game engine's physics, kept plain: bodies move by their velocity, colliders are
// axis-aligned boxes of their transform's position and scale.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CollisionDetectionMode { Discrete, Continuous }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1;
        public bool useGravity = true;
        public bool detectCollisions = true;
        public CollisionDetectionMode collisionDetectionMode;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        public void AddForce(Vector3 force) { velocity += force / mass * Time.deltaTime; }
        public void AddTorque(Vector3 torque) { angularVelocity += torque / mass * Time.deltaTime; }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        internal Vector3 Min { get { return transform.position - transform.localScale / 2; } }
        internal Vector3 Max { get { return transform.position + transform.localScale / 2; } }
    }

    public sealed class Collision
    {
        public GameObject gameObject;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        private static readonly HashSet<(Collider, Collider)> Ignored = new HashSet<(Collider, Collider)>();
        private static readonly HashSet<(Collider, Collider)> Touching = new HashSet<(Collider, Collider)>();

        internal static void Reset()
        {
            Ignored.Clear();
            Touching.Clear();
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2)
        {
            Ignored.Add((collider1, collider2));
            Ignored.Add((collider2, collider1));
        }

        /// <summary>The nearest box on a layer in layerMask that the ray meets within distance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            Vector3 d = direction.normalized;
            foreach (Collider box in Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                float near = 0, far = distance;
                float[] o = { origin.x, origin.y, origin.z }, dir = { d.x, d.y, d.z };
                float[] min = { box.Min.x, box.Min.y, box.Min.z }, max = { box.Max.x, box.Max.y, box.Max.z };
                for (int axis = 0; axis < 3 && near <= far; axis++)
                {
                    if (Math.Abs(dir[axis]) < 1e-6f)
                    {
                        if (o[axis] < min[axis] || o[axis] > max[axis]) far = -1;
                        continue;
                    }
                    float t1 = (min[axis] - o[axis]) / dir[axis], t2 = (max[axis] - o[axis]) / dir[axis];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && near < hitInfo.distance)
                    hitInfo = new RaycastHit { point = origin + d * near, distance = near, collider = box };
            }
            return hitInfo.collider != null;
        }

        /// <summary>Gravity and velocity move the bodies; boxes that begin to overlap get OnCollisionEnter.</summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody body in Object.FindObjectsOfType(typeof(Rigidbody)).Cast<Rigidbody>())
            {
                if (body.useGravity) body.velocity += new Vector3(0, -9.81f, 0) * dt;
                body.position += body.velocity * dt;
            }

            Collider[] colliders = Colliders().ToArray();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    bool overlap = Overlap(a, b) && (a.rigidbody || b.rigidbody) && Detects(a) && Detects(b) && !Ignored.Contains((a, b));
                    if (!overlap)
                        Touching.Remove((a, b));
                    else if (Touching.Add((a, b)))
                    {
                        a.SendMessage("OnCollisionEnter", new Collision { gameObject = b.gameObject });
                        b.SendMessage("OnCollisionEnter", new Collision { gameObject = a.gameObject });
                    }
                }
        }

        private static IEnumerable<Collider> Colliders()
        {
            return Object.FindObjectsOfType(typeof(Collider)).Cast<Collider>().Where(c => c.enabled);
        }

        private static bool Detects(Collider collider)
        {
            return !collider.rigidbody || collider.rigidbody.detectCollisions;
        }

        private static bool Overlap(Collider a, Collider b)
        {
            return a.Min.x <= b.Max.x && b.Min.x <= a.Max.x && a.Min.y <= b.Max.y && b.Min.y <= a.Max.y && a.Min.z <= b.Max.z && b.Min.z <= a.Max.z;
        }
    }
}
