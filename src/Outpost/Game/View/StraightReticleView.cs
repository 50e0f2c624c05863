/*
 * Draws a flat rectangular reticle strip from an offset point along the object's forward
 * direction, cut short where a raycast hits. Reset builds the four-vertex quad and must run before
 * Update. Update rewrites the strip's length each frame and draws the mesh directly with
 * Graphics.DrawMesh rather than through a renderer.
 */
using UnityEngine;

using Pellabex.Senso.Model;
using Pellabex.Outpost.Graphics;

namespace Pellabex.Outpost.Game.View
{
    public class StraightReticleView : MonoBehaviour, IReticleView
    {
        [SerializeField] private float range;
        [SerializeField] private float width;
        [SerializeField] private Material arcMaterial;

        private Mesh mesh;
        private Vector3[] vertices;
        private float halfWidth;
        private Vector3 offset;
        private bool initialised;

        /// <summary>
        /// height needs at least three entries, read as the x, y and z of the strip's start offset.
        /// </summary>
        public void SetParams(float range, float[] height)
        {
            this.range = range;
            offset = new Vector3(height[0], height[1], height[2]);
        }

        void Update()
        {
            Vector3 direction = transform.forward;
            // The offset is turned -90 degrees about y and then used for both the ray origin and
            // the vertices.
            Vector3 localOffset = Quaternion.Euler(0, -90, 0) * offset;
            Vector3 position = transform.TransformPoint(localOffset);
            Ray ray = new Ray(position, direction);
            Senso.Physics.CollisionPoint collision;

            if (ReticleUtils.Raycast(ray, out collision, range))
            {
                // Only the hit tile's x and z are used, at the ray origin's height, so length is
                // the horizontal distance to the hit.
                Vector3 hitPoint = new Vector3(collision.TileX, position.y, collision.TileZ);
                float length = Vector3.Distance(hitPoint, position);
                // Vertices 0 and 2 form the near edge and vertices 1 and 3 the far edge, at length
                // along local z.
                vertices[0] = new Vector3(-halfWidth, 0, 0) + localOffset;
                vertices[1] = new Vector3(-halfWidth, 0, length) + localOffset;
                vertices[2] = new Vector3(halfWidth, 0, 0) + localOffset;
                vertices[3] = new Vector3(halfWidth, 0, length) + localOffset;
            }
            else
            {
                vertices[0] = new Vector3(-halfWidth, 0, 0) + localOffset;
                vertices[1] = new Vector3(-halfWidth, 0, range) + localOffset;
                vertices[2] = new Vector3(halfWidth, 0, 0) + localOffset;
                vertices[3] = new Vector3(halfWidth, 0, range) + localOffset;
            }

            mesh.vertices = vertices;

            // Drawn for this frame only, with yaw-only rotation, so the strip stays flat whatever
            // the object's pitch and roll.
            UnityEngine.Graphics.DrawMesh(mesh, transform.position, Quaternion.Euler(0f, transform.eulerAngles.y, 0f), arcMaterial, 0);
        }

        public void Disable()
        {
            // Repeat calls do nothing; Enable has the same guard.
            if (!enabled)
                return;

            enabled = false;
            gameObject.SetActive(false);
        }

        public void Enable()
        {
            if (enabled)
                return;
            enabled = true;
            gameObject.SetActive(true);
        }

        public void Reset()
        {
            mesh = new Mesh();

            vertices = new Vector3[4];
            Vector2[] uvs = new Vector2[4];
            int[] triangles = new int[6];

            halfWidth = -width / 2;

            // Vertices
            vertices[0] = new Vector3(-halfWidth, 0, 0) + offset;
            vertices[1] = new Vector3(-halfWidth, 0, range) + offset;
            vertices[2] = new Vector3(halfWidth, 0, 0) + offset;
            vertices[3] = new Vector3(halfWidth, 0, range) + offset;

            // Triangles
            triangles[0] = 2;
            triangles[1] = 1;
            triangles[2] = 0;

            triangles[3] = 2;
            triangles[4] = 3;
            triangles[5] = 1;

            // Uvs
            uvs[0] = new Vector2(0f, 0f);
            uvs[1] = new Vector2(0f, 1f);
            uvs[2] = new Vector2(1f, 0f);
            uvs[3] = new Vector2(1f, 1f);

            //assign
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.uv = uvs;

            if (!initialised)
            {
                // Only on the first Reset, the mesh is drawn once at x = 1000 with the object's
                // full rotation.
                UnityEngine.Graphics.DrawMesh(mesh, new Vector3(1000f, 0, 0), transform.rotation, arcMaterial, 0);
                initialised = true;
            }
        }
    }
}
