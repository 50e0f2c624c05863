using System.Collections.Generic;
using Pellabex.Outpost;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Senso.Model;
using TMPro;
using UnityEngine.SceneManagement;
using Pellabex.Outpost.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests.App
{
    public class BootstrapTests : AppTest
    {
        [Fact]
        public void StartCreatesTheUserThenSignsInByIdOnTheNextStart()
        {
            using var server = new ServerStandIn();
            StartApp(server);
            // The first start saves the id of the user it created, and a positive value shows an
            // account was made.
            var userId = PlayerPrefs.GetInt("user_id");
            Assert.True(userId > 0);
            Assert.Equal((uint)userId, AppUser.Instance.Id);

            // PlayerPrefs are kept on restart, so the sign-in must return the same id rather than
            // create a second account.
            RestartApp(server);
            Assert.Equal((uint)userId, AppUser.Instance.Id);
            AssertNoException();
        }

        [Fact]
        public void AConfigErrorOpensTheErrorPopupWhoseOptionRunsTheStepAgain()
        {
            // Config requests answer 500, so the bootstrap stops at the error popup. The test
            // expects the retry to go through.
            using var server = new ServerStandIn("config/*=500x1");
            var app = Launch(server);
            var popup = Popup("general_error_title");
            Assert.False(app.Bootstrapped);

            ChooseOption(popup, 0);
            RunUntil(() => app.Bootstrapped, "the retried bootstrap did not complete");
            Assert.NotNull(AppUser.Instance);
            AssertNoException();
        }

        [Fact]
        public void ACancelledGameGoesBackToTheMainSceneWithTheGameCancelledNotice()
        {
            using var server = new ServerStandIn();
            var app = StartApp(server);
            var sceneChanges = new List<object>();
            // The scene change event carries the scene being entered. Keeping its build index lets
            // the order of loads be checked.
            EventManager.On(OutpostApp.EventSceneChange, (source, from, to) => sceneChanges.Add(((Scene)to).buildIndex));

            app.SwitchScene(OutpostScene.Game, new GameSceneData(GameMode.Supply, GameUserMode.Player));
            RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, "the game scene did not load");
            // The game scene has no "[UI]" object. It comes back with the Main scene.
            Assert.Null(GameObject.Find("[UI]"));
            app.SwitchScene(OutpostScene.Main, new MainSceneData(GameControllerExitMode.Cancel));

            // No frames run after the switch, so the Main scene must be active as soon as
            // SwitchScene returns.
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal(new object[] { 1, 0 }, sceneChanges);
            Assert.NotNull(GameObject.Find("[UI]"));
            var notice = Popup("game_cancel_title");
            Assert.Equal(LocalisationManager.GetLocale("game_cancel_body"), notice.transform.Find("Body").GetComponent<TMP_Text>().text);
            AssertNoException();
        }

        [Fact]
        public void PauseAndQuitAreAnnouncedOnTheEventBusAndAsEvents()
        {
            using var server = new ServerStandIn();
            var app = StartApp(server);
            var heard = new List<string>();
            EventManager.On(OutpostApp.EventApplicationPause, (source, paused, _) => heard.Add("bus pause " + paused));
            EventManager.On(OutpostApp.EventApplicationQuit, (source, _, __) => heard.Add("bus quit"));
            app.Pause += (source, paused) => heard.Add("pause " + paused);
            app.Quit += source => heard.Add("quit");

            FrameLoop.ApplicationPause(true);
            FrameLoop.ApplicationPause(false);
            Application.Quit();

            // Each bus event is heard before the matching C# event, and pause is reported for both
            // true and false.
            Assert.Equal(new[] { "bus pause True", "pause True", "bus pause False", "pause False", "bus quit", "quit" }, heard);
        }
    }
}
