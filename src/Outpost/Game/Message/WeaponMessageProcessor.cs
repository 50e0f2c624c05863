/*
 * Decodes weapon-related messages from a BinaryReader and applies them to the game model, the
 * views and the controller. Each static handler reads its fields in a fixed positional order,
 * resolves weapons or mercenaries by id through the game, and then changes model state, view
 * effects or controller flags. Fire messages can reveal a mercenary, play its fire animation and
 * raise an event for the local user's own mercenary. In and out messages spawn and destroy weapon
 * entities. Start and stop firing add or remove a visual effect and, for shield weapons owned by
 * the user, toggle the controller's fire-input flag.
 */
using Pellabex.Parzival.Event;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Physics;
using Pellabex.Senso.Utils;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model.Config;
using System.IO;
using UnityEngine;

namespace Pellabex.Outpost.Game.Message
{
    public class WeaponMessageProcessor
    {
        /// <summary>
        /// Event name raised by the fire handler when the firing id belongs to the local user's
        /// mercenary; the payload is the primary-fire flag.
        /// </summary>
        public const string EventWeaponFire = "WeaponMessageProcessor.WeaponFire";
        public static void ProcessWeaponFireMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            // Fields are read in order: id, primary flag, angle, reveal flag. Each read advances
            // the reader, so this order has to match the sender's layout.
            int weaponId = binaryReader.ReadInt32();
            bool isPrimaryFire = binaryReader.ReadBoolean();
            float angle = binaryReader.ReadSingle ();
            bool revealMercenary = binaryReader.ReadBoolean ();

            // The mercenary is revealed and animated only when the reveal flag is set. The id read
            // above is the key for both mercenary lookups here. A missing view logs a warning
            // instead of throwing.
            if (revealMercenary) {
                Mercenary mercenary = game.GetMercenary (weaponId);
                if (mercenary != null) {
                    mercenary.Reveal (false);
                }

                MercenaryView mercenaryView = gameView.GetMercenaryView (weaponId);
                if (mercenaryView != null) {
                    mercenaryView.PlayFireAnimation (angle, isPrimaryFire);
                } else {
                    UnityEngine.Debug.LogWarning (string.Format ("[{0}] missing mercenary view {1}", "WeaponMessageProcessor.ProcessWeaponFireMessage", weaponId));
                }
            }

            // The event is raised whether or not the reveal branch ran.
            if (gameController.IsUserMercenary (weaponId)) {
                EventManager.Dispatch (null, EventWeaponFire, isPrimaryFire);
            }
        }

        public static void ProcessWeaponInMessage (BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int weaponId = binaryReader.ReadInt32 ();
            string weaponType = binaryReader.ReadString ();
            int mercenaryId = binaryReader.ReadInt32 ();
            uint lastAbilityInvokedTimestamp = binaryReader.ReadUInt32 ();
            float health = binaryReader.ReadSingle ();

            // The config entry is chosen from the type string and the timestamp together.
            CMWeapon cmWeapon = ConfigManager.ConfigModel.GetWeaponById (weaponType, lastAbilityInvokedTimestamp);
            Weapon weapon = new Weapon (game, weaponId, cmWeapon, game.GetMercenary(mercenaryId));
            weapon.Health = health;
            // Health and the remaining entity fields are applied before spawning, so the entity
            // enters the game already populated. ProcessEntityInfo keeps reading from the same
            // reader.
            gameController.ProcessEntityInfo (binaryReader, weapon, false, false);

            // Collider radius and height come from the config entry, not from the message.
            game.Shared_SpawnEntity (weapon, cmWeapon.ColliderRadius, cmWeapon.ColliderHeight);
        }

        public static void ProcessWeaponOutMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int weaponId = binaryReader.ReadInt32();
            Point position = binaryReader.ReadPoint ();

            // Only the id decides which entity is destroyed.
            game.Shared_DestroyEntity (weaponId);
        }

        public static void ProcessWeaponUpdateMessage (BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int weaponId = binaryReader.ReadInt32 ();
            float health = binaryReader.ReadSingle ();
            Weapon weapon = game.GetWeapon (weaponId);
            // An unknown id skips the health update, but the entity-info call below runs in either
            // case.
            if (weapon != null) {
                weapon.Health = health;
            }
            gameController.ProcessEntityInfo (binaryReader, weapon, true, false);
        }

        public static void ProcessWeaponSetTargetMessage (BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int weaponId = binaryReader.ReadInt32 ();
            int targetId = binaryReader.ReadInt32 ();
            Weapon weapon = game.GetWeapon (weaponId);
            Mercenary target = game.GetMercenary (targetId);
            // The target is set only when both ids resolve; otherwise the message has no effect
            // after its two ints are read.
            if (weapon != null) {
                if (target != null) {
                    weapon.SetTarget (target);
                }
            }
        }

        public static void ProcessWeaponStartFiringMessage (BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int weaponId = binaryReader.ReadInt32 ();
            Weapon weapon = game.GetWeapon (weaponId);
            if (weapon != null) {
                Mercenary owner = weapon.Mercenary;
                // The view is found through the weapon's owning mercenary, not through the weapon
                // itself.
                MercenaryView mercenaryView = gameView.GetEntityView<MercenaryView> (owner);
                if (mercenaryView != null) {
                    mercenaryView.CreateVisualEffect (weapon);
                }

                // The flag changes only for shield weapons held by the user's own mercenary. A
                // start sets it to true, and the matching stop below sets it back to false.
                if (gameController.IsUserMercenary (owner)) {
                    if (weapon.CmWeapon.Shield) {
                        gameController.SendInputFireUpdateMessage = true;
                    }
                }
            }
        }

        public static void ProcessWeaponStopFiringMessage (BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int weaponId = binaryReader.ReadInt32 ();
            Weapon weapon = game.GetWeapon (weaponId);
            if (weapon != null) {
                Mercenary owner = weapon.Mercenary;
                MercenaryView mercenaryView = gameView.GetEntityView<MercenaryView> (owner);
                if (mercenaryView != null) {
                    mercenaryView.RemoveVisualEffect (weapon);
                }

                // Mirrors the start handler: it clears the same flag under the same owner and
                // shield conditions.
                if (gameController.IsUserMercenary (owner)) {
                    if (weapon.CmWeapon.Shield) {
                        gameController.SendInputFireUpdateMessage = false;
                    }
                }
            }
        }
    }
}
