/*
 * Tests the collision and ballistics code against a single wall tile one unit tall, and then
 * inside a running Supply game. The unit tests cover which face a moving cylinder meets and at
 * what fraction of its path, how segments that start inside or on a face are reported, when two
 * cylinders overlap, and when ballistics returns no speed. The grenade tests build a match through
 * SensoTest's helpers. They fire the soldier at a point along x and tick at 10 Hz until the
 * grenade meets the ground or dies.
 */
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Physics;
using Xunit;

namespace Game.Tests.Senso
{
    public class PhysicsTests : SensoTest
    {
        /// <summary>The tile at (0, 0), one unit tall, as Game.CollideWithTiles builds it.</summary>
        private static Box Wall => new Box(-0.5f, 0.5f, 0.5f, -0.5f, 1f, 0f);

        /// <summary>
        /// Each row gives a start point, the cylinder's end point, the face expected and the
        /// fraction of the path at the first contact. A miss is expected to report position 2. The
        /// last row passes over the wall because the cylinder's base stays at y 1.5.
        /// </summary>
        [Theory]
        [InlineData(-2f, 0.5f, 0f, 0f, 0.5f, 0f, CollisionSide.Left, 0.55f)]
        [InlineData(2f, 0.5f, 0f, 0f, 0.5f, 0f, CollisionSide.Right, 0.55f)]
        [InlineData(0f, 0.5f, -2f, 0f, 0.5f, 0f, CollisionSide.Bottom, 0.55f)]
        [InlineData(0f, 0.5f, 2f, 0f, 0.5f, 0f, CollisionSide.Top, 0.55f)]
        [InlineData(0f, 3f, 0f, 0f, 0f, 0f, CollisionSide.Front, 2f / 3f)]
        [InlineData(0f, -2f, 0f, 0f, 0.5f, 0f, CollisionSide.Back, 0.8f)]
        [InlineData(-2f, 0.5f, 2f, -2f, 0.5f, -2f, CollisionSide.None, 2f)]
        [InlineData(-2f, 1.5f, 0f, 0f, 1.5f, 0f, CollisionSide.None, 2f)]
        public void CylinderAgainstBoxHitsTheFaceItComesFrom(float fromX, float fromY, float fromZ, float toX, float toY, float toZ, CollisionSide side, float at)
        {
            // The cylinder stands on its position, with radius 0.4 and height 1. In the Left row
            // its side meets the face at x -0.5 when its centre is at -0.9. That is 1.1 of the 2
            // units travelled, so 0.55. In the Front row its base meets the top at y 1 after 2 of
            // 3 units, so 2/3.
            var target = new Cylinder(new Point(toX, toY, toZ), 0.4f, 1f);

            var hit = Collisions.CylinderVsBox(new Point(fromX, fromY, fromZ), target, Wall);

            Assert.Equal(side, hit.Side);
            // The fraction is compared to three decimal places.
            Assert.Equal(at, hit.SegmentPosition, 3);
        }

        [Fact]
        public void SegmentStartingInsideIsInsideAndOneStartingOnAFaceHitsIt()
        {
            // The segment starts at x 0.2, within the wall's half width of 0.5. It is therefore
            // reported as Inside at position 0.
            var inside = Collisions.SegmentBoxCollision(new Point(0.2f, 0.5f, 0), new Point(3, 0.5f, 0), Wall);
            // A start exactly on the top face at y 1, moving down, counts as a Front hit at 0
            // rather than as Inside.
            var onTop = Collisions.SegmentBoxCollision(new Point(0, 1, 0), new Point(0, 0, 0), Wall);

            Assert.Equal((CollisionSide.Inside, 0f), (inside.Side, inside.SegmentPosition));
            Assert.Equal((CollisionSide.Front, 0f), (onTop.Side, onTop.SegmentPosition));
        }

        [Fact]
        public void CylindersMeetOnlyWhenTheyOverlapInHeightAndOnTheGround()
        {
            var a = new Cylinder(new Point(0, 0, 0), 0.4f, 1f);

            // On the ground the centres are 0.7 apart, less than the summed radii of 0.8. The
            // heights 0 to 1 and 0.5 to 1.5 also overlap.
            Assert.True(Collisions.CylinderVsCylinder(a, new Cylinder(new Point(0.7f, 0.5f, 0), 0.4f, 1f)));
            Assert.False(Collisions.CylinderVsCylinder(a, new Cylinder(new Point(0.9f, 0, 0), 0.4f, 1f)));
            // A base at 1.1 sits above the other cylinder's top at 1. The next line checks the
            // same pair in the other argument order.
            Assert.False(Collisions.CylinderVsCylinder(a, new Cylinder(new Point(0, 1.1f, 0), 0.4f, 1f)));
            Assert.False(Collisions.CylinderVsCylinder(new Cylinder(new Point(0, 1.1f, 0), 0.4f, 1f), a));
        }

        [Theory]
        [InlineData(0f, 10f, 1f)]
        [InlineData(5f, 0f, 1f)]
        [InlineData(5f, 10f, 0f)]
        public void BallisticsHasNoSolutionWithoutRangeGravityOrHorizontalSpeed(float range, float speedXZ, float gravity)
        {
            // Gravity is passed as -20 times the row's value, so the last row passes zero. Each
            // row zeroes one input, and the speed returned must then have X and Y of 0.
            var speed = Ballistics.GetSpeedForRange(range, -20f * gravity, 1f, new Point(speedXZ, 6, 0));

            Assert.Equal((0f, 0f), (speed.X, speed.Y));
        }

        /// <summary>
        /// The grenade (gravity -20, launched half a unit up) is given the speed for the range and lands that far from where it
        /// left. At 10 Hz a tick moves it before gravity acts, which carries it up to two ticks of travel further.
        /// </summary>
        [Theory]
        [InlineData(3f)]
        [InlineData(6f)]
        public void AGrenadeLandsAtTheRangeItWasFiredAt(float range)
        {
            var (game, grenade, launch, step) = FireGrenade(range);

            TickUntil(game, () => grenade.LastCollisionResult?.Front == true);

            // The step is the grenade's horizontal speed module. The landing may lie up to two
            // steps beyond the range.
            Assert.InRange(Point.DistanceXZ(launch, grenade.Collider.Position), range, range + 2 * step);
            Assert.Equal(0f, grenade.Angle, 3);
        }

        [Fact]
        public void AGrenadeFiredBeyondItsRangeIsAimedAtItAndExpiresThere()
        {
            var (game, grenade, launch, step) = FireGrenade(12f);

            var updates = TickUntil(game, () => !grenade.Alive);

            // Asked for 12, the grenade comes to rest about 7 units out, within one step.
            Assert.InRange(Point.DistanceXZ(launch, grenade.Collider.Position), 7f, 7f + step);
            Assert.Contains(updates, u => u is GameUpdate_ProjectileOut o && o.Projectile == grenade);
        }

        /// <summary>
        /// Opens a 30 by 30 walled map and places the soldier at (5, 15). It gives the special
        /// weapon energy 1 and requests fire at a point range units further along x. It ticks until
        /// the first projectile exists, then returns the game, that projectile, its position at
        /// that tick as the launch point, and its horizontal speed module.
        /// </summary>
        private (Pellabex.Senso.Model.Game, Projectile, Point, float) FireGrenade(float range)
        {
            var game = Supply(Open(30));
            var soldier = Join(game, "soldier", 0);
            Start(game);
            Place(soldier, 5, 15);
            soldier.SpecialWeapon.Energy = 1;

            soldier.RequestFire(true, 5 + range, 15);
            TickUntil(game, () => game.GetProjectiles().Length == 1);
            var grenade = game.GetProjectiles()[0];
            return (game, grenade, grenade.Collider.Position, Point.ModuleXZ(grenade.Speed));
        }
    }
}
