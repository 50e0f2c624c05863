using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Xunit;

namespace Game.Tests.Senso
{
    public class ModelDataTests : SensoTest
    {
        [Fact]
        public void TheMapReaderReadsWhatItsWriterWrote()
        {
            var map = MapOf("#b~", "c12");
            map.Tiles[1, 0].Regeneration = 7;
            map.BorderTile = new Tile { Height = 16, Type = 9 };
            map.SpawnAreas = new[] { Spawn(1, 2.5f, 3.5f, 2), Spawn(255, 1, 1) };
            map.SpawnAreas[1].Type = Shape.ShapeType.Cylinder;
            map.SpawnAreas[1].Initial = false;
            map.DropTargets = new[] { Area<Shape>(4, 5, 1.5f) };

            var read = ReadBack(map);

            Assert.Equal((3, 2), (read.Width, read.Height));
            Assert.Equal(map.Tiles, read.Tiles);
            Assert.Equal(map.BorderTile, read.BorderTile);
            Assert.Equal(2, read.SpawnAreas.Length);
            for (var i = 0; i < 2; i++)
            {
                var (a, b) = (map.SpawnAreas[i], read.SpawnAreas[i]);
                Assert.Equal((a.Type, a.Position, a.Size, a.Initial, a.TeamIndex), (b.Type, b.Position, b.Size, b.Initial, b.TeamIndex));
            }
            Assert.Equal((Shape.ShapeType.Box, new Point(4, 0, 5), new Point(1.5f, 1, 1.5f)), (read.DropTargets[0].Type, read.DropTargets[0].Position, read.DropTargets[0].Size));
        }

        [Fact]
        public void TheModelFromJsonLinksWhatItsIdsName()
        {
            var soldier = Model.GetClassById("soldier", 3);
            var turret = Model.GetWeaponById("turret_launcher").Projectile.ExpireEffect.DeployWeapon;
            var grenade = Model.GetProjectileById("grenade");

            Assert.Equal(("rifle", "grenade_launcher", "class_rarity_0"), (soldier.Weapon.Id, soldier.SpecialWeapon.Id, soldier.ClassRarity.Id));
            Assert.Equal(60f, soldier.Weapon.Projectile.EnemyEffect.Damage);
            Assert.Equal(("turret_gun", "turret_bullet"), (turret.Id, turret.Projectile.Id));
            Assert.Same(Model.GetExplosionById("grenade_explosion"), grenade.ExpireEffect.Explosion);
            Assert.Equal(150f, grenade.ExpireEffect.Explosion.EnemyEffect.Damage);
            Assert.Equal(new[] { 0.1f }, Model.GetWeaponById("rifle", 5).FireDelay);
            Assert.Equal(new[] { 0.5f, 0.5f, 0f }, soldier.Weapon.ProjectileOffset);
            Assert.Equal("trigger_drop_alarm", Model.GetWeaponById("flare_launcher").Projectile.ExpireEffect.SpecialAction);
        }

        [Fact]
        public void LookUpsFindArenasBatteriesRewardsAndLevelsAndNothingForUnknownIds()
        {
            var arena = Model.GetArenaByIndex(0);

            Assert.Same(arena, Model.GetArenaById("arena_0"));
            Assert.Equal((4, 3, 60f), (arena.SurvivalCrateCount, arena.SurvivalShrinks.Length, arena.SurvivalShrinks[0].Size));
            Assert.Equal((2, 0.4f), (Model.GetBatteryById("battery_large").Value, Model.GetBatteryById("battery_large").Radius));
            Assert.Equal(40f, Model.GetRewardById("reward_free").MinSoftCurrency.Apply(2));
            Assert.Equal(100, Model.GetUserLevelByLevel(2).LevelXp);
            Assert.Null(Model.GetArenaByIndex(7));
            Assert.Null(Model.GetWeaponById("nothing"));
            Assert.Null(Model.GetClassById("", 1));
            Assert.Null(Model.GetBatteryById(null));
        }
    }
}
