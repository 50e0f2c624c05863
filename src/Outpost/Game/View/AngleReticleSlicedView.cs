/*
 * Draws a fan-shaped reticle mesh every frame: rays spread across an arc and are cut short where
 * ReticleUtils.Raycast reports a hit. Reset has to run before Update. It allocates rayCount+1
 * vertices and uvs, builds a triangle fan around the last vertex and creates the dynamic mesh.
 * After that, Update only rewrites vertex positions and uvs and draws the mesh using the object's
 * yaw. SetParams supplies the arc angle, range, start angle and origin offset.
 */
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Physics;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Pellabex.Outpost.Game.View
{
    public class AngleReticleSlicedView : MonoBehaviour, IReticleView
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
        private Vector3 offset;
        private bool initialised;
        private float startAngle;

        public void SetParams(float angle, float range, float[] height)
        {
            // Centres the arc on forward: an angle of 90 gives a start of -45, so the rays sweep
            // from -45 to +45 degrees.
            SetParams(angle, range, height, -angle / 2f);
        }

        public void SetParams(float angle, float range, float[] height, float startAngle)
        {
            this.startAngle = startAngle;
            this.angle = angle;
            this.range = range;
            // height must hold at least three values, which become the offset's x, y and z.
            offset = new Vector3(height[0], height[1], height[2]);
        }


        private void Update()
        {

            float angleRad = angle * Mathf.Deg2Rad;
            float start = startAngle * Mathf.Deg2Rad;

            // There are rayCount-1 gaps, so the last ray lands exactly at start+angle. For
            // example, 90 degrees with 10 rays gives 10 degrees between rays.
            float angleBetweenRay = angleRad / (rayCount - 1);

            // The offset is rotated -90 degrees about Y before being moved to world space, and it
            // is the ray origin.
            Vector3 offsetDir = Quaternion.Euler(0, -90, 0) * offset;
            Vector3 offsetTransform = transform.TransformPoint(offsetDir);

            for (int i = 0; i < rayCount; i++)
            {
                Vector3 dir = new Vector3(Mathf.Sin(start), 0, Mathf.Cos(start));
                Vector3 worldDir = transform.TransformDirection(dir);
                Ray ray = new Ray(offsetTransform, worldDir);
                CollisionPoint cp;
                if (ReticleUtils.Raycast(ray, out cp, range))
                {
                    // The hit tile coordinates are held at the origin's height, so the distance is
                    // measured in the horizontal plane. The vertex is then placed that far along
                    // the local ray direction from the offset.
                    Vector3 pos = new Vector3(cp.TileX, offsetTransform.y, cp.TileZ);
                    float distance = Vector3.Distance(pos, offsetTransform);
                    Vector3 hitPoint = (dir * distance) + offsetDir;
                    vertices[i] = hitPoint;
                    // v is the fraction of range reached: a hit 3 units away with a range of 6
                    // gives 0.5. A miss uses v = 1 below.
                    uvs[i] = new Vector2(1f / rayCount * i, distance / range);
                }
                else
                {
                    Vector3 maxPoint = (dir * range) + offsetDir;
                    vertices[i] = maxPoint;
                    uvs[i] = new Vector2(1f / rayCount * i, 1f);
                }
                start += angleBetweenRay;
            }
            // The last vertex is the fan centre at the offset, matching the triangles built in
            // Reset.
            vertices[rayCount] = offsetDir;


            mesh.uv = uvs;
            mesh.vertices = vertices;

            // Graphics.DrawMesh renders for a single frame only, so it is issued every Update.
            // Only the Y rotation is applied.
            UnityEngine.Graphics.DrawMesh(mesh, transform.position, Quaternion.Euler(0, transform.eulerAngles.y, 0), arcMaterial, 0);
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            enabled = false;
            gameObject.SetActive(false);
        }

        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Rebuilds the mesh from rayCount. It has to be called again whenever rayCount changes,
        /// because Update indexes arrays of size rayCount+1.
        /// </summary>
        public void Reset()
        {
            int totalVertCount = rayCount + 1;
            vertices = new Vector3[totalVertCount];
            mesh = new Mesh();
            mesh.MarkDynamic();
            // Builds a fan of rayCount-1 triangles (centre, i, i+1). For example, 5 rays give 4
            // triangles and 12 indices.
            int[] triangles = new int[(totalVertCount - 2) * 3];
            uvs = new Vector2[totalVertCount];
            // The centre gets uv (0.5, 0). Edge vertex i gets u = i/rayCount and v = 1 until
            // Update overwrites them.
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
            mesh.triangles = triangles;
            mesh.uv = uvs;

            // The mesh is drawn here only on the first Reset.
            if (!initialised)
            {
                UnityEngine.Graphics.DrawMesh(mesh, transform.position, Quaternion.Euler(0, transform.eulerAngles.y, 0), arcMaterial, 0);
                initialised = true;
            }
        }
    }
}
