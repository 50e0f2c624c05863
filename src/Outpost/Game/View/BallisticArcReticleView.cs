/*
 * Draws a projectile aim reticle every frame: a flat ribbon mesh that follows a parabolic arc in
 * local space, and a square marking where the arc ends. SetParams stores gravity, launch velocity
 * and start height and solves for the flight time. Reset must run before Update, because it
 * allocates both meshes and the arrays that Update writes into. Update samples sliceCount + 1
 * points on the arc and widens each into a left/right vertex pair. It then submits both meshes
 * with Graphics.DrawMesh, placing the square along transform.forward at the arc's final z. Enable
 * and Disable switch the component and its GameObject together.
 */
namespace Pellabex.Outpost.Game.View {
    using UnityEngine;

    public class BallisticArcReticleView : MonoBehaviour, IReticleView {
        [SerializeField]
        private float width = .5f;
        [SerializeField]
        private int sliceCount = 10;
        [SerializeField]
        private Material arcMaterial;
        [SerializeField]
        private Material targetMaterial;
        /// <summary>
        /// Half the side length of the target square; it stays 3 until SetParams receives an
        /// explosion radius.
        /// </summary>
        private float areaRadius = 3f;
        private Vector3[] slices;
        private MeshFilter meshFilter;
        private Mesh arcMesh;
        private Vector3[] vertices;
        private int[] triangles;
        private Mesh targetMesh;
        private Vector2[] uvs;
        private Vector3[] targetVerts;
        private int[] targetTriangles;
        private Vector2[] targetUvs;
        private const float offset = Mathf.PI / 2f;
        private float gravity;
        private float time;
        private float vx;
        private float vy;
        private float yStart;
        private bool initialised;
        public void SetParams(float gravity, float explosionRadius, float yStart, Vector2 initialVelocity) {
			// Passing exactly -1 keeps the current half-size, so callers without a radius leave
			// the previous value in place.
			if (explosionRadius != -1f) {
                areaRadius = explosionRadius;
            }
            this.yStart = yStart;
            this.gravity = gravity;
            vx = initialVelocity.x;
            vy = initialVelocity.y;
            // The flight time comes from the quadratic formula; with zero gravity the arc
            // collapses to a single point at the start height. A negative discriminant (vy * vy
            // below 2 * gravity * yStart) makes Sqrt return NaN.
            if (gravity != 0)
                time = (-vy - Mathf.Sqrt(vy * vy - 2f * gravity * yStart)) / gravity;
            else
                time = 0;
        }

        private void Update() {
            // Steps t from 0 to the flight time in sliceCount equal parts, so with sliceCount 10
            // and time 2 the step is 0.2. The height works out to vy*t + 0.5*gravity*t*t + yStart,
            // so gravity must be negative for the arc to fall. For example, vy 5, gravity -10 and
            // yStart 0 give time 1 and a final height of 0.
            for (int i = 0; i < sliceCount + 1; i++) {
                float t = (time * i) / sliceCount;
                slices[i] = new Vector3(0,
                    vy * t - .5f * -gravity * t * t + yStart,
                    vx * t);
            }
            // Slice i becomes vertex 2i at x = -width and vertex 2i+1 at x = +width, so the ribbon
            // is 2*width wide.
            for (int i = 0; i < slices.Length; i++) {
                Vector3 slice = slices[i];
                vertices[i * 2] = new Vector3(-width, slice.y, slice.z);
                vertices[i * 2 + 1] = new Vector3(width, slice.y, slice.z);
            }
            arcMesh.vertices = vertices;
            UnityEngine.Graphics.DrawMesh(arcMesh, transform.position, transform.rotation, arcMaterial, 0);
            // The last vertex's z is vx*time, the horizontal range. The square is centred that far
            // along forward, at the transform's own height.
            DrawTarget(vertices[vertices.Length - 1].z);
		}

        private void DrawTarget(float range)
        {
            // Corners sit at ±areaRadius in the XZ plane and are rewritten every frame, so a
            // radius change from SetParams shows on the next draw.
            targetVerts[0] = new Vector3(-areaRadius, 0, -areaRadius);
            targetVerts[1] = new Vector3(areaRadius, 0, -areaRadius);
            targetVerts[2] = new Vector3(-areaRadius, 0, areaRadius);
            targetVerts[3] = new Vector3(areaRadius, 0, areaRadius);


            targetMesh.vertices = targetVerts;
            UnityEngine.Graphics.DrawMesh(targetMesh, transform.position + transform.forward*range, transform.rotation, targetMaterial, 0);
        }


		private void InitTargetMesh()
        {
			targetMesh = new Mesh();
			targetMesh.MarkDynamic();

			targetVerts = new Vector3[4];
			targetTriangles = new int[6];
			targetUvs = new Vector2[4];


			// The two triangles 0-2-3 and 3-1-0 cover the quad, and the UVs map its corners onto
			// the full 0..1 texture.
			targetTriangles[0] = 0;
			targetTriangles[1] = 2;
			targetTriangles[2] = 3;
			targetTriangles[3] = 3;
			targetTriangles[4] = 1;
			targetTriangles[5] = 0;

			targetUvs[0] = new Vector2(0, 0);
			targetUvs[1] = new Vector2(1, 0);
			targetUvs[2] = new Vector2(0, 1);
			targetUvs[3] = new Vector2(1, 1);

			targetMesh.vertices = targetVerts;
			targetMesh.triangles = targetTriangles;
			targetMesh.uv = targetUvs;
		}

        private void InitArcMesh() {
            arcMesh = new Mesh();
            arcMesh.MarkDynamic();

            slices = new Vector3[sliceCount + 1];
            vertices = new Vector3[(sliceCount + 1) * 2];
            // Every segment between neighbouring vertex pairs needs two triangles. With sliceCount
            // 10 that gives 11 slices, 22 vertices and 60 indices.
            triangles = new int[(vertices.Length - 2) * 3];
            uvs = new Vector2[vertices.Length];

            // Segment i joins the pair (2i, 2i+1) to the next pair (2i+2, 2i+3).
            for (int i = 0; i < sliceCount; i++) {
                int index = i * 2;
                int triangleIndex = i * 6;
                triangles[triangleIndex] = index + 3;
                triangles[triangleIndex + 1] = index + 1;
                triangles[triangleIndex + 2] = index;
                triangles[triangleIndex + 3] = index + 2;
                triangles[triangleIndex + 4] = index + 3;
                triangles[triangleIndex + 5] = index;
            }

            // v runs from 0 at the start of the arc to 1 at its end; u is 0 on the left edge and 1
            // on the right.
            float arcUVLength = 1f / sliceCount;

            for (int i = 0; i < slices.Length; i++) {
                uvs[i * 2] = new Vector2(0, i * arcUVLength);
                uvs[i * 2 + 1] = new Vector2(1, i * arcUVLength);
            }

            arcMesh.vertices = vertices;
            arcMesh.triangles = triangles;
            arcMesh.uv = uvs;
        }

        /// <summary>
        /// The enabled flag guards against repeated calls, so SetActive runs only on a real change.
        /// </summary>
        public void Disable() {
            if (!enabled)
                return;

            enabled = false;
            gameObject.SetActive(false);
        }

        public void Enable() {
            if (enabled)
                return;

            enabled = true;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Each call builds new Mesh objects. Only the first call also submits one draw of each
        /// mesh, with the square placed one unit forward.
        /// </summary>
        public void Reset() {
            InitArcMesh();
            InitTargetMesh();

            if (!initialised) {
                UnityEngine.Graphics.DrawMesh(arcMesh, transform.position, transform.rotation, arcMaterial, 0);
                UnityEngine.Graphics.DrawMesh(targetMesh, transform.position + transform.forward * 1f, transform.rotation, targetMaterial, 0);
                initialised = true;
            }
        }
    }
}
