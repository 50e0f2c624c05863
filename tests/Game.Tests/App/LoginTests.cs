using System.Linq;
using Pellabex.Outpost;
using Pellabex.Outpost.Bootstrap;
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.UI.Components;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests.App
{
    /// <summary>The user step of the bootstrap: BootstrapManager's login states against the server's accounts. A
    /// platform account is one made while platform credentials were stored (the sign-in stand-in never signs in, so
    /// they stand for an earlier launch's sign-in).</summary>
    public class LoginTests : AppTest
    {
        /// <summary>
        /// This stands for a platform sign-in from an earlier launch. The name is made from the id,
        /// so each id has its own name.
        /// </summary>
        private static void StoredPlatformUser(string id)
        {
            PlayerPrefs.SetString("platform_user_id", id);
            PlayerPrefs.SetString("platform_user_name", "name " + id);
        }

        private static void ForgetPlatformUser()
        {
            PlayerPrefs.DeleteKey("platform_user_id");
            PlayerPrefs.DeleteKey("platform_user_name");
        }

        /// <summary>
        /// Without both the id and the uid, the next launch has no local user, as on a new device.
        /// </summary>
        private static void ForgetLocalUser()
        {
            PlayerPrefs.DeleteKey("user_id");
            PlayerPrefs.DeleteKey("user_uid");
        }

        private static string Body(PopupView popup) => popup.transform.Find("Body").GetComponent<TMP_Text>().text;

        /// <summary>Whether the account was linked to the stored platform user: user/update/platform answered.</summary>
        private bool linked;

        private OutpostApp RelaunchWatchingTheLink(ServerStandIn server)
        {
            var app = Relaunch(server);
            // The listener is added after the relaunch, so only requests of the new launch count.
            // It uses |=, so once the link is seen the flag stays true.
            EventManager.On(WebServiceManager.EventRequestComplete, (response, route, body) => linked |= (string)route == "user/update/platform");
            return app;
        }

        [Fact]
        public void APlatformAccountIsCreatedWithTheCredentialsThenFoundByThemOnANewDevice()
        {
            using var server = new ServerStandIn();
            StoredPlatformUser("P");
            StartApp(server);
            var platformAccount = AppUser.Instance.Id;
            Assert.Equal("P", AppUser.Instance.PlatformUserId);

            // With no local user, the restart must find the account through the stored credentials
            // and save its id again.
            ForgetLocalUser();
            RestartApp(server);
            Assert.Equal(platformAccount, AppUser.Instance.Id);
            Assert.Equal((int)platformAccount, PlayerPrefs.GetInt("user_id"));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void ALocalAccountMeetingAnotherPlatformAccountAsksWhichToKeep(int option)
        {
            using var server = new ServerStandIn();
            StoredPlatformUser("P");
            StartApp(server);
            var platformAccount = AppUser.Instance.Id;
            // Both the credentials and the local user are removed, so the restart creates a
            // second, local account with no platform user.
            ForgetPlatformUser();
            ForgetLocalUser();
            RestartApp(server);
            var localAccount = AppUser.Instance.Id;

            // Storing P again makes the local account meet the platform account already made for
            // P.
            StoredPlatformUser("P");
            var app = RelaunchWatchingTheLink(server);
            var popup = Popup("general_error_title");
            Assert.Equal(LocalisationManager.GetLocale("local_user_conflict"), Body(popup));
            ChooseOption(popup, option);

            RunUntil(() => app.Bootstrapped, "bootstrap did not complete");
            // Option 0 keeps the platform account. Option 1 keeps the local account, which is then
            // linked to P.
            Assert.Equal(option == 0 ? platformAccount : localAccount, AppUser.Instance.Id);
            if (option == 1)
            {
                RunUntil(() => linked, "the local account was not linked");
            }
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void AnAccountOfAnotherPlatformUserAsksToLinkItOrToStartANewOne(int option)
        {
            using var server = new ServerStandIn();
            StoredPlatformUser("Q");
            StartApp(server);
            var account = AppUser.Instance.Id;

            // The device's account belongs to Q, so signing in as P conflicts with it.
            StoredPlatformUser("P");
            var app = RelaunchWatchingTheLink(server);
            var popup = Popup("general_error_title");
            Assert.Equal(LocalisationManager.GetLocale("social_platform_conflict"), Body(popup));
            ChooseOption(popup, option);

            RunUntil(() => app.Bootstrapped, "bootstrap did not complete");
            // Option 0 keeps the account and links it. Option 1 starts a new account.
            Assert.Equal(option == 0, AppUser.Instance.Id == account);
            if (option == 0)
            {
                RunUntil(() => linked, "the account was not linked");
                // The local user is forgotten, so the restart can only find the account through P,
                // which shows the link was made.
                ForgetLocalUser();
                RestartApp(server);
                Assert.Equal(account, AppUser.Instance.Id);
            }
        }

        [Fact]
        public void ALocalAccountWithoutPlatformUserIsLinkedToTheStoredOne()
        {
            using var server = new ServerStandIn();
            StartApp(server);
            var account = AppUser.Instance.Id;

            StoredPlatformUser("P");
            var app = RelaunchWatchingTheLink(server);
            // The link request can finish after the bootstrap, so both conditions are waited for.
            RunUntil(() => app.Bootstrapped && linked, "the account was not linked");
            Assert.Equal(account, AppUser.Instance.Id);
            ForgetLocalUser();
            RestartApp(server);
            Assert.Equal(account, AppUser.Instance.Id);
        }

        [Fact]
        public void CredentialsTheServerRefusesStopTheUserStepWithTheErrorPopupEveryTime()
        {
            using var server = new ServerStandIn();
            StartApp(server);
            // The saved id is paired with a uid the server does not accept, so the sign-in is
            // refused.
            PlayerPrefs.SetString("user_uid", "not-the-uid");

            var app = Relaunch(server);
            var popup = Popup("general_error_title");
            Assert.Equal(BootstrapStep.User, popup.ExtraData);
            // The retry is refused again, and after one frame a new popup for the same step must
            // be shown.
            ChooseOption(popup, 0);
            FrameLoop.Tick();
            popup = Popup("general_error_title");
            Assert.Equal(BootstrapStep.User, popup.ExtraData);
            Assert.False(app.Bootstrapped);
        }

        [Fact]
        public void ABanStatusShowsTheBanPopupWhoseOptionQuits()
        {
            // A 403 on user creation is the ban status.
            using var server = new ServerStandIn("user/create=403");
            var app = Launch(server);
            var popup = Popup("ban_title");
            Assert.Equal(LocalisationManager.GetLocale("ban_locale"), Body(popup));
            // No other popup may appear alongside the ban popup.
            Assert.Null(Object.FindObjectsOfType<PopupView>().FirstOrDefault(p => p != popup));

            ChooseOption(popup, 0);
            Assert.True(FrameLoop.QuitRequested);
            Assert.False(app.Bootstrapped);
        }
    }
}
