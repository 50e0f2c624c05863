/*
 * Draws the shrinking play area: a ring-shaped tornado mesh swept around the centre at the current
 * radius, plus a storm overlay whose stencil settings depend on whether the camera is inside the
 * ring. UpdateArea applies a start area and records an end area. Update then waits warningTime
 * seconds and interpolates the centre and radius to the end over duration seconds, rebuilding the
 * mesh through SetArea on each frame of the shrink. The first SetArea calls Reset, which creates
 * the mesh, activates the overlay and lets Update start running. The vertex, UV and index lists
 * are reused across rebuilds and resized to each new ring.
 */
using System.Collections.Generic;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Parzival.Vfx;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    [ExecuteInEditMode]
    public class ShrinkAreaView : MonoBehaviour
    {
        [SerializeField]
        private float uvScale = 0.1f;

        [Header("Tornado")]
        [Range(1, 100)]
        [SerializeField]
        private float radius;

        [SerializeField]
        private Vector3 position;

        /// <summary>
        /// Cross-section points of the tornado wall. Each is pushed out by radius along z and swept
        /// around the y axis, and its v texture coordinate runs from 0 at the first point to 1 at
        /// the last.
        /// </summary>
        [SerializeField]
        private Vector3[] tornadoMeshProfile = new Vector3[]
        {
            new Vector3(0.023321f, 0.006475f, 0.000252f),
            new Vector3(0.013426f, 0.548575f, 1.175573f),
            new Vector3(0.004289f, 1.107305f, 2.275544f),
            new Vector3(-0.001308f, 1.631077f, 2.996759f),
            new Vector3(-0.004758f, 2.104148f, 3.480407f),
            new Vector3(-0.006537f, 2.512275f, 3.772337f),
            new Vector3(-0.007846f, 2.897144f, 4.009169f),
            new Vector3(-0.00868f, 3.175228f, 4.168826f),
            new Vector3(-0.010546f, 3.405944f, 4.423705f),
            new Vector3(-0.014242f, 3.579981f, 4.85535f),
        };

        /// <summary>
        /// Target spacing of rings along the circumference, before UpdateTornado scales it by
        /// radius.
        /// </summary>
        [Range(0.01f, 3f)]
        [SerializeField]
        private float arcLength;

        [SerializeField]
        private GameObject stormOverlay;

        private MeshFilter meshFilter;
        private Mesh tornadoMesh;

        private List<Vector3> tornadoVertices;
        private List<Vector2> tornadoUvs;
        private List<int> tornadoTriangles;

        private bool initialised = false;

        private Material stormOverlayMaterial;
        private UnityEngine.Camera mainCamera;

        private Vector3 endPosition;
        private float endRadius;
        private float duration;
        private float warningTime;

        /// <summary>
        /// timer counts seconds since UpdateArea; shrinkTime counts only the part after warningTime
        /// has passed.
        /// </summary>
        private float timer;
        private Vector3 shrinkDelta;

        private Vector3 startPosition;
        private float startRadius;
        private float shrinkTime;

        private void Awake()
        {
            mainCamera = GameCamera.Instance.UnityCamera;
        }

        private void Update()
        {
            if (!initialised)
            {
                return;
            }

            timer += Time.deltaTime;

            if (timer >= warningTime)
            {
                shrinkTime += Time.deltaTime;

                if (shrinkTime < duration)
                {
                    // Example: a duration of 10 and a radius going from 40 to 20 give a radius of
                    // 30 five seconds after the warning ends.
                    float t = Mathf.Clamp01(shrinkTime / duration);

                    this.position = Vector3.Lerp(startPosition, endPosition, t);
                    this.radius = Mathf.Lerp(startRadius, endRadius, t);

                    this.SetArea(position, radius);
                }
            }

            UpdateOverlayStencil();
        }

        private void UpdateOverlayStencil()
        {
            Vector2 entityPosition = new Vector2(transform.position.x, transform.position.z);
            Vector3 p = mainCamera.transform.position;
            Vector2 cameraPosition = new Vector2(p.x, p.z);

            // Uses horizontal distance only, so the camera's height does not matter.
            bool inBounds = Vector2.Distance(entityPosition, cameraPosition) < radius;

            // Inside the ring, the overlay tests against reference 201 with the comparison value
            // set here. Outside, it draws where the stencil is not 200, the same state Reset sets.
            if (inBounds)
            {
                stormOverlayMaterial.SetFloat(VfxShaderProperties.VfxStencilComp, 3); //gequal
                stormOverlayMaterial.SetFloat(VfxShaderProperties.VfxStencilRef, 201);
            }
            else
            {
                stormOverlayMaterial.SetFloat(VfxShaderProperties.VfxStencilComp, (int)UnityEngine.Rendering.CompareFunction.NotEqual);
                stormOverlayMaterial.SetFloat(VfxShaderProperties.VfxStencilRef, 200);
            }
        }

        public void Reset()
        {
            initialised = true;

            this.meshFilter = this.GetComponent<MeshFilter>();
            // Each call creates a new mesh; MarkDynamic hints that it will be rewritten often.
            this.tornadoMesh = new Mesh();
            tornadoMesh.MarkDynamic();
            tornadoMesh.subMeshCount = 2;

            // Null lists make the next UpdateTornado allocate them at the new size.
            tornadoTriangles = null;
            tornadoVertices = null;
            tornadoUvs = null;

            this.stormOverlay.SetActive(true);
            // sharedMaterial is the material asset used by every renderer that references it, so
            // stencil changes reach all of them.
            this.stormOverlayMaterial = this.stormOverlay.GetComponent<MeshRenderer>().sharedMaterial;

            this.stormOverlayMaterial.SetFloat(VfxShaderProperties.VfxStencilComp, (int)UnityEngine.Rendering.CompareFunction.NotEqual);
            this.stormOverlayMaterial.SetFloat(VfxShaderProperties.VfxStencilRef, 200);
        }

        public void SetArea(Vector3 position, float radius)
        {
            this.radius = radius;
            this.transform.position = position;

            // Reset runs before UpdateTornado, because it sets meshFilter and the mesh being
            // filled.
            if (!initialised)
            {
                this.Reset();
            }

            UpdateTornado();
            UpdateOverlayStencil();
        }

        public void UpdateArea(Vector3 startPosition, float startRadius, Vector3 endPosition, float endRadius, float duration, float warningTime)
        {
            // Applies the start area immediately; the timers restart so a new warning period
            // begins.
            SetArea(startPosition, startRadius);
            this.startPosition = startPosition;
            this.startRadius = startRadius;
            this.endPosition = endPosition;
            this.endRadius = endRadius;
            this.duration = duration;
            this.warningTime = warningTime;
            this.timer = 0f;
            this.shrinkTime = 0f;
        }

        private void UpdateTornado()
        {
            var pivot = Vector3.zero;

            // The arc step grows with ring size: arcLength times floor(radius/4), at least once.
            float arcStep = this.arcLength;
            // Example: arcLength 0.5 at radius 10 gives floor(2.5) = 2 and a step of 1; at radius
            // 3 the factor is clamped to 1.
            arcStep *= Mathf.Max(1, Mathf.Floor(this.radius / 4));
            float circumference = 2 * Mathf.PI * this.radius;
            float numVertsF = circumference / arcStep;
            int numVertsFloor = Mathf.FloorToInt(numVertsF);
            // Continuing the example, a circumference of about 62.83 gives 62 whole steps and a
            // fraction of 0.83, so one shorter 63rd step is added.
            float fraction = numVertsF % 1;
            bool needsPartial = fraction > 0;

            int numVerts = numVertsFloor + (needsPartial ? 1 : 0);

            //Derived the angle of each extrusion, in case there are leftover decimals remaining to be rendered at the end of the mesh.
            float anglePerVert = 360f / circumference * arcStep;
            // In the example each step is about 5.73 degrees, leaving 360 - 62 × 5.73 ≈ 4.77
            // degrees for the short step, so the last ring lands exactly on 360.
            float finalExtrusion = 360f - (anglePerVert * numVertsFloor);

            // One ring of profile points per step, plus a closing ring at 360 degrees that
            // overlaps the first but has its own UVs; with a 10-point profile the example needs
            // 640 vertices.
            int numvertex = this.tornadoMeshProfile.Length * (numVerts + 1);
            // This is an index count, not a triangle count: two triangles of three indices per
            // profile segment per step, so 63 × 9 × 6 = 3402 in the example.
            int numtri = numVerts * (this.tornadoMeshProfile.Length - 1) * 2 * 3;

            //Initialize tornado mesh data
            if (this.tornadoVertices == null)
            {
                this.tornadoVertices = new List<Vector3>(numvertex);
                this.tornadoUvs = new List<Vector2>(numvertex);
                for (int v = 0; v < numvertex; ++v)
                {
                    this.tornadoVertices.Add(new Vector3());
                    this.tornadoUvs.Add(new Vector2());
                }

                this.tornadoTriangles = new List<int>(numtri);
                for (int tri = 0; tri < numtri; ++tri)
                {
                    this.tornadoTriangles.Add(0);
                }
            }

            //resize vertex lists if required
            if (numvertex < this.tornadoVertices.Count)
            {
                // Trimming keeps the lists exactly sized, because SetVertices and SetTriangles
                // upload every element.
                int numvertexRemove = this.tornadoVertices.Count - numvertex;
                this.tornadoVertices.RemoveRange(numvertex, numvertexRemove);
                this.tornadoUvs.RemoveRange(numvertex, numvertexRemove);
            }
            else if (numvertex > this.tornadoVertices.Count)
            {
                int numvertexAdd = numvertex - this.tornadoVertices.Count;
                for (int v = 0; v < numvertexAdd; ++v)
                {
                    this.tornadoVertices.Add(new Vector3());
                    this.tornadoUvs.Add(new Vector2());
                }
            }

            //resize triangle indices if required
            if (numtri < this.tornadoTriangles.Count)
            {
                int numtriRemove = this.tornadoTriangles.Count - numtri;
                this.tornadoTriangles.RemoveRange(numtri, numtriRemove);
            }
            else if (numtri > this.tornadoTriangles.Count)
            {
                int numtriAdd = numtri - this.tornadoTriangles.Count;
                for (int v = 0; v < numtriAdd; ++v)
                {
                    this.tornadoTriangles.Add(0);
                }
            }

            //Generate extrusion indices
            float length = circumference;
            float finalLength = fraction * arcStep;
            // U runs along the arc from -circumference/2 to +circumference/2, so the seam at the
            // first ring gets distinct texture coordinates at each end.
            float startZ = -length * 0.5f;

            for (int extr = 0; extr <= numVerts; ++extr)
            {
                // Rings are laid out one profile after another, so ring extr starts at extr ×
                // profile length.
                int vertexOffset = extr * this.tornadoMeshProfile.Length;
                int nextVertexOffset = (extr + 1) * this.tornadoMeshProfile.Length;

                int triangleOffset = extr * (this.tornadoMeshProfile.Length - 1) * 2 * 3;

                //Cube extrusion generation
                for (int pr = 0; pr < this.tornadoMeshProfile.Length; ++pr)
                {
                    float wz;
                    float angle;
                    //Final extrusion can be a smaller arc distance - it is required if numVertices is a decimal.
                    //In this case we have to adjust our 'arc distance per frame'. 
                    //This also means we can no longer use the fixed anglePerVert that is used for all other extrusions
                    if (needsPartial && extr == numVerts)
                    {
                        // The last ring of a partial sweep advances only finalExtrusion degrees
                        // and finalLength along u, instead of a full step.
                        angle = (anglePerVert * (extr - 1)) + finalExtrusion;
                        wz = startZ + arcStep * (extr - 1) + finalLength;
                    }
                    else
                    {
                        angle = anglePerVert * extr;
                        wz = startZ + arcStep * extr;
                    }

                    // The profile point is offset by the radius along z, then rotated about the
                    // origin by the ring angle.
                    var p = this.tornadoMeshProfile[pr] + new Vector3(0, 0, this.radius);
                    var angles = new Vector3(0, angle, 0);

                    var v = RotatePointAroundPivot(p, pivot, angles);

                    int index = extr * this.tornadoMeshProfile.Length + pr;
                    this.tornadoVertices[index] = v;
                    this.tornadoUvs[index] = new Vector2(wz * this.uvScale, pr / (float)(this.tornadoMeshProfile.Length - 1));

                    //Cube triangle indices
                    if (extr < numVerts && pr < this.tornadoMeshProfile.Length - 1)
                    {
                        // Only rings before the last start a quad, since each quad reaches forward
                        // to the next ring. Each profile segment's quad (vertex, vertex+1,
                        // nextVertex+1, nextVertex) is split into two triangles.
                        int vertex = vertexOffset + pr;
                        int nextVertex = nextVertexOffset + pr;

                        int triangleIndex = triangleOffset + (pr * 2 * 3);

                        this.tornadoTriangles[triangleIndex + 0] = nextVertex + 1;
                        this.tornadoTriangles[triangleIndex + 1] = vertex + 1;
                        this.tornadoTriangles[triangleIndex + 2] = vertex;

                        this.tornadoTriangles[triangleIndex + 3] = nextVertex;
                        this.tornadoTriangles[triangleIndex + 4] = nextVertex + 1;
                        this.tornadoTriangles[triangleIndex + 5] = vertex;
                    }
                }
            }

            // Clearing first stops the old indices from being checked against a smaller new vertex
            // list.
            tornadoMesh.Clear();
            tornadoMesh.subMeshCount = 2;
            tornadoMesh.SetVertices(this.tornadoVertices);
            tornadoMesh.SetUVs(0, this.tornadoUvs);
            // Both submeshes share the same indices, so the first two materials on the renderer
            // each draw the whole ring.
            tornadoMesh.SetTriangles(this.tornadoTriangles, 0);
            tornadoMesh.SetTriangles(this.tornadoTriangles, 1);
            this.meshFilter.mesh = tornadoMesh;
        }

        private static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
        {
            // UpdateTornado passes a zero pivot and only a y angle, so this is a plain rotation
            // about the vertical axis.
            return Quaternion.Euler(angles) * (point - pivot) + pivot;
        }
    }
}
