// Stand-in for the Unity engine's physics queries (UnityEngine): sphere and box colliders, overlap
// and ray queries over the enabled colliders of active live objects whose layer is in the mask.
// Not the engine: no rigid bodies, no scale.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;

        public abstract Vector3 ClosestPoint(Vector3 position);

        // Whether this collider meets the query shape whose centre is center and whose nearest point
        // to a given point is closestInShape.
        internal abstract bool Overlaps(Vector3 center, Func<Vector3, Vector3> closestInShape);

        internal abstract float? Raycast(Ray ray);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        private Vector3 WorldCenter => transform.position + transform.rotation * center;

        public override Vector3 ClosestPoint(Vector3 position)
        {
            var offset = position - WorldCenter;
            return offset.magnitude <= radius ? position : WorldCenter + offset.normalized * radius;
        }

        internal override bool Overlaps(Vector3 center, Func<Vector3, Vector3> closestInShape) =>
            Vector3.Distance(closestInShape(WorldCenter), WorldCenter) <= radius;

        internal override float? Raycast(Ray ray)
        {
            var offset = ray.origin - WorldCenter;
            var b = Vector3.Dot(offset, ray.direction);
            var disc = b * b - (offset.sqrMagnitude - radius * radius);
            if (disc < 0) return null;
            var t = -b - (float)Math.Sqrt(disc);
            return t >= 0 ? t : offset.magnitude <= radius ? 0f : (float?)null;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        private Vector3 WorldCenter => transform.position + transform.rotation * center;
        private Vector3 ToLocal(Vector3 p) => Quaternion.Inverse(transform.rotation) * (p - WorldCenter);

        public override Vector3 ClosestPoint(Vector3 position) =>
            WorldCenter + transform.rotation * Vector3.Clamp(ToLocal(position), size / 2);

        internal override bool Overlaps(Vector3 center, Func<Vector3, Vector3> closestInShape)
        {
            var p = ClosestPoint(center);
            return Vector3.Distance(closestInShape(p), p) < 1e-4f;
        }

        // Slab test in the box's own frame.
        internal override float? Raycast(Ray ray)
        {
            var o = ToLocal(ray.origin);
            var d = Quaternion.Inverse(transform.rotation) * ray.direction;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            foreach (var (origin, dir, half) in new[] { (o.x, d.x, size.x / 2), (o.y, d.y, size.y / 2), (o.z, d.z, size.z / 2) })
            {
                if (Math.Abs(dir) < 1e-8f)
                {
                    if (Math.Abs(origin) > half) return null;
                    continue;
                }
                var t1 = (-half - origin) / dir;
                var t2 = (half - origin) / dir;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far || far < 0) return null;
            return Math.Max(near, 0f);
        }
    }

    public static class Physics
    {
        private static Collider[] Colliders(int mask) => PlayerLoop.live
            .Where(g => g.activeInHierarchy && (mask & (1 << g.layer)) != 0)
            .SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Colliders(layerMask).Where(c => c.Overlaps(position, p =>
            {
                var offset = p - position;
                return offset.magnitude <= radius ? p : position + offset.normalized * radius;
            })).ToArray();

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask) =>
            Colliders(layerMask).Where(c => c.Overlaps(center, p =>
                center + orientation * Vector3.Clamp(Quaternion.Inverse(orientation) * (p - center), halfExtents))).ToArray();

        /// <summary>
        /// A collider that already contains the ray's origin is reported here as a hit at distance
        /// 0, and the box test also returns 0 when the origin is inside. Unity's Physics.Raycast
        /// does not report colliders that contain the origin.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var ray = new Ray(origin, direction);
            hitInfo = default;
            var best = float.PositiveInfinity;
            foreach (var c in Colliders(layerMask))
            {
                var t = c.Raycast(ray);
                if (t == null || t > maxDistance || t >= best) continue;
                best = t.Value;
                hitInfo = new RaycastHit { point = ray.origin + ray.direction * best, distance = best, collider = c };
            }
            return hitInfo.collider != null;
        }
    }
}
