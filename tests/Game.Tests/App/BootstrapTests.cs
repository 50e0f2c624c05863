using Pellabex.Outpost;
using Pellabex.Outpost.Model;
using Pellabex.Parzival.UI.Components;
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
            var userId = PlayerPrefs.GetInt("user_id");
            Assert.True(userId > 0);
            Assert.Equal((uint)userId, AppUser.Instance.Id);

            RestartApp(server);
            Assert.Equal((uint)userId, AppUser.Instance.Id);
            AssertNoException();
        }

        [Fact]
        public void AConfigErrorOpensTheErrorPopupWhoseOptionRunsTheStepAgain()
        {
            using var server = new ServerStandIn("config/*=500x1");
            server.UseForGame();
            var app = Player.Program.BuildMainScene();
            var popup = Popup("general_error_title");
            Assert.False(app.Bootstrapped);

            ChooseOption(popup, 0);
            RunUntil(() => app.Bootstrapped, "the retried bootstrap did not complete");
            Assert.NotNull(AppUser.Instance);
            AssertNoException();
        }
    }
}
