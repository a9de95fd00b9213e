// Stand-in for UnityEngine.Collider, BoxCollider and Rigidbody (Unity can't be had here): each
// collider knows its shape in world space (from its transform's position,
// rotation and lossyScale) for the bounds, the ray and sphere casts and the trigger checks in Physics.
// A Rigidbody only keeps the values set on it: there are no dynamics.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody { get { return gameObjectValue.GetComponentInParent<Rigidbody>(); } }

        /// <summary>The world-space axis-aligned box around the collider.</summary>
        public abstract Bounds bounds { get; }

        /// <summary>The point of the solid shape nearest to p, in world space (p itself when inside).</summary>
        internal abstract Vector3 ClosestPoint(Vector3 p);

        /// <summary>The first crossing of the ray with the shape's surface within maxDistance, if the origin is outside.</summary>
        internal abstract bool Cast(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal);

        internal bool IsLive { get { return IsAlive(this) && enabled && gameObjectValue.activeInHierarchy; } }

        /// <summary>
        /// The first distance at which a sphere of the given radius moving along the ray touches the shape,
        /// found on the distance to the shape, which is convex along a line; false when the sphere
        /// already overlaps at the origin or never comes within reach.
        /// </summary>
        internal bool Sweep(Vector3 origin, Vector3 direction, float radius, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (Gap(origin, radius) <= 0.0) return false;
            Bounds b = bounds;
            Vector3 reach = new Vector3(radius, radius, radius);
            if (!SlabTest(origin, direction, b.min - reach, b.max + reach, out double enter, out double exit)) return false;
            double lo = Math.Max(enter, 0.0), hi = Math.Min(exit, maxDistance);
            if (lo > hi) return false;
            // Nearest approach (ternary search on a convex function), then the first contact before it.
            double a = lo, c = hi;
            for (int i = 0; i < 80 && c - a > 1e-7; i++)
            {
                double m1 = a + (c - a) / 3.0, m2 = c - (c - a) / 3.0;
                if (Gap(origin + direction * (float)m1, radius) <= Gap(origin + direction * (float)m2, radius)) c = m2;
                else a = m1;
            }
            double nearest = (a + c) * 0.5;
            if (Gap(origin + direction * (float)nearest, radius) > 1e-5) return false;
            double outside = lo, inside = nearest;
            for (int i = 0; i < 60 && inside - outside > 1e-7; i++)
            {
                double mid = (outside + inside) * 0.5;
                if (Gap(origin + direction * (float)mid, radius) > 0.0) outside = mid;
                else inside = mid;
            }
            distance = (float)inside;
            Vector3 centre = origin + direction * distance;
            Vector3 contact = ClosestPoint(centre);
            normal = (centre - contact).normalized;
            if (normal == Vector3.zero) normal = -direction;
            return true;
        }

        double Gap(Vector3 p, float radius) { return (p - ClosestPoint(p)).magnitude - radius; }

        /// <summary>Where a ray meets an axis-aligned box: the entry and exit distances (possibly negative).</summary>
        internal static bool SlabTest(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out double enter, out double exit)
        {
            enter = double.NegativeInfinity;
            exit = double.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                double o = Get(origin, axis), d = Get(direction, axis), lo = Get(min, axis), hi = Get(max, axis);
                if (Math.Abs(d) < 1e-12)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                double t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) { double t = t1; t1 = t2; t2 = t; }
                enter = Math.Max(enter, t1);
                exit = Math.Min(exit, t2);
                if (enter > exit) return false;
            }
            return true;
        }

        internal static float Get(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }

        internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }

        /// <summary>The axis-aligned box around a box with the given centre, axes and half sizes.</summary>
        internal static Bounds BoxBounds(Vector3 centre, Vector3 axisX, Vector3 axisY, Vector3 axisZ, Vector3 half)
        {
            Vector3 extents = Abs(axisX) * half.x + Abs(axisY) * half.y + Abs(axisZ) * half.z;
            return new Bounds(centre, extents * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        // The box in world space: centre, unit axes and half sizes.
        void World(out Vector3 centre, out Vector3 x, out Vector3 y, out Vector3 z, out Vector3 half)
        {
            Transform t = transform;
            Quaternion r = t.rotation;
            centre = t.TransformPoint(center);
            x = r * Vector3.right;
            y = r * Vector3.up;
            z = r * Vector3.forward;
            half = Abs(Vector3.Scale(size, t.lossyScale)) * 0.5f;
        }

        public override Bounds bounds
        {
            get
            {
                World(out Vector3 c, out Vector3 x, out Vector3 y, out Vector3 z, out Vector3 half);
                return BoxBounds(c, x, y, z, half);
            }
        }

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            World(out Vector3 c, out Vector3 x, out Vector3 y, out Vector3 z, out Vector3 half);
            Vector3 d = p - c;
            return c + x * Mathf.Clamp(Vector3.Dot(d, x), -half.x, half.x)
                     + y * Mathf.Clamp(Vector3.Dot(d, y), -half.y, half.y)
                     + z * Mathf.Clamp(Vector3.Dot(d, z), -half.z, half.z);
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            World(out Vector3 c, out Vector3 x, out Vector3 y, out Vector3 z, out Vector3 half);
            // The ray in the box's own axes, where the box is axis-aligned around zero.
            Vector3 d = origin - c;
            Vector3 o = new Vector3(Vector3.Dot(d, x), Vector3.Dot(d, y), Vector3.Dot(d, z));
            Vector3 dir = new Vector3(Vector3.Dot(direction, x), Vector3.Dot(direction, y), Vector3.Dot(direction, z));
            if (Math.Abs(o.x) < half.x && Math.Abs(o.y) < half.y && Math.Abs(o.z) < half.z) return false;
            if (!SlabTest(o, dir, -half, half, out double enter, out double exit)) return false;
            if (enter < 0.0 || enter > maxDistance) return false;
            distance = (float)enter;
            Vector3 local = o + dir * distance;
            int face = 0;
            float best = -1f;
            for (int axis = 0; axis < 3; axis++)
            {
                float h = Get(half, axis);
                float closeness = h > 0f ? Math.Abs(Get(local, axis)) / h : 1f;
                if (closeness > best) { best = closeness; face = axis; }
            }
            Vector3 faceAxis = face == 0 ? x : face == 1 ? y : z;
            normal = Get(local, face) >= 0f ? faceAxis : -faceAxis;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public Vector3 angularVelocity { get; set; }

        /// <summary>No dynamics here: the force is not applied and the body stays where it is.</summary>
        public void AddForce(Vector3 force) { }
    }
}
