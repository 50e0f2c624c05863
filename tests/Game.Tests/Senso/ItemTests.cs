/*
 * Items enter and leave play in several ways: Survival places crates on typed tiles, shots break a
 * crate and drop its item, and a mercenary on that spot picks it up and gains its effect. A flare,
 * fired as the special, raises a drop alert whose special action spawns a falling crate, and
 * supply drops fill a target circle. Each test checks the updates returned by the ticks against
 * the game's crate and item collections.
 */
using System.Linq;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Xunit;

namespace Game.Tests.Senso
{
    /// <summary>Crates, the items they and the supply drops hold, pickups, flares and drop alerts.</summary>
    public class ItemTests : SensoTest
    {
        /// <summary>
        /// Tiles of type 1 and type 2 each get one crate; plain tiles get none.
        /// </summary>
        [Fact]
        public void SurvivalPutsACrateOnEachCrateTileUpToTheArenaCount()
        {
            var map = Open(16);
            map.Tiles[8, 8] = new Tile { Walkable = true, Type = 1 };
            map.Tiles[3, 12] = new Tile { Walkable = true, Type = 2 };
            map.Tiles[12, 3] = new Tile { Walkable = true, Type = 1 };
            var game = Survival(map);
            Join(game, "soldier", 0, 2, 2);
            Join(game, "sniper", 1, 13, 13);

            game.ProcessMatchmakingComplete(game.World.GetMap(), false, 0, 0);
            var updates = Tick(game, 5);

            var crates = updates.OfType<GameUpdate_CrateIn>().Select(u => u.Crate).ToArray();
            Assert.Equal(3, crates.Length);
            // Sorting the positions makes the order the crates came in irrelevant; each sits on
            // its tile's coordinates.
            Assert.Equal(new[] { (3f, 12f), (8f, 8f), (12f, 3f) }, crates.Select(c => (c.Collider.Position.X, c.Collider.Position.Z)).OrderBy(p => p));
            // Each crate starts with 500 energy and holds one item.
            Assert.All(crates, c => Assert.Equal((500f, 1), (c.Energy, c.items.Count)));
            Assert.All(crates, c => Assert.InRange(c.Collider.Position.Y, 0f, 0.01f));
        }

        /// <summary>The seed decides what the crate holds: a battery with seed 1, a flare with seed 2.</summary>
        [Theory]
        [InlineData(1, ItemType.Battery)]
        [InlineData(2, ItemType.Flare)]
        public void ACrateShotOpenDropsWhatItHeldForAMercenaryToPickUp(int seed, ItemType held)
        {
            // The seed is set before the map and game are built, so the crate's item comes out the
            // same each run.
            Seed(seed);
            var map = Open(16);
            map.Tiles[8, 8] = new Tile { Walkable = true, Type = 1 };
            var game = Survival(map, perTeam: 2);
            // The sniper fires along z = 8 through the crate at (8, 8); the soldier, a team-mate,
            // stands on the crate tile, where bullets pass allies.
            var sniper = Join(game, "sniper", 0, 3.5f, 8);
            var picker = Join(game, "soldier", 0, 8, 8);
            Start(game);
            var crate = game.Crates.Values.Single();
            var item = crate.items.Single();
            Assert.Equal(held, item.ItemType);

            sniper.RequestFire(false, 12, 8);
            Assert.Contains(Tick(game, 2), u => u is GameUpdate_CrateEnergyUpdate c && c.Crate == crate);
            // A 250 sniper hit halves the crate's 500, so the second shot breaks it.
            Assert.Equal(250f, crate.Energy);
            sniper.RequestFire(false, 12, 8);
            var second = Tick(game, 2);

            Assert.Contains(second, u => u is GameUpdate_CrateOut);
            Assert.Contains(second, u => u is GameUpdate_ItemIn i && i.Item == item);
            Assert.Empty(game.Crates);

            // The soldier already stands where the crate was; up to 400 ticks are allowed for the
            // item to be taken.
            var pickup = TickUntil(game, () => game.GetItems().Length == 0, 400);

            Assert.Contains(pickup, u => u is GameUpdate_ItemOut o && o.Item == item);
            Assert.Contains(pickup, u => u is GameUpdate_MercenaryItemCountUpdate c && c.Mercenary == picker && c.Type == item.ItemType);
            if (item is Battery battery)
            {
                Assert.Equal(battery.CmBattery.Value, picker.BatteryNumericalValue);
                // Max energy grows by the battery's percentage; an energy bonus of 20 would give
                // 1200.
                Assert.Equal(1000f * (1 + battery.CmBattery.EnergyBonus / 100f), picker.MaxEnergy, 3);
                Assert.Equal(battery.CmBattery.DamageBonus / 100f, picker.DamageBonus, 4);
            }
            else
            {
                Assert.True(picker.HasFlare);
                Assert.Contains(pickup, u => u is GameUpdate_MercenaryFlareStatusChange f && f.Status);
            }
        }

        [Fact]
        public void AFlareRaisesADropAlertWhereASpecialCrateThenFalls()
        {
            var game = Supply(Open(16));
            var soldier = Join(game, "soldier", 0);
            Start(game);
            Place(soldier, 3, 8);
            soldier.AddItem(new Flare(game, Entity.GetNewId()));

            soldier.RequestFire(true, 7, 8);
            var updates = TickUntilUpdate<GameUpdate_DropAlertIn>(game, 30);

            // Firing the special with a flare held uses the flare up and leaves the special weapon
            // at 0 energy.
            Assert.False(soldier.HasFlare);
            Assert.Equal(0f, soldier.SpecialWeapon.Energy);
            var alert = updates.OfType<GameUpdate_DropAlertIn>().Single().DropAlert;
            Assert.Equal("flare_launcher", alert.Weapon.CmWeapon.Id);

            // The action spawns a crate only when given the alert's own weapon; the soldier's
            // rifle spawns nothing.
            game.Server_ProcessSpecialAction(soldier.Weapon, "spawn_special_crate");
            Assert.Empty(game.Crates);
            game.Server_ProcessSpecialAction(alert.Weapon, "spawn_special_crate");
            var crate = game.Crates.Values.Single();

            // The special crate starts 4 above the alert and holds two batteries.
            Assert.Equal(new Point(alert.Collider.Position.X, 4, alert.Collider.Position.Z), crate.Collider.Position);
            Assert.Equal(new[] { ItemType.Battery, ItemType.Battery }, crate.items.Select(i => i.ItemType));
            TickUntil(game, () => crate.Collider.Position.Y < 0.01f, 100);
            // It falls straight down, landing at the alert's X and Z.
            Assert.Equal((alert.Collider.Position.X, alert.Collider.Position.Z), (crate.Collider.Position.X, crate.Collider.Position.Z));
        }

        [Fact]
        public void SuppliesDropOnTheTargetsEveryIntervalUntilFourteenLie()
        {
            var map = Open(16);
            // One drop target, a cylinder at (8, 0, 8) whose Size.X of 2 bounds the drops checked
            // below.
            map.DropTargets = new[] { new Shape { Type = Shape.ShapeType.Cylinder, Position = new Point(8, 0, 8), Size = new Point(2, 1, 0) } };
            var game = Supply(map, dropInterval: 2);
            Join(game, "soldier", 0);
            Start(game);

            var drops = Tick(game, 40).OfType<GameUpdate_ItemIn>().Select(u => u.Item).ToArray();

            // Over 40 ticks the count holds at 14, and all 14 still lie in the game.
            Assert.Equal(14, drops.Length);
            Assert.Equal(14, game.GetItems().Length);
            Assert.All(drops, i => Assert.Equal(ItemType.Supply, i.ItemType));
            Assert.All(drops, i => Assert.InRange(Point.DistanceXZ(i.Collider.Position, new Point(8, 0, 8)), 0f, 2f));
            // The drops land on more than one spot in the circle.
            Assert.True(drops.Select(i => (i.Collider.Position.X, i.Collider.Position.Z)).Distinct().Count() > 1);
        }
    }
}
