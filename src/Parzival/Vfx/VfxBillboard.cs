/*
 * Turns each billboard every frame to share the camera's rotation, so its face stays parallel to
 * the view plane.
 */
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    [ExecuteInEditMode]
    public class VfxBillboard : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance, and each instance's OnEnable resets it to Camera.main,
        /// replacing any camera set through ChangeTargetCamera.
        /// </summary>
        private static Camera targetCamera;

        public static void ChangeTargetCamera(Camera newCamera)
        {
            targetCamera = newCamera;
        }

        private void OnEnable()
        {
            targetCamera = Camera.main;

            LookAtCamera();
        }

        private void Update()
        {
            LookAtCamera();
        }

        private void LookAtCamera()
        {
            Quaternion newRotation = targetCamera.transform.rotation;

            // Look at the camera P=O+Q*V
            transform.LookAt(transform.position + newRotation * new Vector3(0, 0, 1), newRotation * new Vector3(0, 1, 0));
        }
    }
}
