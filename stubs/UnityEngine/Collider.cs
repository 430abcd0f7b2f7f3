// Stand-in for Unity's Collider, SphereCollider and BoxCollider (UnityEngine): world-space shapes from the transform
// (box oriented by it, both scaled by lossyScale), closest points and overlap tests for the physics queries.
using System.Linq;

namespace UnityEngine
{
    public abstract partial class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // The point itself when it is inside.
        internal abstract Vector3 ClosestPoint(Vector3 point);

        internal bool Overlaps(Collider other)
        {
            if (this is SphereCollider sphere)
            {
                var c = sphere.WorldCenter;
                return (c - other.ClosestPoint(c)).magnitude < sphere.WorldRadius;
            }
            if (other is SphereCollider) return other.Overlaps(this);
            var a = (BoxCollider)this;
            var b = (BoxCollider)other;
            var axes = a.Axes().Concat(b.Axes()).ToList();
            foreach (var u in a.Axes()) foreach (var v in b.Axes()) axes.Add(Vector3.Cross(u, v));
            var d = b.WorldCenter - a.WorldCenter;
            return axes.All(l => l.sqrMagnitude < 1e-10f || Mathf.Abs(Vector3.Dot(d, l)) <= a.Extent(l) + b.Extent(l));
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal Vector3 WorldCenter => transform.TransformPoint(center);

        internal float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        /// <summary>
        /// Internal here, while Unity's Collider.ClosestPoint is public and can be called from game
        /// code.
        /// </summary>
        internal override Vector3 ClosestPoint(Vector3 point)
        {
            var offset = point - WorldCenter;
            return offset.magnitude <= WorldRadius ? point : WorldCenter + offset.normalized * WorldRadius;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal Vector3 WorldCenter => transform.TransformPoint(center);

        Vector3 HalfExtents
        {
            get
            {
                var h = Vector3.Scale(size, transform.lossyScale) * 0.5f;
                return new Vector3(Mathf.Abs(h.x), Mathf.Abs(h.y), Mathf.Abs(h.z));
            }
        }

        internal Vector3[] Axes()
        {
            var r = transform.rotation;
            return new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward };
        }

        // Half the box's length along the axis, in units of the axis's length.
        internal float Extent(Vector3 axis)
        {
            var h = HalfExtents;
            var a = Axes();
            return h.x * Mathf.Abs(Vector3.Dot(a[0], axis)) + h.y * Mathf.Abs(Vector3.Dot(a[1], axis)) + h.z * Mathf.Abs(Vector3.Dot(a[2], axis));
        }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            var r = transform.rotation;
            var h = HalfExtents;
            var local = Quaternion.Inverse(r) * (point - WorldCenter);
            return WorldCenter + r * new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
        }
    }
}
