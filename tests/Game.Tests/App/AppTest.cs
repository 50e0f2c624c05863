using Pellabex.Outpost;
using UnityEngine;

namespace Game.Tests.App
{
    /// <summary>Each app test is a new launch of the program on a device with no saved user (EngineTest); here the
    /// launches that the app's jobs need beyond the Main scene's start objects.</summary>
    public abstract class AppTest : EngineTest
    {
        /// <summary>The Player's Main scene against the server, run until the bootstrap completes; with the menu, the
        /// scene also holds OutpostView and its panels.</summary>
        protected static OutpostApp StartApp(ServerStandIn server, bool withMenu)
        {
            var app = Launch(server);
            if (withMenu)
            {
                SceneViews.BuildOutpostView();
            }
            RunUntil(() => app.Bootstrapped, "bootstrap did not complete");
            return app;
        }

        /// <summary>Quits the program and launches it again on the same device (PlayerPrefs kept).</summary>
        protected static OutpostApp Relaunch(ServerStandIn server)
        {
            Application.Quit();
            FrameLoop.Reset();
            NewLaunch();
            return Launch(server);
        }

        protected static OutpostApp RestartApp(ServerStandIn server)
        {
            var app = Relaunch(server);
            RunUntil(() => app.Bootstrapped, "bootstrap did not complete");
            return app;
        }
    }
}
