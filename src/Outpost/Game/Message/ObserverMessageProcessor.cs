/*
 * Static handlers apply observer messages (chat, team bets and death bets) to the observer panels
 * and mercenary views. Each handler reads its fields, updates the ObserverView or a MercenaryView,
 * and then compares the message's name with AppUser.Instance.Name. On a match it dispatches one of
 * the public event names below with a null sender, so other code can react only to the local
 * user's own chat or bets. Activating death bets reads nothing from the stream and only shows the
 * button.
 */
using System.IO;
using Pellabex.Outpost.Game.View;
using Pellabex.Senso.Model;
using Pellabex.Outpost.Game.View.UI;
using UnityEngine;
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;

namespace Pellabex.Outpost.Game.Message
{
    public class ObserverMessageProcessor
    {
        /// <summary>
        /// Event names dispatched when the local user is the author; only the death bet result
        /// event carries data, the boolean result.
        /// </summary>
        public const string EventChatMessage = "ObserverMessageProcessor.ChatMessage";
        public const string EventTeamBet = "ObserverMessageProcessor.TeamBet";
        public const string EventDeathBet = "ObserverMessageProcessor.DeathBet";
        public const string EventDeathBetResult = "ObserverMessageProcessor.DeathBetResult";

        /// <summary>
        /// Locale ids for the chat line that announces a death bet outcome; both are formatted with
        /// the bettor's name and the mercenary's name.
        /// </summary>
        private const string DeathBetSuccessLocaleId = "death_bet_success";
        private const string DeathBetFailureLocaleId = "death_bet_failure";

        public ObserverMessageProcessor() { }

        #region Public Handle Methods

        /// <summary>
        /// Adds a white chat line and raises EventChatMessage when the sender is the local user.
        /// </summary>
        public static void ProcessChatMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            string name = binaryReader.ReadString();
            string text = binaryReader.ReadString();

            gameUIView.ObserverView.ChatView.AddMessage(name, text, Color.white);

            if (name == AppUser.Instance.Name)
            {
                EventManager.Dispatch(null, EventChatMessage, null, null);
            }
        }

        /// <summary>
        /// Reads bet id, bettor name, the bettor's team index and the team bet on, then updates
        /// both the bet list and the bet panel.
        /// </summary>
        public static void ProcessTeamBetMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            uint id = binaryReader.ReadUInt32();
            string name = binaryReader.ReadString();
            byte userTeamIndex = binaryReader.ReadByte();
            byte teamIndex = binaryReader.ReadByte();

            gameUIView.ObserverView.TeamBetView.AddBet(name, teamIndex);
            gameUIView.ObserverView.BetPanelView.ProcessTeamBet(id, name, userTeamIndex, teamIndex);

            if (name == AppUser.Instance.Name)
            {
                EventManager.Dispatch(null, EventTeamBet, null, null);
            }
        }

        /// <summary>
        /// Carries no payload; it only reveals the death bet button.
        /// </summary>
        public static void ProcessActivateDeathBetMessge(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            gameUIView.ObserverView.ShowDeathBetButton();
        }

        /// <summary>
        /// Places a bettor's marker on a mercenary; a missing view only logs a warning, and the
        /// user event is still raised.
        /// </summary>
        public static void ProcessDeathBetMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            string name = binaryReader.ReadString();
            int mercenaryId = binaryReader.ReadInt32();
            byte teamIndex = binaryReader.ReadByte();

            var mercenaryView = gameView.GetMercenaryView(mercenaryId);

            if (mercenaryView != null)
            {
                mercenaryView.ShowDeathBetMarker(name, teamIndex);
            }
            else
            {
                Debug.LogWarning(string.Format("[ObserverMessageProcessor.ProcessDeathBetMessage] missing mercenary with id {0}", mercenaryId));
            }

            if (name == AppUser.Instance.Name)
            {
                EventManager.Dispatch(null, EventDeathBet, null, null);
            }
        }

        /// <summary>
        /// Removes the marker and announces the outcome in chat, green for success and magenta for
        /// failure.
        /// </summary>
        public static void ProcessDeathBetResultMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            string name = binaryReader.ReadString();
            int mercenaryId = binaryReader.ReadInt32();
            bool result = binaryReader.ReadBoolean();

            var mercenaryView = gameView.GetMercenaryView(mercenaryId);

            if (mercenaryView != null)
            {
                mercenaryView.HideDeathBetMarker();

                // The mercenary's name comes from the view, so the chat line is only written when
                // the view exists.
                gameUIView.ObserverView.ChatView.AddMessage(name, LocalisationManager.GetFormattedLocale(result ? DeathBetSuccessLocaleId : DeathBetFailureLocaleId, new object[] { name, mercenaryView.Mercenary.Name }), result ? Color.green : Color.magenta);
            }
            else
            {
                Debug.LogWarning(string.Format("[ObserverMessageProcessor.ProcessDeahBetResultMessage] missing mercenary with id {0}", mercenaryId));
            }

            if (name == AppUser.Instance.Name)
            {
                // The result is passed as event data so listeners can tell a win from a loss.
                EventManager.Dispatch(null, EventDeathBetResult, result, null);
            }
        }

        #endregion
    }
}
