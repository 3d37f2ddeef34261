// Stand-in for the Unity engine's physics (Physics, Ray, RaycastHit, colliders, Rigidbody): raycasts hit the boxes of
// BoxColliders and MeshColliders (mesh bounds) of active objects in the ray's layer mask; a Rigidbody moves its
// transform by its velocity each fixed step (no gravity or collisions).
using System;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
                return false;
            bool any = false;
            foreach (GameObject go in EngineLoop.AllObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                    continue;
                foreach (Collider c in go.GetComponents<Collider>())
                {
                    RaycastHit h;
                    if (c.Cast(origin, dir, out h) && h.distance <= maxDistance && (!any || h.distance < hitInfo.distance))
                    {
                        hitInfo = h;
                        any = true;
                    }
                }
            }
            return any;
        }
    }

    /// <summary>
    /// Unity's Collider has an enabled flag, and its raycasts skip disabled colliders. This stub
    /// has no such flag, so every collider on an active object in the mask is tested.
    /// </summary>
    public abstract class Collider : Component
    {
        internal abstract Bounds LocalBox { get; }

        internal bool Cast(Vector3 origin, Vector3 dir, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Bounds b = LocalBox;
            Vector3 s = transform.lossyScale;
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 o = inv * (origin - transform.position), d = inv * dir;
            float[] lo = { b.min.x * s.x, b.min.y * s.y, b.min.z * s.z }, hi = { b.max.x * s.x, b.max.y * s.y, b.max.z * s.z };
            float[] po = { o.x, o.y, o.z }, pd = { d.x, d.y, d.z };
            float tIn = float.NegativeInfinity, tOut = float.PositiveInfinity;
            int axis = 0;
            float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                float a = Math.Min(lo[i], hi[i]), z = Math.Max(lo[i], hi[i]);
                if (pd[i] == 0)
                {
                    if (po[i] < a || po[i] > z)
                        return false;
                    continue;
                }
                float t1 = (a - po[i]) / pd[i], t2 = (z - po[i]) / pd[i];
                if (Math.Min(t1, t2) > tIn)
                {
                    tIn = Math.Min(t1, t2);
                    axis = i;
                    sign = pd[i] > 0 ? -1 : 1;
                }
                tOut = Math.Min(tOut, Math.Max(t1, t2));
            }
            if (tIn < 0 || tIn > tOut)
                return false;
            Vector3 n = Vector3.zero;
            if (axis == 0) n.x = sign; else if (axis == 1) n.y = sign; else n.z = sign;
            hit.distance = tIn;
            hit.point = origin + dir * tIn;
            hit.normal = transform.rotation * n;
            hit.collider = this;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Bounds LocalBox { get { return new Bounds(center, size); } }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        /// <summary>
        /// Raycasts hit the mesh's local bounding box, scaled and rotated with the transform, not
        /// its triangles as Unity's MeshCollider does. With no mesh, the box has zero size at the
        /// local origin.
        /// </summary>
        internal override Bounds LocalBox
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                Mesh m = sharedMesh ?? (f != null ? f.sharedMesh : null);
                return m != null ? m.bounds : new Bounds();
            }
        }
    }

    /// <summary>
    /// Unity's Rigidbody derives directly from Component and is not a MonoBehaviour. Here it is
    /// one, so its movement runs through the FixedUpdate message and it gains enabled and coroutine
    /// members that Unity's Rigidbody lacks.
    /// </summary>
    public class Rigidbody : MonoBehaviour
    {
        public Vector3 velocity { get; set; }
        public float mass = 1;

        void FixedUpdate()
        {
            transform.position += velocity * Time.fixedDeltaTime;
        }
    }
}
