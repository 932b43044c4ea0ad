// Stand-in for the engine's physics queries (UnityEngine: Physics.Raycast, Collider, BoxCollider,
// MeshCollider, RaycastHit, PhysicMaterial): rays against the triangles of mesh colliders and
// against boxes, in their transforms. The engine itself cannot be had here.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class PhysicMaterial : Object { }
    public enum MeshColliderCookingOptions { None }

    public struct RaycastHit {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        /// <summary>
        /// Always the collider's transform here; in Unity a hit on a collider attached to a
        /// rigidbody gives the rigidbody's transform.
        /// </summary>
        public Transform transform => collider?.transform;
    }

    public abstract class Collider : Component {
        public bool enabled = true;
        public abstract Bounds bounds { get; }
        // Nearest hit along a local-space ray, as the distance along localDir (unit length).
        internal abstract bool LocalRay(Vector3 localOrigin, Vector3 localDir, out float t, out Vector3 localNormal);

        internal static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tEnter, out int axis) {
            tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            axis = 0;
            for (int i = 0; i < 3; i++) {
                float oi = i == 0 ? o.x : (i == 1 ? o.y : o.z), di = i == 0 ? d.x : (i == 1 ? d.y : d.z);
                float lo = i == 0 ? min.x : (i == 1 ? min.y : min.z), hi = i == 0 ? max.x : (i == 1 ? max.y : max.z);
                if (Math.Abs(di) < 1e-12f) {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tEnter) { tEnter = t1; axis = i; }
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            return tExit >= 0;
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds {
            get {
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++) {
                    Vector3 c = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    Vector3 w = transform.TransformPoint(c);
                    min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
                    max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
        internal override bool LocalRay(Vector3 o, Vector3 d, out float t, out Vector3 n) {
            n = Vector3.zero;
            if (!Slab(o, d, center - size * 0.5f, center + size * 0.5f, out t, out int axis) || t < 0) return false;
            float s = axis == 0 ? d.x : (axis == 1 ? d.y : d.z);
            n = axis == 0 ? new Vector3(-Math.Sign(s), 0, 0) : (axis == 1 ? new Vector3(0, -Math.Sign(s), 0) : new Vector3(0, 0, -Math.Sign(s)));
            return true;
        }
    }

    public class MeshCollider : Collider {
        public MeshColliderCookingOptions cookingOptions;
        public PhysicMaterial material;
        [NonSerialized] Mesh mesh;
        // Triangles in local space, grouped by where they lie on the x-z plane, each group with its box.
        [NonSerialized] List<(Vector3 min, Vector3 max, List<Vector3> tris)> chunks = new List<(Vector3, Vector3, List<Vector3>)>();
        [NonSerialized] Vector3 meshMin, meshMax;

        public Mesh sharedMesh {
            get => mesh;
            set { mesh = value; Build(); }
        }
        void Build() {
            chunks.Clear();
            if (mesh == null || mesh.vertices == null || mesh.triangles == null || mesh.triangles.Length == 0) return;
            Vector3[] v = mesh.vertices;
            int[] tri = mesh.triangles;
            meshMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            meshMax = -meshMin;
            foreach (Vector3 p in v) { meshMin = Min(meshMin, p); meshMax = Max(meshMax, p); }
            const int grid = 8;
            var cells = new (Vector3 min, Vector3 max, List<Vector3> tris)[grid * grid];
            for (int i = 0; i + 2 < tri.Length; i += 3) {
                Vector3 a = v[tri[i]], b = v[tri[i + 1]], c = v[tri[i + 2]];
                Vector3 centre = (a + b + c) / 3f;
                int gx = Math.Clamp((int)((centre.x - meshMin.x) / (meshMax.x - meshMin.x + 1e-3f) * grid), 0, grid - 1);
                int gz = Math.Clamp((int)((centre.z - meshMin.z) / (meshMax.z - meshMin.z + 1e-3f) * grid), 0, grid - 1);
                ref var cell = ref cells[gz * grid + gx];
                if (cell.tris == null) cell = (a, a, new List<Vector3>());
                cell.min = Min(Min(Min(cell.min, a), b), c);
                cell.max = Max(Max(Max(cell.max, a), b), c);
                cell.tris.Add(a); cell.tris.Add(b); cell.tris.Add(c);
            }
            foreach (var cell in cells) if (cell.tris != null) chunks.Add(cell);
        }
        static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

        public override Bounds bounds {
            get {
                // Only two corners of the local box are transformed, so under a rotation this box
                // need not enclose the mesh, unlike Unity's world-space bounds.
                Vector3 a = transform.TransformPoint(meshMin), b = transform.TransformPoint(meshMax);
                return new Bounds((a + b) * 0.5f, Max(a, b) - Min(a, b));
            }
        }
        internal override bool LocalRay(Vector3 o, Vector3 d, out float best, out Vector3 n) {
            best = float.PositiveInfinity;
            n = Vector3.zero;
            if (chunks.Count == 0 || !Slab(o, d, meshMin, meshMax, out _, out _)) return false;
            foreach (var chunk in chunks) {
                if (!Slab(o, d, chunk.min, chunk.max, out float tIn, out _) || tIn > best) continue;
                List<Vector3> t = chunk.tris;
                // Back faces count as hits here, whereas Unity by default does not hit the back
                // faces of mesh colliders.
                for (int i = 0; i < t.Count; i += 3) {
                    // Moller-Trumbore, both faces
                    Vector3 e1 = t[i + 1] - t[i], e2 = t[i + 2] - t[i];
                    Vector3 p = Vector3.Cross(d, e2);
                    float det = Vector3.Dot(e1, p);
                    if (Math.Abs(det) < 1e-9f) continue;
                    float inv = 1f / det;
                    Vector3 s = o - t[i];
                    float u = Vector3.Dot(s, p) * inv;
                    if (u < 0f || u > 1f) continue;
                    Vector3 q = Vector3.Cross(s, e1);
                    float w = Vector3.Dot(d, q) * inv;
                    if (w < 0f || u + w > 1f) continue;
                    float dist = Vector3.Dot(e2, q) * inv;
                    if (dist >= 0f && dist < best) {
                        best = dist;
                        n = Vector3.Cross(e1, e2).normalized;
                        if (Vector3.Dot(n, d) > 0) n = -n;
                    }
                }
            }
            return best < float.PositiveInfinity;
        }
    }

    public static class Physics {
        /// <summary>
        /// The default mask of -1 takes in every layer, Ignore Raycast included, whereas Unity's
        /// default mask leaves that layer out; maxDistance also has no default here.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask = -1) {
            hit = new RaycastHit();
            float bestDistance = maxDistance;
            bool found = false;
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            foreach (Collider c in Engine.colliders) {
                if (!c.enabled || c.destroyed || (layerMask & (1 << c.gameObject.layer)) == 0 || !c.gameObject.activeInHierarchy) continue;
                Transform tr = c.transform;
                Vector3 lo = tr.InverseTransformPoint(origin);
                Vector3 ld = (tr.InverseTransformPoint(origin + dir) - lo).normalized;
                if (!c.LocalRay(lo, ld, out float t, out Vector3 ln)) continue;
                Vector3 p = tr.TransformPoint(lo + ld * t);
                float dist = (p - origin).magnitude;
                if (dist <= bestDistance) {
                    bestDistance = dist;
                    found = true;
                    hit = new RaycastHit { point = p, normal = (tr.rotation * ln).normalized, distance = dist, collider = c };
                }
            }
            return found;
        }
    }
}
