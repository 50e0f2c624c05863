/*
 * Static handlers apply the shrinking play area: a warning that announces the next area, updates
 * that set the current area, and damage numbers on entities caught outside it. Every incoming
 * centre passes through ProcessMirrorCoordinateX and ProcessMirrorCoordinateZ before use, so the
 * areas line up with positions the controller mirrors; Y and diameters are left unchanged. The
 * warning sets up both the target area and an animated transition, while each shrink update sets
 * the current area directly.
 */
using System.IO;
using Pellabex.Outpost.Game.View;
using Pellabex.Senso.Model;
using Pellabex.Outpost.Game.View.UI;
using View = Pellabex.Outpost.Game.View;
using Senso = Pellabex.Senso.Model;
using Pellabex.Outpost.Utils;
using Pellabex.Senso.Utils;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Model.Config;
using UnityEngine;


namespace Pellabex.Outpost.Game.Message
{
    public class ShrinkMessageProcessor
    {
        #region Public Methods

        public ShrinkMessageProcessor() { }

        #endregion Public Methods

        #region Public Handle Methods

        /// <summary>
        /// Fields arrive in this order: time to shrink, current centre, target centre, current
        /// diameter, target diameter, warning duration.
        /// </summary>
        public static void ProcessShrinkWarningMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            float timeToShrink = binaryReader.ReadSingle();
            Senso.Math.Point currentShrinkCenter = binaryReader.ReadPoint();
            Senso.Math.Point shrinkTargetCenter = binaryReader.ReadPoint();
            float currentShrinkDiameter = binaryReader.ReadSingle();
            float shrinkTargetDiameter = binaryReader.ReadSingle();
            float shrinkWarningDuration = binaryReader.ReadSingle();

            // Only X and Z are mirrored, since the area is a circle on the ground plane; diameters
            // need no change.
            currentShrinkCenter.X = gameController.ProcessMirrorCoordinateX(currentShrinkCenter.X);
            currentShrinkCenter.Z = gameController.ProcessMirrorCoordinateZ(currentShrinkCenter.Z);
            shrinkTargetCenter.X = gameController.ProcessMirrorCoordinateX(shrinkTargetCenter.X);
            shrinkTargetCenter.Z = gameController.ProcessMirrorCoordinateZ(shrinkTargetCenter.Z);

            // The countdown is rounded up, so 4.2 seconds shows 5 and 0.1 shows 1, never 0 while
            // time remains.
            gameUIView.ShowShrinkWarning((uint) Mathf.CeilToInt(timeToShrink), shrinkTargetCenter.ToVector3(), shrinkTargetDiameter);

            // Both areas are made visible before the target is set and the transition starts, with
            // the current circle moving toward the target over the warning duration and time to
            // shrink.
            gameView.ShowShrinkWarningArea();
            gameView.ShowShrinkArea();
            gameView.SetShrinkTargetArea(shrinkTargetCenter.ToVector3(), shrinkTargetDiameter);
            gameView.UpdateShrinkArea(currentShrinkCenter.ToVector3(), currentShrinkDiameter, shrinkTargetCenter.ToVector3(), shrinkTargetDiameter, shrinkWarningDuration, timeToShrink);
        }

        /// <summary>
        /// Sets the current area directly from its mirrored centre and diameter.
        /// </summary>
        public static void ProcessShrinkMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            Senso.Math.Point currentShrinkCenter = binaryReader.ReadPoint();
            float currentShrinkDiameter = binaryReader.ReadSingle();

            currentShrinkCenter.X = gameController.ProcessMirrorCoordinateX(currentShrinkCenter.X);
            currentShrinkCenter.Z = gameController.ProcessMirrorCoordinateZ(currentShrinkCenter.Z);

            gameView.ShowShrinkArea();
            gameView.SetShrinkArea(currentShrinkCenter.ToVector3(), currentShrinkDiameter);
        }

        /// <summary>
        /// Shows shrink damage near the camera; only crates display a number, and an unknown id
        /// logs a warning.
        /// </summary>
        public static void ProcessShrinkImpactMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int hitEntityId = binaryReader.ReadInt32();
            float damage = binaryReader.ReadSingle();

            Entity hitEntity = game.GetEntity(hitEntityId);

            if(hitEntity != null)
            {
                if (GameCamera.Instance.GroundDistanceToEntity(hitEntity) >= ConfigManager.Config.ViewOptimisationDistance)
                    return;

                switch (hitEntity.Type)
                {
                    case EntityType.Crate:
                        {
                            CrateView crateView = gameView.GetEntityView<CrateView>(hitEntity);

                            if (crateView != null)
                            {
                                // Damage is shown negative and rounded, so 7.6 displays -8.
                                crateView.ShowEnergyUpdateView(-Mathf.RoundToInt(damage));
                            }
                        }

                        break;
                }
            } else
            {
                Debug.LogWarning(string.Format("[ShrinkMessageProcessor.ProcessShrinkImpactMessage] missing entity with id {0}", hitEntityId));
            }
        }

        #endregion
    }
}
