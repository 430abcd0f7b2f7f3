// Stand-in for Unity's Physics, Ray, RaycastHit and LayerMask (UnityEngine): the fixed step (rigidbodies move, moving
// solid spheres push each other apart, then OnTriggerEnter for new overlaps with triggers), and ray and sphere casts
// against colliders by layer mask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        static HashSet<(Collider, Collider)> _overlaps = new HashSet<(Collider, Collider)>();

        internal static void Simulate()
        {
            var components = Engine.AllComponents(false).ToList();
            foreach (var body in components.OfType<Rigidbody>()) body.Step(Time.deltaTime);
            var colliders = components.OfType<Collider>().Where(c => c.enabled).ToList();
            // Only non-trigger sphere colliders on non-kinematic bodies collide, and only with
            // each other; in Unity every non-trigger collider, static ones included, blocks a
            // rigidbody.
            var solids = colliders.OfType<SphereCollider>().Where(c => !c.isTrigger && c.attachedRigidbody is { isKinematic: false }).ToList();
            for (int i = 0; i < solids.Count; i++)
                for (int j = i + 1; j < solids.Count; j++)
                    Push(solids[i], solids[j]);
            var overlaps = new HashSet<(Collider, Collider)>();
            foreach (var collider in colliders)
            {
                var body = collider.attachedRigidbody;
                // A trigger with a rigidbody that touches a collider without one gets no message
                // here; Unity sends OnTriggerEnter in that case.
                if (body == null) continue;
                foreach (var trigger in colliders)
                {
                    if (!trigger.isTrigger || trigger == collider || trigger.attachedRigidbody == body || !collider.Overlaps(trigger)) continue;
                    overlaps.Add((collider, trigger));
                    if (_overlaps.Contains((collider, trigger))) continue;
                    // Only OnTriggerEnter is sent; Unity also sends OnTriggerStay while the
                    // overlap lasts and OnTriggerExit when it ends.
                    trigger.gameObject.SendMessage("OnTriggerEnter", collider);
                    body.gameObject.SendMessage("OnTriggerEnter", trigger);
                }
            }
            _overlaps = overlaps;
        }

        // Two moving solid spheres that overlap are pushed apart, each by its share of the overlap, and their closing
        // speed along the line between them is shared out by mass (a plain inelastic contact).
        static void Push(SphereCollider a, SphereCollider b)
        {
            var (bodyA, bodyB) = (a.attachedRigidbody, b.attachedRigidbody);
            var d = b.WorldCenter - a.WorldCenter;
            float overlap = a.WorldRadius + b.WorldRadius - d.magnitude;
            if (bodyA == bodyB || overlap <= 0f) return;
            var n = d.normalized;
            float shareA = bodyB.mass / (bodyA.mass + bodyB.mass);
            bodyA.transform.position -= n * overlap * shareA;
            bodyB.transform.position += n * overlap * (1f - shareA);
            float closing = Vector3.Dot(bodyA.velocity - bodyB.velocity, n);
            if (closing <= 0f) return;
            bodyA.velocity -= n * closing * shareA;
            bodyB.velocity += n * closing * (1f - shareA);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Cast(ray.origin, 0f, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Cast(origin, radius, direction.normalized, out hitInfo, maxDistance, layerMask);

        // Sphere tracing: step along the ray by the gap to each collider; colliders that the sphere starts in are missed.
        static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = float.PositiveInfinity };
            foreach (var c in Engine.AllComponents(false).OfType<Collider>())
            {
                if (!c.enabled || (layerMask & 1 << c.gameObject.layer) == 0) continue;
                float t = 0f;
                // A hit that needs more than 200 steps, as when the ray runs close along a surface
                // before reaching it, is missed; Unity's casts have no such limit.
                for (int i = 0; i < 200 && t <= maxDistance && t < hitInfo.distance; i++)
                {
                    var p = origin + direction * t;
                    var closest = c.ClosestPoint(p);
                    float gap = (p - closest).magnitude - radius;
                    if (gap <= 0f && t == 0f) break;
                    if (gap < 1e-4f)
                    {
                        var normal = (p - closest).normalized;
                        hitInfo = new RaycastHit { collider = c, distance = t, point = closest, normal = normal == Vector3.zero ? -direction : normal };
                        break;
                    }
                    t += gap;
                }
            }
            return hitInfo.collider != null;
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Vector3 point;
        public Vector3 normal;

        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct LayerMask
    {
        static readonly string[] _names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Vehicle", "GhostVehicles", "TrackWallsCollision", "Pickable" };

        int _mask;

        public static implicit operator int(LayerMask mask) => mask._mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { _mask = mask };

        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(_names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < _names.Length ? _names[layer] ?? "" : "";
        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
    }
}
