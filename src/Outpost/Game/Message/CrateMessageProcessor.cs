using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Utils;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Utils;
using System.IO;
using UnityEngine;

namespace Pellabex.Outpost.Game.Message {
    /// <summary>
    /// Static handlers only; each reads one server message from the reader in wire order, so fields
    /// must be read in the order the server wrote them.
    /// </summary>
    public class CrateMessageProcessor {
        // no instance

        public static void ProcessCrateInMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView) {
            // read crate id
            int crateId = binaryReader.ReadInt32();

            // create crate
            Crate crate = new Crate(crateId, false, game);
            // Reads the rest of the entity payload into the new crate before it is spawned, so it
            // spawns with its received state.
            gameController.ProcessEntityInfo(binaryReader, crate, false, false);

            // spawn crate
            game.Shared_SpawnEntity(crate, 0.4f, 1, true);
        }

        /// <summary>
        /// Destroys by id only; whatever the call does with an unknown or already removed id is
        /// left to Shared_DestroyEntity.
        /// </summary>
        public static void ProcessCrateOutMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView) {
            // read crate id
            int crateId = binaryReader.ReadInt32();

            // destroy crate
            game.Shared_DestroyEntity(crateId);
        }

        public static void ProcessCrateEnergyUpdateMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView) {
            // read crate id
            int crateId = binaryReader.ReadInt32();

            // read energy
            float energy = binaryReader.ReadSingle();

            // get crate
            Crate crate = game.GetCrate(crateId);
            // Energy updates can arrive after the crate is gone, so a missing crate is ignored
            // rather than treated as an error.
            if (crate == null) {
                // not found or already destroyed
                return;
            }

            // Skips float noise so the view is not refreshed when the value did not really change.
            if (Mathf.Approximately(crate.Energy, energy)) {
                // energy has not changed
                return;
            }

            // update energy
            crate.Energy = energy;

            // update energy in view
            CrateView crateView = gameView.GetEntityView<CrateView>(crate);
            // The object cast compares the raw reference and bypasses Unity's overloaded equality,
            // so a destroyed but still referenced view passes this check.
            if ((object)crateView == null) {
                // not found
                return;
            }

            crateView.UpdateEnergy(energy);
        }

        public static void ProcessDropAlertInMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView) {
            // read crate id
            int crateId = binaryReader.ReadInt32();

            // read drop position
            Point dropPosition = binaryReader.ReadPoint();

            // read lifetime
            float lifetime = binaryReader.ReadSingle();

            // convert to vector2
            Vector2 dropPositionVector = new Vector2(dropPosition.X, dropPosition.Z);

            // Only one drop alert is kept; a new one replaces it only when it is at least as close
            // to the camera target on the ground plane.
            if (gameController.HasDropAlert == true) {
                // check if new drop is closer to camera than previous drop
                Vector2 cameraPosition = new Vector2(GameCamera.Instance.TargetPosition.x, GameCamera.Instance.TargetPosition.z);

                // Squared distances avoid a square root and keep the same order. Example: offsets
                // (3,4) and (6,8) give 25 and 100.
                float lastDropAlertSqrDistance = (gameController.DropAlertPosition - cameraPosition).sqrMagnitude;
                float newDropAlertSqrDistance = (dropPositionVector - cameraPosition).sqrMagnitude;

                // Equal distances fall through, so a tie goes to the newer drop.
                if (newDropAlertSqrDistance > lastDropAlertSqrDistance) {
                    return;
                }
            }

            // save drop alert
            gameController.SetDropAlert(crateId, dropPositionVector);

            // show compass
            gameUIView.ShowDropAlertCompass(lifetime, dropPositionVector);
        }

        public static void ProcessDropAlertOutMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView) {
            // read crate id
            int crateId = binaryReader.ReadInt32();

            // clear crate alert if needed
            if ((gameController.HasDropAlert == true) && (gameController.DropAlertEntityId == crateId)) {
                // Only the alert for this crate is cleared; an exit for another crate leaves the
                // current compass alone.
                gameController.ClearDropAlert();
                gameUIView.HideDropAlertCompass();
            }
        }

        public static void ProcessCrateUpdateMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView) {
            // read crate id
            int crateId = binaryReader.ReadInt32();

            // find crate
            Crate crate = game.GetCrate(crateId); // no need for check since normaly the crate is here

            // update crate
            gameController.ProcessEntityInfo(binaryReader, crate, true, false);
        }
    }
}
