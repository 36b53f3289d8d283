// Stand-in for the Unity engine: 3D colliders, layers and raycasts against spheres and boxes.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        internal override bool IsSwitchedOn { get { return m_Enabled; } }

        /// <summary>Distance along the ray to the first hit on this collider, or a negative value.</summary>
        internal virtual float Intersect(Ray ray, out Vector3 point)
        {
            point = Vector3.zero;
            return -1f;
        }
    }

    public sealed class SphereCollider : Collider
    {
        /// <summary>
        /// Sphere and box here have no center offset and are always centred on the transform's
        /// position, while Unity's colliders add a center.
        /// </summary>
        public float radius { get; set; } = 0.5f;

        internal override float Intersect(Ray ray, out Vector3 point)
        {
            point = Vector3.zero;
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 c = transform.position;
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction);
            float cc = Vector3.Dot(oc, oc) - r * r;
            if (cc <= 0f)
                return -1f;    // a ray that starts inside a collider does not hit it
            float disc = b * b - cc;
            if (disc < 0f)
                return -1f;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f)
                return -1f;
            point = ray.GetPoint(t);
            return t;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;

        internal override float Intersect(Ray ray, out Vector3 point)
        {
            point = Vector3.zero;
            Transform t = transform;
            Vector3 o = t.InverseTransformPointInternal(ray.origin);
            Vector3 d = t.InverseTransformPointInternal(ray.origin + ray.direction) - o;
            Vector3 half = size * 0.5f;
            Vector3 max = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
            Vector3 min = Vector3.zero - max;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            if (!Slab(o.x, d.x, min.x, max.x, ref tMin, ref tMax) ||
                !Slab(o.y, d.y, min.y, max.y, ref tMin, ref tMax) ||
                !Slab(o.z, d.z, min.z, max.z, ref tMin, ref tMax))
                return -1f;
            if (tMin < 0f)
                return -1f;    // starts inside, or the box is behind
            point = ray.GetPoint(tMin);
            return tMin;
        }

        static bool Slab(float o, float d, float min, float max, ref float tMin, ref float tMax)
        {
            if (Math.Abs(d) < 1E-08f)
                return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            if (t1 > t2)
            {
                float tmp = t1;
                t1 = t2;
                t2 = tmp;
            }
            tMin = Math.Max(tMin, t1);
            tMax = Math.Min(tMax, t2);
            return tMin <= tMax;
        }
    }

    public struct RaycastHit
    {
        internal Vector3 m_Point;
        internal Collider m_Collider;

        public Vector3 point { get { return m_Point; } }
        public Collider collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
    }

    public class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = float.PositiveInfinity;
            foreach (Component c in EngineLoop.s_Components)
            {
                Collider col = c as Collider;
                if (col == null || !col.enabled || !col.gameObject.activeInHierarchy)
                    continue;
                if ((layerMask & (1 << col.gameObject.layer)) == 0)
                    continue;
                float d = col.Intersect(ray, out Vector3 p);
                if (d < 0f || d > maxDistance || d >= best)
                    continue;
                best = d;
                hitInfo.m_Point = p;
                hitInfo.m_Collider = col;
            }
            return hitInfo.m_Collider != null;
        }
    }

    public struct LayerMask
    {
        static readonly string[] s_Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "HoverableObjectContainer", "HoverableObject", "Hotspots", "PanoramaUI"
        };

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(s_Names, layerName);
        }
    }

    public class Random
    {
        static System.Random s_Random = new System.Random();

        public static float Range(float minInclusive, float maxInclusive)
        {
            // NextDouble is always below 1, so maxInclusive is reached only through float
            // rounding, while Unity's float Range can return maxInclusive itself.
            return minInclusive + (float)s_Random.NextDouble() * (maxInclusive - minInclusive);
        }
    }
}
