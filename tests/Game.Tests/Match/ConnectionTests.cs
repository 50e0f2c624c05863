/*
 * Runs the battle chain through the Battle helper and checks each step by the client's state, the
 * scenes and model it builds, and the lines ServerStandIn writes to its Output. Constructing a
 * Battle sets the chain going; Matched() is followed by checks on a built game and Started() by
 * checks on a running one, and disposing Battle.Server cuts the connection. AssertBackInMainScene
 * is the shared check for the ways out: it waits for the main scene and then reads the exit mode
 * passed through OutpostModel.LoadSceneData.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Pellabex.Outpost;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.Net;
using Object = UnityEngine.Object;
using Pellabex.Senso.Model;
using UnityEngine;
using Xunit;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace Game.Tests.Match
{
    /// <summary>The battle button's chain against the server stand-in: address, connection, authentication,
    /// latency check, matchmaking, the match's start, and the ways back to the main scene.</summary>
    public class ConnectionTests : EngineTest
    {
        [Fact]
        public void ConnectsToTheGameServerTheWebServiceNamesAndHandsItsTokenBackOverUdp()
        {
            using var battle = new Battle();

            // The last argument bounds the wait at 5; Controller is null until the battle builds
            // it, hence the null-conditional.
            RunUntil(() => battle.Controller?.TatamiClient.IsUdpSupported == true, "the UDP token was not handed back", 5);
            // The server logs the UDP endpoint it handed over, on the loopback address with any
            // port.
            Assert.Matches(@"handshake, udp 127\.0\.0\.1:\d+", battle.Server.Output);
        }

        [Fact]
        public void AuthenticatesAsTheSignedInUser()
        {
            using var battle = new Battle();

            // The server logs each auth attempt with its outcome, which must be True for the
            // signed-in user's id.
            RunUntil(() => battle.Controller?.TatamiClient.State == TatamiClientState.Authenticated, "not authenticated", 5);
            Assert.Contains($"auth user {AppUser.Instance.Id}: True", battle.Server.Output);
        }

        [Fact]
        public void PingsAgainASecondAfterEachPong()
        {
            using var battle = new Battle();

            // Two pings in the output show that the client pinged again after the first exchange.
            RunUntil(() => Regex.Matches(battle.Server.Output, "] ping").Count >= 2, "no second ping", 5);
        }

        [Fact]
        public void MatchmakingAsksForTheSelectedClassThenLoadsTheArenaAndIsReady()
        {
            using var battle = new Battle();

            // Waits for the ready line, then checks the matchmaking request for the selected class
            // and the scenes it loaded.
            RunUntil(() => battle.Server.Output.Contains("] ready"), "the client was not ready", 5);
            Assert.Contains($"matchmaking mode 1 user mode 0 class '{AppUser.Instance.SelectedMercenary.ClassId}'", battle.Server.Output);
            Assert.Equal("arena_0", battle.View.CMArena.Id);
            Assert.True(SceneManager.GetSceneByName("Arena0Matchmaking").isLoaded);
            // The arena's supply scene is loaded, but its single root object is still inactive at
            // this point.
            Assert.False(SceneManager.GetSceneByName("Arena0Supply").GetRootGameObjects().Single().activeSelf);
        }

        [Fact]
        public void GameInfoBuildsTheGameWithTheUsersMercenary()
        {
            using var battle = new Battle().Matched();

            // The map is 24 tiles wide, so tile x runs from 0 to 23.
            Assert.Equal(24, battle.Controller.GameMap.Width);
            Assert.Equal("arena_0_supply", battle.Game.World.MapName);
            Assert.Equal(Battle.UserId, battle.Controller.UserMercenaryId);
            Assert.Same(battle.Mercenary(Battle.UserId), battle.Controller.UserMercenary);
            Assert.Equal(AppUser.Instance.SelectedMercenary.ClassId, battle.Controller.UserMercenary.CmClass.Id);
            Assert.NotNull(battle.View.GetMercenaryView(Battle.BotId));
            // Before the start, the user can move but cannot fire.
            Assert.True(battle.Input.MovementEnabled && !battle.Input.FireEnabled);
            AssertNoException();
        }

        [Fact]
        public void AFullMatchStartsAfterTheCountdownMovesTheBotAndItsResultRewardsTheUser()
        {
            using var battle = new Battle().Matched();
            var user = AppUser.Instance;
            // Values taken before the match so the result can be checked as increments.
            var (softCurrency, rewards) = (user.SoftCurrency, user.RewardMap.Count);
            var bot = battle.Mercenary(Battle.BotId);

            battle.Started();
            var start = bot.Collider.Position;
            // The bot moving shows the match is running.
            RunUntil(() => bot.Collider.Position.X != start.X, "the bot did not move", 3);
            Assert.Equal(GameState.Playing, battle.Game.State);
            Assert.True(battle.Input.InputEnabled && battle.Input.FireEnabled);
            // The single lightmap in use is the one the Battle helper supplies.
            Assert.Same(Battle.Lightmap, LightmapSettings.lightmaps.Single().lightmapColor);

            RunUntil(() => GameResultPanelView.Instance != null, "no result panel");
            Assert.Equal(GameControllerState.Finished, battle.Controller.State);
            Assert.Equal(TatamiClientState.Disconnected, battle.Controller.TatamiClient.State);
            // This match's result gives 30 soft currency, 5 medals for the selected mercenary and
            // one new reward.
            Assert.Equal(softCurrency + 30, user.SoftCurrency);
            Assert.Equal(5u, user.SelectedMercenary.Medals);
            Assert.Equal(rewards + 1, user.RewardMap.Count);

            // Accepted page by page, the panel closes and the game exits.
            var panel = GameResultPanelView.Instance;
            // Accept is clicked on each check until the panel is destroyed; a destroyed Unity
            // object compares equal to null.
            RunUntil(() => { panel.AcceptButtonClick(); return panel == null; }, "the result panel did not close", 5);
            AssertBackInMainScene(battle, GameControllerExitMode.Default);
            AssertNoException();
        }

        [Fact]
        public void LosingTheServerMidMatchGoesBackToTheMainSceneWithTheCancelPopup()
        {
            using var battle = new Battle().Matched();

            // Dropping the server mid-match must end in the main scene with the Cancel exit mode
            // and the cancel popup.
            battle.Server.Dispose();

            AssertBackInMainScene(battle, GameControllerExitMode.Cancel);
            Popup("game_cancel_title");
        }

        [Fact]
        public void ExitConfirmedInThePopupGoesBackToTheMainScene()
        {
            // Runs in survival mode as an observer; option 1 of the exit popup confirms leaving.
            using var battle = new Battle(GameMode.Survival, GameUserMode.Observer).Matched();

            battle.UI.ExitButtonClick();
            ChooseOption(Popup("exit_game_title"), 1);

            AssertBackInMainScene(battle, GameControllerExitMode.Default);
        }

        internal static void AssertBackInMainScene(Battle battle, GameControllerExitMode exitMode)
        {
            // All three must hold: the app's current scene is Main, the active scene has build
            // index 0, and the controller is gone.
            RunUntil(() => battle.App.CurrentScene == OutpostScene.Main && SceneManager.GetActiveScene().buildIndex == 0 && battle.Controller == null, "not back in the main scene", 5);
            Assert.Equal(exitMode, ((MainSceneData)OutpostModel.LoadSceneData).GameControllerExitMode);
        }
    }
}
