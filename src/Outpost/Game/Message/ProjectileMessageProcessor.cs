/*
 * Static handlers apply projectile messages: spawn, removal, movement updates, impacts and target
 * assignment. A spawned projectile is tied to its owner's normal or special weapon, reads the
 * shared entity block through gameController.ProcessEntityInfo, and is spawned with its collider
 * size from config. Removal goes through the projectile's view when one exists, so destruction can
 * be deferred by the time delta in the message, and otherwise destroys the entity at once. Impact
 * visuals are shown only near the camera, and a hit on a shield weapon is shown on the owning
 * mercenary. Fields are always read before lookups, keeping the stream aligned.
 */
using System.IO;
using Pellabex.Outpost.Game.View;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Outpost.Game.View.UI;
using View = Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Model.Config;
using Senso = Pellabex.Senso.Model;
using Pellabex.Senso.Utils;
using Pellabex.Outpost.Game.Camera;
using UnityEngine;

namespace Pellabex.Outpost.Game.Message
{
    public class ProjectileMessageProcessor
    {
        #region Public Methods

        public ProjectileMessageProcessor() { }

        #endregion Public Methods

        #region Public Handle Methods

        /// <summary>
        /// Reads projectile id, owner id, projectile type, the special flag and an initial energy
        /// percent, then builds and spawns the projectile.
        /// </summary>
        public static void ProcessProjectileInMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int id = binaryReader.ReadInt32();
            int mercenaryId = binaryReader.ReadInt32();
            string vehicleType = binaryReader.ReadString();
            bool isSpecial = binaryReader.ReadBoolean();
            float initialEnergyPercent = binaryReader.ReadSingle();

            Mercenary mercenary = game.GetMercenary(mercenaryId);
            CMProjectile configProjectile = ConfigManager.ConfigModel.GetProjectileById(vehicleType);
            // The special flag chooses which of the owner's two weapons the projectile belongs to.
            Projectile projectile = new Projectile(game, id, configProjectile, isSpecial ? mercenary.SpecialWeapon : mercenary.Weapon);
            // Same (false, true) flag pair as the mercenary spawn; the entity block must be read
            // before spawning.
            gameController.ProcessEntityInfo(binaryReader, projectile, false, true);

            // true is passed in the position that the mercenary spawn fills with its
            // isRollbackDisabled flag.
            game.Shared_SpawnEntity(projectile, configProjectile.ColliderRadius, configProjectile.ColliderHeight, true);
        }

        /// <summary>
        /// Removes a projectile; the long time delta is handed to the view so removal can wait for
        /// the estimated hit time.
        /// </summary>
        public static void ProcessProjectileOutMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int id = binaryReader.ReadInt32();
            long estTargetHitTimeDelta = binaryReader.ReadInt64();

            Projectile projectile = game.GetProjectile(id);

            if(projectile != null)
            {
                var view = gameView.GetEntityView<View.ProjectileView>(projectile);

                if(view != null)
                {
                    view.DeferredDestruction(estTargetHitTimeDelta);
                } else
                {
                    // Without a view there is nothing to defer, so the entity is destroyed
                    // immediately; the same happens when the projectile is already unknown.
                    game.Shared_DestroyEntity(id);
                }
            } else
            {
                game.Shared_DestroyEntity(id);
            }
        }

        /// <summary>
        /// Reads the entity block with the update flag pair even when the lookup returned null, so
        /// the stream position stays correct.
        /// </summary>
        public static void ProcessProjectileUpdateMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int id = binaryReader.ReadInt32();

            Projectile projectile = game.GetProjectile(id);

            gameController.ProcessEntityInfo(binaryReader, projectile, true, false);
        }

        /// <summary>
        /// Reads projectile id, hit entity id, impact point and damage, then shows the hit on
        /// whatever was struck.
        /// </summary>
        public static void ProcessProjectileImpactMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int projectileId = binaryReader.ReadInt32();
            int hitEntityId = binaryReader.ReadInt32();
            Senso.Math.Point impactPosition = binaryReader.ReadPoint();
            float damage = binaryReader.ReadSingle();

            Entity hitEntity = game.GetEntity(hitEntityId);

            if(hitEntity != null)
            {
                // At or beyond ViewOptimisationDistance the impact shows nothing.
                if (GameCamera.Instance.GroundDistanceToEntity(hitEntity) >= ConfigManager.Config.ViewOptimisationDistance)
                    return;

                switch (hitEntity.Type)
                {
                    // A mercenary hit shows nothing in this handler.
                    case EntityType.Mercenary:
                        break;

                    case EntityType.Crate:
                        {
                            CrateView crateView = gameView.GetEntityView<CrateView>(hitEntity);

                            if (crateView != null)
                            {
                                // Crate damage is shown negative and rounded, so 7.6 displays -8.
                                crateView.ShowEnergyUpdateView(-Mathf.RoundToInt(damage));
                            }
                        }

                        break;

                    // A hit on a shield weapon flashes the shield on the weapon's owner; a weapon
                    // without a shield shows nothing.
                    case EntityType.Weapon:
                        {
                            Weapon weapon = game.GetWeapon(hitEntityId);
                            if(weapon != null && weapon.CmWeapon.Shield)
                            {
                                Mercenary mercenary = weapon.Mercenary;
                                MercenaryView mercenaryView = gameView.GetMercenaryView(mercenary.Id);
                                if (mercenaryView != null)
                                    mercenaryView.ImpactShield();
                            }
                        }
                        break;
                }
            }
            else
            {
                // An id that is not a known entity may still be a weapon; this path is not
                // distance-culled, and a shield hit is shown the same way as above.
                Weapon weapon = game.GetWeapon(hitEntityId);

                if(weapon != null && weapon.CmWeapon.Shield)
                {
                    Mercenary mercenary = weapon.Mercenary;
                    MercenaryView mercenaryView = gameView.GetMercenaryView(mercenary.Id);
                    if (mercenaryView != null)
                        mercenaryView.ImpactShield();
                } else
                {
                    Debug.LogWarning(string.Format("[ProjectileMessageProcessor.ProcessProjectileImpactMessage] missing entity with id {0}", hitEntityId));
                }
            }
        }

        /// <summary>
        /// Points a projectile at a mercenary; the target must be a mercenary, and a missing
        /// projectile or target only logs a warning.
        /// </summary>
        public static void ProcessProjectileSetTargetMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int projectileId = binaryReader.ReadInt32();
            int targetId = binaryReader.ReadInt32();

            Projectile projectile = game.GetProjectile(projectileId);
            Mercenary target = game.GetMercenary(targetId);

            if (projectile != null)
            {
                if(target != null)
                {
                    projectile.SetTarget(target);
                } else
                {
                    Debug.LogWarning(string.Format("[ProjectileMessageProcessor.ProcessProjectileSetTargetMessage] missing mercenary with id {0}", targetId));
                }
            }
            else
            {
                Debug.LogWarning(string.Format("[ProjectileMessageProcessor.ProcessProjectileSetTargetMessage] missing projectile with id {0}", projectileId));
            }
        }

        #endregion
    }
}
