/*
 * The match flow is driven around the fighting: lobby state and the start countdown, team
 * assignment, spawn placement, death, respawn, cover visibility, the shrinking zone and both ways
 * to win. Each test sets up a Supply or Survival game, drives it with joins, direct calls such as
 * AssignTeams, DoDamage and RespawnMercenary, and counted ticks, then compares game state and the
 * updates returned. End conditions are read by calling CheckGameEndCondition after each tick, and
 * one reported state is not repeated on the next call.
 */
using System.Collections.Generic;
using System.Linq;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Xunit;

namespace Game.Tests.Senso
{
    /// <summary>The match around the fighting: lobby and start, teams, spawns, death and respawn, visibility, the shrink, both wins.</summary>
    public class MatchTests : SensoTest
    {
        /// <summary>
        /// Returns a fixed matchmaking value so team balance can be checked against known sums.
        /// </summary>
        private class RatedController : MercenaryController
        {
            private readonly float value;

            public RatedController(float value)
            {
                this.value = value;
            }

            public override float GetMatchmakingValue() => value;
        }

        [Fact]
        public void AFullLobbyCountsDownStartsAndTimesOutDeployment()
        {
            var game = Supply(Open(16));
            var (started, timeouts) = (0, 0);
            game.GameStarted += g => started++;
            game.DeploymentTimeout += () => timeouts++;

            var first = Join(game, "soldier", 0);
            Assert.True(game.CanJoin() && !game.ReadyToStart());
            Join(game, "sniper", 1);
            // With one per team the second join fills the lobby: no one else may join, the game
            // may start, and observers are allowed.
            Assert.True(!game.CanJoin() && game.ReadyToStart() && game.CanObserve());
            game.MercenarySetReady(first.Id);
            Assert.True(first.Ready);

            // Matchmaking completion enters Countdown with a DeployCountdown of 2.
            game.ProcessMatchmakingComplete(game.World.GetMap(), false, 1, 2.9f);
            Assert.Equal((GameState.Countdown, 2), (game.State, game.DeployCountdown));
            Tick(game, 9);
            Assert.Equal((GameState.Countdown, 0), (game.State, started));
            // The tenth tick, one second in, fires GameStarted, moves to BeginCountdown and closes
            // observation.
            Tick(game);
            Assert.Equal((GameState.BeginCountdown, 1), (game.State, started));
            Assert.False(game.CanObserve());
            // The very next tick resumes the game into Playing.
            Assert.Contains(Tick(game), u => u is GameUpdate_GameResume);
            Assert.Equal(GameState.Playing, game.State);

            // The deployment timeout fires after the 20th and by the 25th tick of play;
            // GetDuration's 2.5 is those 25 ticks.
            Tick(game, 19);
            Assert.Equal(0, timeouts);
            Tick(game, 6);
            Assert.Equal(1, timeouts);
            Assert.Equal(2.5f, game.GetDuration());
        }

        [Fact]
        public void SupplyTeamsMixClassesFirstThenBalanceMatchmakingValues()
        {
            var mixed = Supply(Open(16), perTeam: 3);
            var classes = new[] { "soldier", "soldier", "sniper", "sniper", "engineer", "engineer" }.Select(c => Join(mixed, c, 0)).ToArray();
            var rated = Supply(Open(16), perTeam: 3);
            var soldiers = new[] { 10, 20, 30, 40, 50, 60 }.Select(v =>
            {
                var soldier = Join(rated, "soldier", 0);
                soldier.SetController(new RatedController(v), 0);
                return soldier;
            }).ToArray();

            mixed.AssignTeams(3);
            rated.AssignTeams(3);

            // Two of each class split into two teams of three, each holding all three classes.
            Assert.All(classes.GroupBy(m => m.TeamIndex), team => Assert.Equal(3, team.Select(m => m.CmClass.Id).Distinct().Count()));
            Assert.Equal(new byte[] { 0, 1 }, classes.Select(m => m.TeamIndex).Distinct().OrderBy(t => t));
            var sums = soldiers.GroupBy(m => m.TeamIndex).OrderBy(t => t.Key).Select(t => (t.Count(), t.Sum(m => m.Controller.GetMatchmakingValue()))).ToArray();
            // Values 10 to 60 total 210; no three of them sum to 105, so 100 and 110 is the
            // closest split.
            Assert.Equal(new[] { (3, 100f), (3, 110f) }, sums);
        }

        [Fact]
        public void SurvivalPairsTheHighestRankWithTheLowest()
        {
            // Five ranked soldiers all join with team index 9 in a game of three teams of two.
            var game = Survival(Open(16), perTeam: 2, teams: 3);
            var byRank = new[] { 3, 1, 5, 2, 4 }.ToDictionary(r => r, r => Join(game, "soldier", 9, rank: r));

            game.AssignTeams(2);

            // Ranks 1 and 5 form team 0, ranks 2 and 4 team 1; rank 3, left without a partner,
            // keeps 9.
            Assert.Equal(new byte[] { 0, 1, 9, 1, 0 }, Enumerable.Range(1, 5).Select(r => byRank[r].TeamIndex));
        }

        [Fact]
        public void MercenariesSpawnInTheirTeamsAreasFacingTheCentreAndApartFromOthers()
        {
            var map = Open(20);
            map.SpawnAreas = new[] { Spawn(0, 4, 4, 6), Spawn(1, 15, 15) };
            var game = Supply(map, perTeam: 2);
            var a = Join(game, "soldier", 0);
            var b = Join(game, "sniper", 0);
            var c = Join(game, "engineer", 1);

            Start(game);

            // Team 0 spawns within 3 of (4, 4).
            Assert.All(new[] { a, b }, m => Assert.True(System.Math.Abs(m.Collider.Position.X - 4) <= 3 && System.Math.Abs(m.Collider.Position.Z - 4) <= 3));
            // Facing the centre (10, 10) from (15, 15) means heading along (-5, -5), which is
            // -135.
            Assert.Equal((15f, 15f, -135f), (c.Collider.Position.X, c.Collider.Position.Z, c.Angle));
            Place(b, 4, 4);
            game.RespawnMercenary(0, a);
            // A respawn in the same area lands 1.5 to 5 from the team-mate placed at (4, 4).
            Assert.InRange(Point.DistanceXZ(a.Collider.Position, b.Collider.Position), 1.5f, 5f);

            // An area shared by all teams (255) may come first, and a team may have no area of its own.
            var shared = Open(20);
            shared.SpawnAreas = new[] { Spawn(255, 10, 10), Spawn(0, 4, 4) };
            // Team 1 has no area of its own and gets the shared one at (10, 10).
            var spawn = new World("shared", shared, 2, false, 1).GetSpawnPointForTeam(1);
            Assert.Equal((10f, 10f), (spawn.X, spawn.Z));
        }

        [Fact]
        public void AFallenSupplyCarrierDropsItsLoadAndRespawnsProtected()
        {
            var map = Open(16);
            map.SpawnAreas = new[] { Spawn(0, 3, 3), Spawn(1, 12, 12) };
            var game = Supply(map, respawnTicks: 20);
            var carrier = Join(game, "soldier", 0);
            var killer = Join(game, "sniper", 1);
            Start(game);
            Place(carrier, 8, 8);
            Place(killer, 3.5f, 8);
            carrier.AddItem(new Item(game, Entity.GetNewId(), ItemType.Supply));
            carrier.AddItem(new Item(game, Entity.GetNewId(), ItemType.Supply));
            carrier.AddItem(new Battery(game, Entity.GetNewId(), Model.GetBatteryById("battery_large")));
            carrier.AddItem(new Battery(game, Entity.GetNewId(), Model.GetBatteryById("battery_large")));
            // 900 damage leaves the soldier at 100, so a single 250 sniper hit kills.
            carrier.DoDamage(900, null);

            killer.RequestFire(false, 12, 8);
            var death = TickUntilUpdate<GameUpdate_MercenaryDead>(game, 5);

            Assert.Equal((false, 1, 1, 0), (carrier.Alive, carrier.Deaths, killer.Frags, carrier.Supplies));
            // Both supplies drop but only one of the two batteries.
            Assert.Equal(new[] { ItemType.Supply, ItemType.Supply, ItemType.Battery }, death.OfType<GameUpdate_ItemIn>().Select(u => u.Item.ItemType).OrderBy(t => t));
            Assert.Equal("battery_large", death.OfType<GameUpdate_ItemIn>().Select(u => u.Item).OfType<Battery>().Single().CmBattery.Id);
            var dead = death.OfType<GameUpdate_MercenaryDead>().Single();
            // A RespawnTime of 2 seconds matches respawnTicks of 20.
            Assert.Equal((killer, 2f), (dead.Killer, dead.RespawnTime));
            // Team 0's supply count falls to 0 of the 8 it needs.
            Assert.Contains(death, u => u is GameUpdate_SupplyTeamItemCountUpdate s && s.TeamIndex == 0 && s.ItemCount == 0 && s.VictoryCount == 8);
            // Battery effects are cleared on death.
            Assert.Equal((0, 1000f), (carrier.BatteryNumericalValue, carrier.MaxEnergy));

            // Still dead after 19 ticks; the 20th brings it back.
            Tick(game, 19);
            Assert.False(carrier.Alive);
            var respawn = Tick(game);

            Assert.True(carrier.Alive && carrier.Invulnerable);
            // It returns at its team's spawn (3, 3) with its full 1000 and an invulnerability
            // effect lasting 5.
            Assert.Equal((3f, 3f, 1000f), (carrier.Collider.Position.X, carrier.Collider.Position.Z, carrier.Energy));
            Assert.Contains(respawn, u => u is GameUpdate_MercenaryRespawn);
            Assert.Contains(respawn, u => u is GameUpdate_MercenaryEffect e && e.Effect == "invulnerability" && e.Duration == 5);
        }

        [Fact]
        public void CoverHidesAMercenaryFromEnemiesOutOfReachUntilItFires()
        {
            var map = Open(16);
            map.Tiles[8, 8] = new Tile { Walkable = true, Cover = true };
            var game = Supply(map);
            var hidden = Join(game, "sniper", 0);
            var seeker = Join(game, "soldier", 1);
            Start(game);
            Place(hidden, 8, 8);
            Place(seeker, 3, 3);
            Tick(game);

            // The enemy at (3, 3) cannot see the covered sniper; the sniper's own team can, and
            // the seeker in the open is visible.
            Assert.False(game.IsMercenaryVisible(hidden.Id, 1));
            Assert.True(game.IsMercenaryVisible(hidden.Id, 0));
            Assert.True(game.IsMercenaryVisible(seeker.Id, 0));
            // At (7, 7), beside the cover, the enemy sees it.
            Place(seeker, 7, 7);
            Tick(game);
            Assert.True(game.IsMercenaryVisible(hidden.Id, 1));
            Place(seeker, 3, 3);
            // Firing from cover reveals the sniper even to the far enemy.
            hidden.RequestFire(false, 12, 12);
            Tick(game, 2);
            Assert.True(game.IsMercenaryVisible(hidden.Id, 1));
        }

        [Fact]
        public void TheShrinkWarnsThenClosesInAndHurtsWhoeverIsOutside()
        {
            // The first tuple's 0.5 and 10 reappear as the first warning's Duration and as its
            // radius divisor.
            var game = Survival(Open(20), shrinkDamage: 100, warningSeconds: 0.5f, damageSeconds: 0.5f, shrinks: new[] { (1f, 0.5f, 10f), (2f, 0.5f, 8f) });
            var inside = Join(game, "soldier", 0, 9.5f, 9.5f);
            var outside = Join(game, "engineer", 1, 2, 2);
            Start(game);

            var ticks = Enumerable.Range(0, 25).Select(_ => Tick(game)).ToArray();

            var warnings = ticks.Select(t => t.OfType<GameUpdate_ShrinkWarning>().SingleOrDefault()).ToArray();
            // Warnings come on indices 4 and 14, the 5th and 15th ticks, which is 0.5 s before the
            // shrinks at 1 s and 2 s.
            Assert.Equal(new[] { 4, 14 }, Enumerable.Range(0, 25).Where(i => warnings[i] != null));
            var first = warnings[4];
            Assert.Equal((0.5f, 9.5f, 9.5f, 9.5f, 9.5f, 0.5f), (first.Time, first.StartX, first.StartZ, first.X, first.Z, first.Duration));
            // The first circle starts at sqrt(200) + 1, about 15.14, and closes to a tenth of
            // that, about 1.51, around the unchanged centre (9.5, 9.5).
            Assert.Equal(System.MathF.Sqrt(200) + 1, first.StartRadius, 3);
            Assert.Equal((System.MathF.Sqrt(200) + 1) / 10, first.Radius, 3);
            var second = warnings[14];
            // The second centre moves exactly StartRadius minus Radius, so the new circle touches
            // the old one from inside.
            Assert.Equal(second.StartRadius - second.Radius, Point.DistanceXZ(new Point(9.5f, 0, 9.5f), new Point(second.X, 0, second.Z)), 3);

            // Shrink damage lands on indices 14, 19 and 24, five ticks apart.
            Assert.Equal(new[] { 14, 19, 24 }, Enumerable.Range(0, 25).Where(i => ticks[i].Any(u => u is GameUpdate_ShrinkImpact)));
            Assert.All(ticks.SelectMany(t => t).OfType<GameUpdate_ShrinkImpact>(), u => Assert.Same(outside, u.Entity));
            // The soldier inside keeps 1000; the engineer outside took three hits of 100 from
            // 1200, ending at 900.
            Assert.Equal((1000f, 900f), (inside.Energy, outside.Energy));
            Assert.True(game.InShrinkDangerArea(outside.Collider.Position));
        }

        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 255)]
        public void SurvivalEndsOnceOneTeamOrNoneIsLeft(bool bothFall, int winner)
        {
            var game = Survival(Open(16), endTicks: 5);
            var a = Join(game, "soldier", 0, 3, 8);
            var b = Join(game, "engineer", 1, 12, 8);
            var finished = new List<Mercenary>();
            game.GameFinishedForMercenary += (g, m) => finished.Add(m);
            Start(game);
            Assert.Equal((3f, 12f), (a.Collider.Position.X, b.Collider.Position.X));

            b.DoDamage(5000, a.Weapon);
            if (bothFall)
            {
                a.DoDamage(5000, null);
            }

            // No end is reported on the spot, and damage is switched off in the meantime.
            Assert.Equal(GameEndState.None, game.CheckGameEndCondition());
            Assert.False(game.IsDamageEnabled());
            // The first to fall and its team both get game rank 1.
            Assert.Equal((1, 1), (b.GameRank, game.GetTeam(1).GameRank));
            var states = Enumerable.Range(0, 5).Select(_ => { Tick(game); return game.CheckGameEndCondition(); }).ToArray();
            // With endTicks 5 the end is reported on the fifth tick after the falls.
            Assert.Equal(new[] { GameEndState.None, GameEndState.None, GameEndState.None, GameEndState.None, GameEndState.GameEnded }, states);
            // With team 0 left it wins; with no one left the winner is 255.
            Assert.Equal((GameState.Finished, (byte)winner), (game.State, game.GetWinner()));
            // Finish events follow the order of the falls.
            Assert.Equal(bothFall ? new[] { b, a } : new[] { b }, finished);
            Assert.False(b.Alive);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EightSuppliesStartATenSecondCountdownThatTheCarriersDeathStops(bool carrierFalls)
        {
            var map = Open(16);
            // The drop target sits at (5, 5), where the carrier will stand to collect.
            map.DropTargets = new[] { Area<Shape>(5, 5) };
            var game = Supply(map, dropInterval: 1);
            var carrier = Join(game, "soldier", 0);
            var enemy = Join(game, "sniper", 1);
            Start(game);
            Place(carrier, 5, 5);
            Place(enemy, 12, 12);

            var states = new List<GameEndState>();
            // Ticks until the carrier holds 8 supplies, at most 20.
            for (var i = 0; i < 20 && carrier.Supplies < 8; i++)
            {
                Tick(game);
                states.Add(game.CheckGameEndCondition());
            }
            // Reaching 8 starts the countdown; every check before it reports None.
            Assert.Equal(GameEndState.CountdownStarted, states.Last());
            Assert.All(states.SkipLast(1), s => Assert.Equal(GameEndState.None, s));

            if (carrierFalls)
            {
                carrier.DoDamage(5000, enemy.Weapon);
                // The carrier's death stops the countdown once, the next check reports None, and
                // there is no winner (255).
                Assert.Equal(GameEndState.CountdownStopped, game.CheckGameEndCondition());
                Assert.Equal(GameEndState.None, game.CheckGameEndCondition());
                Assert.Equal(255, game.GetWinner());
                return;
            }
            var countdown = Enumerable.Range(0, 100).Select(_ => { Tick(game); return game.CheckGameEndCondition(); }).ToArray();
            Assert.All(countdown.Take(99), s => Assert.Equal(GameEndState.None, s));
            // Left alone, the countdown runs 100 ticks, ten seconds, and ends the game with team 0
            // winning.
            Assert.Equal(GameEndState.GameEnded, countdown[99]);
            Assert.Equal((GameState.Finished, (byte)0), (game.State, game.GetWinner()));
        }
    }
}
