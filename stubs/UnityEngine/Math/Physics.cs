// Stand-in for Unity's physics queries: rays against the enabled BoxColliders of active scene objects.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1
    }

    public struct LayerMask
    {
        /// <summary>
        /// Layer names come from this fixed table, whereas Unity reads them from the project's Tags
        /// and Layers settings; an unknown name gives -1 in both.
        /// </summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Terrain" };

        public static int NameToLayer(string layerName)
        {
            return System.Array.IndexOf(names, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        bool sized;
        Vector3 m_Center;
        Vector3 m_Size;

        // Unity sizes a new BoxCollider to the mesh of the object's MeshFilter, else to a unit cube.
        void FitToMesh()
        {
            if (sized)
            {
                return;
            }
            sized = true;
            m_Size = Vector3.one;
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                Bounds b = filter.sharedMesh.bounds;
                m_Center = b.center;
                m_Size = b.size;
            }
        }

        public Vector3 center
        {
            get { FitToMesh(); return m_Center; }
            set { FitToMesh(); m_Center = value; }
        }

        public Vector3 size
        {
            get { FitToMesh(); return m_Size; }
            set { FitToMesh(); m_Size = value; }
        }

        // Slab test in the collider's local space; the transform is affine, so the ray parameter stays the world distance.
        internal bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Transform t = transform;
            Vector3 o = t.InverseTransformPoint(ray.origin);
            Vector3 d = t.InverseTransformVector(ray.direction);
            Vector3 c = center, h = size * 0.5f;
            float[] po = { o.x - c.x, o.y - c.y, o.z - c.z };
            float[] pd = { d.x, d.y, d.z };
            float[] ph = { System.Math.Abs(h.x), System.Math.Abs(h.y), System.Math.Abs(h.z) };
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (System.Math.Abs(pd[i]) < 1e-12f)
                {
                    if (po[i] < -ph[i] || po[i] > ph[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-ph[i] - po[i]) / pd[i], t2 = (ph[i] - po[i]) / pd[i];
                tMin = System.Math.Max(tMin, System.Math.Min(t1, t2));
                tMax = System.Math.Min(tMax, System.Math.Max(t1, t2));
            }
            // A ray that starts inside the box does not hit it, as in Unity.
            if (!(tMin <= tMax && tMin >= 0f && tMin <= maxDistance))
            {
                return false;
            }
            hit.point = ray.GetPoint(tMin);
            hit.distance = tMin;
            hit.collider = this;
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (RaycastHit h in RaycastAll(ray, maxDistance, layerMask))
            {
                if (!found || h.distance < hitInfo.distance)
                {
                    hitInfo = h;
                    found = true;
                }
            }
            return found;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            if (ray.direction == Vector3.zero)
            {
                return hits.ToArray();
            }
            // The queryTriggerInteraction argument is ignored and only BoxColliders are tested in
            // this stub, whereas Unity honours that argument and tests every collider type.
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (box.enabled && (layerMask & (1 << box.gameObject.layer)) != 0 && box.Intersect(ray, maxDistance, out RaycastHit hit))
                {
                    hits.Add(hit);
                }
            }
            return hits.ToArray();
        }
    }
}
