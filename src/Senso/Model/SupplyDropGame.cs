/*
 * Runs a two-team supply collection mode. On each server update a counter drops a new supply at
 * the world's drop point after a set interval, but only while fewer than 14 items exist. Pickups
 * broadcast team totals and flag the end check to recount, which starts a countdown of ten seconds
 * of ticks once a team holds 8 supplies and cancels it if that team drops below 8. Dead
 * mercenaries are respawned after respawnTime ticks. Teams are formed from six mercenaries by
 * scoring ten fixed three-versus-three splits.
 */
using System.Collections.Generic;
using System.Linq;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using Pellabex.Senso.Physics;
using Pellabex.Senso.Utils;
using Pellabex.Senso.Math;

namespace Pellabex.Senso.Model
{
    public class SupplyDropGame : Game
    {
        /// <summary>
        /// The value -1 means no countdown is running; otherwise it is the index of the team whose
        /// countdown runs. GetWinner casts it to byte, so -1 comes out as 255.
        /// </summary>
        int supplyWinner = -1;
        int supplyEndCounter;

        int supplyDropInterval;
        int supplyDropCounter;
        int respawnTime;

        /// <summary>
        /// Set by a supply change since the last server update. The end check only recounts, or
        /// cancels a countdown, while it is set.
        /// </summary>
        bool itemMercenaryUpdates;

        /// <summary>
        /// 0 1 2 / 3 4 5
        /// 0 1 3 / 2 4 5
        /// 0 1 4 / 2 3 5
        /// 0 1 5 / 2 3 4
        /// 0 3 2 / 1 4 5
        /// 0 4 2 / 1 3 5
        /// 0 5 2 / 1 3 4
        /// 3 1 2 / 0 4 5
        /// 4 1 2 / 0 3 5
        /// 5 1 2 / 0 3 4
        /// </summary>
        int[,] teamCombinations = new int[,] { {0, 1, 2, 3, 4, 5}, {0, 1, 3, 2, 4, 5}, {0, 1, 4, 2, 3, 5}, {0, 1, 5, 2, 3, 4}, {0, 3, 2, 1, 4, 5}, {0, 4, 2, 1, 3, 5}
            , {0, 5, 2, 1, 3, 4}, {3, 1, 2, 0, 4, 5}, {4, 1, 2, 0, 3, 5}, {5, 1, 2, 0, 3, 4}};

        /// <summary>
        /// The drop counter starts full, so the first supply appears only after one whole interval.
        /// </summary>
        public SupplyDropGame(GameConfig gameConfig, int supplyDropInterval, int respawnTime) : base(gameConfig)
        {
            this.supplyDropInterval = supplyDropInterval;
            supplyDropCounter = supplyDropInterval;

            this.respawnTime = respawnTime;
        }

        public override byte GetWinner()
        {
            return (byte)supplyWinner;
        }

        /// <summary>
        /// Sums Supplies over every mercenary whose TeamIndex matches, and returns 0 for a team
        /// with no members.
        /// </summary>
        int GetSuppliesForTeam(int index)
        {
            int c = 0;
            foreach (var m in mercenaries.Values)
            {
                if (m.TeamIndex == index)
                {
                    c += m.Supplies;
                }
            }
            return c;
        }

        /// <summary>
        /// A running countdown is cancelled when new changes left the leading team under 8;
        /// otherwise it ticks down and finishes the game at zero. With no countdown, the first team
        /// in index order holding 8 or more starts one of ServerUpdateFrequency * 10 ticks, for
        /// example 200 at 20 updates a second. After a cancel, the same call can start another
        /// team's countdown, so CountdownStarted replaces CountdownStopped.
        /// </summary>
        public override GameEndState CheckGameEndCondition()
        {
            GameEndState state = GameEndState.None;

            if (State == GameState.Playing)
            {
                if (supplyWinner != -1 && itemMercenaryUpdates && GetSuppliesForTeam(supplyWinner) < 8)
                {
                    supplyWinner = -1;
                    state = GameEndState.CountdownStopped;
                }

                if (supplyWinner != -1)
                {
                    supplyEndCounter--;
                    if (supplyEndCounter <= 0)
                    {
                        State = GameState.Finished;
                        state = GameEndState.GameEnded;
                    }
                }
                else if (itemMercenaryUpdates)
                {
                    for (int i = 0; i < teamCount; i++)
                    {
                        var count = GetSuppliesForTeam(i);
                        if (count >= 8)
                        {
                            supplyWinner = i;
                            supplyEndCounter = ServerUpdateFrequency * 10 /* 10 seconds */;
                            state = GameEndState.CountdownStarted;
                            break;
                        }
                    }
                }
            }

            return state;
        }

        /// <summary>
        /// The drop counter only runs while fewer than 14 items exist. At the cap it pauses instead
        /// of resetting, so a drop can follow soon after an item is removed.
        /// </summary>
        internal override void ServerUpdate_UpdateGame()
        {
            base.ServerUpdate_UpdateGame();
            itemMercenaryUpdates = false;

            if (items.Count < 14)
            {
                supplyDropCounter--;
                if (supplyDropCounter <= 0)
                {
                    supplyDropCounter = supplyDropInterval;
                    Server_CreateSupply();
                }
            }
        }

        void Server_CreateSupply()
        {
            var item = new Item(this, Entity.GetNewId(), ItemType.Supply, string.Empty);
            // The supply spawns at the world's supply drop point with a default Point as its
            // initial motion, and GameUpdate_ItemIn then announces it.
            Shared_SpawnEntity(item, 0.2f, 0.2f, World.GetSupplyDropPoint(), default(Point), 0, 0, true);

            gameUpdates.Add(new GameUpdate_ItemIn(item));
        }

        internal override void ProcessMercenaryDead(Mercenary mercenary, Mercenary killer)
        {
            base.ProcessMercenaryDead(mercenary, killer);

            // The respawn delay is sent in seconds, as ticks divided by the update frequency; for
            // example, 100 ticks at 20 updates a second gives 5.
            gameUpdates.Add(new GameUpdate_MercenaryDead(mercenary, killer, (float)respawnTime / (float)ServerUpdateFrequency));
            RespawnMercenary(respawnTime, mercenary);
        }

        internal override void ProcessItemChange(ItemType type, Mercenary mercenary)
        {
            switch (type)
            {
                case ItemType.Supply:
                    itemMercenaryUpdates = true;
                    // Broadcasts the picker's team total against the goal of 8, and sets the flag
                    // so the next end check recounts.
                    gameUpdates.Add(new GameUpdate_SupplyTeamItemCountUpdate(mercenary.TeamIndex, (byte)GetSuppliesForTeam(mercenary.TeamIndex), 8));
                    break;
            }
        }

		/// <summary>
		/// Needs at least six mercenaries, because each combination indexes mercList with 0 to 5.
		/// Each split scores class variety within both teams plus balance between them, and the
		/// strictly highest score wins, so ties keep the earliest combination. The first three
		/// listed go to team 0 and the last three to team 1.
		/// </summary>
		public override void AssignTeams(int maxMercsPerTeam)
        {
            var mercList = new Mercenary[this.mercenaries.Count];
            this.mercenaries.Values.CopyTo(mercList, 0);

            float bestScore = -1f;
            int bestConfig = -1;

            for (int i = 0; i < this.teamCombinations.GetLength(0); i++)
            {
                var a1 = mercList[this.teamCombinations[i, 0]];
                var a2 = mercList[this.teamCombinations[i, 1]];
                var a3 = mercList[this.teamCombinations[i, 2]];

                var a4 = mercList[this.teamCombinations[i, 3]];
                var a5 = mercList[this.teamCombinations[i, 4]];
                var a6 = mercList[this.teamCombinations[i, 5]];

                var h1 = GetTeamHeuristicValue(a1, a2, a3);
                var h2 = GetTeamHeuristicValue(a4, a5, a6);
                var hm = GetMatchHeuristicValue(a1, a2, a3, a4, a5, a6);

                var heu = h1 + h2 + hm;

                if (heu > bestScore)
                {
                    bestScore = heu;
                    bestConfig = i;
                }
            }

            // Falls back to the first split when no score exceeded the starting -1.
            if (bestConfig == -1)
            {
                bestConfig = 0;
            }

            mercList[this.teamCombinations[bestConfig, 0]].SetTeam(0);
            mercList[this.teamCombinations[bestConfig, 1]].SetTeam(0);
            mercList[this.teamCombinations[bestConfig, 2]].SetTeam(0);

            mercList[this.teamCombinations[bestConfig, 3]].SetTeam(1);
            mercList[this.teamCombinations[bestConfig, 4]].SetTeam(1);
            mercList[this.teamCombinations[bestConfig, 5]].SetTeam(1);
        }
        
        /// <summary>
        /// Sums each side's controller matchmaking values, counting 0 for a mercenary without a
        /// controller, and returns 500 divided by the gap, with the gap floored at 1. Gaps of 0.5,
        /// 1 and 5 therefore score 500, 500 and 100.
        /// </summary>
        float GetMatchHeuristicValue(Mercenary a, Mercenary b, Mercenary c, Mercenary d, Mercenary e, Mercenary f)
        {
            float f1 = 0f;
            
            f1 += a.Controller != null ? a.Controller.GetMatchmakingValue() : 0f;
            f1 += b.Controller != null ? b.Controller.GetMatchmakingValue() : 0f;
            f1 += c.Controller != null ? c.Controller.GetMatchmakingValue() : 0f;

            float f2 = 0f;

            f2 += d.Controller != null ? d.Controller.GetMatchmakingValue() : 0f;
            f2 += e.Controller != null ? e.Controller.GetMatchmakingValue() : 0f;
            f2 += f.Controller != null ? f.Controller.GetMatchmakingValue() : 0f;

            float diff = FloatUtils.Abs(f1 - f2);

            if (diff < 1f)
            {
                diff = 1f;
            }

            return 500f / diff;
        }

        /// <summary>
        /// Adds 1000 for each of the three pairs with different classes, so the result is 0, 2000
        /// or 3000; 1000 cannot occur. Since the match term is at most 500, class variety outweighs
        /// balance.
        /// </summary>
        float GetTeamHeuristicValue(Mercenary a, Mercenary b, Mercenary c)
        {
            float rating = 0f;

            if (a.CmClass != b.CmClass)
            {
                rating += 1000f;
            }

            if (b.CmClass != c.CmClass)
            {
                rating += 1000f;
            }

            if (a.CmClass != c.CmClass)
            {
                rating += 1000f;
            }

            return rating;
        }
    }
}
