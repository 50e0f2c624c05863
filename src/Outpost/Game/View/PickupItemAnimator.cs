/*
 * Spins and bobs a pickup in its parent's space, computed from Time.time each frame so no motion
 * state is kept; enabling it snaps it to the origin with no rotation.
 */
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class PickupItemAnimator : MonoBehaviour 
    {
        [SerializeField]
        private float rotationSpeed = 100f;

        [SerializeField]
        private float bounceSpeed = 3f;

        [SerializeField]
        private float bounceMax = 0.05f;

        [SerializeField]
        private float baseYPosition = 0.7f;

        private void Update()
        {
            this.transform.localRotation = Quaternion.Euler(0, Time.time * this.rotationSpeed % 360f, 0);
            // With the defaults the height is 0.7 ± 0.05, with a period of 2π/3, about 2.1
            // seconds.
            this.transform.localPosition = new Vector3(0, this.baseYPosition + Mathf.Sin(Time.time * this.bounceSpeed) * this.bounceMax, 0);
        }

        private void OnEnable()
        {
            Reset();
        }

        public void Reset()
        {
            this.transform.localRotation = Quaternion.identity;
            this.transform.localPosition = Vector3.zero;
        }
    }
}
