/*
 * Shows a projectile entity: on Init it picks a team material from the game mode, and each frame
 * it hides itself once the entity is no longer alive. A caller can schedule removal with
 * DeferredDestruction, and Update destroys the entity through the game once its lifetime reaches
 * that time; InitReset clears the schedule so the view can be reused. Return waits on
 * vfxDestroyableRoot.Destroy() in a coroutine on the shared CoroutineManager before handing the
 * view back to the pool, and Reset or OnDestroy cancel that coroutine.
 */
using System;
using System.Collections;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Pooling;
using UnityEngine;
using Pellabex.Parzival.UnityObject;
using Pellabex.Parzival.Vfx;
using Pellabex.Senso.Model;

namespace Pellabex.Outpost.Game.View
{
    [RequireComponent(typeof(VfxDestroyableRoot))]
    public class ProjectileView : EntityView
    {
        private VfxDestroyableRoot vfxDestroyableRoot;

        private Coroutine waitForDestroyablesRoutine;

        [SerializeField]
        private Material team0Material;

        [SerializeField]
        private Material team1Material;

        [SerializeField]
        protected MeshRenderer renderer;

        /// <summary>
        /// The flag gates the check in Update; long.MaxValue is the idle value, restored after the
        /// destruction fires and by InitReset.
        /// </summary>
        protected bool deferredDestruction;
        protected long deferredDestructionTime = long.MaxValue;

        public override void Init(Entity entity, PoolManager poolManager)
        {
            base.Init(entity, poolManager);

            // Entities that are not projectiles keep whatever material the renderer already has.
            if (entity is Projectile)
            {
                Projectile projectile = (Projectile)entity;
                SetProjectileTeamColor(projectile.Weapon.Mercenary.TeamIndex);
            }
        }

        /// <summary>
        /// GameMode.None leaves the material unchanged; any mode other than the three listed
        /// throws.
        /// </summary>
        private void SetProjectileTeamColor(int teamIndex)
        {
            switch (GameController.Instance.GameMode)
            {
                case GameMode.None:
                    break;
                case GameMode.Supply:
                    SetUpForSupplyMode(teamIndex);
                    break;
                case GameMode.Survival:
                    SetUpForSurvivalMode(teamIndex);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected virtual void SetUpForSurvivalMode(int teamIndex)
        {
            renderer.sharedMaterial = GameController.Instance.IsUserMercenaryTeam(teamIndex)
                    ? team0Material
                    : team1Material;
        }

        /// <summary>
        /// Players and ghosts see their own team in team0Material, whatever its index. Observers
        /// see absolute team indices, so team 0 always gets team0Material. Other user modes leave
        /// the material unchanged.
        /// </summary>
        protected virtual void SetUpForSupplyMode(int teamIndex)
        {
            switch (GameController.Instance.GameUserMode)
            {
                case GameUserMode.Player:
                case GameUserMode.Ghost:
                    renderer.sharedMaterial = GameController.Instance.IsUserMercenaryTeam(teamIndex)
                            ? team0Material
                            : team1Material;
                    break;
                case GameUserMode.Observer:
                    renderer.sharedMaterial = teamIndex == 0 ? team0Material : team1Material;
                    break;
            }
        }

        private void Awake()
        {
            this.vfxDestroyableRoot = this.GetComponent<VfxDestroyableRoot>();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ClearRoutine();
        }

        protected override void InitReset()
        {
            base.InitReset();

            deferredDestruction = false;
            deferredDestructionTime = long.MaxValue;
        }

        public override void Return()
        {
            ClearRoutine();
            this.vfxDestroyableRoot.Destroy();
            waitForDestroyablesRoutine = CoroutineManager.Instance.StartExternalCoroutine(WaitForDestroyables());
        }

        private IEnumerator WaitForDestroyables()
        {
            yield return this.vfxDestroyableRoot.Destroy();

            poolManager.Return(this);
        }

        public override void Reset()
        {
            base.Reset();
            ClearRoutine();
            this.vfxDestroyableRoot?.ResetAll();
        }

        private void ClearRoutine()
        {
            if (waitForDestroyablesRoutine != null)
            {
                // The null-conditional lets clearing proceed when there is no CoroutineManager
                // instance.
                CoroutineManager.Instance?.StopExternalCoroutine(waitForDestroyablesRoutine);
                waitForDestroyablesRoutine = null;
            }
        }


        protected override void Update()
        {
            base.Update();

            if (Entity == null)
            {
                return;
            }

            // The Hidden check keeps Hide from being called again on every frame.
            if (!Entity.Alive && !Hidden)
            {
                this.Hide();
            }

            if (!deferredDestruction)
            {
                return;
            }

            // Example: after DeferredDestruction(30), the entity is destroyed on the first frame
            // its LifeTime is 30 or more. The flag is cleared first, so the destroy call happens
            // once.
            if (Entity.LifeTime >= deferredDestructionTime)
            {
                deferredDestruction = false;
                deferredDestructionTime = long.MaxValue;
                GameController.Instance.Game.Shared_DestroyEntity(Entity.Id);
            }
        }

        public void DeferredDestruction(long deferredDestructionTime)
        {
            this.deferredDestruction = true;
            this.deferredDestructionTime = deferredDestructionTime;
        }
    }
}
