/*
 * Runs a last-team-standing mode with a shrinking safe circle. Shrink steps from the arena config
 * are queued in ticks. During play, each server update warns ahead of the next step and fixes its
 * target circle, then moves and shrinks the current circle linearly over the step's duration. A
 * separate counter periodically damages mercenaries, crates and weapons outside the circle. Each
 * death flags the end check to count teams with living members, and once fewer than two remain a
 * delay runs before the game finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using Pellabex.Senso.Utils;
using Pellabex.Senso.Math;

namespace Pellabex.Senso.Model
{
    /// <summary>
    /// One shrink step converted from seconds to ticks. Time is the runningFrame at which it begins
    /// and Duration is its length. Size is the target radius as a percentage of the maximum radius;
    /// for example, a Time of 30 at 20 updates a second becomes frame 600.
    /// </summary>
    public class SurvivalGameShrink
    {
        public int Time;
        public int Duration;
        public float Size;

        public SurvivalGameShrink(CMShrink cmShrink, int serverUpdateFrequency)
        {
            this.Time = (int)(cmShrink.Time * serverUpdateFrequency);
            this.Duration = (int)(cmShrink.Duration * serverUpdateFrequency);
            this.Size = cmShrink.Size;
        }
    }

    public class SurvivalGame : Game
    {
        /// <summary>
        /// Index of the last team found with living members, or -1 when none had any. GetWinner
        /// casts it to byte.
        /// </summary>
        int survivalWinner;
        int gameEndTime;
        /// <summary>
        /// Zero while play goes on. Once fewer than two teams are alive it is set to gameEndTime
        /// and counts down, and damage stays disabled while it is nonzero.
        /// </summary>
        int gameEndCounter;
        bool killUpdates = false;

        bool shrinkWarned = false;
        bool shrinking = false;
        int shrinkTimer = 0;
        float shrinkRate;
        float shrinkXDelta;
        float shrinkZDelta;

        /// <summary>
        /// Current radius as a fraction of safeMaxRadius. It starts at 1 and changes by shrinkRate
        /// on each shrinking tick.
        /// </summary>
        float shrinkValue = 1f;
        float shrinkDamage;
        int shrinkDamageInterval;
        int shrinkDamageCounter;

        bool firstShrink = true;
        /// <summary>
        /// safeX, safeZ and safeRadius describe the current circle used for damage. The safeEnd
        /// fields hold the target of the latest warned step.
        /// </summary>
        float safeX;
        float safeZ;
        float safeRadius;
        float safeMaxRadius;

        float safeEndX;
        float safeEndZ;
        float safeEndRadius;

        int shrinkWarningTime;

        int crateCount;
        bool batteriesSpawned;

        Queue<SurvivalGameShrink> shrinks;

        public SurvivalGame(GameConfig gameConfig, int gameEndTime, CMArena cmArena, float shrinkDamage, float shrinkWarningTime, float shrinkDamageInterval) : base(gameConfig)
        {
            this.gameEndTime = gameEndTime;

            this.shrinkDamage = shrinkDamage;
            // Seconds from the config become ticks; for example, a 10-second warning at 20 updates
            // a second is 200 ticks.
            this.shrinkWarningTime = (int)(shrinkWarningTime * ServerUpdateFrequency);
            this.shrinkDamageInterval = (int)(shrinkDamageInterval * ServerUpdateFrequency);
            this.shrinkDamageCounter = this.shrinkDamageInterval;

            gameEndCounter = 0;
            shrinkValue = 1f;

            shrinking = false;
            shrinks = new Queue<SurvivalGameShrink>();
            // Steps are queued in config order and UpdateShrink only examines the head, so
            // SurvivalShrinks must be ordered by Time.
            for (int i = 0; i < cmArena.SurvivalShrinks.Length; i++)
            {
                shrinks.Enqueue(new SurvivalGameShrink(cmArena.SurvivalShrinks[i], ServerUpdateFrequency));
            }
            shrinkWarned = false;
            firstShrink = true;

            crateCount = cmArena.SurvivalCrateCount;
        }

        public override bool IsDamageEnabled()
        {
            return base.State == GameState.Playing && gameEndCounter == 0;
        }

        /// <summary>
        /// Places crateCount crates on tiles of types 1 and 2, capped at how many such tiles exist
        /// and taken in list order. The flag stops InitGame from spawning them again.
        /// </summary>
        void SpawnRandomCrates()
        {
            var allPoints = new List<Point>();
            allPoints.AddRange(World.GetTilesOfType(1));
            allPoints.AddRange(World.GetTilesOfType(2));

            if (crateCount > allPoints.Count)
            {
                crateCount = allPoints.Count;
            }

            for (int i = 0; i < crateCount; i++)
            {
                Server_CreateCrate(false, allPoints[i]);
            }

            batteriesSpawned = true;
        }

        public override byte GetWinner()
        {
            return (byte)survivalWinner;
        }

        public override void StartGame()
        {
			base.StartGame();

            // Centres the circle on the world minus half a unit, so a width of 20 gives x 9.5. The
            // radius is the half-diagonal plus 1, so the first circle reaches past the corners.
            safeX = World.Width / 2 - 0.5f;
            safeZ = World.Height / 2 - 0.5f;
            safeMaxRadius = Point.ModuleXZ(new Point(World.Width / 2, 0, World.Height / 2)) + 1;
            safeRadius = safeMaxRadius;
        }

		/// <summary>
		/// Sorts by MatchmakingRank ascending, then repeatedly pairs the highest remaining rank
		/// with the lowest into team i, so ranks 1 to 6 form {6,1}, {5,2} and {4,3}. With an odd
		/// count, the middle mercenary gets no SetTeam call.
		/// </summary>
		public override void AssignTeams(int maxMercsPerTeam)
		{
			byte i = 0;

            var mercCopies = new List<Mercenary>();
            mercCopies.AddRange(this.mercenaries.Values);

            mercCopies.Sort((a, b) => { return a.MatchmakingRank - b.MatchmakingRank; });
            while (mercCopies.Count > 1)
            {
                var a = mercCopies[mercCopies.Count - 1];
                mercCopies.RemoveAt(mercCopies.Count - 1);

                var b = mercCopies[0];
                mercCopies.RemoveAt(0);

                a.SetTeam(i);
                b.SetTeam(i);

                i++;
            }
        }

        /// <summary>
        /// While the end delay runs, it counts down and finishes the game at zero. Otherwise, only
        /// after a death, it recounts teams with living members and records the highest such index
        /// as the winner. It starts the delay when fewer than two remain, including when none
        /// remain and the winner stays -1.
        /// </summary>
        public override GameEndState CheckGameEndCondition()
        {
            GameEndState state = GameEndState.None;
            if (State == GameState.Playing)
            {
                if (gameEndCounter > 0)
                {
                    gameEndCounter--;
                    if (gameEndCounter <= 0)
                    {
                        State = GameState.Finished;
                        state = GameEndState.GameEnded;
                    }
                }
                else if (killUpdates)
                {
                    var aliveTeams = 0;
                    survivalWinner = -1;
                    for (int t = 0; t < teams.Length; t++)
                    {
                        if (teams[t].AliveMembers > 0)
                        {
                            aliveTeams++;
                            survivalWinner = t;
                        }
                    }

                    if (aliveTeams < 2)
                    {
                        gameEndCounter = gameEndTime;
                    }
                }
            }
            return state;
        }

        internal override void ServerUpdate_UpdateGame()
        {
            // Process death and spawn
            base.ServerUpdate_UpdateGame();

            // Reset variables
            killUpdates = false;

            switch (State)
            {
                case GameState.Playing:
                    UpdateShrink();
                    CheckShrinkDamage();
                    break;
            }
        }

        /// <summary>
        /// The flag keeps crates from spawning twice if InitGame runs again.
        /// </summary>
        protected override void InitGame()
        {
            base.InitGame();
            if (!batteriesSpawned)
            {
                SpawnRandomCrates();
            }
        }

        /// <summary>
        /// Handles each queued step in two phases. Within shrinkWarningTime ticks of the step's
        /// Time, the warning branch fixes the target circle and per-tick rates and notifies
        /// clients. When runningFrame reaches Time, the step is dequeued and the circle starts
        /// moving.
        /// </summary>
        void UpdateShrink()
        {
            if (State == GameState.Playing)
            {
                var sh = shrinks.Count > 0 ? shrinks.Peek() : null;
                if (sh != null)
                {
                    if (sh.Time <= runningFrame)
                    {
                        shrinks.Dequeue();
                        shrinking = true;
                        shrinkWarned = false;
                    }
                    else if (!shrinkWarned && sh.Time <= runningFrame + shrinkWarningTime)
                    {
                        shrinkWarned = true;
                        this.shrinkTimer = sh.Duration;
                        // Per-tick change in the radius fraction; for example, going from 1 to a
                        // Size of 60 over 200 ticks gives (0.6 - 1) / 200 = -0.002.
                        this.shrinkRate = (sh.Size / 100f - shrinkValue) / shrinkTimer;
                        safeEndRadius = (safeMaxRadius) * (sh.Size / 100f);
                        

                        // The first shrink keeps the centre in place. Later ones move it in a
                        // random direction by the difference between the radii, so the target
                        // circle lies inside the current one and touches its edge.
                        if (firstShrink)
                        {
                            firstShrink = false;
                            safeEndX = safeX;
                            safeEndZ = safeZ;
                            shrinkXDelta = 0f;
                            shrinkZDelta = 0f;
                        }
                        else
                        {
                            var wc = new Point(safeRadius - safeEndRadius, RandomUtils.GetRandom(0f, 360f));
                            safeEndX = safeX + wc.X;
                            safeEndZ = safeZ + wc.Z;
                            shrinkXDelta = (safeEndX - safeX) / shrinkTimer;
                            shrinkZDelta = (safeEndZ - safeZ) / shrinkTimer;
                        }

                        // Times are sent in seconds: the warning lead and the duration are tick
                        // counts divided by the update frequency.
                        gameUpdates.Add(new GameUpdate_ShrinkWarning((float)shrinkWarningTime / (float)ServerUpdateFrequency, safeX, safeZ, safeEndX, safeEndZ, safeRadius, safeEndRadius, (float)sh.Duration / (float)ServerUpdateFrequency));
                    }
                }



                // After shrinkTimer ticks of these linear steps, the radius fraction and centre
                // reach the values fixed at warning time, apart from float rounding.
                if (shrinking)
                {
                    shrinkValue += shrinkRate;
                    shrinkTimer--;
                    if (shrinkTimer <= 0)
                    {
                        shrinking = false;
                    }

                    safeRadius = (safeMaxRadius) * shrinkValue;
                    safeX += shrinkXDelta;
                    safeZ += shrinkZDelta;
                }
            }
        }

        /// <summary>
        /// Tests against the target circle of the latest warned step, not the current circle, so it
        /// tells whether the point lies outside where the circle is heading.
        /// </summary>
        public bool InShrinkDangerArea(Point p)
        {
            return Point.DistanceXZ(p, new Point(safeEndX, 0, safeEndZ)) > safeEndRadius;
        }

        public Point SafeCenter()
        {
            return new Point(safeEndX, 0f, safeEndZ);
        }

        /// <summary>
        /// Every shrinkDamageInterval ticks, anything farther than safeRadius from the current
        /// centre is hit for shrinkDamage. Mercenaries always get an impact update but only take
        /// damage when not invulnerable and damage is enabled. Crates and weapons take the damage
        /// unconditionally.
        /// </summary>
        void CheckShrinkDamage()
        {
            if (State == GameState.Playing)
            {
                shrinkDamageCounter--;
                if (shrinkDamageCounter <= 0)
                {
                    shrinkDamageCounter = shrinkDamageInterval;

                    // Damage mercs
                    foreach (var merc in mercenaries.Values)
                    {
                        if (merc.Alive)
                        {
                            var mercPoint = merc.Collider.Position;
                            if (Point.DistanceXZ(mercPoint, new Point(safeX, 0f, safeZ)) > safeRadius)
                            {
                                gameUpdates.Add(new GameUpdate_ShrinkImpact(merc, shrinkDamage));

                                if (!merc.Invulnerable && IsDamageEnabled())
                                {
                                    merc.DoDamage(shrinkDamage, null);
                                    gameUpdates.Add(new GameUpdate_MercenaryEffect(merc, "damage", (int)shrinkDamage));
                                }
                            }
                        }
                    }

                    // Damage crates
                    var c = new Crate[crates.Count];
                    // The loop runs over an array snapshot, so changes made to the crates
                    // dictionary during DoDamage do not disturb the iteration.
                    crates.Values.CopyTo(c, 0);
                    foreach (var crate in c)
                    {
                        var cratePoint = crate.Collider.Position;
                        if (Point.DistanceXZ(cratePoint, new Point(safeX, 0f, safeZ)) > safeRadius)
                        {
                            gameUpdates.Add(new GameUpdate_ShrinkImpact(crate, shrinkDamage));
                            crate.DoDamage(shrinkDamage, null);
                            gameUpdates.Add(new GameUpdate_CrateEnergyUpdate(crate));
                        }
                    }

                    // Damage Extras
                    var e = new Weapon[weapons.Count];
                    weapons.Values.CopyTo(e, 0);
                    foreach (var extra in e)
                    {
                        var extraPoint = extra.Collider.Position;
                        if (Point.DistanceXZ(extraPoint, new Point(safeX, 0, safeZ)) > safeRadius)
                        {
                            extra.DoDamage(shrinkDamage);
                        }
                    }
                }
            }
        }

        internal override void ProcessMercenaryDead(Mercenary mercenary, Mercenary killer)
        {
            base.ProcessMercenaryDead(mercenary, killer);
            // Reports a respawn delay of 0, and the flag makes the next end check recount the
            // alive teams.
            gameUpdates.Add(new GameUpdate_MercenaryDead(mercenary, killer, 0));

            Console.WriteLine("Killed " + mercenary + " by " + killer);

            
            killUpdates = true;
        }
    }
}
