/*
 * Builds a vertical band mesh around a circle to mark a target area, and fades its material alpha
 * in. UpdateTargetArea moves the object and rebuilds the mesh for a new radius. Show and Hide
 * switch the object on or off and restart the fade, and Update then raises the alpha each frame.
 * Reset runs lazily from whichever entry point comes first. It fetches the MeshFilter and
 * MeshRenderer and clears the cached vertex, UV and triangle lists, so nothing else can work
 * before it. Because of ExecuteInEditMode, Update also runs in the editor.
 */
using UnityEngine;
using System.Collections.Generic;
using Pellabex.Outpost.Graphics;

namespace Pellabex.Outpost.Game.View
{
    [ExecuteInEditMode]
    public class ShrinkTargetAreaView : MonoBehaviour
    {
        /// <summary>
        /// Sets how often the texture repeats along the ring: the U coordinate is arc distance
        /// times this value.
        /// </summary>
        [SerializeField] private float uvScale = 0.1f;

        [Header("Target Area")]
        [Range(1f, 100f)]
        [SerializeField] private float radius;
        [SerializeField] private Vector3 position;
        [Range(0.01f, 3f)]
        [SerializeField] private float arcLength;
        /// <summary>
        /// Cross-section swept around the ring. Each point is pushed out by radius along z and then
        /// turned about the y axis, so these two points make a single strip two units tall.
        /// </summary>
        [SerializeField] private Vector3[] targetAreaMeshProfile = new Vector3[]
            {
                new Vector3(0f, 0f, 0f),
                new Vector3(0f, 2, 0f),
            };
        [SerializeField] private float alphaSpeed = 1f;

        private Mesh targetAreaMesh;
        private List<Vector3> targetAreaVertices;
        private List<Vector2> targetAreaUvs;
        private List<int> targetAreaTriangles;
        private bool initialised;
        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;
        private float targetAlpha;
        private float currentAlpha;

        private void Update()
        {
            if (!initialised)
                Reset();

            // Lerp with t = alphaSpeed * deltaTime closes a fixed share of the remaining gap each
            // frame, so the fade slows near the target and stops updating once past 0.99. Writing
            // to sharedMaterial changes every renderer that uses that material.
            if (currentAlpha < 0.99f)
            {
                currentAlpha = Mathf.Lerp(currentAlpha, targetAlpha, alphaSpeed * Time.deltaTime);
                meshRenderer.sharedMaterial.SetFloat(ShaderProperties.Alpha, currentAlpha);
            }
        }

        public void Reset()
        {
            initialised = true;
            meshFilter = GetComponent<MeshFilter>();
            meshRenderer = GetComponent<MeshRenderer>();
            targetAreaMesh = new Mesh();

            // Nulling the lists makes the next rebuild allocate them again at the exact sizes it
            // needs.
            targetAreaVertices = null;
            targetAreaTriangles = null;
            targetAreaUvs = null;
        }

        public void UpdateTargetArea(Vector3 position, float radius)
        {
            // Expects a radius above zero: at zero the circumference is zero and the angle step
            // divides by zero.
            this.radius = radius;
            transform.position = position;

            if (!initialised)
                Reset();

            UpdateTargetAreaMesh();
        }

        private void UpdateTargetAreaMesh()
        {
            Vector3 pivot = Vector3.zero;
            // Segment arc length grows with radius, so large rings get fewer segments. With
            // arcLength 1 and radius 10, this gives 1 * max(1, floor(2.5)) = 2.
            float lengthAdjustment = arcLength * Mathf.Max(1f, Mathf.Floor(radius / 4f));
            float cicumference = 2f * Mathf.PI * radius;
            // Example with radius 10 and segment length 2: the circumference is 62.83 and
            // meshCount is 31.42. That gives 31 full segments plus a partial one of 0.42 of a
            // segment, 32 in all. Each full segment turns 2/10 rad = 11.46 degrees, leaving 360 -
            // 355.23 = 4.77 degrees for the partial one.
            float meshCount = cicumference / lengthAdjustment;
            int fullMeshCount = Mathf.FloorToInt(meshCount);
            float partialMeshCount = meshCount % 1f;
            bool needsPartial = partialMeshCount > 0f;
            int meshCountFinal = fullMeshCount + (needsPartial ? 1 : 0);
            float angle = lengthAdjustment / radius * Mathf.Rad2Deg;
            float partialMeshPlacement = 360f - (angle * fullMeshCount);
            // One ring of profile points sits at each segment boundary, with the last ring closing
            // the circle. Each segment needs six indices (two triangles) per profile step. A
            // two-point profile with 32 segments gives 66 vertices and 192 indices.
            int verticesCount = targetAreaMeshProfile.Length * (meshCountFinal + 1);
            int targetAreaTrianglesCount = (meshCountFinal) * (targetAreaMeshProfile.Length - 1) * 6;

            // Create buffer data lists
            if (targetAreaVertices == null)
            {
                targetAreaVertices = new List<Vector3>(verticesCount);
                targetAreaUvs = new List<Vector2>(verticesCount);
                for (int i = 0; i < verticesCount; i++)
                {
                    targetAreaVertices.Add(new Vector3());
                    targetAreaUvs.Add(new Vector2());
                }

                targetAreaTriangles = new List<int>(targetAreaTrianglesCount);
                for (int i = 0; i < targetAreaTrianglesCount; i++)
                {
                    targetAreaTriangles.Add(0);
                }
            }

            // Size vertex lists
            if (verticesCount < targetAreaVertices.Count)
            {
                int numberToRemove = targetAreaVertices.Count - verticesCount;
                targetAreaVertices.RemoveRange(verticesCount, numberToRemove);
                targetAreaUvs.RemoveRange(verticesCount, numberToRemove);
            }
            else if (verticesCount > targetAreaVertices.Count)
            {
                int numberToAdd = verticesCount - targetAreaVertices.Count;
                for (int i = 0; i < numberToAdd; i++)
                {
                    targetAreaVertices.Add(new Vector3());
                    targetAreaUvs.Add(new Vector2());
                }
            }

            // Size triangles lists
            if (targetAreaTrianglesCount < targetAreaTriangles.Count)
            {
                int numberToRemove = targetAreaTriangles.Count - targetAreaTrianglesCount;
                targetAreaTriangles.RemoveRange(targetAreaTrianglesCount, numberToRemove);
            }
            else if (targetAreaTrianglesCount > targetAreaTriangles.Count)
            {
                int numberToAdd = targetAreaTrianglesCount - targetAreaTriangles.Count;
                for (int i = 0; i < numberToAdd; i++)
                    targetAreaTriangles.Add(0);
            }

            float targetMeshLength = lengthAdjustment;
            float partialMeshLength = partialMeshCount * lengthAdjustment;
            // U coordinates run from minus half the circumference to plus half, e.g. -31.42 to
            // 31.42 for radius 10.
            float targetLength = -cicumference * 0.5f;
            for (int i = 0; i <= meshCountFinal; i++)
            {
                int vertexOffset = i * targetAreaMeshProfile.Length;
                int vertexOffset2 = (i + 1) * targetAreaMeshProfile.Length;
                int triangleOffset = i * (targetAreaMeshProfile.Length - 1) * 6;

                for (int j = 0; j < targetAreaMeshProfile.Length; j++)
                {
                    float angleDegrees, length;
                    // When there is a partial segment, the final ring sits at the last full
                    // segment plus the leftover angle. That lands it on 360 degrees (31 * 11.46 +
                    // 4.77 in the example), so the band closes. Without a partial segment, angle *
                    // i reaches 360 on its own.
                    if (needsPartial && i == meshCountFinal)
                    {
                        angleDegrees = angle * (i - 1) + partialMeshPlacement;
                        length = targetLength + targetMeshLength * (i - 1) + partialMeshLength;
                    }
                    else
                    {
                        angleDegrees = angle * i;
                        length = targetLength + targetMeshLength * i;
                    }

                    Vector3 vector = targetAreaMeshProfile[j] + new Vector3(0, 0, radius);
                    Vector3 angles = new Vector3(0f, angleDegrees, 0f);
                    Vector3 point = RotatePointAroundPivot(vector, pivot, angles);
                    int index = i * targetAreaMeshProfile.Length + j;

                    targetAreaVertices[index] = point;
                    // V runs from 0 at the first profile point to 1 at the last.
                    targetAreaUvs[index] = new Vector2(length * uvScale, j / (float)(targetAreaMeshProfile.Length - 1));

                    // The last ring and the last profile point start no quad. Each quad joins
                    // profile step j to j + 1 between ring i (a) and ring i + 1 (b), as triangles
                    // a, a+1, b+1 and a, b+1, b.
                    if (i < meshCountFinal && j < targetAreaMeshProfile.Length - 1)
                    {
                        int a = vertexOffset + j;
                        int b = vertexOffset2 + j;

                        int triangleIndex = triangleOffset + j * 6;

                        targetAreaTriangles[triangleIndex] = a;
                        targetAreaTriangles[triangleIndex + 1] = a + 1;
                        targetAreaTriangles[triangleIndex + 2] = b + 1;
                        targetAreaTriangles[triangleIndex + 3] = a;
                        targetAreaTriangles[triangleIndex + 4] = b + 1;
                        targetAreaTriangles[triangleIndex + 5] = b;
                    }
                }
            }

            // Clearing first keeps the old indices from referring past a shorter new vertex list
            // while the data is replaced.
            targetAreaMesh.Clear();
            targetAreaMesh.SetVertices(targetAreaVertices);
            targetAreaMesh.SetTriangles(targetAreaTriangles, 0);
            targetAreaMesh.SetUVs(0, targetAreaUvs);

            // The same Mesh object is assigned on every rebuild; Reset creates a new one.
            meshFilter.mesh = targetAreaMesh;
        }

        private static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
        {
            // Here the pivot is always zero, so the point just turns about the local origin.
            return Quaternion.Euler(angles) * (point - pivot) + pivot;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            // Hide needs meshRenderer, which Reset sets, so it initialises first when called
            // before any Show or UpdateTargetArea.
            if (!initialised)
                Reset();
            meshRenderer.sharedMaterial.SetFloat(ShaderProperties.Alpha, 0f);
            currentAlpha = 0;
        }

        public void Show()
        {
            gameObject.SetActive(true);
            if (!initialised)
                Reset();

            // Restarts the fade from 0 toward a target of 1.
            meshRenderer.sharedMaterial.SetFloat(ShaderProperties.Alpha, 0f);
            currentAlpha = 0;
            targetAlpha = 1f;
        }
    }
}
