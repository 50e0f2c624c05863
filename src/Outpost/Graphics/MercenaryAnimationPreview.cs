/*
 * Previews a humanoid model's shooting pose. An on-screen button fires the shoot_1 trigger, and a
 * slider picks an aim angle from -180 to 180. LateUpdate runs after the Animator has posed the
 * bones, so it can override the spine's pose. While shoot is set it also turns the body for wide
 * aims, logs the muzzle_locator position and pauses the editor each frame. Only OnShootComplete
 * clears shoot.
 */
using Pellabex.Parzival.UnityObject;
using UnityEngine;

namespace Pellabex.Outpost.Graphics
{
    public class MercenaryAnimationPreview : MonoBehaviour
    {
        private Quaternion baseLocalRotation;
        private Transform spine;
        private float shootAngle;
        private bool shoot;
        private Animator animator;

        private void OnGUI()
        {
            using (var windowGroup = new GUILayout.VerticalScope(new GUIStyle {padding = new RectOffset(20, 20, 20, 20)},GUILayout.Width(500)))
            {
                if (GUILayout.Button("Shoot"))
                {
                    animator.SetTrigger("shoot_1");
                    shoot = true;
                }
                GUILayout.Label($"Shoot Angle {shootAngle}");
                shootAngle = GUILayout.HorizontalSlider(shootAngle, -180f, 180f);
            }
        }

        private void Start()
        {
            animator = GetComponent<Animator>();
            // The body yaw is reset to this fixed 90° at the start of every LateUpdate, so any
            // turn applies for one frame only.
            baseLocalRotation = Quaternion.Euler(0, 90, 0);
            spine = animator.GetBoneTransform(HumanBodyBones.Spine);
        }

        private void OnShootStart()
        {
        }
        
        private void OnShootComplete()
        {
            shoot = false;
        }

        private void LateUpdate()
        {
            transform.localRotation = baseLocalRotation;

            if (shoot)
            {
                // The angle is the world yaw just after that reset, minus the slider value. For
                // example, with an unrotated parent the yaw is 90, so a slider of -45 gives 135.
                // That is above 90, so the body yaw becomes 135.
                var angle = transform.eulerAngles.y - shootAngle;

                // Teeter body away from fire
                if (angle > 90f)
                {
                    var targetRotation = new Vector3(0, angle, 0);
                    transform.localRotation = Quaternion.Euler(targetRotation);
                }
            
                // Teeter body away from fire
                if (angle < -90f)
                {
                    var targetRotation = new Vector3(0, angle, 0);
                    transform.localRotation = Quaternion.Euler(targetRotation);
                }

                // The spine's world yaw is the slider value plus 90, whatever pose the animation
                // gave it.
                spine.rotation = Quaternion.Euler(0, shootAngle + 90, 0);
                
                var turret = transform.FindRecursive("muzzle_locator");
                if (turret != null)
                    Debug.LogFormat("<color=cyan>x: {0}, y: {1}, z: {2}</color>", turret.position.x, turret.position.y, turret.position.z);
                // Debug.Break pauses the editor on every frame in which shoot is set.
                Debug.Break();
            }
            else
            {
                // Rotate spine bone back to the initial rotation
                spine.rotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);
            }
        }
    }
}
