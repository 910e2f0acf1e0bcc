// Stand-in for the Unity engine (physics): only the types and members the project calls.
// No simulation: raycasts test each collider's box (its size/center, or its mesh's bounds) in the
// collider's own space, and 2D rays test Collider2D shapes in their transform's plane.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 dir;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get => dir; set => dir = value.normalized; }
        public override string ToString() => "Origin: " + origin + ", Dir: " + dir;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Rigidbody : Component { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>The box tested by raycasts, in the collider's local space; false if it has none.</summary>
        internal virtual bool LocalBox(out Bounds box) { box = default(Bounds); return false; }

        /// <summary>World-space axis-aligned bounds of the local box.</summary>
        public Bounds bounds
        {
            get
            {
                if (!enabled || !LocalBox(out var b)) return default(Bounds);
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    var w = transform.TransformPoint(Physics.Corner(b, i));
                    min = Vector3.Min(min, w); max = Vector3.Max(max, w);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // Added to an object with a mesh, the box fits the mesh, as Unity does.
        public BoxCollider()
        {
            var mf = (object)gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
            var mesh = mf != null ? mf.sharedMesh : null;
            if (mesh != null) { center = mesh.bounds.center; size = mesh.bounds.size; }
        }

        internal override bool LocalBox(out Bounds box) { box = new Bounds(center, size); return true; }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        // Added to an object with a mesh, it takes that mesh, as Unity does.
        public MeshCollider()
        {
            var mf = (object)gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
            if (mf != null) sharedMesh = mf.sharedMesh;
        }

        internal override bool LocalBox(out Bounds box)
        {
            box = sharedMesh != null ? sharedMesh.bounds : default(Bounds);
            return sharedMesh != null;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        /// <summary>Every hit along the ray, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0 || !c.LocalBox(out var box)) continue;
                var t = c.transform;
                // The ray in the collider's space; the parameter along it stays the same in both spaces.
                var o = t.InverseTransformPoint(ray.origin);
                var d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
                if (!HitBox(box, o, d, out float s) || s > maxDistance) continue;
                hits.Add(new RaycastHit { collider = c, point = ray.origin + ray.direction * s, distance = s });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        internal static Vector3 Corner(Bounds b, int i) =>
            new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);

        // Slab test; a ray that starts inside the box does not hit it, as in Unity.
        static bool HitBox(Bounds b, Vector3 o, Vector3 d, out float s)
        {
            float tmin = 0f, tmax = float.PositiveInfinity;
            s = 0f;
            Vector3 min = b.min, max = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; }
                tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmin <= 0f) return false;
            s = tmin;
            return true;
        }
    }

    public class Collider2D : Behaviour
    {
        /// <summary>Whether a point of the collider's local plane (z = 0) is inside its shape.</summary>
        internal virtual bool ContainsLocal(Vector2 p) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 offset { get; set; }
        public Vector2 size { get; set; } = Vector2.one;

        // Added to an object with a sprite, the box fits the sprite, as Unity does.
        public BoxCollider2D()
        {
            var sr = (object)gameObject != null ? gameObject.GetComponent<SpriteRenderer>() : null;
            if (sr != null && sr.LocalBounds(out var b, out _)) { offset = b.center; size = b.size; }
        }

        internal override bool ContainsLocal(Vector2 p) =>
            Math.Abs(p.x - offset.x) <= Math.Abs(size.x) / 2f && Math.Abs(p.y - offset.y) <= Math.Abs(size.y) / 2f;
    }

    public class PolygonCollider2D : Collider2D
    {
        readonly List<Vector2[]> paths = new List<Vector2[]>();

        public int pathCount
        {
            get => paths.Count;
            set { while (paths.Count < value) paths.Add(new Vector2[0]); if (paths.Count > value) paths.RemoveRange(value, paths.Count - value); }
        }

        public void SetPath(int index, Vector2[] points)
        {
            if (index < 0 || index >= paths.Count) throw new ArgumentOutOfRangeException(nameof(index));
            paths[index] = (Vector2[])points.Clone();
        }

        // Even-odd rule over all paths (holes included).
        internal override bool ContainsLocal(Vector2 p)
        {
            bool inside = false;
            foreach (var path in paths)
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                    if ((path[i].y > p.y) != (path[j].y > p.y) &&
                        p.x < (path[j].x - path[i].x) * (p.y - path[i].y) / (path[j].y - path[i].y) + path[i].x)
                        inside = !inside;
            return inside;
        }
    }

    public static class Physics2D
    {
        /// <summary>The nearest 2D collider the 3D ray passes through (each lies in its transform's plane).</summary>
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = Mathf.Infinity)
        {
            var best = default(RaycastHit2D);
            float bestS = float.PositiveInfinity;
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!c.enabled || (Physics.DefaultRaycastLayers & (1 << c.gameObject.layer)) == 0) continue;
                var t = c.transform;
                var o = t.InverseTransformPoint(ray.origin);
                var d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
                if (Math.Abs(d.z) < 1e-12f) continue;
                float s = -o.z / d.z;
                if (s < 0f || s > distance || s >= bestS) continue;
                if (!c.ContainsLocal(new Vector2(o.x + d.x * s, o.y + d.y * s))) continue;
                bestS = s;
                best = new RaycastHit2D { collider = c, point = ray.origin + ray.direction * s, distance = s };
            }
            return best;
        }
    }
}

namespace UnityEngine
{
    /// <summary>A set of layers, one bit a layer; converts to and from its int value.</summary>
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int bits) => new LayerMask { value = bits };
    }
}
