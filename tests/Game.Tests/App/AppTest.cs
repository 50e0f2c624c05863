using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Pellabex.Outpost;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.App
{
    /// <summary>Each app test is a new launch of the program on a device with no saved user: the static state of the
    /// game and library code is as the program starts with it, and the app's PlayerPrefs keys are gone. The log (with
    /// the exceptions that the frame loop logs) is collected.</summary>
    public abstract class AppTest : EngineTest
    {
        private static readonly string[] SavedKeys =
        {
            "platform_user_id", "platform_user_name", "user_id", "user_uid", "notifications_enabled",
            "last_notification_request", "selected_user_mercenary_class_id", "use_secondary_joystick", "news:1", "news:2",
            "RoosterManager.RoosterUpdated:news", "RoosterManager.RoosterUpdated:news:1", "RoosterManager.RoosterUpdated:news:2",
            "reward_notification_1",
        };

        private readonly StringWriter log = new StringWriter();
        private readonly TextWriter consoleOut = Console.Out;
        private readonly TextWriter consoleError = Console.Error;

        protected AppTest()
        {
            Console.SetOut(log);
            Console.SetError(log);
            foreach (var key in SavedKeys)
            {
                PlayerPrefs.DeleteKey(key);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            Console.SetOut(consoleOut);
            Console.SetError(consoleError);
        }

        /// <summary>What the program has logged so far.</summary>
        protected string Log => log.ToString();

        protected void AssertNoException() => Assert.False(Log.Contains("[Exception]"), Log);

        /// <summary>The Player's Main scene against the server, run until the bootstrap completes; with the menu, the
        /// scene also holds OutpostView and its panels.</summary>
        protected OutpostApp StartApp(ServerStandIn server, bool withMenu = false)
        {
            var app = Launch(server, withMenu);
            RunUntil(() => app.Bootstrapped, "bootstrap did not complete");
            return app;
        }

        /// <summary>The Player's Main scene against the server; the bootstrap starts on the next frame.</summary>
        protected static OutpostApp Launch(ServerStandIn server, bool withMenu = false)
        {
            server.UseForGame();
            var app = Player.Program.BuildMainScene();
            if (withMenu)
            {
                SceneViews.BuildOutpostView();
            }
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

        protected OutpostApp RestartApp(ServerStandIn server)
        {
            var app = Relaunch(server);
            RunUntil(() => app.Bootstrapped, "bootstrap did not complete");
            return app;
        }

        /// <summary>A player's tap on the button.</summary>
        protected static void Click(Button button)
        {
            button.OnPointerClick(new PointerEventData(EventSystem.current));
        }

        protected static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

        /// <summary>The open popup whose title shows the given locale, once one opens.</summary>
        protected PopupView Popup(string titleLocaleId)
        {
            PopupView popup = null;
            RunUntil(() => (popup = Object.FindObjectsOfType<PopupView>().FirstOrDefault(p =>
                p.transform.Find("Title").GetComponent<TMP_Text>().text == LocalisationManager.GetLocale(titleLocaleId))) != null,
                "no popup " + titleLocaleId);
            return popup;
        }

        /// <summary>A player's tap on the popup's option button (0-based, as the prefab numbers them).</summary>
        protected static void ChooseOption(PopupView popup, int index)
        {
            Click(popup.transform.Find("Options/Option" + index).GetComponent<Button>());
        }

        protected static Transform Child(Component root, string path) => root.transform.Find(path);

        /// <summary>Runs frames until the condition holds, a few seconds at most.</summary>
        protected void RunUntil(Func<bool> condition, string what)
        {
            Assert.True(FrameLoop.RunUntil(condition, 10), what + "\n" + Log);
        }
    }
}
