/*
 * Renders a mercenary, a reward prefab or a particle effect with its own off-screen camera into a
 * render texture that a UI RawImage shows. Each static Create method loads the shared prefab once,
 * instantiates a renderer and calls the matching InitWith method. That method places the content
 * under targetContainer and ends in Init, which builds the texture and sets the camera and
 * container transforms. Init spreads instances along X high above the scene. The Trigger methods
 * start menu animations on the mercenary's main animator and, when one is present, on a secondary
 * animator that briefly takes over the first weapon.
 */
using System.Collections.Generic;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Graphics;
using Pellabex.Senso.Model.Config;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Animation;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.UnityObject;

namespace Pellabex.Parzival.Graphics
{
    public class RenderTextureRenderer : MonoBehaviour
    {
        /// <summary>
        /// Loaded by the first Create call of any kind and reused by every later one.
        /// </summary>
        private static GameObject renderTextureRendererPrefabGameObject = null;

        [SerializeField]
        private Camera camera;
        [SerializeField]
        private CameraEventDispatcher cameraEventDispatcher;
        [SerializeField]
        private Transform targetContainer;

        
        /// <summary>
        /// Shared placement counter: it runs 1 to 20 and then wraps to 0, so instances sit at X = 0
        /// to 200 in steps of 10, and later ones reuse earlier slots.
        /// </summary>
        private  static int InstanceCount;

        private RenderTexture renderTexture;
        private RawImage targetRawImage;
        private GameObject mercenaryGameObject;
        private GameObject rewardGameObject;
        private Animator secondaryAnimator;

        /// <summary>
        /// Filled by CreateWeapons in InitWithCMClass; the animation code uses only its first
        /// entry.
        /// </summary>
        private List<GameObject> weapons;
        /// <summary>
        /// Remembers where the first weapon lived while the secondary animator holds it, so
        /// OnAnimationComplete can put it back.
        /// </summary>
        private Transform weaponMainParent;

        /// <summary>
        /// May be called again on the same instance, in which case the old texture is replaced. The
        /// texture has a 16-bit depth buffer, and its MSAA follows the quality settings.
        /// </summary>
        public void Init(int textureWidth, int textureHeight, RawImage targetImage, bool cameraOrthographic, float cameraSize,
            float fov, Vector3 targetPosition, Vector3 targetEulerAngles, Vector3 targetScale)
        {
            // Need to make sure create antialias render texture to avoid aliasing
            RenderTextureDescriptor renderTextureDescriptor = new RenderTextureDescriptor(textureWidth, textureHeight, RenderTextureFormat.ARGB32, 16);
            // QualitySettings.antiAliasing is 0 when antialiasing is off, and the sample count
            // must be at least 1.
            renderTextureDescriptor.msaaSamples = Mathf.Max(1, QualitySettings.antiAliasing);
            renderTextureDescriptor.autoGenerateMips = false;
            renderTextureDescriptor.useMipMap = false;
            // The camera is detached from the old texture before that texture is released and
            // destroyed, so it never renders into a freed target.
            if (renderTexture != null)
            {
                camera.targetTexture = null;
                renderTexture.Release();
                Destroy(renderTexture);
            }
            renderTexture = new RenderTexture(renderTextureDescriptor);
            renderTexture.antiAliasing = Mathf.Max(1, QualitySettings.antiAliasing);

            targetRawImage = targetImage;
            targetRawImage.texture = renderTexture;

            InstanceCount += 1;
            if(InstanceCount > 20) InstanceCount = 0;
            // Move renderer to make them not show up in the other scenes
            transform.position = new Vector3(InstanceCount*10, 1000, 0);

            camera.targetTexture = renderTexture;
            camera.fieldOfView = fov;
            camera.orthographic = cameraOrthographic;
            // Perspective callers pass 0 here, and that value only matters when orthographic is
            // set.
            camera.orthographicSize = cameraSize;
            targetContainer.localPosition = targetPosition;
            targetContainer.localEulerAngles = targetEulerAngles;
            targetContainer.localScale = targetScale;
            // The camera stays at its parent's origin, and framing comes from the targetContainer
            // position, rotation and scale instead.
            camera.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Destroys any earlier mercenary and secondary animator first, so calling it again swaps
        /// the displayed class.
        /// </summary>
        public void InitWithCMClass(CMClass cMClass, RawImage targetImage, int width, int height)
        {
            if (mercenaryGameObject != null)
            {
                Destroy(mercenaryGameObject);
            }

            if (secondaryAnimator != null)
            {
                Destroy(secondaryAnimator.gameObject);
            }
            GameObject go = MercenaryView.CreateAssetRaw(cMClass.PrefabId, targetContainer, true);
            secondaryAnimator = MercenaryView.CreateSecondaryAnimator(cMClass.PrefabId, targetContainer);
            mercenaryGameObject = go;
            mercenaryGameObject.AddComponent<MercenaryAnimationMockEventHandler>();
            go.transform.localScale = Vector3.one;
            go.transform.localRotation = Quaternion.identity;
            weapons = MercenaryView.CreateWeapons(cMClass.Weapon, go, cMClass.Handedness);

            go.SetLayerRecursive(12);

            Renderer[] renderers = go.GetComponentsInChildren<Renderer>();

            foreach (Renderer rend in renderers)
            {
                // Reading Renderer.material gives each renderer its own material instance, so the
                // shader changes below do not alter shared assets.
                Material m = rend.material;
                
                m.shader = Shader.Find ("Outpost/Character/Mercenary Meta");
                m.EnableKeyword(ShaderKeywords.PixelLight);
                m.SetFloat(ShaderProperties.UseSpecMap, 1f);
                m.SetFloat(ShaderProperties.UsePixelLight, 1f);
                m.EnableKeyword(ShaderKeywords.SpecGlossMapOn);
                m.SetFloat(ShaderProperties.OutlineThickness, 0);
            }

            float cameraSize = cMClass.UICameraSize;
            // UICameraSize is used as a uniform container scale, not a camera size. The view is a
            // narrow 15.2-degree perspective, with the model turned 150 degrees about Y.
            Init(width, height, targetImage, false, 0, 15.2f, new Vector3(0, 0, 0), new Vector3(0, 150, 0), new Vector3(cameraSize, cameraSize, cameraSize));
        }

        public void InitWithUserReward(Reward reward, RawImage targetImage, int width, int height)
        {
            GameObject prefab = AssetManager.GetObject<GameObject>(reward.CMReward.PrefabId);

            // The reward is kept so TriggerRewardTapAnimation can reach its Animator.
            rewardGameObject =
                UnityObjectUtils.InstantiateGameObject(prefab , prefab.name, targetContainer, false);
            
            // Rewards use an orthographic camera of size 1.1, with the prefab pushed 1.75 units
            // back along Z and turned 20 degrees.
            Init(width, height, targetImage, true, 1.1f, 35, new Vector3(0 , 0, -1.75f), new Vector3(0, 20, 0), new Vector3(1, 1, 1));
        }

        public void InitWithParticleSystem(GameObject particles, RawImage targetImage)
        {
            UnityObjectUtils.InstantiateGameObject(particles, particles.name, targetContainer, false);
            // The texture matches the screen resolution. The effect instance is not stored, so it
            // exists only as a child of targetContainer.
            Init(Screen.width, Screen.height, targetImage, false, 0, 15.2f, new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(1, 1, 1));
        }

        private void OnDestroy()
        {
            // Frees the texture's GPU memory when the renderer object goes away.
            renderTexture.Release();
        }

        public static RenderTextureRenderer CreateMercenaryRenderer(CMClass cMClass, RawImage targetImage, int width, int height)
        {
            if (renderTextureRendererPrefabGameObject == null)
            {
                renderTextureRendererPrefabGameObject = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/Graphics/RenderTextureRenderer", false);
            }

            // A null parent places the renderer at the scene root, so it does not follow any UI
            // hierarchy.
            RenderTextureRenderer renderTextureRenderer = UnityObjectUtils.InstantiateGameObjectWithComponent<RenderTextureRenderer>(
                                                                                                            renderTextureRendererPrefabGameObject, 
                                                                                                            "RenderTextureRenderer", 
                                                                                                            null, 
                                                                                                            false);
            renderTextureRenderer.InitWithCMClass(cMClass, targetImage, width, height);

            return renderTextureRenderer;
        }

        public static RenderTextureRenderer CreateRewardRenderer(Reward reward, RawImage targetImage, int width, int height)
        {
            if (renderTextureRendererPrefabGameObject == null)
            {
                renderTextureRendererPrefabGameObject = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/Graphics/RenderTextureRenderer", false);
            }

            RenderTextureRenderer renderTextureRenderer = UnityObjectUtils.InstantiateGameObjectWithComponent<RenderTextureRenderer>(
                renderTextureRendererPrefabGameObject,
                "RenderTextureRenderer",
                null,
                false);
            renderTextureRenderer.InitWithUserReward(reward, targetImage, width, height);

            return renderTextureRenderer;
        }
        
        public static RenderTextureRenderer CreateParticleRenderer(GameObject particles, RawImage targetImage)
        {
            if (renderTextureRendererPrefabGameObject == null)
            {
                renderTextureRendererPrefabGameObject = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/Graphics/RenderTextureRenderer", false);
            }

            RenderTextureRenderer renderTextureRenderer = UnityObjectUtils.InstantiateGameObjectWithComponent<RenderTextureRenderer>(
                renderTextureRendererPrefabGameObject,
                "RenderTextureRenderer",
                null,
                false);
            renderTextureRenderer.InitWithParticleSystem(particles, targetImage);

            return renderTextureRenderer;
        }

        public void TriggerRewardTapAnimation()
        {
            // The reward prefab's root must carry an Animator, and the trigger is looked up by the
            // name "Tap".
            if(rewardGameObject != null)
            {
                rewardGameObject.GetComponent<Animator>().SetTrigger("Tap");
            }
        }

        public void TriggerMercenaryTapAnimation()
        {
	        TriggerMercenaryAnimation(AnimatorParameters.MenuTap, "menu_tap");
        }
        
        /// <summary>
        /// Upgrade and game victory fire the same parameter and clip name.
        /// </summary>
        public void TriggerMercenaryUpgradeAnimation()
        {
	        TriggerMercenaryAnimation(AnimatorParameters.Victory, "victory");
        }

        public void TriggerGameResultVictoryAnimation()
        {
	        TriggerMercenaryAnimation(AnimatorParameters.Victory, "victory");
        }

        public void TriggerGameResultDefeatAnimation()
        {
	        TriggerMercenaryAnimation(AnimatorParameters.Defeat, "defeat");
        }

        /// <summary>
        /// Triggers the same parameter on the main animator and, when its clip name is overridden,
        /// on the secondary animator.
        /// </summary>
        private void TriggerMercenaryAnimation(int animatorParameterId, string secondaryAnimationClipName)
        {
	        // Main animator animation
	        if (mercenaryGameObject != null)
		        
	        {
		        Animator mercenaryAnimator = mercenaryGameObject.GetComponent<Animator>();
		        AnimatorStateInfo stateInfo = mercenaryAnimator.GetCurrentAnimatorStateInfo(0);

		        // Only an idle mercenary reacts on layer 0, and returning here also skips the
		        // secondary animator, so both animations start together or not at all.
		        if (!stateInfo.IsName("idle"))
		        {
			        return;
		        }

		        mercenaryAnimator.SetTrigger(animatorParameterId);
	        }

	        // Secondary animator animation
	        if (secondaryAnimator != null && secondaryAnimator.IsOverriden(secondaryAnimationClipName))
	        {
		        // Assumes CreateWeapons returned at least one weapon.
		        GameObject weapon = weapons[0];

		        // weaponMainParent is saved only on the first move, so a repeat trigger while the
		        // weapon is borrowed does not overwrite it with the secondary animator.
		        if (weapon.transform.parent != secondaryAnimator.transform)
		        {
			        weaponMainParent = weapon.transform.parent;
			        weapon.transform.SetParent(secondaryAnimator.transform, false);

			        // The handler is added when the weapon moves over and removed when the clip
			        // completes, so it runs once however often the clip is triggered meanwhile.
			        secondaryAnimator.GetComponent<SecondaryAnimatorListener>().AnimationComplete += OnAnimationComplete;
		        }

		        secondaryAnimator.SetTrigger(animatorParameterId);
	        }
        }

        private void OnAnimationComplete()
        {
	        // Reset weapon to original position
	        secondaryAnimator.GetComponent<SecondaryAnimatorListener>().AnimationComplete -= OnAnimationComplete;

	        GameObject weapon = weapons[0];
	        // Reparents with worldPositionStays false and then zeroes the local pose, so the
	        // weapon ends up at its parent's origin rather than at any earlier offset.
	        weapon.transform.SetParent(weaponMainParent, false);
	        weapon.transform.localPosition = Vector3.zero;
	        weapon.transform.localRotation = Quaternion.identity;
        }
    }
}
