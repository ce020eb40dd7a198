// Stand-in for the Unity engine's physics (no registry serves Unity), with no contact solver:
// box colliders, rigidbodies that each fixed step moves by their velocity and gravity, joints,
// overlap and ray queries, and collisions that a caller builds and sends as OnCollisionEnter.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Bounds here is a plain center and size; Unity's Bounds also has extents, Contains,
    /// Encapsulate and other members that scripts cannot use against this stub.
    /// </summary>
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 min => center - size / 2f;
        public Vector3 max => center + size / 2f;
    }

    public class Collider : Component
    {
        public bool enabled = true;

        /// <summary>The world-space box around the collider.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 half = Vector3.Scale(size, transform.lossyScale) / 2f;
                Quaternion r = transform.rotation;
                Vector3 ex = r * new Vector3(half.x, 0, 0), ey = r * new Vector3(0, half.y, 0), ez = r * new Vector3(0, 0, half.z);
                Vector3 extents = new Vector3(
                    Math.Abs(ex.x) + Math.Abs(ey.x) + Math.Abs(ez.x),
                    Math.Abs(ex.y) + Math.Abs(ey.y) + Math.Abs(ez.y),
                    Math.Abs(ex.z) + Math.Abs(ey.z) + Math.Abs(ez.z));
                return new Bounds(transform.TransformPoint(center), extents * 2f);
            }
        }
    }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126,
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 centerOfMass;
        public RigidbodyConstraints constraints;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }

        /// <summary>A body that is still sleeps: kinematic, or with no motion and no gravity pulling it.</summary>
        public bool IsSleeping() =>
            isKinematic || (!useGravity && velocity.sqrMagnitude < 1e-4f && angularVelocity.sqrMagnitude < 1e-4f);

        /// <summary>Nothing to wake: sleep here is only the body being still.</summary>
        public void WakeUp() { }

        /// <summary>Pushes the body away from the blast for one fixed step, harder the nearer it is and
        /// not at all outside the radius; the upwards modifier lowers the blast point, lifting the push.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f)
        {
            Vector3 offset = transform.position - explosionPosition;
            float distance = offset.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 direction = (offset + upwardsModifier * Vector3.up).normalized;
            if (direction == Vector3.zero) direction = Vector3.up;
            velocity += direction * (explosionForce * falloff / mass * Physics.FixedStep);
        }

        internal void Step(float dt)
        {
            if (useGravity) velocity += Physics.gravity * dt;
            velocity *= 1f / (1f + drag * dt);
            angularVelocity *= 1f / (1f + angularDrag * dt);
            velocity = Freeze(velocity, 2);
            angularVelocity = Freeze(angularVelocity, 16);
            transform.position += velocity * dt;
            if (angularVelocity.sqrMagnitude > 0f)
            {
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
            }
        }

        private Vector3 Freeze(Vector3 v, int xFlag)
        {
            int c = (int)constraints;
            return new Vector3((c & xFlag) != 0 ? 0 : v.x, (c & xFlag * 2) != 0 ? 0 : v.y, (c & xFlag * 4) != 0 ? 0 : v.z);
        }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
    }

    public class HingeJoint : Joint { }

    public struct ContactPoint
    {
        public Collider thisCollider;
        public Collider otherCollider;
        public Vector3 point;
    }

    /// <summary>A hit, built by its caller and sent as OnCollisionEnter.</summary>
    public class Collision
    {
        public Collider collider;
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts = new ContactPoint[0];
    }

    public struct RaycastHit
    {
        public float distance;
        public Collider collider;
        public Vector3 point;
    }

    public static class Physics
    {
        public const float FixedStep = 0.02f;
        /// <summary>
        /// Gravity is fixed in this stub, unlike Unity, where scripts can set Physics.gravity.
        /// </summary>
        public static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (!body.isKinematic) body.Step(dt);
            }
        }

        /// <summary>The enabled colliders of active objects that touch the sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled) continue;
                // Only the collider's world-axis box is tested here, so a rotated box is treated
                // as its larger enclosing box; Unity tests the collider's actual shape.
                Bounds b = c.bounds;
                Vector3 min = b.min, max = b.max;
                Vector3 nearest = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
                if (Vector3.Distance(nearest, position) <= radius) found.Add(c);
            }
            return found.ToArray();
        }

        /// <summary>The nearest enabled collider that the ray hits within maxDistance, on a layer in the mask.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool hit = false;
            Vector3 d = direction.normalized;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                // Here, a ray that starts inside a box hits it at distance zero, unlike Unity,
                // whose raycasts do not detect colliders that contain the ray's origin.
                float near = 0f, far = maxDistance;
                if (Slab(origin.x, d.x, b.min.x, b.max.x, ref near, ref far) &&
                    Slab(origin.y, d.y, b.min.y, b.max.y, ref near, ref far) &&
                    Slab(origin.z, d.z, b.min.z, b.max.z, ref near, ref far) && (!hit || near < hitInfo.distance))
                {
                    hit = true;
                    hitInfo = new RaycastHit { distance = near, collider = c, point = origin + d * near };
                }
            }
            return hit;
        }

        private static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
        {
            if (Math.Abs(direction) < 1e-8f) return origin >= min && origin <= max;
            float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
            return near <= far;
        }
    }
}
