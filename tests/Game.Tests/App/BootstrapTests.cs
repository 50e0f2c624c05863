using Pellabex.Outpost;
using Pellabex.Outpost.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests.App
{
    public class BootstrapTests : EngineTest
    {
        [Fact]
        public void StartCreatesTheUserThenSignsInByIdOnTheNextStart()
        {
            using var server = new ServerStandIn();
            PlayerPrefs.DeleteKey("user_id");
            PlayerPrefs.DeleteKey("user_uid");
            server.UseForGame();
            var app = Player.Program.BuildMainScene();

            Assert.True(FrameLoop.RunUntil(() => app.Bootstrapped, 30));
            var userId = PlayerPrefs.GetInt("user_id");
            Assert.True(userId > 0);
            Assert.Equal((uint)userId, AppUser.Instance.Id);

            FrameLoop.Reset();
            server.UseForGame();
            app = Player.Program.BuildMainScene();
            Assert.True(FrameLoop.RunUntil(() => app.Bootstrapped, 30));
            Assert.Equal((uint)userId, AppUser.Instance.Id);
        }
    }
}
