/*
 * Applies entity visibility, explosion and explosion-impact messages to the game model and views.
 * Each handler reads its fields from the BinaryReader in a fixed order and reads every field
 * before any early return, so the reader always ends past the whole message. Explosion effects are
 * shown only when the camera's ground distance to the point is below
 * ConfigManager.Config.ViewOptimisationDistance.
 */
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Utils;
using Pellabex.Senso.Model;
using Pellabex.Senso.Utils;
using Pellabex.Parzival.UI;
using System.IO;
using UnityEngine;

namespace Pellabex.Outpost.Game.Message {
    public class EntityMessageProcessor {
        public static void ProcessEntityVisibilityMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView) {
            // read entity id
            int entityId = binaryReader.ReadInt32();
            Entity entity = game.GetEntity(entityId);

            // read visiblity
            bool visibility = binaryReader.ReadBoolean();

            // process entitiy info
            gameController.ProcessEntityInfo(binaryReader, entity, false, false);

            // Both energy values are read even when the entity is null or not a Mercenary, so the
            // fields that follow in the stream stay where the next read expects them.
            float energy = binaryReader.ReadSingle();
            float maxEnergy = binaryReader.ReadSingle();

            // GetEntity can return null here, and ProcessEntityInfo has already been given that
            // same possibly-null entity; only visibility and energy are guarded.
            if (entity != null) {
                gameView.SetEntityVisibility(entity, visibility);

                if (entity is Mercenary) {
                    (entity as Mercenary).UpdateEnergy(energy, maxEnergy);
                }
            }
        }

        public static void ProcessExplosionInMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView) {
            // read explosion infos
            float impactX = binaryReader.ReadSingle();
            float impactY = binaryReader.ReadSingle();
            float impactZ = binaryReader.ReadSingle();
            float magnitude = binaryReader.ReadSingle();
            int entityId = binaryReader.ReadInt32();
            string sound = binaryReader.ReadString();

            // patch coordinates (for team 1)
            impactX = gameController.ProcessMirrorCoordinateX(impactX);
            // Only X and Z go through mirroring; the height Y is used unchanged.
            impactZ = gameController.ProcessMirrorCoordinateZ(impactZ);

            // check if camera in range
            if (GameCamera.Instance.GroundDistanceToPosition(new Vector3(impactX, impactY, impactZ)) < ConfigManager.Config.ViewOptimisationDistance) {
                // Added only when strictly closer than the threshold; at exactly that distance
                // nothing is shown, matching the impact handler's >= return.
                gameView.AddExplosionView(impactX, impactY, impactZ, magnitude, entityId, sound);
            }
        }

        public static void ProcessExplosionImpactMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView) {
            // read entity id
            int explosionId = binaryReader.ReadInt32();
            int entityId = binaryReader.ReadInt32();

            // read hit position
            var position = binaryReader.ReadPoint();

            // read damage
            float damage = binaryReader.ReadSingle();

            // check if camera in range
            if (GameCamera.Instance.GroundDistanceToPosition(position.ToVector3()) >= ConfigManager.Config.ViewOptimisationDistance) {
                // All four fields are already read, so returning here leaves the stream in step.
                return;
            }

            // get entity
            Entity entity = game.GetEntity(entityId);

            // check it was found
            if (entity != null) {
                // process damage
                switch (entity.Type) {
                    // Entity types other than Mercenary and Crate get no damage display.
                    case EntityType.Mercenary:
                        var mercView = gameView.GetEntityView<MercenaryView>(entity);
                        if (mercView != null) {
                            // Damage is shown as a negative whole number: 12.6 becomes RoundToInt
                            // 13, displayed as -13.
                            mercView.ShowEnergyUpdateView(-Mathf.RoundToInt(damage));
                        }

                        // The vignette flashes only when the hit mercenary is the local user's
                        // own, not for other mercenaries in view.
                        if (gameController.IsUserMercenary(entityId)) {
                            UIManager.ShowVignette(UILayer.Backgroud, UIManager.VignetteDamageColor, 1.0f, true);
                        }

                        break;
                    case EntityType.Crate:
                        var crateView = gameView.GetEntityView<CrateView>(entity);
                        if (crateView != null) {
                            crateView.ShowEnergyUpdateView(-Mathf.RoundToInt(damage));
                        }
                
                        
                        break;
                }
            }
            else {
                // entity not found ?
                Debug.LogWarning($"[ProjectileMessageProcessor.ProcessExplosionImpactMessage] missing entity with id {entityId}");
            }
        }
    }
}
