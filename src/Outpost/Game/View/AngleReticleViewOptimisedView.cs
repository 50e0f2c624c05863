/*
 * Draws a view-cone reticle that is clipped by the mesh objects its physics raycasts hit. Each
 * frame, RayCast fires rayCount rays across the arc from the object's position. For each hit on an
 * object with a MeshFilter, it records in a MinMax the footprint corners (cached per transform in
 * MeshInfo) that project furthest to each side through a custom perspective matrix. A second pass
 * compares neighbouring rays and emits outline vertices in local space: range endpoints for
 * misses, and corners and shadow edges around hit objects. The origin is then added as the centre
 * of a triangle fan. Reset has to run before Update.
 */
using Pellabex.Parzival.UnityObject;
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class AngleReticleViewOptimisedView : MonoBehaviour, IReticleView
    {
        [SerializeField]
        private int rayCount;
        [SerializeField]
        private float angle;
        [SerializeField]
        private float range;
        [SerializeField]
        private Material arcMaterial;
        private Vector3[] vertices;
        private Mesh mesh;

        private Vector2[] uvs;

        /// <summary>
        /// Transforms whose entry edge has already been emitted this frame. This stops the same
        /// object's near corner from being added twice.
        /// </summary>
        private readonly List<Transform> rendered = new List<Transform>();

        /// <summary>
        /// Corner cache keyed by hit transform. Corners are computed in world space the first time
        /// an object is hit and reused afterwards; entries are never removed.
        /// </summary>
        private Dictionary<Transform, MeshInfo> meshInfoMap = new Dictionary<Transform, MeshInfo>();

        private Ray[] rays;

        /// <summary>
        /// One slot per ray. A slot stays null when its ray missed or hit an object without a
        /// MeshFilter.
        /// </summary>
        private MinMax[] minMaxList;

        private float halfAngleRad;
        private float angleRad;
        private float angleBetweenRay;
        private List<Vector3> verts;
        /// <summary>
        /// Perspective matrix built by CreateProjectionMatrix; it is used only to order corners
        /// across the view.
        /// </summary>
        private Matrix4x4 projectionMatrix;

        private void Update()
        {
            RayCast();
        }

        private void RayCast()
        {
            float currentAngle = -halfAngleRad;
            Vector3 position = transform.position;
            verts.Clear();
            rendered.Clear();
            // Clears the previous frame's results so that missed rays read as null in the second
            // pass.
            for (int i = 0; i < minMaxList.Length; i++)
            {
                minMaxList[i] = null;
            }
            for (int i = 0; i < rayCount; i++)
            {
                // The direction starts in local space, with angle 0 along forward Z. The sweep
                // runs from -half to +half, which is left to right.
                Vector3 dir = new Vector3(Mathf.Sin(currentAngle), 0, Mathf.Cos(currentAngle));
                dir = transform.TransformDirection(dir);
                Ray ray = new Ray(position, dir);
                rays[i] = ray;
                RaycastHit hit;
                // Hits on objects without a MeshFilter are handled exactly like misses.
                if (Physics.Raycast(ray, out hit, range) && hit.transform.GetComponent<MeshFilter>() != null)
                {
                    Transform target = hit.transform;
                    MeshInfo targetMeshInfo;
                    if (meshInfoMap.ContainsKey(target))
                    {
                        targetMeshInfo = meshInfoMap[target];
                    }
                    else
                    {
                        targetMeshInfo = new MeshInfo(target);
                        meshInfoMap.Add(target, targetMeshInfo);
                    }

                    // The cached world corners are brought into the reticle's local space before
                    // projecting.
                    Vector3 tl = transform.InverseTransformPoint(targetMeshInfo.Tl);
                    Vector3 tr = transform.InverseTransformPoint(targetMeshInfo.Tr);
                    Vector3 br = transform.InverseTransformPoint(targetMeshInfo.Br);
                    Vector3 bl = transform.InverseTransformPoint(targetMeshInfo.Bl);

                    Vector3 projX1 = projectionMatrix.MultiplyPoint(tl);
                    Vector3 projX2 = projectionMatrix.MultiplyPoint(tr);
                    Vector3 projX3 = projectionMatrix.MultiplyPoint(br);
                    Vector3 projX4 = projectionMatrix.MultiplyPoint(bl);

                    // Picks the corners with the smallest and largest projected x. Because the
                    // tests use <= and >=, a tie goes to the later corner in TL, TR, BR, BL order.
                    Dir minDir = Dir.TL;
                    Dir maxDir = Dir.TL;
                    Vector3 projMiX = projX1;
                    Vector3 projMaX = projX1;

                    if (projX2.x <= projMiX.x)
                    {
                        minDir = Dir.TR;
                        projMiX = projX2;
                    }
                    if (projX3.x <= projMiX.x)
                    {
                        minDir = Dir.BR;
                        projMiX = projX3;
                    }
                    if (projX4.x <= projMiX.x)
                    {
                        minDir = Dir.BL;
                        projMiX = projX4;
                    }

                    if (projX2.x >= projMaX.x)
                    {
                        maxDir = Dir.TR;
                        projMaX = projX2;
                    }
                    if (projX3.x >= projMaX.x)
                    {
                        maxDir = Dir.BR;
                        projMaX = projX3;
                    }
                    if (projX4.x >= projMaX.x)
                    {
                        maxDir = Dir.BL;
                        projMaX = projX4;
                    }

                    Vector3 localMax;
                    Vector3 localMin;
                    switch (minDir)
                    {
                        case Dir.TR:
                            localMin = tr;
                            break;
                        case Dir.BR:
                            localMin = br;
                            break;
                        case Dir.BL:
                            localMin = bl;
                            break;
                        default:
                            localMin = tl;
                            break;
                    }

                    switch (maxDir)
                    {
                        case Dir.TR:
                            localMax = tr;
                            break;
                        case Dir.BR:
                            localMax = br;
                            break;
                        case Dir.BL:
                            localMax = bl;
                            break;
                        default:
                            localMax = tl;
                            break;
                    }
                    // The arguments are passed with max before min. As a result, ProjMin and
                    // LocalMin hold the corner with the largest projected x, which the
                    // projection's sign flip makes the leftmost corner: the one the left-to-right
                    // sweep reaches first.
                    MinMax minMax = new MinMax(hit, projMaX, projMiX, localMax, localMin);
                    minMaxList[i] = minMax;
                }
                currentAngle += angleBetweenRay;
            }

            for (int i = 0; i < rayCount; i++)
            {
                Ray currentRay = rays[i];

                bool isFirstRay = i == 0;
                bool isLastRay = i == rayCount - 1;

                MinMax current = minMaxList[i];
                // Every ray except the last is classified together with its right-hand neighbour.
                if (!isLastRay)
                {
                    MinMax next = minMaxList[i + 1];
                    if (current == null)
                    {
                        if (next != null)
                        {
                            // Miss followed by hit: add this ray's range endpoint, then a point at
                            // range along the next object's entry corner, then that corner. This
                            // closes the gap and draws the object's left shadow edge.
                            Vector3 cut = transform.InverseTransformPoint(position + currentRay.direction * range);
                            verts.Add(cut);
                            verts.Add(next.LocalMin.normalized * range);
                            verts.Add(next.LocalMin);
                            rendered.Add(next.HitInfo.transform);
                        }
                        else
                        {
                            // Two misses in a row add only this ray's range endpoint.
                            Vector3 local = transform.InverseTransformPoint(position + currentRay.direction * range);
                            verts.Add(local);
                        }
                    }
                    else if (next != null)
                    {
                        // Both rays hit the same object. The first ray starts the outline at its
                        // hit point; later rays add the entry edge only if it is missing.
                        if (next.Equals(current))
                        {
                            if (isFirstRay)
                            {
                                Vector3 checking = transform.InverseTransformPoint(current.HitInfo.point);
                                verts.Add(checking);
                                rendered.Add(current.HitInfo.transform);
                            }
                            else if (!rendered.Contains(current.HitInfo.transform))
                            {
                                verts.Add(current.LocalMin.normalized * range);
                                verts.Add(current.LocalMin);
                                rendered.Add(current.HitInfo.transform);
                            }

                        }
                        else
                        {
                            // Different objects: the test is whether current's exit corner falls
                            // strictly inside next's projected x span, meaning the two overlap in
                            // view.
                            if (next.OverlapsProj(current.ProjMax))
                            {
                                // The projected z values are compared to decide the connection.
                                // Either the next entry direction is scaled to the length of
                                // current.LocalMax.z, or current's exit direction is scaled to the
                                // length of next.LocalMin.z.
                                if (next.ProjMin.z > current.ProjMax.z)
                                {
                                    verts.Add(next.LocalMin.normalized * current.LocalMax.z);
                                    verts.Add(next.LocalMin);
                                    rendered.Add(next.HitInfo.transform);
                                }
                                else
                                {
                                    verts.Add(current.LocalMax);
                                    verts.Add(current.LocalMax.normalized * next.LocalMin.z);
                                    rendered.Add(next.HitInfo.transform);
                                }
                            }
                            else
                            {
                                // No overlap: add current's entry edge if needed, then its exit
                                // corner and a point at range along it, forming its right shadow
                                // edge.
                                if (!rendered.Contains(current.HitInfo.transform))
                                {
                                    verts.Add(current.LocalMin.normalized * range);
                                    verts.Add(current.LocalMin);
                                    rendered.Add(current.HitInfo.transform);
                                }

                                verts.Add(current.LocalMax);
                                verts.Add(current.LocalMax.normalized * range);
                            }
                        }
                    }
                    else
                    {
                        // Hit followed by miss closes the object: add its exit corner and a point
                        // at range along it. The first ray also begins at its own hit point.
                        if (isFirstRay)
                        {
                            Vector3 check = transform.InverseTransformPoint(current.HitInfo.point);
                            verts.Add(check);
                            verts.Add(current.LocalMax);
                            verts.Add(current.LocalMax.normalized * range);
                            rendered.Add(current.HitInfo.transform);
                        }
                        else
                        {
                            if (!rendered.Contains(current.HitInfo.transform))
                            {

                                verts.Add(current.LocalMin.normalized * range);
                                verts.Add(current.LocalMin);
                                rendered.Add(current.HitInfo.transform);
                            }
                            verts.Add(current.LocalMax);
                            verts.Add(current.LocalMax.normalized * range);
                        }
                    }
                }
                else
                {
                    // The last ray ends the outline at its hit point, or at its range endpoint on
                    // a miss.
                    if (current == null)
                    {
                        Vector3 local = transform.InverseTransformPoint(position + currentRay.direction * range);
                        verts.Add(local);
                    }
                    else
                    {
                        Vector3 cut = transform.InverseTransformPoint(current.HitInfo.point);
                        verts.Add(cut);
                    }
                }
            }

            // The local origin is added last as the fan centre. This matches DrawMesh placing the
            // mesh at transform.position.
            verts.Add(Vector3.zero);

            int totalVertCount = verts.Count;
            // Builds a fan of (count-2) triangles around the last vertex. For example, 6 vertices
            // give 4 triangles: (5,0,1) through (5,3,4).
            int[] triangles = new int[(totalVertCount - 2) * 3];
            int currentIndex = 0;
            for (int i = 0; i < totalVertCount - 2; i++)
            {
                triangles[currentIndex] = totalVertCount - 1;
                currentIndex++;
                triangles[currentIndex] = i;
                currentIndex++;
                triangles[currentIndex] = i + 1;
                currentIndex++;
            }
            // uvs are left at their default of zero; only the vertex count has to match.
            uvs = new Vector2[verts.Count];

            // The vertex count changes between frames. Clearing first stops the old triangles from
            // referring to indices beyond the new vertex array.
            mesh.Clear();
            mesh.vertices = verts.ToArray();
            mesh.uv = uvs;
            mesh.triangles = triangles;

            // Unlike the sliced view, this uses the full rotation, consistent with vertices built
            // in full local space.
            UnityEngine.Graphics.DrawMesh(mesh, transform.position, transform.rotation, arcMaterial, 0);
        }

        /// <summary>
        /// Builds a perspective matrix with near 0.01, far = range and field of view = angle, so f
        /// = 1/tan(angle/2), for example 1 at 90 degrees. The indexer is [row, column], which puts
        /// -1 in row 2 and B in row 3. MultiplyPoint therefore divides by w = B*z. B is negative:
        /// about -0.01 for a range of 10. So projected x = f*x/(B*z) flips sign for points in
        /// front, and a larger projected x means further left.
        /// </summary>
        private void CreateProjectionMatrix()
        {

            float zFar = range;
            float zNear = 0.01f;
            float fov = angle;
            float f = 1.0f / Mathf.Tan(fov * Mathf.Deg2Rad / 2);
            float A = -(zFar / (zFar - zNear));
            float B = -((zFar * zNear) / (zFar - zNear));

            projectionMatrix = new Matrix4x4();
            projectionMatrix[0, 0] = f;
            projectionMatrix[0, 1] = 0;
            projectionMatrix[0, 2] = 0;
            projectionMatrix[0, 3] = 0;
            projectionMatrix[1, 0] = 0;
            projectionMatrix[1, 1] = f;
            projectionMatrix[1, 2] = 0;
            projectionMatrix[1, 3] = 0;
            projectionMatrix[2, 0] = 0;
            projectionMatrix[2, 1] = 0;
            projectionMatrix[2, 2] = A;
            projectionMatrix[2, 3] = -1;
            projectionMatrix[3, 0] = 0;
            projectionMatrix[3, 1] = 0;
            projectionMatrix[3, 2] = B;
            projectionMatrix[3, 3] = 0;
        }

        /// <summary>
        /// Stopping Update is enough to hide the reticle, because the mesh is drawn only for the
        /// frame in which DrawMesh is called.
        /// </summary>
        public void Disable()
        {
            enabled = false;
        }

        public void Enable()
        {
            enabled = true;
        }

        /// <summary>
        /// Derives the angle step from rayCount-1 gaps, allocates the per-ray buffers, seeds a
        /// starting fan mesh and builds the projection matrix. It has to run again after angle,
        /// range or rayCount change.
        /// </summary>
        public void Reset()
        {
            angleRad = angle * Mathf.Deg2Rad;
            halfAngleRad = angleRad / 2f;
            // For example, 60 degrees with 7 rays gives a 10 degree step, starting at -30.
            angleBetweenRay = angleRad / (rayCount - 1);

            verts = new List<Vector3>();

            int totalVertCount = rayCount + 1;

            rays = new Ray[rayCount];
            vertices = new Vector3[totalVertCount];
            mesh = new Mesh();


            minMaxList = new MinMax[rayCount];

            // Initial fan of rayCount-1 triangles around vertex rayCount. RayCast replaces it
            // every frame.
            int[] triangles = new int[(totalVertCount - 2) * 3];


            uvs = new Vector2[totalVertCount];
            uvs[uvs.Length - 1] = new Vector2(0.5f, 0);
            for (int i = 0; i < uvs.Length - 1; i++)
            {
                uvs[i] = new Vector2(1f / rayCount * i, 1);
            }

            int currentIndex = 0;
            for (int i = 0; i < rayCount - 1; i++)
            {
                triangles[currentIndex] = rayCount;
                currentIndex++;
                triangles[currentIndex] = i;
                currentIndex++;
                triangles[currentIndex] = i + 1;
                currentIndex++;
            }

            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.triangles = triangles;

            CreateProjectionMatrix();
        }

        private class MeshInfo
        {
            public Vector3 Tl;
            public Vector3 Tr;
            public Vector3 Br;
            public Vector3 Bl;

            /// <summary>
            /// Takes four corners of the mesh bounds at local y = 0 around the pivot, using
            /// extents.x for the x offset and extents.y for the z offset, and stores them in world
            /// space. The bounds centre is not applied.
            /// </summary>
            public MeshInfo(Transform target)
            {
                Transform trans = target;
                MeshFilter meshfliter = trans.GetComponent<MeshFilter>();
                Bounds bounds = meshfliter.mesh.bounds;

                Tl = trans.TransformPoint(new Vector3(-bounds.extents.x, 0, bounds.extents.y));
                Tr = trans.TransformPoint(new Vector3(bounds.extents.x, 0, bounds.extents.y));
                Br = trans.TransformPoint(new Vector3(bounds.extents.x, 0, -bounds.extents.y));
                Bl = trans.TransformPoint(new Vector3(-bounds.extents.x, 0, -bounds.extents.y));
            }
        }

        /// <summary>
        /// Per-ray record of the hit and the two side corners of the hit object, stored both
        /// projected and in local space.
        /// </summary>
        private class MinMax
        {
            public RaycastHit HitInfo;
            public Vector3 ProjMin;
            public Vector3 ProjMax;
            public Vector3 LocalMin;
            public Vector3 LocalMax;

            public MinMax(RaycastHit hitInfo, Vector3 projMin, Vector3 projMax, Vector3 localMin, Vector3 localMax)
            {
                HitInfo = hitInfo;
                ProjMin = projMin;
                ProjMax = projMax;
                LocalMin = localMin;
                LocalMax = localMax;
            }

            /// <summary>
            /// True when other.x lies strictly between ProjMax.x and ProjMin.x, with ProjMax.x the
            /// lower value. For example, with ProjMax.x = -0.4 and ProjMin.x = 0.3, 0.1 gives true.
            /// </summary>
            public bool OverlapsProj(Vector3 other)
            {
                return other.x > ProjMax.x && other.x < ProjMin.x;
            }

            /// <summary>
            /// Two records count as equal when they hit the same transform. This is an overload, so
            /// dictionaries and == do not use it.
            /// </summary>
            public bool Equals(MinMax obj)
            {
                return obj.HitInfo.transform == HitInfo.transform;
            }
        }
        /// <summary>
        /// Identifies which footprint corner was chosen during the min/max scan.
        /// </summary>
        private enum Dir
        {
            TL,
            TR,
            BR,
            BL
        }
    }

}
