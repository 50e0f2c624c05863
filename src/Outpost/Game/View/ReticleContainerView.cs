/*
 * Points the reticle by overwriting only the world yaw with the stored fire angle in degrees,
 * keeping pitch and roll. Enable and Disable change the GameObject's active state only when it
 * differs.
 */
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class ReticleContainerView : MonoBehaviour
    {
        private float fireAngle;

        /// <summary>
        /// Applies the angle at once; UpdateAngle can reapply it after something else rotates the
        /// transform.
        /// </summary>
        public void SetAngle(float angle)
        {
            this.fireAngle = angle;
            this.UpdateAngle();
        }

        public void Enable()
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }

        public void Disable()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        public void UpdateAngle()
        {
            var angles = transform.eulerAngles;
            angles.y = this.fireAngle;
            transform.eulerAngles = angles;
        }
    }
}
