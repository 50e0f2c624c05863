/*
 * Renders a weapon's pooled shield, driving a material property block from the weapon each frame.
 * Emission flashes after ImpactShield and fades, while blend and alpha depth follow the health
 * lost. Init must run before Update, because Update reads weapon and maxHealth; Update also pins
 * the world rotation so the shield does not turn with its parent. DestroyShield returns straight
 * to the pool if the shield was never shown. Otherwise it plays the decay particles and returns
 * after vfxDestroyableRoot.Destroy() completes, in a coroutine that Reset can cancel.
 */
using System.Collections;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UnityObject;
using Pellabex.Parzival.Vfx;
using Pellabex.Senso.Model;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    [RequireComponent(typeof(VfxDestroyableRoot))]
    public class ShieldView : MonoBehaviour, IPoolable
    {
        private const float ImpactDuration = 1f;

        [SerializeField]
        private ParticleSystem decayParticles;

        [SerializeField]
        private MeshRenderer meshRenderer;

        private VfxDestroyableRoot vfxDestroyableRoot;

        private Coroutine waitForDestroyablesRoutine;

        private bool Initialized;
        private float impactTimer;

        private MaterialPropertyBlock propertyBlock;
        private PoolManager pool;
        private Quaternion worldRotation;
        private Weapon weapon;
        private float maxHealth;

        protected virtual void Awake()
        {
            this.vfxDestroyableRoot = this.GetComponent<VfxDestroyableRoot>();
            propertyBlock = new MaterialPropertyBlock();
        }

        private void Update()
        {
            if (impactTimer >= 0f)
            {
                impactTimer -= Time.deltaTime;
                // Emission starts at 2 on impact and falls linearly to 0 over ImpactDuration; 0.25
                // s after an impact it is 0.75 × 2 = 1.5.
                propertyBlock.SetFloat(VfxShaderPropertyIds.Emission, Mathf.Clamp01(impactTimer / ImpactDuration) * 2f);
            }
            else
            {
                propertyBlock.SetFloat(VfxShaderPropertyIds.Emission, 0f);
            }

            // Blend is the fraction of health lost, and alpha depth maps it from -0.24 at full
            // health to 1.24 at none. At 25 of 100 health, blend is 0.75 and alpha depth is 0.87.
            float blend = 1 - weapon.Health / maxHealth;
            propertyBlock.SetFloat(VfxShaderPropertyIds.Blend, blend);
            propertyBlock.SetFloat(VfxShaderPropertyIds.AlphaDepth, -0.24f + blend * 1.48f);
            this.meshRenderer.SetPropertyBlock(propertyBlock);

            transform.rotation = worldRotation;
        }

        public void ReturnToPool()
        {
            pool.Return(this);
        }

        public void ImpactShield()
        {
            impactTimer = ImpactDuration;
        }

        public void UpdateShield(Quaternion rotation)
        {
            this.worldRotation = rotation;
        }

        public void DestroyShield()
        {
            // Skips both the decay particles and the wait on the vfx root.
            if (!gameObject.activeSelf)
            {
                // Case: Shield destroyed before being shown
                ReturnToPool();
            }
            else
            {
                decayParticles.Play();
                waitForDestroyablesRoutine = CoroutineManager.Instance.StartExternalCoroutine(WaitForDestroyables());
            }
        }

        private IEnumerator WaitForDestroyables()
        {
            yield return this.vfxDestroyableRoot.Destroy();

            ReturnToPool();
        }

        private void ClearRoutine()
        {
            if (waitForDestroyablesRoutine != null)
            {
                CoroutineManager.Instance.StopExternalCoroutine(waitForDestroyablesRoutine);
                waitForDestroyablesRoutine = null;
            }
        }

        public void Reset()
        {
            // These values go into the block only; they reach the renderer at the next Update.
            propertyBlock.SetFloat(VfxShaderPropertyIds.Emission, 0f);
            propertyBlock.SetFloat(VfxShaderPropertyIds.AlphaDepth, 0f);
            propertyBlock.SetFloat(VfxShaderPropertyIds.Blend, 0f);
            this.vfxDestroyableRoot?.ResetAll();
            ClearRoutine();
        }

        public void Dispose()
        {
            this.SafeDestroy();
        }

        public void Init(Weapon weapon, PoolManager projectilePool, Quaternion rotation)
        {
            this.weapon = weapon;
            maxHealth = weapon.CmWeapon.Health;
            this.pool = projectilePool;
            // Resets the offset to the parent before fixing the world rotation.
            this.transform.localPosition = Vector3.zero;
            worldRotation = rotation;
            transform.rotation = worldRotation;
        }

        public void Show()
        {
           gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
