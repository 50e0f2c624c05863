using System.Text.RegularExpressions;
using com.just.joystick;
using Pellabex.Outpost.Game.Input;
using Pellabex.Outpost.Game.Message;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Senso.Model;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.EventSystems;
using Xunit;
using static Game.Tests.Match.Battle;

namespace Game.Tests.Match
{
    /// <summary>A player's hands on the started match (user on team 0, so the Supply view is mirrored), and what
    /// the stand-in server receives for each.</summary>
    public class InputTests : EngineTest
    {
        /// <summary>
        /// Sends a pointer down and then a drag at the same position, so the stick holds that
        /// offset until Release, which uses the same default pointer id 1.
        /// </summary>
        internal static void Press(Joystick stick, Vector2 offset, int pointer = 1)
        {
            var at = (Vector2)stick.transform.position;
            stick.OnPointerDown(new PointerEventData(EventSystem.current) { pointerId = pointer, position = at + offset });
            stick.OnDrag(new PointerEventData(EventSystem.current) { pointerId = pointer, position = at + offset });
        }

        /// <summary>
        /// Lifts the pointer at the given offset. The aim tests show that the shot is sent on this
        /// release, not on the press.
        /// </summary>
        internal static void Release(Joystick stick, Vector2 offset, int pointer = 1)
        {
            stick.OnPointerUp(new PointerEventData(EventSystem.current) { pointerId = pointer, position = (Vector2)stick.transform.position + offset });
        }

        /// <summary>
        /// Finds the helper under the user's mercenary view. activeInHierarchy also counts its
        /// parents, so a helper under an inactive parent reads as hidden.
        /// </summary>
        private static bool HelperShown(Battle battle, string helper) =>
            battle.View.GetMercenaryView(UserId).transform.Find("ReticleContainer/" + helper).gameObject.activeInHierarchy;

        /// <summary>
        /// Matches a substring of the whole output so far, so a prefix such as "fire special True
        /// at" accepts any target.
        /// </summary>
        private static void AssertReceived(Battle battle, string line)
        {
            RunUntil(() => battle.Server.Output.Contains(line), $"the server did not receive: {line}", 3);
        }

        [Fact]
        public void TheMoveStickSendsItsMirroredAngleAndFullForward()
        {
            using var battle = new Battle().Begun();

            // Pushed right (90 degrees), mirrored to 270: 270 / 360 * 256 = 192.
            Press(battle.Joystick, new Vector2(80, 0));

            // An 80 pixel push counts as a full push, sent as the byte maximum 255.
            AssertReceived(battle, $"joystick control {(byte)UserControl.Joystick} state {(byte)UserControlState.Update} angle 192 forward 255");
        }

        [Fact]
        public void TheAimStickShowsTheFireHelperAndFiresOnReleaseAsFarAsTheRifleReachesOnTheSideItPoints()
        {
            using var battle = new Battle().Begun();

            Press(battle.SecondaryJoystick, new Vector2(-150, 0));
            Assert.True(HelperShown(battle, "PrimaryFireHelper"));

            Release(battle.SecondaryJoystick, new Vector2(-150, 0));

            Assert.False(HelperShown(battle, "PrimaryFireHelper"));
            // The user at (4, 4) stands at (19, 19) in the mirrored view: 8 to the left there is 8 along +x here.
            AssertReceived(battle, "fire special False at 12 0 4");
        }

        [Fact]
        public void ATapOnTheGroundFiresAtTheMirroredPoint()
        {
            using var battle = new Battle().Begun();
            var centre = new Vector3(Screen.width / 2f, Screen.height / 2f);

            Input.SetMouse(centre, true);
            FrameLoop.Tick();
            Assert.True(HelperShown(battle, "PrimaryFireHelper"));
            Input.SetMouse(centre, false);
            FrameLoop.Tick();

            // The expected target is rebuilt with the same ground-plane helper and mirror as the
            // controller, then formatted to at most two decimals to match the server's line.
            Assert.True(Pellabex.Parzival.Input.InputUtils.GetXZPlaneInputWorldPosition(centre, out var ground));
            var target = battle.Controller.ProcessMirrorCoordinates(ground);
            AssertReceived(battle, $"fire special False at {target.x:0.##} 0 {target.z:0.##}");
        }

        [Fact]
        public void TheSpecialButtonArmsOneSpecialShot()
        {
            using var battle = new Battle().Begun();
            var button = Field<SpecialWeaponButtonView>(battle.UI.ControlView, "specialWeaponButtonView");
            // Battle.Feed writes this update in message order: the id, then At as angle, position,
            // zero speed and zero target speed, then five floats. With these values the special
            // button can be armed.
            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryUpdateMessage, UserId, At(4, 4), 1000f, 1000f, 1f, 1f, 0f);

            // Pressing and releasing the button arms a single shot. The release of the aim stick
            // spends it, so the flag clears and the button moves on to Charging.
            battle.Input.UISpecialFireButtonDown();
            battle.Input.UISpecialFireButtonUp();
            Assert.True(battle.Controller.IsSpecialFireActive);
            Assert.Equal(SpecialWeaponButtonViewState.Active, button.State);

            Press(battle.SecondaryJoystick, new Vector2(60, 0));
            Assert.True(HelperShown(battle, "SpecialFireHelper"));
            Release(battle.SecondaryJoystick, new Vector2(60, 0));

            AssertReceived(battle, "fire special True at");
            Assert.False(battle.Controller.IsSpecialFireActive);
            Assert.Equal(SpecialWeaponButtonViewState.Charging, button.State);
        }

        [Fact]
        public void TheCameraReportsWhereItLooksOnceItHasMoved()
        {
            using var battle = new Battle().Begun();

            // The report must carry a number right after "camera at".
            RunUntil(() => Regex.IsMatch(battle.Server.Output, @"camera at \d"), "no camera report", 3);
        }

        [Fact]
        public void AnObserversDeathBetButtonTogglesTheBetMode()
        {
            // An observer only needs Matched, not Begun. The death bet must be activated by the
            // server message before the button toggles anything.
            using var battle = new Battle(GameMode.Survival, GameUserMode.Observer).Matched();
            battle.Feed(ObserverMessageProcessor.ProcessActivateDeathBetMessge);

            battle.UI.ObserverView.DeathBetButtonClick();
            Assert.True(battle.Controller.IsDeathBetActive);

            battle.UI.ObserverView.DeathBetButtonClick();
            Assert.False(battle.Controller.IsDeathBetActive);
        }
    
        [Fact]
        public void ASurvivalPlayerTapsTheFlightPathToDeployAndTheServersAnswerClosesTheMap()
        {
            using var battle = new Battle(GameMode.Survival).Begun();
            var panel = Object.FindObjectOfType<MapDeployPanelView>();
            var area = panel.transform.Find("MapScroll/Map/Path/Area").position;

            // The click uses the flight path area's position as both press and release point.
            panel.GetComponentInChildren<UIPointerClickHandler>().OnPointerClick(new PointerEventData(EventSystem.current) { position = area, pressPosition = area });

            // Unity's overloaded equality makes the destroyed panel compare equal to null.
            RunUntil(() => panel == null, "the map did not close", 3);
        }
    }
}
