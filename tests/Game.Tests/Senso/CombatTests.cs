/*
 * Each test builds an arena with the base-class helpers, sets single tiles, joins mercenaries by
 * class and team, starts the game and places them. It then drives the game with joystick or fire
 * requests over a counted number of ticks and checks positions, energies and the updates those
 * ticks returned. The traced numbers share one geometry: angle 0 heads along +X and 90 along +Z,
 * and a tile's faces lie half a unit either side of its index. Untouched energies read 1000 for a
 * soldier, 800 for a sniper, 1200 for an engineer and 1400 for a guardian.
 */
using System.Linq;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Xunit;

namespace Game.Tests.Senso
{
    /// <summary>Movement, tile collisions, weapons, impacts and explosions, on a 16 x 16 walled arena at 10 Hz.</summary>
    public class CombatTests : SensoTest
    {
        /// <summary>
        /// Both mercenaries get the same full joystick at angle 0 for ten ticks, one second; the
        /// only difference is row z = 10, refilled with default tiles from x = 1 to 14, where the
        /// wader starts.
        /// </summary>
        [Fact]
        public void AMercenaryWalksWhereTheJoystickPointsAndWadesSlowerInWater()
        {
            var map = Open(16);
            for (var x = 1; x < 15; x++)
            {
                map.Tiles[x, 10] = new Tile();
            }
            var game = Supply(map);
            var walker = Join(game, "soldier", 0);
            var wader = Join(game, "soldier", 1);
            Start(game);
            Place(walker, 2, 5);
            Place(wader, 2, 10);

            foreach (var mercenary in new[] { walker, wader })
            {
                mercenary.JoystickAngle = 0;
                mercenary.JoystickIntensity = 1;
            }
            Tick(game, 10);

            // Angle 0 moves along +X only, so the walker's Z stays at its placed 5.
            Assert.Equal((0f, 5f), (walker.Angle, walker.Collider.Position.Z));
            Assert.InRange(walker.Collider.Position.X, 4f, 6f);
            // A step of 0.3 to 0.4 a tick over ten ticks is 3 to 4 units, which from x = 2 agrees
            // with the 4 to 6 range above.
            Assert.InRange(walker.LastMoveDelta.X, 0.3f, 0.4f);
            // The wader must move more than 0.1 yet at most half the walker's distance; with the
            // walker at 5.5 the wader may reach no further than 3.75.
            Assert.InRange(wader.Collider.Position.X - 2, 0.1f, (walker.Collider.Position.X - 2) / 2);
        }

        /// <summary>
        /// Five height-16 tiles form a plus around (7, 8), and each row walks into one arm. A stop
        /// is the face, less a 0.001 gap and 0.4: from x = 3 at angle 0 the face of tile (6, 8) is
        /// at 5.5, giving 5.099; from z = 12 at 270 the face of tile (7, 9) is at 9.5, giving
        /// 9.901.
        /// </summary>
        [Theory]
        [InlineData(3f, 8f, 0f, 5.099f, 8f)]
        [InlineData(11f, 8f, 180f, 8.901f, 8f)]
        [InlineData(7f, 4f, 90f, 7f, 6.099f)]
        [InlineData(7f, 12f, 270f, 7f, 9.901f)]
        public void AWallStopsAMercenaryOnTheFaceItWalksInto(float x, float z, float angle, float stopX, float stopZ)
        {
            var map = Open(16);
            map.Tiles[7, 7] = map.Tiles[7, 8] = map.Tiles[7, 9] = map.Tiles[6, 8] = map.Tiles[8, 8] = new Tile { Height = 16 };
            var game = Supply(map);
            var soldier = Join(game, "soldier", 0);
            Start(game);
            Place(soldier, x, z, angle);

            soldier.JoystickAngle = angle;
            soldier.JoystickIntensity = 1;
            // Three seconds at the walk test's 3 to 4 units a second is far more than the roughly
            // 2-unit approach, so the mercenary ends pressed against the face.
            Tick(game, 30);

            Assert.Equal(stopX, soldier.Collider.Position.X, 3);
            Assert.Equal(stopZ, soldier.Collider.Position.Z, 3);
            // Still pushing into the face on the last tick, the move reports a collision.
            Assert.True(soldier.LastCollisionResult.Any);
        }

        [Fact]
        public void ARifleShotFliesAtTheAimUntilItsRangeIsSpent()
        {
            var game = Supply(Open(16));
            var soldier = Join(game, "soldier", 0);
            Start(game);
            Place(soldier, 8, 2);

            // Aiming from (8, 2) at (8, 8) points straight along +Z, angle 90.
            soldier.RequestFire(false, 8, 8);
            var updates = TickUntil(game, () => game.GetProjectiles().Length == 1);
            var bullet = game.GetProjectiles()[0];

            Assert.Equal(90f, bullet.Angle);
            // The bullet spawns 0.5 ahead of the shooter at z = 2.5, at height 0.501.
            Assert.Equal(new Point(8, 0.501f, 2.5f).ToString(), bullet.Collider.Position.ToString());
            // Speed is a step of 2 a tick along Z; rounding X absorbs the float residue of cos
            // 90°.
            Assert.Equal((0f, 0f, 2f), ((float)System.Math.Round(bullet.Speed.X, 4), bullet.Speed.Y, bullet.Speed.Z));
            // One shot costs a sixth of the rifle's energy, leaving 5/6.
            Assert.Equal(5f / 6f, soldier.Weapon.Energy, 4);
            // Only these four kinds are kept, and they must come in this order.
            Assert.Equal(new[] { typeof(GameUpdate_WeaponStartFiring), typeof(GameUpdate_WeaponFire), typeof(GameUpdate_ProjectileIn), typeof(GameUpdate_WeaponStopFiring) },
                updates.Where(u => u is GameUpdate_WeaponStartFiring || u is GameUpdate_WeaponFire || u is GameUpdate_ProjectileIn || u is GameUpdate_WeaponStopFiring).Select(u => u.GetType()));
            Assert.True(soldier.Revealed);

            // The range is spent at z = 10.5, 8 units from the start, four steps of 2.
            var flight = TickUntil(game, () => !bullet.Alive);

            Assert.Equal(10.5f, bullet.Collider.Position.Z, 3);
            Assert.Empty(game.GetProjectiles());
            Assert.Contains(flight, u => u is GameUpdate_ProjectileOut);
        }

        [Fact]
        public void ARifleEmptiesAfterSixShotsAndFiresAgainOnceReloaded()
        {
            var game = Supply(Open(16));
            var soldier = Join(game, "soldier", 0);
            Start(game);
            Place(soldier, 2, 8);

            var shots = 0;
            // Seven requests seven ticks apart; each shot takes a sixth of the energy, so the
            // seventh request finds none left.
            for (var i = 0; i < 7; i++)
            {
                soldier.RequestFire(false, 8, 8);
                shots += Tick(game, 7).OfType<GameUpdate_ProjectileIn>().Count();
            }

            Assert.Equal(6, shots);
            Assert.False(soldier.Weapon.CanFire());
            Assert.Equal(0f, soldier.Weapon.Energy, 4);
            // The reload must finish within 10 ticks, after which one request again yields exactly
            // one bullet within 2 ticks.
            TickUntil(game, () => soldier.Weapon.CanFire(), 10);
            soldier.RequestFire(false, 8, 8);
            Assert.Single(Tick(game, 2).OfType<GameUpdate_ProjectileIn>());
        }

        [Fact]
        public void AShotgunFiresItsWholeSpreadAtOnce()
        {
            var game = Supply(Open(16));
            var engineer = Join(game, "engineer", 0);
            Start(game);
            Place(engineer, 2, 8);

            // From (2, 8) to (2, 12) is straight along +Z, angle 90.
            engineer.RequestFire(false, 2, 12);
            TickUntil(game, () => game.GetProjectiles().Length > 0);
            var angles = game.GetProjectiles().Select(p => p.Angle).OrderBy(a => a).ToArray();

            Assert.Equal(5, angles.Length);
            // Five pellets 6 degrees apart and centred on 90: 78, 84, 90, 96 and 102.
            Assert.All(angles.Zip(angles.Skip(1)), pair => Assert.Equal(6f, pair.Second - pair.First, 3));
            Assert.Equal(90f, angles.Average(), 3);
            // The whole spread costs a quarter of the shotgun's energy, once.
            Assert.Equal(0.75f, engineer.Weapon.Energy, 4);
        }

        [Fact]
        public void ABulletPassesAlliesAndHurtsTheFirstEnemyItReaches()
        {
            // The spots along z = 8 follow the bullet: it starts at 2.5 and steps 2 a tick,
            // reaching 4.5 where the ally stands, then 6.5, the enemy.
            var game = Supply(Open(16), perTeam: 2);
            var soldier = Join(game, "soldier", 0);
            var ally = Join(game, "sniper", 0);
            var enemy = Join(game, "engineer", 1);
            var behind = Join(game, "engineer", 1);
            Start(game);
            Place(soldier, 2, 8);
            Place(ally, 4.5f, 8);
            Place(enemy, 6.5f, 8);
            Place(behind, 8.5f, 8);

            soldier.RequestFire(false, 12, 8);
            var updates = Tick(game, 6);

            // Only the first enemy loses energy, 1200 to 1140; the ally keeps 800 and the engineer
            // behind keeps 1200 because the bullet stops at its first enemy.
            Assert.Equal((800f, 1140f, 1200f), (ally.Energy, enemy.Energy, behind.Energy));
            var impact = Assert.Single(updates.OfType<GameUpdate_ProjectileImpact>());
            Assert.Equal((enemy, "rifle_hit", 60f), (impact.Entity, impact.EffectId, impact.Damage));
            // Here the damage effect's duration equals the 60 dealt; the battery test shows it at
            // 0 when nothing lands.
            Assert.Contains(updates, u => u is GameUpdate_MercenaryEffect e && e.Mercenary == enemy && e.Effect == "damage" && e.Duration == 60);
            // Landing the hit leaves the shooter's special weapon at 0.1 energy.
            Assert.Equal(0.1f, soldier.SpecialWeapon.Energy, 4);
            Assert.True(enemy.Revealed);
            Assert.Empty(game.GetProjectiles());
        }

        [Fact]
        public void BatteriesRaiseDamageAndInvulnerableTargetsTakeNone()
        {
            var game = Supply(Open(16));
            var soldier = Join(game, "soldier", 0);
            var enemy = Join(game, "engineer", 1);
            Start(game);
            Place(soldier, 2, 8);
            Place(enemy, 6.5f, 8);
            // The large battery scales rifle damage: 60 becomes 66, a tenth more.
            soldier.AddItem(new Battery(game, Entity.GetNewId(), Model.GetBatteryById("battery_large")));

            soldier.RequestFire(false, 12, 8);
            Tick(game, 6);
            // Invulnerability is set only after the first hit, so the second shot is the one that
            // must deal nothing.
            enemy.SetInvulnerability(20);
            soldier.RequestFire(false, 12, 8);
            var updates = Tick(game, 7);

            // The energy shows one hit of 66 and no second one.
            Assert.Equal(1200f - 66f, enemy.Energy, 3);
            Assert.Contains(updates, u => u is GameUpdate_MercenaryEffect e && e.Mercenary == enemy && e.Effect == "damage" && e.Duration == 0);
        }

        [Fact]
        public void ARaisedShieldTakesTheEnemyShotThatWouldHaveHitItsOwnerUnlessTheShotComesFromOutsideItsArc()
        {
            var game = Supply(Open(16));
            var soldier = Join(game, "soldier", 0);
            var guardian = Join(game, "guardian", 1);
            Start(game);
            Place(soldier, 2, 8);
            // The rifle shot, 2 a tick from 2.5, lands 0.2 short of the guardian.
            Place(guardian, 6.7f, 8);
            // Full special energy lets the shield be raised at once.
            guardian.SpecialWeapon.Energy = 1;

            // The shield is raised and aimed back at the soldier at (2, 8), so the incoming shot
            // enters its arc.
            guardian.RequestFire(true, 2, 8);
            guardian.RequestAim(true, 2, 8);
            TickUntil(game, () => guardian.SpecialWeapon.IsFiring());
            soldier.RequestFire(false, 12, 8);
            var updates = Tick(game, 6);

            var impact = Assert.Single(updates.OfType<GameUpdate_ProjectileImpact>());
            Assert.Equal((guardian.SpecialWeapon, "rifle_hit", 60f), (impact.Entity, impact.EffectId, impact.Damage));
            Assert.Contains(updates, u => u is GameUpdate_WeaponUpdate w && w.Weapon == guardian.SpecialWeapon);
            // The guardian keeps its 1400 while the shield takes the 60, reading 340.
            Assert.Equal((1400f, 340f), (guardian.Energy, guardian.SpecialWeapon.Health));

            // Aiming toward (12, 8) turns the shield's arc away from the shooter.
            guardian.RequestAim(true, 12, 8);
            soldier.RequestFire(false, 12, 8);
            Tick(game, 6);

            Assert.True(guardian.SpecialWeapon.IsFiring());
            // The shield stays up and unharmed; this time the guardian loses the 60.
            Assert.Equal((1400f - 60f, 340f), (guardian.Energy, guardian.SpecialWeapon.Health));
        }

        [Fact]
        public void AStunShotIsGuidedByItsShooterAndFreezesItsTarget()
        {
            var game = Supply(Open(16));
            var sniper = Join(game, "sniper", 0);
            var enemy = Join(game, "engineer", 1);
            Start(game);
            Place(sniper, 2, 8);
            Place(enemy, 7.5f, 8);
            sniper.SpecialWeapon.Energy = 1;

            sniper.RequestFire(true, 12, 8);
            // Guiding begins once the sniper's GuidedProjectile is set.
            var guided = TickUntil(game, () => sniper.GuidedProjectile != null);
            var stun = game.GetProjectiles()[0];
            var shooterAt = sniper.Collider.Position;
            // Full joystick intensity goes to steering the shot, not walking, which the position
            // check below confirms.
            sniper.JoystickIntensity = 1;
            var flight = TickUntil(game, () => !stun.Alive, 20);

            Assert.Contains(guided, u => u is GameUpdate_MercenaryStartGuidingProjectile);
            Assert.Contains(flight, u => u is GameUpdate_MercenaryStopGuidingProjectile);
            Assert.Equal(shooterAt, sniper.Collider.Position);
            // The stun shot deals 50 to the 1200 engineer.
            Assert.Equal(1200f - 50f, enemy.Energy);
            Assert.Contains(flight, u => u is GameUpdate_MercenaryEffect e && e.Effect == "stun" && e.Duration == 20);

            enemy.JoystickIntensity = 1;
            var stunnedAt = enemy.Collider.Position;
            // Fifteen ticks into the 20-tick stun the engineer has not moved despite its joystick;
            // ten more, 25 in all, and it has.
            Tick(game, 15);
            Assert.Equal(stunnedAt, enemy.Collider.Position);
            Tick(game, 10);
            Assert.NotEqual(stunnedAt, enemy.Collider.Position);
        }

        [Fact]
        public void AGuidedShotTurnsAfterItsShootersJoystick()
        {
            var game = Supply(Open(30));
            var sniper = Join(game, "sniper", 0);
            Start(game);
            Place(sniper, 3, 15);
            sniper.SpecialWeapon.Energy = 1;

            sniper.RequestFire(true, 20, 15);
            TickUntil(game, () => sniper.GuidedProjectile != null);
            var stun = sniper.GuidedProjectile;
            // Joystick 320 is the same heading as -40, 40 degrees off the shot's starting heading
            // of 0.
            sniper.JoystickAngle = 320;
            sniper.JoystickIntensity = 1;
            var angles = Enumerable.Range(0, 3).Select(_ => { Tick(game); return stun.Angle; }).ToArray();

            // The heading turns at most 20 degrees a tick: 0 to 340, then 320, where it holds.
            Assert.Equal(new[] { 340f, 320f, 320f }, angles.Select(a => (float)System.Math.Round(a, 3)));
            Assert.Equal(-40f, stun.Speed.Angle(), 3);
            // The speed points along -40 with an XZ size of 2.5 a tick.
            Assert.Equal(2.5f, stun.Speed.ModuleXZ(), 3);
        }

        [Fact]
        public void AnEngineersShellDeploysATurretThatShootsTheNearestEnemyUntilItsTimeRunsOut()
        {
            var game = Supply(Open(20), perTeam: 2);
            var engineer = Join(game, "engineer", 0);
            var near = Join(game, "soldier", 1);
            var far = Join(game, "soldier", 1);
            Start(game);
            Place(engineer, 3, 10);
            Place(near, 12, 13);
            Place(far, 17, 17);
            engineer.SpecialWeapon.Energy = 1;

            engineer.RequestFire(true, 8, 10);
            // Waits up to 30 ticks for the shell to deploy; the WeaponIn update carries the turret
            // weapon.
            var deploy = TickUntilUpdate<GameUpdate_WeaponIn>(game, 30);
            var turret = deploy.OfType<GameUpdate_WeaponIn>().Single().Weapon;
            var deployedAt = game.Tick;
            // The fight runs until the turret's WeaponOut, within 120 ticks.
            var fight = TickUntilUpdate<GameUpdate_WeaponOut>(game, 120);

            Assert.Equal(("turret_gun", engineer), (turret.CmWeapon.Id, turret.Mercenary));
            // The targeting update for the nearer soldier may come during the deploy ticks, so
            // both lists are searched.
            Assert.Contains(fight.Concat(deploy), u => u is GameUpdate_WeaponSetTarget t && t.Mercenary == near);
            Assert.DoesNotContain(fight, u => u is GameUpdate_WeaponSetTarget t && t.Mercenary == far);
            // One shot a second (FireDelay 1 s) from its first second on, until its 10 s Duration ends it.
            Assert.Equal(100, game.Tick - deployedAt);
            Assert.Equal(9, fight.OfType<GameUpdate_ProjectileIn>().Count(p => p.Projectile.Weapon == turret));
            Assert.Contains(fight, u => u is GameUpdate_ProjectileImpact i && i.Entity == near && i.EffectId == "turret_hit");
            // The soldier at (17, 17) is never targeted and keeps its 1000.
            Assert.Equal(1000f, far.Energy);
            Assert.False(turret.Alive);
        }

        [Fact]
        public void ASniperBulletPiercesEveryEnemyInLineButNotAWall()
        {
            var map = Open(16);
            // The height-16 tile at (12, 8) stands between the second soldier and the walled one.
            map.Tiles[12, 8] = new Tile { Height = 16 };
            var game = Supply(map, perTeam: 3);
            var sniper = Join(game, "sniper", 0);
            var first = Join(game, "soldier", 1);
            var second = Join(game, "soldier", 1);
            var walled = Join(game, "soldier", 1);
            Start(game);
            Place(sniper, 2, 8);
            Place(first, 6.5f, 8);
            Place(second, 10.5f, 8);
            Place(walled, 14.5f, 8);

            sniper.RequestFire(false, 14, 8);
            var updates = Tick(game, 8);

            // Each soldier in line loses 250 of its 1000; the one behind the wall is untouched.
            Assert.Equal((750f, 750f, 1000f), (first.Energy, second.Energy, walled.Energy));
            Assert.Equal(2, updates.OfType<GameUpdate_ProjectileImpact>().Count());
            // A single ProjectileOut: the bullet passes both soldiers and ends at the wall.
            Assert.Single(updates.OfType<GameUpdate_ProjectileOut>());
        }

        [Fact]
        public void AGrenadeRisesThroughATallWallAndBouncesBackOffOneItFallsAgainst()
        {
            var map = Open(20);
            // Tile 5, 64 high, lies between the soldier at x = 3 and the aim at x = 9; tile 10, 32
            // high, stands just past the aim.
            map.Tiles[5, 8] = new Tile { Height = 64 };
            map.Tiles[10, 8] = new Tile { Height = 32 };
            var game = Supply(map);
            var soldier = Join(game, "soldier", 0);
            Start(game);
            Place(soldier, 3, 8);
            soldier.SpecialWeapon.Energy = 1;

            soldier.RequestFire(true, 9, 8);
            TickUntil(game, () => game.GetProjectiles().Length == 1);
            var grenade = game.GetProjectiles()[0];
            // A negative X speed marks the rebound, which must come within 15 ticks.
            TickUntil(game, () => grenade.Speed.X < 0, 15);

            Assert.True(grenade.LastCollisionResult.Left);
            // The rebound is not counted in Bounces, and X rests at tile 10's face, 9.5, less the
            // 0.001 gap and the grenade's 0.1: 9.399.
            Assert.Equal((0, 10f - 0.5f - 0.001f - 0.1f), (grenade.Bounces, grenade.Collider.Position.X));
            TickUntil(game, () => !grenade.Alive, 15);
            // It comes to rest between the two walls, past tile 5 and short of the rebound point.
            Assert.InRange(grenade.Collider.Position.X, 6f, 9.4f);
        }

        [Fact]
        public void AGrenadeBlastHurtsEnemiesAndBreaksWallsThatGrowBack()
        {
            var map = Open(16);
            // A 5 by 7 block of breakable, regenerating height-16 tiles of type 3 covers x 9 to 13
            // and z 5 to 11.
            for (var x = 9; x <= 13; x++)
            {
                for (var z = 5; z <= 11; z++)
                {
                    map.Tiles[x, z] = new Tile { Breakable = true, Regeneration = 1, Height = 16, Type = 3 };
                }
            }
            // One plain height-16 tile inside the block, at (11, 8), is not breakable.
            map.Tiles[11, 8] = new Tile { Height = 16 };
            var game = Supply(map);
            var soldier = Join(game, "soldier", 0);
            var enemy = Join(game, "engineer", 1);
            Start(game);
            Place(soldier, 2, 8);
            Place(enemy, 8, 8);
            soldier.SpecialWeapon.Energy = 1;

            soldier.RequestFire(true, 9.5f, 8);
            // Ticks, at most 40, until tile (10, 8) has been broken.
            var updates = TickUntil(game, () => game.World.GetTile(10, 8).Walkable, 40);

            var blast = Assert.Single(updates.OfType<GameUpdate_ExplosionIn>()).Explosion;
            var destroyed = updates.OfType<GameUpdate_TileDestroyed>().Select(u => (u.Tile.X, u.Tile.Z)).ToArray();
            Assert.Equal(8, destroyed.Length);
            // Every broken tile lies within one tile of the blast's tile: a blast on (10, 8)
            // reaches the nine tiles from x 9 to 11 and z 7 to 9, and the plain tile at (11, 8)
            // holds, leaving eight.
            Assert.All(destroyed, t => Assert.True(System.Math.Abs(t.X - blast.TileX) <= 1 && System.Math.Abs(t.Z - blast.TileZ) <= 1));
            // A broken tile becomes walkable and loses its height and breakability but keeps its
            // regeneration and type.
            Assert.Equal(new Tile { Walkable = true, Regeneration = 1, Type = 3 }, game.World.GetTile(destroyed[0].X, destroyed[0].Z));
            Assert.Equal(new Tile { Height = 16 }, game.World.GetTile(11, 8));
            // The engineer at (8, 8) takes the blast's 150.
            Assert.Equal(1200f - 150f, enemy.Energy);
            Assert.Contains(updates, u => u is GameUpdate_ExplosionImpact i && i.Entity == enemy && i.Damage == 150f);

            // Ten ticks, one second, regrow all eight tiles with their original fields.
            var regrowth = Tick(game, 10);

            Assert.Equal(8, regrowth.OfType<GameUpdate_TileRegenerated>().Count());
            Assert.Equal(new Tile { Breakable = true, Regeneration = 1, Height = 16, Type = 3 }, game.World.GetTile(destroyed[0].X, destroyed[0].Z));
        }
    }
}
