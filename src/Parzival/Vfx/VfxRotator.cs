/*
 * Spins the transform in local space by direction, in degrees per second, optionally only while it
 * has moved more than stopTolerance since the last frame. Disabling puts back the rotation it had
 * at Start.
 */
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    public class VfxRotator : MonoBehaviour
    {
        [SerializeField]
        private Vector3 direction;

        [SerializeField]
        private bool stopOnNoMovement;

        [SerializeField]
        private float stopTolerance;

        private Quaternion baseRotation;
        /// <summary>
        /// OnEnable and OnDisable can run before Start, so this flag stops OnDisable from writing a
        /// rotation that was never recorded.
        /// </summary>
        private bool hasBaseRotation;
        private Vector3 lastPosition;
        private float stopToleranceSqr;

        private void Start()
        {
            baseRotation = transform.localRotation;
            hasBaseRotation = true;
        }

        private void OnDisable()
        {
            if (hasBaseRotation)
            {
                transform.localRotation = baseRotation;
            }
        }

        private void OnEnable()
        {
            lastPosition = transform.position;
            // Squared once so Update can compare sqrMagnitude without a square root; changes to
            // stopTolerance while enabled are not seen until the next OnEnable.
            stopToleranceSqr = stopTolerance * stopTolerance;
        }

        private void Update()
        {
            Vector3 delta = transform.position - lastPosition;

            if (!stopOnNoMovement || delta.sqrMagnitude > stopToleranceSqr)
            {
                transform.Rotate(direction * UnityEngine.Time.deltaTime, Space.Self);
            }

            lastPosition = transform.position;
        }
    }
}
