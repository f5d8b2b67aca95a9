// Stand-in for the Unity engine, written for this project: colliders by their axis-aligned bounds,
// raycasts, trigger messages, a character controller on flat floors and a rigidbody's spin.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;

        internal abstract Vector3 LocalSize { get; }

        /// <summary>The box around the collider's corners as its transform places them.</summary>
        public virtual Bounds bounds
        {
            get
            {
                Vector3 half = LocalSize / 2f;
                Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                    Vector3 p = transform.TransformPoint(corner);
                    lo = Vector3.Min(lo, p);
                    hi = Vector3.Max(hi, p);
                }
                return new Bounds((lo + hi) / 2f, hi - lo);
            }
        }

        internal bool Active { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalSize { get { return size; } }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override Vector3 LocalSize { get { return Vector3.one * (2 * radius); } }

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float scale = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), Vector3.one * (2 * radius * scale));
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        internal override Vector3 LocalSize { get { return new Vector3(2 * radius, Math.Max(height, 2 * radius), 2 * radius); } }
    }

    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        public float stepOffset = 0.3f;
        public bool isGrounded { get; private set; }

        internal override Vector3 LocalSize { get { return new Vector3(2 * radius, Math.Max(height, 2 * radius), 2 * radius); } }

        /// <summary>Moves freely, but a floor below the feet stops the fall: the controller then stands on it.</summary>
        public void Move(Vector3 motion)
        {
            float foot = center.y - height / 2f;
            Vector3 from = transform.position, to = from + motion;
            float? floor = null;
            foreach (Collider c in Physics.Colliders())
            {
                if (c.isTrigger || c.gameObject == gameObject) continue;
                Bounds b = c.bounds;
                bool under = to.x >= b.min.x && to.x <= b.max.x && to.z >= b.min.z && to.z <= b.max.z;
                if (under && b.max.y <= from.y + foot + stepOffset + 1e-4f && to.y + foot <= b.max.y + 1e-4f
                    && (floor == null || b.max.y > floor.Value))
                    floor = b.max.y;
            }
            isGrounded = floor != null;
            if (floor != null) to.y = floor.Value - foot;
            transform.position = to;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        internal static List<Collider> Colliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in Engine.FindObjectsOfType<Collider>())
                if (c.Active) list.Add(c);
            return list;
        }

        /// <summary>
        /// Nearest collider of the mask's layers along the ray, by its bounds; a collider that the ray
        /// starts inside is passed by.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            float best = float.MaxValue;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                if (b.Contains(origin)) continue;
                float enter;
                if (Intersect(origin, dir, b, out enter) && enter <= maxDistance && enter < best)
                {
                    best = enter;
                    hitInfo = new RaycastHit { point = origin + dir * enter, distance = enter, collider = c };
                }
            }
            return hitInfo.collider != null;
        }

        static bool Intersect(Vector3 origin, Vector3 dir, Bounds b, out float enter)
        {
            float tMin = 0f, tMax = float.MaxValue;
            float[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z };
            float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) { enter = 0; return false; }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            enter = tMin;
            return tMin <= tMax;
        }

        static bool Moves(Collider c) { return c.GetComponent<Rigidbody>() != null || c.GetComponent<CharacterController>() != null; }

        /// <summary>
        /// Sends OnTriggerEnter, OnTriggerStay and OnTriggerExit to both objects of each pair whose
        /// bounds overlap, one of them a trigger and one of them moving (a rigidbody or a character controller).
        /// </summary>
        internal static void UpdateTriggers(Dictionary<(Collider, Collider), bool> touching)
        {
            List<Collider> all = Colliders();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (a.gameObject == b.gameObject || !(a.isTrigger || b.isTrigger) || !(Moves(a) || Moves(b))) continue;
                    if (a.bounds.Intersects(b.bounds)) now.Add((a, b));
                }
            foreach ((Collider, Collider) pair in new List<(Collider, Collider)>(touching.Keys))
                if (!now.Contains(pair))
                {
                    touching.Remove(pair);
                    if (pair.Item1.Active && pair.Item2.Active)
                    {
                        Engine.Trigger(pair.Item1, pair.Item2, "OnTriggerExit");
                        Engine.Trigger(pair.Item2, pair.Item1, "OnTriggerExit");
                    }
                }
            foreach ((Collider, Collider) pair in now)
            {
                string message = touching.ContainsKey(pair) ? "OnTriggerStay" : "OnTriggerEnter";
                touching[pair] = true;
                Engine.Trigger(pair.Item1, pair.Item2, message);
                Engine.Trigger(pair.Item2, pair.Item1, message);
            }
        }
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public Vector3 angularVelocity;
        public float maxAngularVelocity = 7f;

        /// <summary>Torque in the body's own axes; Acceleration mode changes the spin by torque times the frame's time.</summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
            Vector3 change = transform.rotation * torque;
            // Unity divides Force and Impulse by the body's inertia. This stub has no mass or
            // inertia, so Force acts as Acceleration and Impulse acts as VelocityChange.
            if (mode == ForceMode.Acceleration || mode == ForceMode.Force) change *= Time.deltaTime;
            angularVelocity += change;
            if (angularVelocity.magnitude > maxAngularVelocity)
                angularVelocity = angularVelocity.normalized * maxAngularVelocity;
        }
    }
}
