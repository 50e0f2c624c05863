/*
 * Draws a laser bolt each frame as two quads through Graphics.DrawMesh, with no renderer
 * component: a short head quad at the transform and a tail quad stretched back to the position
 * recorded on its first Update. Before drawing, Billboard rolls the transform about its forward
 * axis toward the main camera. InternalStop starts a FadeOut coroutine through CoroutineManager
 * that only advances fadeOutTime; Update reads that value to shrink and fade both quads, and
 * InternalReset restores the starting state for reuse.
 */
using UnityEngine;
using System.Collections;
using Coroutines = Pellabex.Parzival.Coroutines.CoroutineManager;

namespace Pellabex.Parzival.Vfx
{
    public class VfxLaserTrail : VfxDestroyable
    {
        [SerializeField]
        private float fadeOutDuration = 0.2f;

        [SerializeField]
        private Material headMaterial;

        [SerializeField]
        private Material tailMaterial;

        private Camera mainCamera;
        private Coroutine fadeRoutine;

        private float fadeOutTime;
        private Vector3[] tailVertices;
        private int[] tailTriangles;
        private Vector2[] tailUvs;
        private Vector3[] headVertices;
        private int[] headTriangles;
        private Vector2[] headUvs;
        private Mesh tailMesh;
        private Mesh headMesh;
        private Vector3 startPosition;
        private bool fadeOut;
        private Material headMaterialInstance;
        private Material tailMaterialInstance;
        private bool initialised;
        /// <summary>
        /// A 90° turn about Y, reapplied before each Billboard computation so the roll is always
        /// worked out from the same base.
        /// </summary>
        private readonly Quaternion baseLocalRotation = Quaternion.Euler(0, 90, 0);

        private void Awake()
        {
            mainCamera = Camera.main;
            // Per-instance material copies, so fading and SetLut touch only this bolt.
            headMaterialInstance = new Material(headMaterial);
            tailMaterialInstance = new Material(tailMaterial);
            tailMesh = new Mesh();

            tailVertices = new Vector3[4];
            tailTriangles = new int[6];
            tailUvs = new Vector2[4];

            // The tail quad lies in the local XZ plane, 1 wide and 4 long, running from z=0 back
            // to z=-4.
            tailVertices[0] = new Vector3(-0.5f, 0, -4);
            tailVertices[1] = new Vector3(-0.5f, 0, 0);
            tailVertices[2] = new Vector3(0.5f, 0, 0);
            tailVertices[3] = new Vector3(0.5f, 0, -4);

            tailUvs[0] = new Vector2(0, 0);
            tailUvs[1] = new Vector2(1, 0);
            tailUvs[2] = new Vector2(1, 1);
            tailUvs[3] = new Vector2(0, 1);

            tailTriangles[0] = 0;
            tailTriangles[1] = 1;
            tailTriangles[2] = 2;
            tailTriangles[3] = 2;
            tailTriangles[4] = 3;
            tailTriangles[5] = 0;

            tailMesh.vertices = tailVertices;
            tailMesh.uv = tailUvs;
            tailMesh.triangles = tailTriangles;

            headMesh = new Mesh();

            headVertices = new Vector3[4];
            headTriangles = new int[6];
            headUvs = new Vector2[4];

            // The head quad runs forward from z=0 to z=0.5, so it sits just ahead of the tail's
            // front end.
            headVertices[0] = new Vector3(-0.5f, 0, 0);
            headVertices[1] = new Vector3(-0.5f, 0, 0.5f);
            headVertices[2] = new Vector3(0.5f, 0, 0.5f);
            headVertices[3] = new Vector3(0.5f, 0, 0);

            headUvs[0] = new Vector2(0, 0);
            headUvs[1] = new Vector2(1, 0);
            headUvs[2] = new Vector2(1, 1);
            headUvs[3] = new Vector2(0, 1);

            headTriangles[0] = 0;
            headTriangles[1] = 1;
            headTriangles[2] = 2;
            headTriangles[3] = 2;
            headTriangles[4] = 3;
            headTriangles[5] = 0;

            headMesh.vertices = headVertices;
            headMesh.uv = headUvs;
            headMesh.triangles = headTriangles;
        }

        private void OnDestroy()
        {
            // The fade coroutine is started through CoroutineManager rather than on this
            // component, so it is stopped here explicitly.
            StopFadeRoutine();
        }

        private void OnEnable()
        {
            fadeOutTime = 0;
            transform.localRotation = baseLocalRotation;
            initialised = false;

            Billboard();
        }
        private void Update()
        {
            Billboard();

            if (!initialised)
            {
                startPosition = transform.position;
                initialised = true;
            }

            float distance = Vector3.Distance(transform.position, startPosition);

            var headScale = new Vector3(0.5f, 1.0f, 1.0f);
            var tailScale = new Vector3(0.5f, 1.0f, 1.0f);

            // During a fade the ratio falls from 1 to 0. With fadeOutDuration 0.2 and 0.05 s gone
            // it is 0.75, so the head scale is (0.375, 0.75, 0.75), the tail width is 0.375 and
            // AlphaDepth is 0.325.
            if (fadeOut)
            {
                float ratio = Mathf.Clamp01(1.0f - (fadeOutTime / fadeOutDuration));
                headScale *= ratio;
                tailScale.x = ratio * 0.5f;

                headMaterialInstance.SetFloat(VfxShaderPropertyIds.AlphaDepth, (1-ratio) * 1.3f);
                tailMaterialInstance.SetFloat(VfxShaderPropertyIds.AlphaDepth, (1-ratio) * 1.3f);
            }

            // Set after the fade scaling, so the tail's length follows the travelled distance and
            // is not shrunk by the fade: travelling 10 units gives 2.5, for a drawn length of 10.
            tailScale.z = distance / 4.0f;

            Matrix4x4 headMatrix = Matrix4x4.TRS(transform.position, transform.rotation, headScale);
            Matrix4x4 tailMatrix = Matrix4x4.TRS(transform.position, transform.rotation, tailScale);

            // DrawMesh draws for the current frame only, so both quads must be submitted on every
            // Update.
            UnityEngine.Graphics.DrawMesh(headMesh, headMatrix, headMaterialInstance, 0);
            UnityEngine.Graphics.DrawMesh(tailMesh, tailMatrix, tailMaterialInstance, 0);
        }

        private void StopFadeRoutine()
        {
            if (fadeRoutine != null)
            {
                Coroutines.CoroutineManager.Instance?.StopExternalCoroutine(fadeRoutine);
            }

            fadeRoutine = null;
        }

        private IEnumerator FadeOut()
        {
            // Only flips the flag and advances the clock; Update turns fadeOutTime into scale and
            // alpha.
            fadeOut = true;

            while (fadeOutTime < fadeOutDuration)
            {
                fadeOutTime += UnityEngine.Time.deltaTime;

                yield return null;
            }

            Destroyed = true;
        }

        private void Billboard()
        {
            // Starts from the base rotation each time so the roll does not accumulate across
            // frames.
            transform.localRotation = baseLocalRotation;

            Vector3 camPos = mainCamera.transform.position;
            Vector3 trailPos = transform.position;

            Vector3 direction = camPos - trailPos;
            // Angle of the direction to the camera in the world Y-Z plane, measured from the Y
            // axis toward Z, in radians.
            float directionRad = Mathf.Atan2(direction.z, direction.y);

            // Between -1 and 1, and it scales the roll: the roll is largest when the trail's
            // forward matches the camera's right and zero when the two are perpendicular.
            float forwardDot = Vector3.Dot(transform.forward, mainCamera.transform.right);
            Vector3 euler = transform.eulerAngles;
            euler.z = forwardDot * directionRad * Mathf.Rad2Deg;

            transform.eulerAngles = euler;
        }

        protected override void InternalStop()
        {
            StopFadeRoutine();

            fadeRoutine = Coroutines.CoroutineManager.Instance.StartExternalCoroutine(FadeOut());
        }

        protected override void InternalReset()
        {
            fadeOut = false;
            headMaterialInstance.SetFloat(VfxShaderPropertyIds.AlphaDepth, -0.5f);
            tailMaterialInstance.SetFloat(VfxShaderPropertyIds.AlphaDepth, -0.5f);
            fadeOutTime = 0;
            // Restarts the tail from the current position; because initialised is cleared, Update
            // records the position again on its next frame.
            startPosition = transform.position;
            initialised = false;

            StopFadeRoutine();
        }

        public void SetLut(Texture lut)
        {
            headMaterialInstance.SetTexture(VfxShaderPropertyIds.AlphaLutTex, lut);
            tailMaterialInstance.SetTexture(VfxShaderPropertyIds.AlphaLutTex, lut);
        }
    }
}
