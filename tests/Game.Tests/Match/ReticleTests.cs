using System.Collections.Generic;
using System.Reflection;
using Pellabex.Outpost.Game.Message;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Graphics;
using UnityEngine;
using Xunit;
using static Game.Tests.Match.Battle;
using static Game.Tests.Match.InputTests;

namespace Game.Tests.Match
{
    /// <summary>The reticles that the fire helpers draw while the user aims (the soldier's rifle and grenade
    /// launcher; the Supply view is mirrored, so the user at (4, 4) stands at (19, 19)).</summary>
    public class ReticleTests : EngineTest
    {
        private static IReticleView[] Reticles(Battle battle, int mercenaryId) =>
            Field<IReticleView[]>(battle.View.GetMercenaryView(mercenaryId), "reticleViews");

        /// <summary>How far the straight reticle's quad reaches from its near edge.</summary>
        private static float Length(StraightReticleView reticle)
        {
            var vertices = Field<Mesh>(reticle, "mesh").vertices;
            return vertices[1].z - vertices[0].z;
        }

        private static Color ReticleColor() =>
            ((Dictionary<int, Color>)typeof(Shader).GetField("globalColors", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))[ShaderProperties.ReticleColor];

        [Fact]
        public void AimingTheRifleDrawsItsStraightReticleToItsRangeOrToTheWallInTheWay()
        {
            using var battle = new Battle().Begun();
            var reticle = Assert.IsType<StraightReticleView>(Reticles(battle, UserId)[(int)FireHelperType.Primary]);

            // Left in the view, towards open ground.
            Press(battle.SecondaryJoystick, new Vector2(-150, 0));
            FrameLoop.Tick();
            Assert.True(reticle.isActiveAndEnabled);
            Assert.Equal(8f, Length(reticle), 3);
            Release(battle.SecondaryJoystick, new Vector2(-150, 0));
            Assert.False(reticle.isActiveAndEnabled);

            // Right in the view: the arena's edge wall stands at x 23, 3.5 beyond the muzzle at 19.5.
            Press(battle.SecondaryJoystick, new Vector2(150, 0));
            FrameLoop.Tick();
            Assert.Equal(3.5f, Length(reticle), 3);
            AssertNoException();
        }

        [Fact]
        public void AShotgunsHelperHoldsTheAngleReticleAndAGrenadesTheArc()
        {
            using var battle = new Battle().Begun();
            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryInMessage, 9, 1u, (byte)1, "engineer", "Eve", At(10, 10), 100f, 100f, 1f, 0f, 20, 21, true);

            var shotgun = Assert.IsType<AngleReticleSlicedView>(Reticles(battle, 9)[(int)FireHelperType.Primary]);
            Assert.Equal(30f, Field<float>(shotgun, "angle"));
            Assert.Equal(5f, Field<float>(shotgun, "range"));
            var grenade = Assert.IsType<BallisticArcReticleView>(Reticles(battle, UserId)[(int)FireHelperType.Special]);
            Assert.Equal(2f, Field<float>(grenade, "areaRadius"));
            Assert.Equal(6f, Field<float>(grenade, "vy"));
            // The flare's expire effect sets off no explosion: the area keeps its size.
            var flare = Assert.IsType<BallisticArcReticleView>(Reticles(battle, UserId)[(int)FireHelperType.Flare]);
            Assert.Equal(3f, Field<float>(flare, "areaRadius"));
        }

        [Fact]
        public void AWeaponWithNoEnergyColoursTheReticlesForNoFire()
        {
            using var battle = new Battle().Begun();

            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryUpdateMessage, UserId, At(4, 4), 1000f, 1000f, 0f, 0f, 0f);
            Press(battle.SecondaryJoystick, new Vector2(-150, 0));
            Assert.Equal(new Color(1f, 0f, 0f, 0.5f), ReticleColor());
            Release(battle.SecondaryJoystick, new Vector2(-150, 0));

            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryUpdateMessage, UserId, At(4, 4), 1000f, 1000f, 1f, 0f, 0f);
            Press(battle.SecondaryJoystick, new Vector2(-150, 0));
            Assert.Equal(new Color(1f, 1f, 1f, 0.5f), ReticleColor());
        }
    }
}
