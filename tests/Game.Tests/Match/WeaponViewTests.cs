using System.Text.RegularExpressions;
using Pellabex.Outpost.Game.Message;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Pooling;
using Pellabex.Senso.Math;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.Match.Battle;

namespace Game.Tests.Match
{
    /// <summary>The views of the weapons that the server deploys and fires, once the stand-in has started the match
    /// (user on team 0, so the Supply view is mirrored).</summary>
    public class WeaponViewTests : EngineTest
    {
        /// <summary>A mercenary of the class joins the match as the server's MercenaryIn brings it: full energy,
        /// weapons 2n + 1 and 2n + 2, beside the user.</summary>
        private static void Join(Battle battle, int id, string classId, byte team)
        {
            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryInMessage, id, 1u, team, classId, classId, At(4, 4), 1000f, 1000f, 1f, 0f, 2 * id + 1, 2 * id + 2, true);
        }

        [Fact]
        public void AnEngineersTurretShowsWithAHealthBarThatFollowsItsUpdatesAndGoesBackToItsPoolWithTheBarHidden()
        {
            using var battle = new Battle().Begun();
            Join(battle, 3, "engineer", 1);

            battle.Feed(WeaponMessageProcessor.ProcessWeaponInMessage, 300, "turret_gun", 3, 1u, 300f, At(5, 5));
            var view = battle.View.GetEntityView<TurretView>(battle.Game.GetWeapon(300));
            var bar = Field<TurretStatusView>(view, "turretStatusView");
            Assert.Same(battle.UI.EntityStatusContainerRectTransform, bar.transform.parent);
            Assert.True(bar.gameObject.activeSelf);

            battle.Feed(WeaponMessageProcessor.ProcessWeaponUpdateMessage, 300, 150f, At(5, 5, 45));
            var fill = Field<UnityEngine.UI.Image>(Field<GumSlider>(bar, "healthBarFillSlider"), "fillImage");
            RunUntil(() => Mathf.Approximately(fill.fillAmount, 0.5f), "the turret's bar did not fall to 150 of 300", 3);
            Assert.Equal("150", Field<TMP_Text>(bar, "healthText").text);
            Assert.True(bar.gameObject.activeSelf);

            battle.Feed(WeaponMessageProcessor.ProcessWeaponOutMessage, 300, new Point(5, 0, 5));
            MessageTests.AssertBackInPool(view);
            Assert.False(bar.gameObject.activeSelf);

            // Until the pool hands that view out again, the turrets of an engineer on the user's team take the others.
            Join(battle, 4, "engineer", 0);
            TurretView reused = null;
            for (int id = 301; reused != view; id++)
            {
                battle.Feed(WeaponMessageProcessor.ProcessWeaponInMessage, id, "turret_gun", 4, 1u, 300f, At(6, 6));
                reused = battle.View.GetEntityView<TurretView>(battle.Game.GetWeapon(id));
            }
            Assert.Same(bar, Field<TurretStatusView>(reused, "turretStatusView"));
            Assert.True(bar.gameObject.activeSelf);
            Assert.Equal("300", Field<TMP_Text>(bar, "healthText").text);
        }

        [Fact]
        public void AGuardiansShieldIsRaisedOnItsViewFlashesWhenHitAndDecaysBackToItsPool()
        {
            using var battle = new Battle().Begun();
            Join(battle, 3, "guardian", 1);

            battle.Feed(WeaponMessageProcessor.ProcessWeaponStartFiringMessage, 8);
            var shield = battle.View.GetMercenaryView(3).GetComponentInChildren<ShieldView>();
            Assert.True(shield.gameObject.activeInHierarchy);

            battle.Feed(ProjectileMessageProcessor.ProcessProjectileImpactMessage, 101, 8, new Point(4, 1, 4), 60f);
            Assert.True(Field<float>(shield, "impactTimer") > 0);

            battle.Feed(WeaponMessageProcessor.ProcessWeaponStopFiringMessage, 8);
            Assert.True(Field<ParticleSystem>(shield, "decayParticles").isPlaying);
            RunUntil(() => !shield.gameObject.activeSelf && shield.transform.parent == VfxPoolContainer.Instance.transform, "the shield did not go back to its pool", 3);
            AssertNoException();
        }

        [Fact]
        public void AimingAsAGuardianSendsFireUpdatesOnlyWhileTheShieldIsUp()
        {
            using var battle = new Battle().Begun();
            // The user comes back as a guardian: its MercenaryOut, then its MercenaryIn with the new class.
            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryOutMessage, UserId);
            Join(battle, UserId, "guardian", 0);
            var stick = battle.SecondaryJoystick;

            // The aim's start sends one update for a shield-bearer; each Press after it drags the held stick.
            InputTests.Press(stick, new Vector2(60, 0));
            InputTests.Press(stick, new Vector2(0, 60));
            battle.Feed(WeaponMessageProcessor.ProcessWeaponStartFiringMessage, 2 * UserId + 2);
            InputTests.Press(stick, new Vector2(-60, 0));
            battle.Feed(WeaponMessageProcessor.ProcessWeaponStopFiringMessage, 2 * UserId + 2);
            InputTests.Press(stick, new Vector2(0, -60));
            InputTests.Release(stick, new Vector2(0, -60));

            RunUntil(() => battle.Server.Output.Contains("fire special False"), "the aim's release fired nothing", 3);
            Assert.Equal(2, Regex.Matches(battle.Server.Output, "fire update").Count);
        }
    }
}
