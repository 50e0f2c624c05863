/*
 * Keeps an object filling the camera's view. Each LateUpdate it picks a distance, scales the
 * transform to the size of the view frustum at that depth, turns it to face the same way as the
 * camera, and moves it onto the ray through the view's centre. ExecuteInEditMode makes this run in
 * the editor as well.
 */
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    [ExecuteInEditMode]
    public class VfxBackDrop : MonoBehaviour
    {
        [SerializeField]
        private Camera targetCamera;

        [SerializeField]
        private float distance;

        [SerializeField]
        private Distance setDistance;

        [SerializeField]
        private bool scaleToAspect;

        private void Start()
        {
            if (targetCamera == null)
            {
                targetCamera = Camera.main;
            }
        }

        private void LateUpdate()
        {
            float actualDistance = distance;

            // Far sits 1/150 inside the far plane and Near 1/150 beyond the near plane, so a far
            // plane of 1000 gives 993.33; any other value keeps the serialized distance.
            if (setDistance == Distance.Far)
            {
                actualDistance = targetCamera.farClipPlane - targetCamera.farClipPlane / 150;
            }
            else if (setDistance == Distance.Near)
            {
                actualDistance = targetCamera.nearClipPlane + targetCamera.nearClipPlane / 150;
            }

            // Frustum height at that depth: a 60° field of view at distance 10 gives 2·10·tan(30°)
            // ≈ 11.55, and an aspect of 16:9 makes the width about 20.5.
            float height = 2.0f * actualDistance * Mathf.Tan(targetCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float width = height * targetCamera.aspect;

            // Without scaleToAspect, Y uses the width too, so the result is a square.
            transform.localScale = new Vector3(width, scaleToAspect ? height : width, 1.0f);

            transform.LookAt(transform.position + targetCamera.transform.rotation * Vector3.forward, targetCamera.transform.rotation * Vector3.up);

            // The ray for the viewport centre starts on the near plane, so the near distance is
            // subtracted to end up actualDistance from the camera.
            float newDistance = actualDistance - targetCamera.nearClipPlane;
            Ray fp = targetCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 1.0f));
            Vector3 v = fp.direction;
            v.Scale(new Vector3(newDistance, newDistance, newDistance));
            Vector3 np = fp.origin + v;
            transform.position = np;
        }
    }
}
