// Stand-in for the Unity engine: colliders, Rigidbody and Physics queries against collider bounds
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public LayerMask excludeLayers;

        // Size of the shape in local units, around `center`.
        internal virtual Vector3 LocalSize
        {
            get { return Vector3.one; }
        }

        internal virtual Vector3 LocalCenter
        {
            get { return Vector3.zero; }
        }

        /// <summary>
        /// Rotation is ignored, so the box keeps its local axes, while Unity's bounds enclose the
        /// rotated shape in world axes.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                Vector3 size = Vector3.Scale(LocalSize, scale);
                Vector3 s = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z));
                return new Bounds(transform.TransformPoint(LocalCenter), s);
            }
        }

        public Rigidbody attachedRigidbody
        {
            get { return gameObject.GetComponentInParent<Rigidbody>(); }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Vector3 LocalSize => size;
        internal override Vector3 LocalCenter => center;
    }



    // A mesh collider's mesh is not modelled: it takes the unit box of its object.
    public class MeshCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public float mass = 1f;
        public Vector3 velocity;

        /// <summary>
        /// The velocity changes at once by force times Engine.FrameTime over mass, while Unity
        /// applies a force at the next physics step.
        /// </summary>
        public void AddForce(Vector3 force)
        {
            if (!isKinematic)
            {
                velocity += force * (Engine.FrameTime / mass);
            }
        }
    }

    /// <summary>
    /// Holds only the collider, while Unity's also gives the point, normal and distance of the hit.
    /// </summary>
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }
    }

    public static class Physics
    {
        private static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (GameObject go in Engine.LiveObjects().ToArray())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    if (c is Collider col && col.enabled && !col.destroyed)
                    {
                        yield return col;
                    }
                }
            }
        }

        // Nearest collider whose bounds the ray enters within maxDistance; a ray starting inside a collider misses it.
        private static bool Cast(Ray ray, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = default;
            float best = float.PositiveInfinity;
            foreach (Collider col in Colliders(layerMask))
            {
                Bounds b = col.bounds;
                if (b.Contains(ray.origin))
                {
                    continue;
                }
                if (b.IntersectRay(ray, out float d) && d <= maxDistance && d < best)
                {
                    best = d;
                    hit = new RaycastHit { collider = col };
                }
            }
            return hit.collider != null;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Cast(new Ray(origin, direction), maxDistance, layerMask, out _);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray, maxDistance, layerMask, out hitInfo);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
        {
            return Cast(new Ray(start, end - start), Vector3.Distance(start, end), layerMask, out _);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            var result = new List<Collider>();
            foreach (Collider col in Colliders(layerMask))
            {
                if (Vector3.Distance(col.bounds.ClosestPoint(position), position) <= radius)
                {
                    result.Add(col);
                }
            }
            return result.ToArray();
        }
    }
}
