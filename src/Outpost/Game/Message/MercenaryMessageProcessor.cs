/*
 * Static handlers decode mercenary messages from a BinaryReader and apply them to the shared game
 * model, the scene views and the UI. Each handler reads its fields in a fixed order that must
 * match the sender's layout exactly, including fields that are read before any lookup succeeds.
 * Several messages embed a common entity block that gameController.ProcessEntityInfo reads from
 * the middle of the stream. Mercenaries are found by id in game, and most handlers read all their
 * fields before checking that lookup, so the stream stays aligned when an id no longer resolves.
 * Input, camera and HUD changes are made only when the mercenary is the user's own.
 */
using System.IO;
using Pellabex.Outpost.Game.View;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Outpost.Game.View.UI;
using View = Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Model.Config;
using Senso = Pellabex.Senso.Model;
using Pellabex.Outpost.Game.Camera;
using UnityEngine;
using Pellabex.Parzival.UI;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Localisation;

namespace Pellabex.Outpost.Game.Message
{
    /// <summary>
    /// Holds no state; every handler is static and gets its model, views and controller as
    /// arguments.
    /// </summary>
    public class MercenaryMessageProcessor
    {
        #region Public Methods

        public MercenaryMessageProcessor() { }

        #endregion Public Methods

        #region Public Handle Methods

        /// <summary>
        /// Builds and spawns a mercenary from a full spawn record: id, class id, team, name,
        /// avatar, the entity block, four energies, two weapon ids and a rollback flag, in that
        /// order.
        /// </summary>
        public static void ProcessMercenaryInMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int id = binaryReader.ReadInt32();
            uint classId = binaryReader.ReadUInt32();
            byte team = binaryReader.ReadByte();
            string name = binaryReader.ReadString();
            string avatar = binaryReader.ReadString();

            // The class must be resolved before spawning, because its collider radius and height
            // are passed to Shared_SpawnEntity below.
            CMClass configClass = ConfigManager.ConfigModel.GetClassById(name, classId);
            Mercenary mercenary = new Mercenary(id, classId, configClass, game, avatar, team, -1);
            // Reads the entity block with the (false, true) flag pair, the same pair used by
            // respawn and projectile spawn; update messages pass (true, false).
            gameController.ProcessEntityInfo(binaryReader, mercenary, false, true);

            // The four energies always arrive in this order: battery, repair kit, gun, special
            // gun.
            float batteryEnergy = binaryReader.ReadSingle();
            float repairKitEnergy = binaryReader.ReadSingle();
            float gunEnergy = binaryReader.ReadSingle();
            float specialGunEnergy = binaryReader.ReadSingle();
            mercenary.UpdateEnergy(batteryEnergy, repairKitEnergy);
            mercenary.Weapon.UpdateEnergy(gunEnergy);
            mercenary.SpecialWeapon.UpdateEnergy(specialGunEnergy);

            // Weapon ids are assigned after construction and after the energies, following the
            // wire order.
            int gunId = binaryReader.ReadInt32();
            int specialGunId = binaryReader.ReadInt32();
            mercenary.Weapon.Id = gunId;
            mercenary.SpecialWeapon.Id = specialGunId;

            // Only the mercenary whose id matches UserMercenaryId becomes the controlled one, and
            // input is switched on as soon as it arrives, before it is spawned.
            if (id == gameController.UserMercenaryId)
            {
                gameController.SetUserMercenary(mercenary);
                gameController.GameInputManager.Enable();
            }

            // The rollback flag is the last field of the record; it is passed to the spawn and
            // also decides the collider move below.
            bool isRollbackDisabled = binaryReader.ReadBoolean();
            game.Shared_SpawnEntity(mercenary, configClass.ColliderRadius, configClass.ColliderHeight, isRollbackDisabled);

            // A view may not exist for this id, in which case nothing is shown.
            var mercenaryView = gameView.GetMercenaryView(id);
            mercenaryView?.Show();

            // This move runs after spawning, so it replaces whatever position the spawn gave the
            // collider.
            if (!isRollbackDisabled)
                mercenary.Collider.Position = new Senso.Math.Point(-50, 0, -50);

            // Only while matchmaking is in the Matched state does the status show the current
            // count against the total, for example 3 of 8 mercenaries.
            if (gameController.State == GameControllerState.Matched)
            {
                gameUIView.MatchmakingStatusView.UpdateStatus((uint) game.Mercenaries.Count, (uint) game.TotalMercenaryCount);
            }
        }

        /// <summary>
        /// Reads only the id: input is turned off first if it is the user's mercenary, then the
        /// view for that mercenary is removed.
        /// </summary>
        public static void ProcessMercenaryOutMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int id = binaryReader.ReadInt32();

            if (gameController.IsUserMercenary(id))
            {
                gameController.GameInputManager.Disable();
            }

            gameView.RemoveMercenaryView(game.GetMercenary(id));

            if (gameController.State == GameControllerState.Matched)
            {
                gameUIView.MatchmakingStatusView.UpdateStatus((uint)game.Mercenaries.Count, (uint)game.TotalMercenaryCount);
            }
        }

        /// <summary>
        /// Applies a periodic state update: the entity block, then five floats (battery, repair
        /// kit, gun, special gun, fixed forward speed).
        /// </summary>
        public static void ProcessMercenaryUpdateMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int id = binaryReader.ReadInt32();

            Mercenary mercenary = game.GetMercenary(id);
            // The entity block is read even when the lookup returned null, and all five floats
            // below are read regardless, so the next message starts at the right byte.
            gameController.ProcessEntityInfo(binaryReader, mercenary, true, false);

            float batteryEnergy = binaryReader.ReadSingle();
            float repairKitEnergy = binaryReader.ReadSingle();
            float gunEnergy = binaryReader.ReadSingle();
            float specialGunEnergy = binaryReader.ReadSingle();
            float fixedForwardSpeed = binaryReader.ReadSingle();

            if (mercenary != null)
            {
                mercenary.UpdateEnergy(batteryEnergy, repairKitEnergy);

                // Other mercenaries only get battery and repair kit energy; weapon energy, the
                // special-fire button and the forward speed are kept only for the user's
                // mercenary.
                if (mercenary != gameController.UserMercenary)
                    return;

                mercenary.Weapon.UpdateEnergy(gunEnergy);
                mercenary.SpecialWeapon.UpdateEnergy(specialGunEnergy);

                // While carrying a flare the special button and special fire stay as the flare
                // status set them, and the forward speed is also left unchanged because this
                // return comes first.
                if (mercenary.HasFlare)
                    return;

                gameUIView.ControlView.UpdateSpecialWeaponButtonViewFill(specialGunEnergy);

                // Special fire is allowed only at 1 or more; a value of 0.99 disables it and 1.0
                // enables it.
                if (specialGunEnergy >= 1)
                    gameController.GameInputManager.EnableSpecialFire();
                else
                    gameController.GameInputManager.DisableSpecialFire();

                mercenary.FixedForwardSpeed = fixedForwardSpeed;
            }
        }

        /// <summary>
        /// Moves an existing mercenary to the given team index; an unknown id is ignored after both
        /// fields are read.
        /// </summary>
        public static void ProcessMercenarySetTeamMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int id = binaryReader.ReadInt32();
            byte teamIdx = binaryReader.ReadByte();

            Mercenary mercenary = game.GetMercenary(id);

            if(mercenary != null)
            {
                mercenary.SetTeam(teamIdx);
            }
        }

        /// <summary>
        /// Brings a known mercenary back to life with its new entity block and energies.
        /// </summary>
        public static void ProcessMercenaryRespawnMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int id = binaryReader.ReadInt32();

            Mercenary mercenary = game.GetMercenary(id);
            // The entity block and both energies are read even for an unknown id to keep the
            // stream aligned.
            gameController.ProcessEntityInfo(binaryReader, mercenary, false, true);

            float batteryEnergy = binaryReader.ReadSingle();
            float repairKitEnergy = binaryReader.ReadSingle();

            if (mercenary != null)
            {
                // Alive is set and energies updated before the respawn event is dispatched, so
                // listeners see the revived state.
                mercenary.Alive = true;
                mercenary.UpdateEnergy(batteryEnergy, repairKitEnergy);
                mercenary.ExternalDispatchRespawnedEvent();
            }
        }

        /// <summary>
        /// Handles a death: victim id, killer id and respawn delay, all read before any lookup.
        /// </summary>
        public static void ProcessMercenaryDeadMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int id = binaryReader.ReadInt32();
            int killerId = binaryReader.ReadInt32();
            float respawnDelay = binaryReader.ReadSingle();

            Mercenary mercenary = game.GetMercenary(id);
            Mercenary killerMercenary = game.GetMercenary(killerId);

            if (mercenary != null)
            {
                mercenary.Alive = false;

                var view = gameView.GetMercenaryView(id);
                view?.ProcessDead();
                // Only a killer still known here, not one that has left, gets the frag and the
                // frag feed entry.
                if (killerMercenary != null)
                {
                    // A self-kill adds no frag but still produces a frag feed entry.
                    if (mercenary != killerMercenary)
                    {
                        killerMercenary.Frags++;
                    }
                    gameUIView.AddFragView(killerMercenary, mercenary);
                }

                // The countdown appears only for the user's own mercenary and only with a positive
                // delay; 4.6 seconds shows as 5, and a delay of 0 shows none.
                if(gameController.IsUserMercenary(id) && respawnDelay > 0f)
                {
                    gameController.DeactivateSpecialFire(false);
                    gameUIView.ShowRespawnCountdown((uint) Mathf.RoundToInt(respawnDelay));
                }
            }

            // The survival score is recomputed on every death message, even when the victim is
            // unknown.
            if (gameController.GameMode == GameMode.Survival)
            {
                // With a user mercenary the score is that team's frag count and the alive count is
                // the enemies still alive; without one, the score is 0 and every alive mercenary
                // is counted.
                uint userScore = (uint)(gameController.HasUserMercenary ? game.TeamFragCount(gameController.UserMercenary.TeamIndex) : 0);
                uint numAlive = (uint)(gameController.HasUserMercenary ? game.AliveEnemyCount(gameController.UserMercenary.TeamIndex) : game.AliveMercenaryCount());

                gameUIView.SetSurvivalScore(userScore, numAlive);
            }
                
        }

        /// <summary>
        /// Applies a named effect with an integer value; the effect name and value are read before
        /// the null check so the stream stays aligned.
        /// </summary>
        public static void ProcessMercenaryEffectTriggeredMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int id = binaryReader.ReadInt32();

            Mercenary mercenary = game.GetMercenary(id);

            string effect = binaryReader.ReadString();
            int value = binaryReader.ReadInt32();

            if(mercenary != null)
            {
                // State effects (stun, confusion, anchor, invulnerability) are applied at any
                // distance; only the visual effects below are culled.
                switch (effect)
                {
                    case "stun":
                        mercenary.Stun(value);
                        break;

                    case "confusion":
                        mercenary.Confusion(value);
                        break;
                    case "anchor":
                        mercenary.Anchor(value);
                        break;
                    case "invulnerability":
                        mercenary.SetInvulnerability(value);
                        break;
                    default:
                        break;
                }

                // At or beyond ViewOptimisationDistance from the camera, damage and heal visuals
                // are skipped; exactly at the distance counts as too far.
                if (GameCamera.Instance.GroundDistanceToEntity(mercenary) >= ConfigManager.Config.ViewOptimisationDistance)
                    return;

                switch (effect)
                {
                    case "damage":
                        {
                            var mercenaryView = gameView.GetEntityView<MercenaryView>(mercenary);

                            if (mercenaryView != null)
                            {
                                // Damage is shown as a negative number, so a value of 12 displays
                                // -12.
                                mercenaryView.ShowEnergyUpdateView(-Mathf.RoundToInt(value));

                                // The screen vignette is only for damage to the user's own
                                // mercenary.
                                if (gameController.IsUserMercenary(id))
                                {
                                    UIManager.ShowVignette(UILayer.Backgroud, UIManager.VignetteDamageColor, 1.00f, true);
                                }

                                mercenaryView.ShowDamage();
                            }
                        }

                        break;

                    case "heal":
                        {
                            var mercenaryView = gameView.GetEntityView<MercenaryView>(mercenary);

                            if (mercenaryView != null)
                            {
                                mercenaryView.ShowHeal();
                            }
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Both the mercenary and the projectile must exist; for the user's mercenary the camera
        /// then follows the projectile's view.
        /// </summary>
        public static void ProcessMercenaryStartGuidingProjectileMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int mercenaryId = binaryReader.ReadInt32();
            int projectileId = binaryReader.ReadInt32();

            Mercenary mercenary = game.GetMercenary(mercenaryId);
            Projectile projectile = game.GetProjectile(projectileId);

            if(mercenary != null)
            {
                if(projectile != null)
                {
                    mercenary.StartGuidingProjectile(projectile);

                    if (gameController.IsUserMercenary(mercenaryId))
                    {
                        var view = gameView.GetEntityView(projectile);

                        if(view != null)
                        {
                            GameCamera.Instance.SetTarget(view.transform);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends guidance and, for the user's mercenary, returns the camera to the mercenary's own
        /// view.
        /// </summary>
        public static void ProcessMercenaryStopGuidingProjectileMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int mercenaryId = binaryReader.ReadInt32();

            Mercenary mercenary = game.GetMercenary(mercenaryId);

            if (mercenary != null)
            {
                mercenary.StopGuidingProjectile();

                if (gameController.IsUserMercenary(mercenaryId))
                {
                    var view = gameView.GetEntityView(mercenary);

                    if(view != null)
                    {
                        GameCamera.Instance.SetTarget(view.transform);
                    }
                }
            }
        }

        /// <summary>
        /// Applies a flare gain or loss; a status equal to the current one is ignored, so repeats
        /// do not reset the special-fire state.
        /// </summary>
        public static void ProcessMercenaryFlareStatusChangeMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int mercenaryId = binaryReader.ReadInt32();
            bool hasFlare = binaryReader.ReadBoolean();

            Mercenary mercenary = game.GetMercenary(mercenaryId);

            if (mercenary != null)
            {
                if (hasFlare == mercenary.HasFlare)
                    return;

                mercenary.SetHasFlare(hasFlare);

                if (gameController.IsUserMercenary(mercenary))
                {
                    // Gaining a flare switches the button to its flare state and enables special
                    // fire whatever the energy; losing it falls back to the same 1-or-more energy
                    // rule as the update handler.
                    if (hasFlare)
                    {
                        gameUIView.ControlView.UpdateSpecialWeaponButtonViewState(SpecialWeaponButtonViewState.Flare);
                        gameController.GameInputManager.EnableSpecialFire();
                    }
                    else
                    {
                        if (mercenary.SpecialWeapon.Energy >= 1)
                            gameController.GameInputManager.EnableSpecialFire();
                        else
                            gameController.GameInputManager.DisableSpecialFire();
                    }
                }
            }
        }

        /// <summary>
        /// Sets an item count for a mercenary: the item type comes as one byte cast to ItemType,
        /// and the count replaces the old value rather than adding to it.
        /// </summary>
        public static void ProcessMercenaryItemCountUpdateMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int mercenaryId = binaryReader.ReadInt32();
            ItemType itemType = (ItemType) binaryReader.ReadByte();
            int count = binaryReader.ReadInt32();

            Mercenary mercenary = game.GetMercenary(mercenaryId);

            if (mercenary != null)
            {
                // Only Battery and Supply are handled; any other item type is read and ignored.
                switch (itemType)
                {
                    case ItemType.Battery:
                        mercenary.BatteryNumericalValue = count;
                        break;
                    case ItemType.Supply:
                        mercenary.Supplies = count;
                        break;
                }
            }
        }

        #endregion
    }
}
