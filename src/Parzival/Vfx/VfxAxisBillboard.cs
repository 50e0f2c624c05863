/*
 * Every frame, and in edit mode too, rotates the object around z toward the main camera. It first
 * resets to the base rotation, so turns never build up.
 */
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    [ExecuteInEditMode]
    public class VfxAxisBillboard : MonoBehaviour
    {
        [SerializeField] private Vector3 baseRotation = Vector3.zero;
        
        private Camera mainCamera;
        private Quaternion baseLocalRotation;
        
        private void Awake()
        {
            mainCamera = Camera.main;
            baseLocalRotation = Quaternion.Euler(baseRotation);
        }
        
        private void OnEnable()
        {
            Billboard();
        }

        private void Update()
        {
            Billboard();
        }

        private void Billboard()
        {
            transform.localRotation = baseLocalRotation;

            var camPos = mainCamera.transform.position;
            var myPos = transform.position;
            var delta = camPos - myPos;
            var angle = Mathf.Atan2(delta.z, delta.y);
            var dot = Vector3.Dot(transform.forward, mainCamera.transform.right);
            var angles = transform.eulerAngles;
            
            // The camera's y–z angle is scaled by the dot product of the object's forward and the
            // camera's right, so the turn shrinks to zero when they are perpendicular.
            angles.z = dot * angle * Mathf.Rad2Deg;
            transform.eulerAngles = angles;
        }
    }
}
