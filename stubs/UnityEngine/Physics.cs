// Stands in for Unity's engine, which can't run here: colliders and rigidbodies, moved and
// checked by Engine's frame loop. There is no gravity and no collision response.
using System;
using System.Linq;

namespace UnityEngine {
    public abstract class Collider : Component {
        public bool isTrigger;

        public abstract Bounds bounds { get; }

        public Vector3 ClosestPointOnBounds (Vector3 position) {
            return bounds.ClosestPoint(position);
        }

        /// <summary>
        /// Whether a sphere of that centre and radius touches this collider.
        /// </summary>
        internal virtual bool Touches (Vector3 center, float radius) {
            return (ClosestPointOnBounds(center) - center).sqrMagnitude <= radius * radius;
        }
    }

    public class SphereCollider : Collider {
        public Vector3 center;
        public float radius = 0.5f;

        internal Vector3 worldCenter { get { return transform.position + transform.rotation * center; } }

        public override Bounds bounds { get { return new Bounds(worldCenter, new Vector3(radius, radius, radius)); } }

        internal override bool Touches (Vector3 otherCenter, float otherRadius) {
            var reach = radius + otherRadius;
            return (worldCenter - otherCenter).sqrMagnitude <= reach * reach;
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        public override Bounds bounds {
            get {
                var rotation = transform.rotation;
                var x = rotation * new Vector3(size.x / 2, 0, 0);
                var y = rotation * new Vector3(0, size.y / 2, 0);
                var z = rotation * new Vector3(0, 0, size.z / 2);
                var extents = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
                return new Bounds(transform.position + rotation * center, extents);
            }
        }
    }

    public class Rigidbody : Component {
        public Vector3 velocity;
        /// <summary>
        /// Radians a second about the world axes.
        /// </summary>
        public Vector3 angularVelocity;
    }

    public struct RaycastHit {
        public Collider collider;
    }

    public static class Physics {
        /// <summary>
        /// A hit for each collider in play, triggers included, that the sphere touches at either end
        /// of its sweep.
        /// </summary>
        public static RaycastHit[] SphereCastAll (Vector3 origin, float radius, Vector3 direction, float distance) {
            var end = origin + direction.normalized * distance;
            return Engine.InPlay<Collider>()
                .Where(collider => collider.Touches(origin, radius) || collider.Touches(end, radius))
                .Select(collider => new RaycastHit { collider = collider }).ToArray();
        }

        internal static bool Overlap (Collider a, Collider b) {
            var sphere = b as SphereCollider ?? a as SphereCollider;
            var other = sphere == b ? a : b;
            return sphere != null && other.Touches(sphere.worldCenter, sphere.radius);
        }
    }
}
