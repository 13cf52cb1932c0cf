// Stand-in for Unity's physics (UnityEngine): box colliders, rigidbodies, ray and sphere casts, and collision events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Box colliders become axis-aligned bounds scaled along the transform chain. Ray and sphere
    /// casts test those boxes against a layer mask. Simulate moves rigidbodies under gravity and
    /// their forces, then pushes them out of static boxes and apart from each other.
    /// </summary>
    public struct LayerMask
    {
        public int value;

        public static implicit operator LayerMask(int mask) => new LayerMask { value = mask };
        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public enum ForceMode
    {
        Acceleration
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        internal ContactPoint contact;

        /// <summary>The other object.</summary>
        public GameObject gameObject { get; internal set; }

        /// <summary>
        /// The index is ignored and the one stored contact comes back, while Unity returns the
        /// contact at that index of the collision's contacts.
        /// </summary>
        public ContactPoint GetContact(int index) => contact;
    }

    /// <summary>An axis-aligned box from the transform's position and scale.</summary>
    public class BoxCollider : Component
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal void GetBounds(out Vector3 min, out Vector3 max)
        {
            Vector3 scale = Vector3.one;
            for (Transform t = transform; t != null; t = t.parent)
            {
                scale = Vector3.Scale(scale, t.localScale);
            }
            Vector3 middle = transform.position + Vector3.Scale(scale, center);
            Vector3 half = Vector3.Scale(scale, size) * 0.5f;
            min = middle - half;
            max = middle + half;
        }
    }

    public class Rigidbody : Component
    {
        internal Vector3 acceleration;

        public Vector3 linearVelocity { get; set; }

        /// <summary>Adds an acceleration for the coming physics step.</summary>
        public void AddForce(Vector3 force, ForceMode mode) => acceleration += force;
    }

    public static class Physics
    {
        private static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        /// <summary>Pairs of bodies in contact, so that OnCollisionEnter is sent when they first touch.</summary>
        internal static readonly HashSet<(Rigidbody, Rigidbody)> touching = new HashSet<(Rigidbody, Rigidbody)>();

        /// <summary>The nearest box in the mask along the ray; a box that holds the origin is skipped.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float nearest = float.MaxValue;
            foreach (BoxCollider box in Colliders(layerMask))
            {
                box.GetBounds(out Vector3 min, out Vector3 max);
                float enter = float.MinValue;
                float exit = float.MaxValue;
                Vector3 normal = Vector3.zero;
                for (int axis = 0; axis < 3; axis++)
                {
                    Vector3 unit = new Vector3(axis == 0 ? 1f : 0f, axis == 1 ? 1f : 0f, axis == 2 ? 1f : 0f);
                    if (MathF.Abs(dir[axis]) < 1e-8f)
                    {
                        if (origin[axis] < min[axis] || origin[axis] > max[axis]) exit = float.MinValue;
                        continue;
                    }
                    float near = ((dir[axis] > 0f ? min[axis] : max[axis]) - origin[axis]) / dir[axis];
                    float far = ((dir[axis] > 0f ? max[axis] : min[axis]) - origin[axis]) / dir[axis];
                    if (near > enter)
                    {
                        enter = near;
                        normal = dir[axis] > 0f ? -unit : unit;
                    }
                    exit = MathF.Min(exit, far);
                }
                if (enter >= 0f && enter <= exit && enter <= maxDistance && enter < nearest)
                {
                    nearest = enter;
                    hitInfo = new RaycastHit { point = origin + dir * enter, normal = normal };
                }
            }
            return nearest < float.MaxValue;
        }

        /// <summary>
        /// The first box in the mask that a sphere of that radius touches when moved along the ray; a box
        /// within the radius of the origin is skipped.
        /// </summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float nearest = float.MaxValue;
            foreach (BoxCollider box in Colliders(layerMask))
            {
                box.GetBounds(out Vector3 min, out Vector3 max);
                float Gap(float along) => Vector3.Distance(origin + dir * along, Closest(min, max, origin + dir * along)) - radius;
                if (Gap(0f) <= 0f) continue;

                // The gap is convex along the cast: find where it is least, then where it first closes.
                float low = 0f;
                float high = maxDistance;
                for (int i = 0; i < 60; i++)
                {
                    float third = (high - low) / 3f;
                    if (Gap(low + third) < Gap(high - third)) high -= third;
                    else low += third;
                }
                if (Gap(high) > 0f) continue;
                low = 0f;
                for (int i = 0; i < 40; i++)
                {
                    float middle = (low + high) * 0.5f;
                    if (Gap(middle) > 0f) low = middle;
                    else high = middle;
                }
                if (high < nearest)
                {
                    nearest = high;
                    Vector3 center = origin + dir * high;
                    Vector3 point = Closest(min, max, center);
                    hitInfo = new RaycastHit { point = point, normal = (center - point).normalized };
                }
            }
            return nearest < float.MaxValue;
        }

        private static IEnumerable<BoxCollider> Colliders(int layerMask) =>
            EngineLoop.components.OfType<BoxCollider>().Where(box => (layerMask & (1 << box.gameObject.layer)) != 0);

        private static Vector3 Closest(Vector3 min, Vector3 max, Vector3 point) => new Vector3(
            Mathf.Clamp(point.x, min.x, max.x), Mathf.Clamp(point.y, min.y, max.y), Mathf.Clamp(point.z, min.z, max.z));

        /// <summary>
        /// How deep box a is in box b (negative when apart), with the axis of least overlap pointing from b
        /// toward a, and the middle of the overlap.
        /// </summary>
        private static float Penetration(BoxCollider a, BoxCollider b, out Vector3 axis, out Vector3 contact)
        {
            a.GetBounds(out Vector3 minA, out Vector3 maxA);
            b.GetBounds(out Vector3 minB, out Vector3 maxB);
            float least = float.MaxValue;
            axis = Vector3.up;
            for (int i = 0; i < 3; i++)
            {
                float depth = MathF.Min(maxA[i] - minB[i], maxB[i] - minA[i]);
                if (depth < least)
                {
                    least = depth;
                    float side = minA[i] + maxA[i] > minB[i] + maxB[i] ? 1f : -1f;
                    axis = new Vector3(i == 0 ? side : 0f, i == 1 ? side : 0f, i == 2 ? side : 0f);
                }
            }
            contact = (Closest(minB, maxB, minA) + Closest(minB, maxB, maxA)) * 0.5f;
            return least;
        }

        private static void PushOut(Rigidbody body, Vector3 axis, float distance)
        {
            body.transform.position += axis * distance;
            float into = Vector3.Dot(body.linearVelocity, axis);
            if (into < 0f)
            {
                body.linearVelocity -= axis * into;
            }
        }

        /// <summary>
        /// One step: the bodies take gravity and their forces and move, are pushed out of static boxes, and
        /// bodies that overlap are pushed apart, both getting OnCollisionEnter when they first touch.
        /// </summary>
        internal static void Simulate(float deltaTime)
        {
            // Unlike Unity's rigidbodies, bodies here never turn and have no mass, friction or
            // bounce. Overlaps are resolved only by shifting positions and removing velocity that
            // points into the contact.
            List<(Rigidbody body, BoxCollider box)> bodies = EngineLoop.components.OfType<Rigidbody>()
                .Select(body => (body, box: body.GetComponent<BoxCollider>())).Where(pair => pair.box != null).ToList();
            List<BoxCollider> statics = EngineLoop.components.OfType<BoxCollider>().Where(box => box.GetComponent<Rigidbody>() == null).ToList();
            foreach ((Rigidbody body, BoxCollider box) in bodies)
            {
                body.linearVelocity += (gravity + body.acceleration) * deltaTime;
                body.acceleration = Vector3.zero;
                body.transform.position += body.linearVelocity * deltaTime;
                foreach (BoxCollider wall in statics)
                {
                    float depth = Penetration(box, wall, out Vector3 axis, out _);
                    if (depth > 0f) PushOut(body, axis, depth);
                }
            }
            for (int i = 0; i < bodies.Count; i++)
            {
                for (int j = i + 1; j < bodies.Count; j++)
                {
                    Rigidbody a = bodies[i].body;
                    Rigidbody b = bodies[j].body;
                    float depth = Penetration(bodies[i].box, bodies[j].box, out Vector3 axis, out Vector3 contact);
                    if (depth <= -0.01f)
                    {
                        touching.Remove((a, b));
                        continue;
                    }
                    if (touching.Add((a, b)))
                    {
                        EngineLoop.Send(a.gameObject, "OnCollisionEnter", new Collision { gameObject = b.gameObject, contact = new ContactPoint { point = contact, normal = axis } });
                        EngineLoop.Send(b.gameObject, "OnCollisionEnter", new Collision { gameObject = a.gameObject, contact = new ContactPoint { point = contact, normal = -axis } });
                    }
                    if (depth > 0f)
                    {
                        PushOut(a, axis, depth * 0.5f);
                        PushOut(b, -axis, depth * 0.5f);
                    }
                }
            }
        }
    }
}
