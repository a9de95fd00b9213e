// Stand-in for UnityEngine.Physics, RaycastHit and LayerMask (Unity can't be had here): ray and sphere
// casts against the enabled colliders of the scene's active objects, honouring the layer mask (a
// collider that holds the ray's origin is not hit, triggers are hit, as Unity's defaults do); and,
// each fixed step, OnTriggerEnter/Stay/Exit between a trigger and another collider when one of the two
// has a Rigidbody. Layer names are the engine's built-in ones plus the game's "World" (8),
// "UIOverlay" (9) and "3DUI" (10).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
    }

    public struct LayerMask
    {
        static readonly string[] layerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "World", "UIOverlay", "3DUI", "", "", "", "", "",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
        };

        /// <summary>The layer's index, or -1 for a name that is not a layer.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(layerNames, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public static partial class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Nearest(Cast(new Ray(origin, direction), 0f, maxDistance, layerMask), out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Nearest(Cast(ray, 0f, maxDistance, layerMask), out hitInfo);
        }

        /// <summary>Every collider along the ray, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray, 0f, maxDistance, layerMask).ToArray();
        }

        /// <summary>The first collider that a sphere moving along the ray touches; one it already overlaps at the start is not hit.</summary>
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Nearest(Cast(ray, Math.Max(radius, 0f), maxDistance, layerMask), out hitInfo);
        }

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        static bool InMask(GameObject go, int layerMask)
        {
            return go.layer >= 0 && go.layer < 32 && (layerMask & (1 << go.layer)) != 0;
        }

        /// <summary>The hits of a ray (radius 0) or a moving sphere, sorted by distance.</summary>
        static List<RaycastHit> Cast(Ray ray, float radius, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 origin = ray.origin, direction = ray.direction;
            if (direction == Vector3.zero || maxDistance < 0f) return hits;
            foreach (Collider c in LiveColliders())
            {
                if (!InMask(c.gameObject, layerMask)) continue;
                float distance;
                Vector3 normal;
                bool hit = radius > 0f
                    ? c.Sweep(origin, direction, radius, maxDistance, out distance, out normal)
                    : c.Cast(origin, direction, maxDistance, out distance, out normal);
                if (!hit) continue;
                Vector3 point = origin + direction * distance;
                if (radius > 0f) point = c.ClosestPoint(point);
                hits.Add(new RaycastHit { collider = c, point = point, normal = normal, distance = distance });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        /// <summary>The enabled colliders on the scene's active objects.</summary>
        static List<Collider> LiveColliders()
        {
            List<Collider> found = new List<Collider>();
            foreach (GameObject go in Engine.SceneGameObjects())
            {
                List<Component> components = go.components;
                for (int i = 0; i < components.Count; i++)
                    if (components[i] is Collider c && c.enabled && !c.destroyed && go.activeInHierarchy) found.Add(c);
            }
            return found;
        }

        // ---- triggers ----

        /// <summary>The trigger pairs that overlapped at the last fixed step, keyed by their instance ids (lower first).</summary>
        static Dictionary<(int, int), (Collider, Collider)> touching = new Dictionary<(int, int), (Collider, Collider)>();

        /// <summary>Forgets the overlaps (for a fresh scene).</summary>
        internal static void Reset() { touching.Clear(); }

        /// <summary>
        /// Called by the player loop after each FixedUpdate: finds the overlapping pairs of a trigger and
        /// another collider where at least one of them has a Rigidbody (not the same one), and sends
        /// OnTriggerEnter on the first step of an overlap, OnTriggerStay on later ones and OnTriggerExit
        /// when they part. A pair whose collider is destroyed, disabled or inactive drops out without Exit.
        /// </summary>
        internal static void CheckTriggers()
        {
            List<Collider> colliders = LiveColliders();
            int n = colliders.Count;
            Rigidbody[] bodies = new Rigidbody[n];
            Bounds[] bounds = new Bounds[n];
            bool[] measured = new bool[n];
            for (int i = 0; i < n; i++) bodies[i] = colliders[i].attachedRigidbody;

            // Each pair has a body on at least one side: start from the colliders with one.
            Dictionary<(int, int), (Collider, Collider)> now = new Dictionary<(int, int), (Collider, Collider)>();
            for (int i = 0; i < n; i++)
            {
                if (ReferenceEquals(bodies[i], null)) continue;
                for (int j = 0; j < n; j++)
                {
                    if (j == i || (j < i && !ReferenceEquals(bodies[j], null)) || ReferenceEquals(bodies[i], bodies[j])) continue;
                    Collider a = colliders[i], b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (!measured[i]) { bounds[i] = a.bounds; measured[i] = true; }
                    if (!measured[j]) { bounds[j] = b.bounds; measured[j] = true; }
                    if (!Overlap(bounds[i], bounds[j])) continue;
                    if (a.GetInstanceID() > b.GetInstanceID()) { Collider t = a; a = b; b = t; }
                    now[(a.GetInstanceID(), b.GetInstanceID())] = (a, b);
                }
            }

            Dictionary<(int, int), (Collider, Collider)> before = touching;
            touching = now;
            foreach (KeyValuePair<(int, int), (Collider, Collider)> pair in now)
                SendPair(before.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter", pair.Value.Item1, pair.Value.Item2);
            foreach (KeyValuePair<(int, int), (Collider, Collider)> pair in before)
                if (!now.ContainsKey(pair.Key) && pair.Value.Item1.IsLive && pair.Value.Item2.IsLive)
                    SendPair("OnTriggerExit", pair.Value.Item1, pair.Value.Item2);
        }

        // Boxes that only touch at a face (within rounding) do not overlap, so neighbours on a grid stay apart.
        static bool Overlap(Bounds a, Bounds b)
        {
            const float e = 1e-4f;
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x + e < bmax.x && bmin.x + e < amax.x && amin.y + e < bmax.y && bmin.y + e < amax.y && amin.z + e < bmax.z && bmin.z + e < amax.z;
        }

        static void SendPair(string message, Collider a, Collider b)
        {
            Deliver(message, a, b);
            Deliver(message, b, a);
        }

        // To the collider's object, and to its Rigidbody's object when that is another one (a compound body).
        static void Deliver(string message, Collider self, Collider other)
        {
            if (!self.IsLive || !Object.IsAlive(other)) return;
            GameObject go = self.gameObject;
            Rigidbody body = self.attachedRigidbody;
            Engine.SendToObject(go, message, other);
            if (body != null && body.gameObject != go && Object.IsAlive(other)) Engine.SendToObject(body.gameObject, message, other);
        }
    }
}
