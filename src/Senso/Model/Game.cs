/*
 * Runs a team match simulation: it owns every mercenary, projectile, item, weapon, crate and
 * explosion, keyed by entity Id, and advances them one tick at a time. ServerUpdate is the driver:
 * it steps physics for all entities, advances the state machine (Matchmaking, Countdown,
 * BeginCountdown, Playing), and while playing resolves firing, pickups, impacts, explosions,
 * deployed weapons and tile regeneration. Every observable change is appended to one shared
 * GameUpdate list, which ServerUpdate clears at the start of each tick and returns at the end.
 * Subclasses customise game modes through the virtual hooks for team assignment, game start, item
 * changes, death handling, winner and end condition.
 */
using System;
using System.Collections.Generic;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Physics;
using Pellabex.Senso.Utils;

namespace Pellabex.Senso.Model
{

    /// <summary>
    ///     This class is inherited for custom game modes
    /// </summary>
    public class Game
    {
        /// <summary>
        /// Tile offsets hit by an explosion, indexed by destruction range and stored as flat (x, z)
        /// pairs relative to the explosion's tile. Index 0 is only the centre tile; index 1 is the
        /// full 3x3 square (9 pairs); index 2 is a 5x5 square without its four corners (21 pairs);
        /// index 3 is a 7x7 square without the three cells at each corner (37 pairs).
        /// DetonateExplosion clamps larger ranges to the last entry.
        /// </summary>
        public static int[][] TileArea = new[]
        {
            new[] {0, 0},
            new[] {-1, -1, -1, 0, -1, 1, 0, -1, 0, 0, 0, 1, 1, -1, 1, 0, 1, 1},
            new[]
            {
                -1, -2,
                0, -2,
                1, -2,
                -2, -1,
                -1, -1,
                0, -1,
                1, -1,
                2, -1,
                -2, 0,
                -1, 0,
                0, 0,
                1, 0,
                2, 0,
                -2, 1,
                -1, 1,
                0, 1,
                1, 1,
                2, 1,
                -1, 2,
                0, 2,
                1, 2
            },
            new[]
            {
                -1, -3,
                0, -3,
                1, -3,
                -2, -2,
                -1, -2,
                0, -2,
                1, -2,
                2, -2,
                -3, -1,
                -2, -1,
                -1, -1,
                0, -1,
                1, -1,
                2, -1,
                3, -1,
                -3, 0,
                -2, 0,
                -1, 0,
                0, 0,
                1, 0,
                2, 0,
                3, 0,
                -3, 1,
                -2, 1,
                -1, 1,
                0, 1,
                1, 1,
                2, 1,
                3, 1,
                -2, 2,
                -1, 2,
                0, 2,
                1, 2,
                2, 2,
                -1, 3,
                0, 3,
                1, 3
            }
        };

        /// <summary>
        /// Copied from the config at construction; StartGame checks it to decide whether to load
        /// the map, and RespawnMercenary and ProcessMercenaryDead check it for Survival-specific
        /// spawning and ranking.
        /// </summary>
        public readonly GameMode Mode;

        public readonly World World;

        /// <summary>
        /// Ticks per time unit. Every duration in this class (countdowns, deploy timer, stun,
        /// confusion, anchor) is multiplied by it to get a tick count, and projectile speeds are
        /// divided by it to get movement per tick.
        /// </summary>
        public int ServerUpdateFrequency;
        public int SpawnInvulnerabilityTicks;
        /// <summary>
        /// Drives which branch of ServerUpdate and UpdateEntities runs; the construction sets
        /// Matchmaking, ProcessMatchmakingComplete moves to Countdown, StartGame and
        /// StartGameInPositions move to BeginCountdown, and the begin countdown running out moves
        /// to Playing.
        /// </summary>
        public GameState State;
        protected int teamCount;

        protected int mercenaryCount;

        /// <summary>
        /// One Team per team index, created in the constructor with the team count from the config;
        /// a mercenary's TeamIndex is used directly as an index here, so visibility and survival
        /// ranking rely on it being in range.
        /// </summary>
        protected Team[] teams;

        /// <summary>
        /// Each entity dictionary is keyed by entity Id and filled only through Shared_SpawnEntity
        /// (or, for explosions, by direct Add); Shared_DestroyEntity removes projectiles, items,
        /// weapons and crates but has no case for mercenaries, so mercenaries stay in this
        /// dictionary once spawned.
        /// </summary>
        protected Dictionary<int, Mercenary> mercenaries;
        protected Dictionary<int, Projectile> projectiles;
        protected Dictionary<int, Weapon> weapons;
        protected Dictionary<int, Explosion> explosions;
        protected Dictionary<int, Item> items;
        protected Dictionary<int, Crate> crates;
        /// <summary>
        /// At most one pending drop alert per weapon: a second "trigger_drop_alarm" from the same
        /// weapon overwrites the entry, and "spawn_special_crate" consumes and removes it.
        /// </summary>
        protected Dictionary<Weapon, DropAlert> dropAlerts;

        protected Map gameMap;

        /// <summary>
        /// Shared outbox for all game updates of the current tick; every handler and helper appends
        /// to it, and ServerUpdate clears it first thing and returns this same list, so a caller
        /// must consume the result before the next ServerUpdate call.
        /// </summary>
        protected List<GameUpdate> gameUpdates;

        /// <summary>
        /// Upper bound on items one mercenary may carry while collecting; the value -1 disables the
        /// check in ServerUpdate_UpdateMercenaries.
        /// </summary>
        protected int maxItemsPerEntity;

        /// <summary>
        /// Tick count left in the Countdown state; set by ProcessMatchmakingComplete and
        /// decremented once per ServerUpdate until StartGame runs.
        /// </summary>
        protected int startTimer;

        protected bool beamed;

        /// <summary>
        /// Ticks left in BeginCountdown; StartGame and StartGameInPositions set it to 1, so the
        /// game reaches Playing on the first tick that decrements it.
        /// </summary>
        protected int beginCountdownCounter;
        protected int beginCountdown;

        // UI data
        protected int runningFrame;

        /// <summary>
        /// Next rank handed out on a Survival death. Ranks count down from the last place, so the
        /// first mercenary to die gets the worst rank; for example with 2 teams of 3 the first
        /// death gets 5, the next 4, and so on.
        /// </summary>
        protected int currentMercenaryRank;
        protected int currentTeamRank;

        /// <summary>
        /// Deploy countdown in whole time units, truncated from the spawn time passed to
        /// ProcessMatchmakingComplete.
        /// </summary>
        public int DeployCountdown;

        /// <summary>
        /// Ticks left until DeploymentTimeout fires; counted down only in the Playing state, and a
        /// spawn time below 1 truncates to 0 so the event never fires.
        /// </summary>
        private int deployTimer;

        /// <summary>
        /// Copies the configuration, creates empty entity dictionaries and one Team per index, and
        /// starts in Matchmaking. No map is set here; ProcessMatchmakingComplete supplies it later.
        /// </summary>
        public Game(GameConfig gameConfig)
        {
            Mode = gameConfig.GameMode;
            teamCount = gameConfig.TeamCount;
            mercenaryCount = gameConfig.MercenaryCount;
            World = gameConfig.World;
            ConfigModel = gameConfig.ConfigModel;
            maxItemsPerEntity = gameConfig.MaxItemsPerEntity;
            beginCountdown = gameConfig.BeginCountdown;

            ServerUpdateFrequency = gameConfig.ServerUpdateFrequency;
            SpawnInvulnerabilityTicks = gameConfig.SpawnInvulnerabilityTicks;

            mercenaries = new Dictionary<int, Mercenary>();
            projectiles = new Dictionary<int, Projectile>();
            weapons = new Dictionary<int, Weapon>();
            explosions = new Dictionary<int, Explosion>();
            items = new Dictionary<int, Item>();
            crates = new Dictionary<int, Crate>();
            dropAlerts = new Dictionary<Weapon, DropAlert>();

            teams = new Team[teamCount];
            for (var i = 0; i < teamCount; i++) teams[i] = new Team(this, null, mercenaryCount);

            gameUpdates = new List<GameUpdate>();

            State = GameState.Matchmaking;

            runningFrame = 0;

            // Last rank index: with 2 teams of 3 mercenaries the first mercenary rank is 5 and the
            // first team rank is 1.
            currentMercenaryRank = mercenaryCount * teamCount - 1;
            currentTeamRank = teamCount - 1;
        }

        public ConfigModel ConfigModel { get; }

        public int Tick { get; private set; }

        public int TeamCount => teamCount;

        public int MercenaryCount => mercenaryCount;

        /// <summary>
        /// Number of slots in the match; CanJoin stops accepting mercenaries once the mercenary
        /// dictionary reaches this size.
        /// </summary>
        public int TotalMercenaryCount => teamCount * mercenaryCount;

        public Dictionary<int, Mercenary> Mercenaries => mercenaries;

        public Dictionary<int, Crate> Crates => crates;

        #region Events

        /// <summary>
        /// EntityAdded is raised by Shared_SpawnEntity and EntityRemoved by Shared_DestroyEntity
        /// for every entity passing through them; GameStarted is raised by StartGame only,
        /// GameFinishedForMercenary on each Survival death, and DeploymentTimeout once when the
        /// deploy timer reaches zero.
        /// </summary>
        public event EntityAddedEventHandler EntityAdded;
        public event EntityRemovedEventHandler EntityRemoved;
        public event GameStartedEventHandler GameStarted;
        public event GameFinishedForMercenaryEventHandler GameFinishedForMercenary;
        public event DeploymentTimeoutEventHandler DeploymentTimeout;

        #endregion

        #region Lobby management

        /// <summary>
        ///     Checks if the game should immediately start
        /// </summary>
        /// <returns>True if game should be started</returns>
        public bool ReadyToStart()
        {
            // True only while matchmaking and once every slot is filled; for 2 teams of 3 this
            // becomes true when the sixth mercenary is in the dictionary.
            return State == GameState.Matchmaking && !CanJoin();
        }

        /// <summary>
        ///     Checks if the game accepts more mercenaries
        /// </summary>
        /// <returns>True if more mercenaries are needed</returns>
        public bool CanJoin()
        {
            // Counts every mercenary in the dictionary, alive or not, against teamCount *
            // mercenaryCount.
            return State == GameState.Matchmaking && mercenaries.Count < teamCount * mercenaryCount;
        }

        /// <summary>
        ///     Checks if the game accepts observers
        /// </summary>
        /// <returns>True if observers are accepted</returns>
        public bool CanObserve()
        {
            return State == GameState.Matchmaking;
        }

        /// <summary>
        ///     Handles team assignment for a mercenary
        /// </summary>
        /// <param name="maxMercsPerTeam">Max amount of mercs that can be in a game world</param>
        public virtual void AssignTeams(int maxMercsPerTeam)
        {
            // Empty
        }

        /// <summary>
        /// whether or not damage is possible at this point of the game
        /// </summary>
        public virtual bool IsDamageEnabled()
        {
            return true;
        }

        /// <summary>
        ///     Spawns a mercenary. Called internally on initialized games. Not intended to be used by tactical games
        /// </summary>
        /// <param name="mercenary">The mercenary to spawn</param>
        /// <param name="position">Initial position</param>
        /// <param name="speed">Movement speed</param>
        /// <param name="angle">Direction angle</param>
        /// <param name="targetLinearSpeed">Used when a target linear speed is preset (at the moment for projectiles)</param>
        /// <param name="setAlive"></param>
        public void Server_SpawnMercenary(Mercenary mercenary, Point position, Point speed, float angle,
            float targetLinearSpeed, bool setAlive = true)
        {
            var mercenaryConfig = mercenary.CmClass;
            // Registers the mercenary in the mercenary dictionary and spawns it with its class
            // collider; the handlers below are attached on every call, so calling this twice for
            // the same mercenary would attach them twice and emit each update twice.
            Shared_SpawnEntity(mercenary, mercenaryConfig.ColliderRadius, mercenaryConfig.ColliderHeight, position, speed,
                angle, targetLinearSpeed, setAlive);

            // Set up event handlers
            mercenary.Dead += MercenaryOnDead;
            // Each handler only turns the mercenary or weapon event into a GameUpdate in the
            // shared list, except Respawned, which also grants spawn invulnerability, and Dead,
            // which runs item and death processing.
            mercenary.Respawned += Mercenary_Respawned;
            mercenary.ItemDropped += Mercenary_ItemDropped;

            mercenary.FlareStatusChanged += Mercenary_FlareStatusChanged;
            mercenary.Weapon.StartedFiring += Weapon_StartedFiring;
            mercenary.SpecialWeapon.StartedFiring += Weapon_StartedFiring;
            mercenary.Weapon.StoppedFiring += Weapon_StoppedFiring;
            mercenary.SpecialWeapon.StoppedFiring += Weapon_StoppedFiring;
        }

        private void Weapon_StoppedFiring(Weapon weapon)
        {
            gameUpdates.Add(new GameUpdate_WeaponStopFiring(weapon));
        }

        private void Weapon_StartedFiring(Weapon weapon)
        {
            gameUpdates.Add(new GameUpdate_WeaponStartFiring(weapon));
        }

        private void Mercenary_FlareStatusChanged(Mercenary mercenary, bool status)
        {
            gameUpdates.Add(new GameUpdate_MercenaryFlareStatusChange(mercenary, status));
        }

        private void Mercenary_ItemDropped(Mercenary mercenary, Item item)
        {
            gameUpdates.Add(new GameUpdate_ItemIn(item));
        }

        /// <summary>
        /// Respawn emits the respawn update, then applies SpawnInvulnerabilityTicks and announces
        /// it as an "invulnerability" effect so clients know how long the mercenary cannot be
        /// damaged.
        /// </summary>
        private void Mercenary_Respawned(Mercenary mercenary)
        {
            gameUpdates.Add(new GameUpdate_MercenaryRespawn(mercenary));
            mercenary.SetInvulnerability(SpawnInvulnerabilityTicks);
            gameUpdates.Add(new GameUpdate_MercenaryEffect(mercenary, "invulnerability", SpawnInvulnerabilityTicks));
        }

        /// <summary>
        ///     Destroys a tile if that tile can be destroyed
        /// </summary>
        /// <param name="x">X position</param>
        /// <param name="z">Z position</param>
        public void DestroyTile(int x, int z)
        {
            // Passes ServerUpdateFrequency so the world can express the tile's regeneration time
            // in ticks.
            World.DestroyTile(x, z, ServerUpdateFrequency);
        }

        public Team GetTeam(int teamIndex)
        {
            // Out-of-range indices, negative or beyond the team count, yield null instead of
            // throwing.
            if (teamIndex >= teams.Length || teamIndex < 0) return null;
            return teams[teamIndex];
        }

        public void MercenarySetReady(int id)
        {
            // Unknown ids are ignored silently.
            if (mercenaries.ContainsKey(id)) mercenaries[id].Ready = true;
        }

        public Mercenary GetMercenary(int id)
        {
            if (mercenaries.ContainsKey(id)) return mercenaries[id];
            return null;
        }

        #endregion

        #region Game logic

        /// <summary>
        ///     Called to initialize a simulation
        /// </summary>
        /// <param name="map">The map to use</param>
        /// <param name="beamed">whether or not the mercs arrive by beam</param>
        /// <param name="countdown">the time it takes until the game starts after deployment</param>
        /// <param name="spawnTime">the time it takes until the mercs are beamed down after matchmaking completes</param>
        public void ProcessMatchmakingComplete(Map map, bool beamed, int countdown, float spawnTime)
        {
            // Only stores the map here; World.SetMap is applied later in StartGame (for Supply
            // mode) or StartGameInPositions.
            this.beamed = beamed;
            gameMap = map;

            // Countdown converted to ticks, for example 3 with a frequency of 20 gives 60
            // ServerUpdate calls before StartGame runs.
            startTimer = countdown * ServerUpdateFrequency;

            State = GameState.Countdown;

            DeployCountdown = (int)spawnTime;
            // The deploy timer only starts ticking once the game is Playing; with spawnTime 10.7
            // and frequency 20 it is 10 * 20 = 200 ticks.
            deployTimer = DeployCountdown * ServerUpdateFrequency;
        }

        /// <summary>
        ///     Called when it is time to begin the countdown
        /// </summary>
        public virtual void StartGame()
        {
            // Leftover projectiles, items, deployed weapons and queued explosions from earlier
            // ticks are dropped; crates, mercenaries and drop alerts are kept.
            projectiles.Clear();
            items.Clear();
            weapons.Clear();
            explosions.Clear();

            // Do not use SetMap at Survival mode, since the ground is also permanent and already set from the beginning
            if (Mode == GameMode.Supply) World.SetMap(gameMap);

            // Initialize teams and assign mercenaries to them
            foreach (var mercenary in mercenaries.Values)
                RespawnMercenary(0, mercenary);

            // One tick of BeginCountdown follows, after which ServerUpdate switches to Playing and
            // emits a resume update. GameStarted is raised before the InitGame hook so listeners
            // see the respawned mercenaries first.
            State = GameState.BeginCountdown;
            beginCountdownCounter = 1;
            GameStarted?.Invoke(this);
            InitGame();
        }

        protected virtual void InitGame()
        {
        }

        /// <summary>
        ///     Just reposition mercenaries
        /// </summary>
        public void StartGameInPositions(int[] ids, Point[] positions, float[] angles, int beginCountdown)
        {
            // Alternative to StartGame that places mercenaries at given positions: ids, positions
            // and angles are parallel arrays, and positions and angles must be at least as long as
            // ids. Unlike StartGame it always applies the map, raises no GameStarted event and
            // does not call InitGame.
            projectiles.Clear();
            items.Clear();
            weapons.Clear();
            explosions.Clear();
            World.SetMap(gameMap);

            // Ids not present in the mercenary dictionary are skipped, so their position and angle
            // entries are ignored.
            for (var i = 0; i < ids.Length; i++)
                if (mercenaries.ContainsKey(ids[i]))
                    mercenaries[ids[i]].Respawn(0, positions[i], angles[i]);

            State = GameState.BeginCountdown;
            beginCountdownCounter = 1;
        }

        public int AliveMercenaryCount()
        {
            var count = 0;
            foreach (var mercenary in mercenaries.Values)
                if (mercenary.Alive)
                    count++;
            return count;
        }

        public int EnemyCount(int teamIndex)
        {
            var count = 0;
            // Mercenaries with TeamIndex 255 are never counted as enemies, here or in the other
            // enemy counts and target searches below.
            foreach (var mercenary in mercenaries.Values)
                if (mercenary.TeamIndex != teamIndex && mercenary.TeamIndex != 255)
                    count++;
            return count;
        }

        public void SimulateEntity(Entity entity, bool bounceInFloor)
        {
            UpdateEntity(entity, bounceInFloor);
        }

        public int AliveEnemyCount(int teamIndex)
        {
            var count = 0;
            foreach (var mercenary in mercenaries.Values)
                if (mercenary.TeamIndex != teamIndex && mercenary.TeamIndex != 255 && mercenary.Alive)
                    count++;
            return count;
        }

        public int AliveEnemyTeamCount(int teamIndex)
        {
            // Used as a set of team indices: each alive enemy marks its team, so the count is the
            // number of distinct enemy teams with at least one mercenary alive.
            var teams = new Dictionary<int, bool>();
            foreach (var mercenary in mercenaries.Values)
                if (mercenary.TeamIndex != teamIndex && mercenary.TeamIndex != 255 && mercenary.Alive)
                    teams[mercenary.TeamIndex] = true;
            return teams.Count;
        }

        public int TeamFragCount(int teamIndex)
        {
            var frags = 0;
            foreach (var mercenary in mercenaries.Values)
                if (mercenary.TeamIndex == teamIndex)
                    frags += mercenary.Frags;
            return frags;
        }

        public void RespawnMercenary(int time, Mercenary mercenary)
        {
            // Map centre in tile coordinates. Tiles are centred on integer positions, so a 10 by
            // 10 map has its centre at (4.5, 4.5); the mercenary is turned to face this point from
            // its spawn point.
            var angleVector = new Point(World.Width / 2f - 0.5f, 0, World.Height / 2f - 0.5f);
            // Survival uses the mercenary's own deployment point; other modes search for a team
            // spawn point at least 1.5 units from every mercenary.
            var point = Mode == GameMode.Survival
                ? mercenary.SurvivalDeploymentPoint
                : FindIsolatedSpawnPoint(mercenary.TeamIndex, 1.5f);
            // Lifts the spawn point slightly off the ground before respawning.
            point.Y += 0.001f;
            var angle = angleVector - point;
            mercenary.Respawn(time, point, angle.Angle());
        }

        #endregion

        #region Update

        public void UpdateEntities()
        {
            // Steps entity physics without generating game updates; weapons and explosions are not
            // stepped here, and during BeginCountdown nothing moves while the counter runs down.
            switch (State)
            {
                case GameState.BeginCountdown:
                    if (beginCountdownCounter > 0)
                    {
                        beginCountdownCounter--;
                        if (beginCountdownCounter <= 0) State = GameState.Playing;
                    }

                    break;
                case GameState.Matchmaking:
                case GameState.Countdown:
                case GameState.Playing:
                    foreach (var mercenary in mercenaries.Values)
                        UpdateEntity(mercenary, false);
                    foreach (var item in items.Values)
                        UpdateEntity(item, true);
                    foreach (var projectile in projectiles.Values)
                        UpdateEntity(projectile, true);
                    foreach (var crate in crates.Values)
                        UpdateEntity(crate, true);
                    break;
            }
        }

        public void UpdateProjectiles()
        {
            switch (State)
            {
                // Steps only projectiles, in the same states in which UpdateEntities moves
                // entities.
                case GameState.Countdown:
                case GameState.Matchmaking:
                case GameState.Playing:
                    foreach (var projectile in projectiles.Values)
                        UpdateEntity(projectile, true);
                    break;
            }
        }

        #endregion

        public void ApplyGameUpdate(GameUpdate gameUpdate)
        {
            // Empty
        }

        #region Server logic

        /// //////////////////////////////////////////////////////
        ///     SERVER backend
        /// //////////////////////////////////////////////////////

        public List<GameUpdate> ServerUpdate()
        {
            Tick++;
            // Updates from the previous tick are discarded here, so the list returned last time
            // becomes empty as soon as this runs.
            gameUpdates.Clear();

            // Physics runs in every state, including Matchmaking and Countdown, before the
            // state-specific logic below.
            ServerUpdate_UpdateEntities();

            switch (State)
            {
                case GameState.BeginCountdown:
                    beginCountdownCounter--;
                    if (beginCountdownCounter <= 0)
                    {
                        State = GameState.Playing;
                        gameUpdates.Add(new GameUpdate_GameResume());
                    }

                    break;
                case GameState.Countdown:
                    startTimer--;
                    if (startTimer <= 0) StartGame();
                    break;
                case GameState.Playing:
                    // The order matters: mercenaries fire and collect before projectiles check
                    // impacts, projectiles are resolved before queued explosions detonate, and
                    // explosions queued by deployed weapons in ServerUpdate_UpdateWeapons wait
                    // until the next tick's explosion pass.
                    ServerUpdate_UpdateGame();
                    ServerUpdate_UpdateMercenaries();
                    ServerUpdate_UpdateProjectiles();
                    ServerUpdate_UpdateExplosions();
                    ServerUpdate_UpdateWeapons();
                    ServerUpdate_UpdateTiles();

                    if (deployTimer > 0)
                    {
                        deployTimer--;
                        // Fires exactly once, on the tick the timer goes from 1 to 0; later ticks
                        // skip this block because the timer is no longer positive.
                        if (deployTimer == 0) DeploymentTimeout?.Invoke();
                    }

                    break;
            }

            // Returns the shared list itself, not a copy.
            return gameUpdates;
        }

        public virtual GameEndState CheckGameEndCondition()
        {
            return GameEndState.None;
        }

        /// <summary>
        ///     Returns whether a mercenary is seen by a given team
        /// </summary>
        /// <param name="id">Mercenary's ID</param>
        /// <param name="viewerTeamIndex">Index of the observer team</param>
        /// <returns></returns>
        public bool IsMercenaryVisible(int id, int viewerTeamIndex)
        {
            // Unknown ids are never visible. viewerTeamIndex is used directly as an array index,
            // so it must be a valid team index.
            if (!mercenaries.ContainsKey(id)) return false;
            var mercenary = mercenaries[id];
            // A revealed mercenary is visible to all teams regardless of the viewer's tile
            // visibility.
            if (mercenary.Revealed) return true;
            return teams[viewerTeamIndex].IsTileVisible(mercenary.TileX, mercenary.TileZ);
        }

        private void ServerUpdate_UpdateEntities()
        {
            // Manage mercenaries
            foreach (var mercenary in mercenaries.Values)
            {
                // Mercenaries are moved without tile collision for non-walkable tiles; every alive
                // one also runs its internal update and gets a per-tick state update.
                UpdateEntity(mercenary, false);
                if (mercenary.Alive)
                {
                    mercenary.InternalUpdate();
                    gameUpdates.Add(new GameUpdate_MercenaryUpdate(mercenary));
                }
            }

            // Manage items
            foreach (var item in items.Values)
            {
                UpdateEntity(item, true);
                gameUpdates.Add(new GameUpdate_ItemUpdate(item));
            }

            // Manage projectiles
            foreach (var projectile in projectiles.Values)
            {
                // All projectiles are moved, but only homing or guided ones send per-tick updates,
                // since their path can change after launch.
                UpdateEntity(projectile, true);
                if (projectile.Alive)
                    if (projectile.CmProjectile.Homing > 0 || projectile.CmProjectile.Guided)
                        gameUpdates.Add(new GameUpdate_ProjectileUpdate(projectile));
            }

            // Manage weapons
            foreach (var weapon in weapons.Values)
            {
                // Deployed weapons also move without non-walkable tile collision, like
                // mercenaries.
                UpdateEntity(weapon, false);
                if (weapon.Alive)
                    gameUpdates.Add(new GameUpdate_WeaponUpdate(weapon));
            }

            // Manage crates
            foreach (var crate in crates.Values)
            {
                UpdateEntity(crate, true);
                if (crate.Alive) gameUpdates.Add(new GameUpdate_CrateUpdate(crate));
            }
        }

        public virtual byte GetWinner()
        {
            // Base games report 255 as the winner; subclasses override this.
            return 255;
        }

        internal virtual void ServerUpdate_UpdateGame()
        {
            // runningFrame only advances during Playing, so GetDuration measures played time,
            // excluding countdowns.
            runningFrame++;
        }

        public float GetDuration()
        {
            // For example 600 played ticks at frequency 20 give a duration of 30.
            return runningFrame / (float)ServerUpdateFrequency;
        }

        /// <summary>
        /// Visibility is rebuilt from scratch each tick: all teams are reset first, then each alive
        /// mercenary adds its view to its own team at the end of its loop pass.
        /// </summary>
        private void ServerUpdate_UpdateMercenaries()
        {
            // Reset visibilities
            for (var i = 0; i < teamCount; i++) teams[i].ResetVisibility();

            // Manage mercenaries
            foreach (var mercenary in mercenaries.Values)
            {
                if (!mercenary.Alive) continue;
                // Update firing statuses
                var weapon = mercenary.StartFiringWeapon();
                // A weapon that starts firing this tick applies its trigger effect to its own
                // mercenary first, before the weapon's fire update runs.
                if (weapon != null) if (weapon.CmWeapon.HasTriggerEffect) ProcessEffectOnMercenary(mercenary, weapon.CmWeapon.TriggerEffect, weapon);

                // The mercenary's three weapons are updated here, which includes firing
                // projectiles and resolving melee hits.
                ServerUpdate_UpdateWeapon(mercenary.Weapon);
                ServerUpdate_UpdateWeapon(mercenary.SpecialWeapon);
                ServerUpdate_UpdateWeapon(mercenary.ThirdWeapon);

                // Collected items are gathered in a list and destroyed after the loop, because
                // destroying them removes them from the items dictionary, which may not be changed
                // while it is being enumerated.
                var removeItem = new List<Item>();
                foreach (var item in items.Values)
                {
                    // Only items resting near the ground can be picked up; items still higher up,
                    // such as ones dropping from a broken crate, are skipped.
                    if (item.Collider.Position.Y >= 0.1f) continue;
                    // The item cap is checked before each item, so a mercenary one below the limit
                    // collects at most one more item this tick.
                    if (maxItemsPerEntity != -1 && mercenary.ItemCount >= maxItemsPerEntity) continue;

                    // Collection order is: add to the mercenary, queue for removal, let the item
                    // react, announce the new count, then run the ProcessItemChange hook.
                    if (CheckItemMercenaryCollision(item, mercenary))
                    {
                        mercenary.AddItem(item);
                        removeItem.Add(item);
                        item.ProcessColletion(mercenary);

                        gameUpdates.Add(new GameUpdate_MercenaryItemCountUpdate(mercenary, item.ItemType));
                        ProcessItemChange(item.ItemType, mercenary);
                    }
                }

                foreach (var item in removeItem)
                {
                    Shared_DestroyEntity(item);
                    gameUpdates.Add(new GameUpdate_ItemOut(item));
                }

                // Update visibility
                if (mercenary.TeamIndex != 255 && mercenary.TeamIndex < teams.Length)
                    teams[mercenary.TeamIndex].ApplyMercenaryVisibility(mercenary);
            }
        }

        protected void Server_CreateCrate(bool isSpecial, Point position)
        {
            // Normal crates hold one item, a flare when the random draw from 0 to 10 exceeds 5 and
            // otherwise a battery with a randomly picked config; special crates hold two randomly
            // picked batteries.
            var entity = new Crate(Entity.GetNewId(), isSpecial, this);
            if (!isSpecial)
            {
                var energyInside = RandomUtils.GetRandom(0, 10) > 5;

                if (energyInside)
                {
                    var flare = new Flare(this, Entity.GetNewId());
                    entity.Populate(new List<Item> {flare});
                }
                else
                {
                    var cmEnergy = ConfigModel.Batteries[RandomUtils.GetRandom(0, ConfigModel.Batteries.Length)];
                    var energy = new Battery(this, Entity.GetNewId(), cmEnergy);
                    entity.Populate(new List<Item> {energy});
                }
            }
            else
            {
                var cmEnergy1 = ConfigModel.Batteries[RandomUtils.GetRandom(0, ConfigModel.Batteries.Length)];
                var energy1 = new Battery(this, Entity.GetNewId(), cmEnergy1);
                var cmEnergy2 = ConfigModel.Batteries[RandomUtils.GetRandom(0, ConfigModel.Batteries.Length)];
                var energy2 = new Battery(this, Entity.GetNewId(), cmEnergy2);
                entity.Populate(new List<Item> {energy1, energy2});
            }

            // The crate is spawned at the nearest walkable point to the requested position, with
            // no speed or angle.
            var nearestPosition = World.GetNearestWalkable(position);
            Shared_SpawnEntity(entity, 0.4f, 1.0f, nearestPosition, new Point(0f, 0f), 0.0f, 0.0f);

            // Crate handlers are detached in Crate_Dead so a dead crate reports no further events.
            entity.Dead += Crate_Dead;
            entity.ItemDropped += Crate_ItemDropped;

            gameUpdates.Add(new GameUpdate_CrateIn(entity));
        }

        private void Crate_ItemDropped(Crate crate, Item item)
        {
            gameUpdates.Add(new GameUpdate_ItemIn(item));
        }

        private void Crate_Dead(Crate crate, Mercenary Killer)
        {
            // Unsubscribing first, then announcing removal, then destroying the entity, removes
            // the crate from the crate dictionary.
            crate.Dead -= Crate_Dead;
            crate.ItemDropped -= Crate_ItemDropped;
            gameUpdates.Add(new GameUpdate_CrateOut(crate));
            Shared_DestroyEntity(crate);
        }

        public void Server_ProcessSpecialAction(Weapon weapon, string action)
        {
            // Unknown actions do nothing.
            switch (action)
            {
                case "trigger_drop_alarm":
                    var alert = new DropAlert(this, Entity.GetNewId(), weapon);
                    // The alert is spawned at the weapon's position but is not registered in any
                    // entity dictionary; it lives only in dropAlerts.
                    alert.Spawn(0, 0, weapon.Collider.Position, new Point(), 0, 0);
                    // A new alarm from the same weapon replaces its pending alert.
                    if (dropAlerts.ContainsKey(weapon)) gameUpdates.Add(new GameUpdate_DropAlertOut(dropAlerts[weapon]));
                    dropAlerts[weapon] = alert;
                    gameUpdates.Add(new GameUpdate_DropAlertIn(alert));
                    break;
                case "spawn_special_crate":
                    // A crate is spawned only when this weapon has a pending alert, and only once,
                    // since the alert is removed here.
                    if (dropAlerts.ContainsKey(weapon))
                    {
                        gameUpdates.Add(new GameUpdate_DropAlertOut(dropAlerts[weapon]));
                        dropAlerts.Remove(weapon);

                        var position = weapon.Collider.Position;
                        // The special crate is requested 4 units above the weapon position;
                        // GetNearestWalkable then chooses the actual spawn point.
                        position.Y = 4f;

                        Server_CreateCrate(true, position);
                    }

                    break;
            }
        }

        private void ServerUpdate_UpdateProjectiles()
        {
            // Snapshot of the projectiles, because impacts and destruction remove entries from the
            // dictionary during the loop and expiration effects can add weapons and explosions.
            var projectileList = new Projectile[projectiles.Count];
            projectiles.Values.CopyTo(projectileList, 0);
            foreach (var projectile in projectileList)
            {
                // Dead projectiles are removed, their expire effect runs, and an out update is
                // sent. A projectile destroyed by an impact this tick also runs its expiration
                // effect, but its removal already happened in the impact check.
                if (!projectile.Alive)
                {
                    Shared_DestroyEntity(projectile);
                    ProcessProjectileExpiration(projectile);
                    gameUpdates.Add(new GameUpdate_ProjectileOut(projectile));
                }
                else
                {
                    var impactProcessed = CheckImpacts(projectile);
                    if (impactProcessed)
                    {
                        ProcessProjectileExpiration(projectile);
                        gameUpdates.Add(new GameUpdate_ProjectileOut(projectile));
                    }

                    // A guided projectile that leaves the map area stops being guided by its owner
                    // but keeps flying.
                    if (projectile.CmProjectile.Guided &&
                        projectile.Weapon.Mercenary.GuidedProjectile == projectile &&
                        OutOfBounds(projectile))
                    {
                        projectile.Weapon.Mercenary.StopGuidingProjectile();
                        gameUpdates.Add(new GameUpdate_MercenaryStopGuidingProjectile(projectile.Weapon.Mercenary));
                    }
                }
            }
        }

        private bool OutOfBounds(Entity entity)
        {
            var entityPosition = entity.Collider.Position;
            // Horizontal bounds only; a one-unit margin is allowed below zero, and for example on
            // a map 20 wide X may range from -1 to 20.
            return entityPosition.X < -1 || entityPosition.X > World.Width ||
                   entityPosition.Z < -1 || entityPosition.Z > World.Height;
        }

        private void ServerUpdate_UpdateExplosions()
        {
            // Explosions live for exactly one tick. Each is detonated once and then removed.
            // Explosions queued during detonation wait for the next pass.
            var explosionList = new Explosion[explosions.Count];
            // The snapshot fixes which explosions detonate this pass; removal is by the snapshot's
            // ids so newly added ones survive.
            explosions.Values.CopyTo(explosionList, 0);

            // All explosions detonate before any is removed, so one detonation's effects cannot
            // affect whether another in the snapshot runs.
            foreach (var explosion in explosionList)
                DetonateExplosion(explosion);
            foreach (var explosion in explosionList)
                explosions.Remove(explosion.Id);
        }

        private void ServerUpdate_UpdateWeapons()
        {
            // Snapshot because a dead weapon is removed from the dictionary by
            // ServerUpdate_UpdateWeapon, and expiration effects can deploy new weapons.
            var weaponList = new Weapon[weapons.Count];
            weapons.Values.CopyTo(weaponList, 0);
            foreach (var weapon in weaponList) ServerUpdate_UpdateWeapon(weapon);
        }

        private void ServerUpdate_UpdateWeapon(Weapon weapon)
        {
            // Null is accepted, so mercenaries without a third weapon are handled without a check
            // by the caller.
            if (weapon == null) return;
            if (weapon.Alive)
            {
                // UpdateFire returns flat (angle, range) pairs for the shots due this tick;
                // FireWeapon turns them into projectiles, then melee hits are checked.
                var assignments = weapon.UpdateFire();
                FireWeapon(weapon, assignments);

                CheckWeaponEffects(weapon);
            }
            else
            {
                // A dead weapon runs its expire effect, announces its removal, detaches the firing
                // handlers and is destroyed, in that order, so the expire effect still sees the
                // weapon's position and owner.
                if (weapon.CmWeapon.HasExpireEffect) ProcessExpirationEffect(weapon.CmWeapon.ExpireEffect, weapon);
                gameUpdates.Add(new GameUpdate_WeaponOut(weapon));
                weapon.StartedFiring -= Weapon_StartedFiring;
                weapon.StoppedFiring -= Weapon_StoppedFiring;
                Shared_DestroyEntity(weapon);
            }
        }

        private void ServerUpdate_UpdateTiles()
        {
            // The world returns the tiles that finished regenerating this tick; each is restored
            // and announced.
            var regeneratingTiles = World.Update();
            for (var i = 0; i < regeneratingTiles.Length; i++)
            {
                RegenerateTile(regeneratingTiles[i]);
                gameUpdates.Add(new GameUpdate_TileRegenerated(regeneratingTiles[i]));
            }
        }

        public Point FindIsolatedSpawnPoint(int teamIndex, float minDistance)
        {
            var point = new Point();
            // Up to 20 candidates are tried. If none is at least minDistance away from every
            // mercenary, the last candidate is returned anyway.
            var fallbackCount = 20;
            bool valid;
            do
            {
                valid = true;
                point = World.GetSpawnPointForTeam(teamIndex);
                fallbackCount--;
                // Every mercenary in the dictionary is compared, alive or dead, including the one
                // being respawned at its current position.
                foreach (var mercenary in mercenaries.Values)
                    if (Point.DistanceXZ(mercenary.Collider.Position, point) < minDistance)
                        valid = false;
            } while (fallbackCount > 0 && !valid);

            return point;
        }

        private void ProcessEffectOnMercenary(Mercenary mercenary, CMEffect cmEffect, Weapon weapon)
        {
            // Applies each part of an effect whose value is positive; a null effect does nothing.
            if (cmEffect == null) return;

            // Damage is scaled by the weapon that caused it, not by the target.
            var effectiveDamage = weapon.GetFinalDamage(cmEffect.Damage);

            if (effectiveDamage > 0)
            {
	            // Blocked damage is still reported, with amount 0, so clients can show the hit.
	            if (!mercenary.Invulnerable && IsDamageEnabled())
	            {
					mercenary.DoDamage(effectiveDamage, weapon);
					gameUpdates.Add(new GameUpdate_MercenaryEffect(mercenary, "damage", (int)effectiveDamage));
				}
				else
				{
					gameUpdates.Add(new GameUpdate_MercenaryEffect(mercenary, "damage", 0));
				}
            }

            if (cmEffect.Stun > 0)
            {
                // Durations convert to ticks and are truncated; for example a stun of 1.5 at
                // frequency 20 gives 30 ticks.
                var ticks = (int)(cmEffect.Stun * ServerUpdateFrequency);
                mercenary.Stun(ticks);
                gameUpdates.Add(new GameUpdate_MercenaryEffect(mercenary, "stun", ticks));
            }

            if (cmEffect.Confusion > 0)
            {
                var ticks = (int)(cmEffect.Confusion * ServerUpdateFrequency);
                mercenary.Confusion(ticks);
                gameUpdates.Add(new GameUpdate_MercenaryEffect(mercenary, "confusion", ticks));
            }

            if (cmEffect.Anchor > 0)
            {
                var ticks = (int)(cmEffect.Anchor * ServerUpdateFrequency);
                mercenary.Anchor(ticks);
                gameUpdates.Add(new GameUpdate_MercenaryEffect(mercenary, "anchor", ticks));
            }

            if (cmEffect.Heal > 0)
            {
                mercenary.Heal(cmEffect.Heal);
                gameUpdates.Add(new GameUpdate_MercenaryEffect(mercenary, "heal", (int)cmEffect.Heal));
            }

            // Special charge goes to the weapon owner's special weapon, not to the mercenary the
            // effect hits.
            if (cmEffect.SpecialCharge > 0) weapon.Mercenary.SpecialWeapon.RecoverEnergy(cmEffect.SpecialCharge);

            if (cmEffect.FixedForwardSpeed > 0) mercenary.FixedForwardSpeed = cmEffect.FixedForwardSpeed;

            if (cmEffect.HasExplosion)
            {
                var cmExplosion = cmEffect.Explosion;
                // The explosion is placed at the weapon's position and only queued; it detonates
                // in the next explosion pass.
                var explosion = new Explosion(this, Entity.GetNewId(), cmExplosion, weapon);
                explosion.Spawn(cmExplosion.EffectRadius, cmExplosion.EffectRadius, weapon.Collider.Position,
                    new Point(), 0, 0);
                explosions.Add(explosion.Id, explosion);
            }
        }

        /// <summary>
        ///     Regenerates a tile, allowing the mercenaries to walk there again
        /// </summary>
        /// <param name="tile">The tile</param>
        public void RegenerateTile(RegeneratingTile tile)
        {
            World.RegenerateTile(tile);
        }

        /// <summary>
        /// Runs on every projectile removal through ServerUpdate_UpdateProjectiles, whether it died
        /// on its own or hit something.
        /// </summary>
        public void ProcessProjectileExpiration(Projectile projectile)
        {
            if (projectile.CmProjectile.HasExpireEffect) ProcessExpirationEffect(projectile.CmProjectile.ExpireEffect, projectile);

            // If this projectile was the one its owner was guiding, guiding ends with it.
            if (projectile.CmProjectile.Guided && projectile.Weapon.Mercenary.GuidedProjectile == projectile)
            {
                projectile.Weapon.Mercenary.StopGuidingProjectile();
                gameUpdates.Add(new GameUpdate_MercenaryStopGuidingProjectile(projectile.Weapon.Mercenary));
            }
        }

        private void ProcessExpirationEffect(CMEffect effect, Entity entity)
        {
            // Only weapons and projectiles resolve to a weapon; for any other entity type the
            // effect is ignored.
            var weapon = entity is Weapon
                ? entity as Weapon
                : entity is Projectile
                    ? (entity as Projectile).Weapon
                    : null;

            if (weapon == null) return;

            if (effect.HasExplosion)
            {
                var cmExplosion = effect.Explosion;
                var explosion = new Explosion(this, Entity.GetNewId(), cmExplosion, weapon);
                // The explosion is centred on the expiring entity, sized by the explosion's effect
                // radius in both radius and height.
                explosion.Spawn(cmExplosion.EffectRadius, cmExplosion.EffectRadius, entity.Collider.Position,
                    new Point(), 0, 0);
                explosions.Add(explosion.Id, explosion);
            }

            if (effect.HasDeployWeapon)
            {
                var cmWeapon = effect.DeployWeapon;
                // A deployed weapon whose own trigger effect has a special action runs it
                // immediately, with the new weapon as its source.
                var newWeapon = Server_CreateWeapon(cmWeapon, entity, weapon);
                if (cmWeapon.HasTriggerEffect && cmWeapon.TriggerEffect.HasSpecialAction)
                    Server_ProcessSpecialAction(newWeapon, cmWeapon.TriggerEffect.SpecialAction);
            }

            // The effect's own special action uses the resolved source weapon, so drop alerts are
            // keyed by that weapon.
            if (effect.HasSpecialAction) Server_ProcessSpecialAction(weapon, effect.SpecialAction);
        }

        private Weapon Server_CreateWeapon(CMWeapon cmWeapon, Entity entity, Weapon weapon)
        {
            // The deploy point is the nearest walkable spot to the expiring entity, including
            // water when the weapon config allows it.
            var finalDeployPosition = World.GetNearestWalkable(entity.Collider.Position, cmWeapon.CanDeployOnWater);
            // Points just above the ground are snapped down to 0.
            if (finalDeployPosition.Y < 0.1f) finalDeployPosition.Y = 0;
            // The new weapon belongs to the source weapon's mercenary, so team checks treat it as
            // that mercenary's.
            var newWeapon = new Weapon(this, Entity.GetNewId(), cmWeapon, weapon.Mercenary);
            // Handlers are attached before StartFiring so a started-firing event raised by it is
            // recorded as an update.
            newWeapon.StartedFiring += Weapon_StartedFiring;
            newWeapon.StoppedFiring += Weapon_StoppedFiring;
            Shared_SpawnEntity(newWeapon, cmWeapon.ColliderRadius, cmWeapon.ColliderHeight, finalDeployPosition,
                new Point(), entity.Angle, 0);
            newWeapon.StartFiring(entity.Angle, 100f);
            gameUpdates.Add(new GameUpdate_WeaponIn(newWeapon));
            return newWeapon;
        }

        public Projectile[] GetProjectiles()
        {
            // GetProjectiles and GetItems return new arrays, so callers may hold them while the
            // dictionaries change.
            var arr = new Projectile[projectiles.Count];
            projectiles.Values.CopyTo(arr, 0);
            return arr;
        }
		
        public Item[] GetItems()
        {
            var arr = new Item[items.Count];
            items.Values.CopyTo(arr, 0);
            return arr;
        }
		
        /// <summary>
        /// Builds one projectile from a weapon shot: spawn point, velocity per tick, registration,
        /// and optional homing target and guiding.
        /// </summary>
        public Projectile Server_CreateProjectile(Weapon weapon, CMProjectile cmProjectile, float angle,
            float targetLinearSpeed, float range)
        {
            var offset = weapon.CmWeapon.ProjectileOffset;
            // The config offset is rotated by the shot angle and added to the weapon position; its
            // second component is also used as the launch height for ballistics.
            var centerPosition = weapon.Collider.Position + new Point(offset[0], offset[1], offset[2]).RotateY(angle);

            // Weapons with a spread radius move the spawn point by a random distance up to that
            // radius in a random direction.
            if (weapon.CmWeapon.Radius > 0)
            {
                var radiusDifference = RandomUtils.GetRandom(0f, weapon.CmWeapon.Radius);
                var angleDifference = RandomUtils.GetRandom(0, 360);
                centerPosition += new Point(radiusDifference, angleDifference);
            }

            Point speed;
            // With gravity the launch speed is solved for the shorter of the requested range and
            // the projectile's range; for example a request of 12 with a projectile range of 8
            // aims for 8.
            if (cmProjectile.Gravity != 0)
            {
                var realSpeed = Ballistics.GetSpeedForRange(FloatUtils.Min(range, cmProjectile.Range), cmProjectile.Gravity,
                    weapon.CmWeapon.ProjectileOffset[1], new Point(cmProjectile.SpeedXZ, cmProjectile.SpeedY, 0));
                // Speeds are divided by ServerUpdateFrequency to get movement per tick; for
                // example 20 at frequency 20 moves 1 unit each tick.
                speed = new Point(realSpeed.X / ServerUpdateFrequency, angle) +
                        new Point(0, realSpeed.Y / ServerUpdateFrequency, 0);
            }
            else
            {
                speed = new Point(cmProjectile.SpeedXZ / ServerUpdateFrequency, angle) +
                        new Point(0, cmProjectile.SpeedY / ServerUpdateFrequency, 0);
            }

            var projectile = new Projectile(this, Entity.GetNewId(), cmProjectile, weapon);
            Shared_SpawnEntity(projectile, cmProjectile.ColliderRadius, cmProjectile.ColliderHeight, centerPosition,
                speed, angle, targetLinearSpeed);
            // The in update is sent before targeting and guiding so clients know the projectile
            // before its target or guide updates.
            gameUpdates.Add(new GameUpdate_ProjectileIn(projectile, range));

            // Homing projectiles pick their target once, at creation.
            if (projectile.CmProjectile.Homing > 0) FindTargetForProjectile(projectile);

            // A mercenary guides at most one projectile; later guided shots fly unguided while one
            // is active.
            if (cmProjectile.Guided && weapon.Mercenary.GuidedProjectile == null)
            {
                weapon.Mercenary.StartGuidingProjectile(projectile);
                gameUpdates.Add(new GameUpdate_MercenaryStartGuidingProjectile(weapon.Mercenary, projectile));
            }

            return projectile;
        }

        /// <summary>
        /// Central registration point: the entity goes into the dictionary for its type, replacing
        /// any entry with the same id, then spawns and raises EntityAdded. Entity types without a
        /// case, such as explosions, are spawned but not registered.
        /// </summary>
        public void Shared_SpawnEntity(Entity entity, float radius, float height, Point position, Point speed,
            float angle = 0, float targetLinearSpeed = 0, bool setAlive = true)
        {
            if (entity == null) return;

            switch (entity.Type)
            {
                case EntityType.Projectile:
                    projectiles[entity.Id] = entity as Projectile;
                    break;
                case EntityType.Item:
                    items[entity.Id] = entity as Item;
                    break;
                case EntityType.Weapon:
                    weapons[entity.Id] = entity as Weapon;
                    break;
                case EntityType.Crate:
                    crates[entity.Id] = entity as Crate;
                    break;
                case EntityType.Mercenary:
                    mercenaries[entity.Id] = entity as Mercenary;
                    // Mercenaries are lifted 0.001 before spawning, the same margin
                    // CollideWithTiles leaves when resting an entity on a tile top.
                    position.Y += 0.001f;
                    break;
            }

            entity.Spawn(radius, height, position, speed, angle, targetLinearSpeed, setAlive);
            EntityAdded?.Invoke(this, entity);
        }

        /// <summary>
        /// Re-spawns an entity with its current position, speed, angle and target speed, only
        /// changing collider size and alive state.
        /// </summary>
        public void Shared_SpawnEntity(Entity entity, float radius, float height, bool setAlive = true)
        {
            Shared_SpawnEntity(entity, radius, height, entity.Collider.Position,
                entity.Speed, entity.Angle, entity.TargetLinearSpeed, setAlive);
        }

        /// <summary>
        /// Removes the entity from its dictionary, destroys it and raises EntityRemoved. Null is
        /// ignored. Mercenaries have no case here, so they are destroyed and announced but stay in
        /// the mercenary dictionary.
        /// </summary>
        public void Shared_DestroyEntity(Entity entity)
        {
            if (entity == null) return;

            switch (entity.Type)
            {
                case EntityType.Projectile:
                    projectiles.Remove(entity.Id);
                    break;
                case EntityType.Item:
                    items.Remove(entity.Id);
                    break;
                case EntityType.Weapon:
                    weapons.Remove(entity.Id);
                    break;
                case EntityType.Crate:
                    crates.Remove(entity.Id);
                    break;
            }

            entity.Destroy();
            EntityRemoved?.Invoke(this, entity);
        }

        /// <summary>
        /// Ids not found in any dictionary are ignored.
        /// </summary>
        public void Shared_DestroyEntity(int id)
        {
            var entity = GetEntity(id);
            if (entity != null) Shared_DestroyEntity(entity);
        }

        public void RegenerateTile(int x, int z)
        {
            World.RegenerateTile(x, z);
        }

        public Projectile GetProjectile(int id)
        {
            return projectiles.ContainsKey(id) ? projectiles[id] : null;
        }

        public Item GetItem(int id)
        {
            return items.ContainsKey(id) ? items[id] : null;
        }

        /// <summary>
        /// Checks deployed weapons first, then each mercenary's Weapon and SpecialWeapon.
        /// </summary>
        public Weapon GetWeapon(int id)
        {
            if (weapons.ContainsKey(id)) return weapons[id];
            foreach (var mercenary in mercenaries.Values)
            {
                if (mercenary.Weapon.Id == id) return mercenary.Weapon;
                if (mercenary.SpecialWeapon.Id == id) return mercenary.SpecialWeapon;
            }

            return null;
        }

        public Crate GetCrate(int id)
        {
            return crates.ContainsKey(id) ? crates[id] : null;
        }

        /// <summary>
        /// Dictionaries are searched in a fixed order (mercenaries, projectiles, items, weapons,
        /// crates) and the first match wins.
        /// </summary>
        public Entity GetEntity(int id)
        {
            if (mercenaries.ContainsKey(id)) return mercenaries[id];
            if (projectiles.ContainsKey(id)) return projectiles[id];
            if (items.ContainsKey(id)) return items[id];
            if (weapons.ContainsKey(id)) return weapons[id];
            if (crates.ContainsKey(id)) return crates[id];

            return null;
        }

        #endregion

        #region Collisions

        /// <summary>
        /// Cheap horizontal distance test used before the cylinder checks; height is ignored here.
        /// </summary>
        private bool WithinImpactRange(Entity a, Entity b, float range)
        {
            var aPosition = a.Collider.Position;
            var bPosition = b.Collider.Position;
            var p = aPosition - bPosition;
            return Point.ModuleXZ(p) < range;
        }

        /// <summary>
        /// Returns true once the projectile has been consumed by an impact; the first consuming hit
        /// ends the search.
        /// </summary>
        private bool CheckImpacts(Projectile projectile)
        {
            var impactProcessed = false;

            // Check for bouncing against energy blasts
            var cmProjectile = projectile.CmProjectile;

            foreach (var mercenary in mercenaries.Values)
            {
                // An enemy's active shield in reach intercepts the projectile before anything
                // else: the shield takes the damage, the projectile is destroyed and the mercenary
                // behind it is not hit.
                if (mercenary.Alive && cmProjectile.HasEnemyEffect &&
                    mercenary.TeamIndex != projectile.Weapon.Mercenary.TeamIndex &&
                    mercenary.SpecialWeapon.CmWeapon.Shield &&
                    mercenary.SpecialWeapon.IsFiring() &&
                    WithinImpactRange(mercenary.SpecialWeapon, projectile,
                        mercenary.SpecialWeapon.CmWeapon.MeleeRange + projectile.Collider.Radius) &&
                    CheckMeleeWeaponEntityImpact(mercenary.SpecialWeapon, projectile))
                {
                    var cmEffect = cmProjectile.EnemyEffect;
                    var effectiveDamage = projectile.Weapon.GetFinalDamage(cmEffect.Damage);
                    gameUpdates.Add(new GameUpdate_ProjectileImpact(projectile, mercenary.SpecialWeapon, cmEffect.Id,
                        effectiveDamage));

                    mercenary.SpecialWeapon.DoDamage(effectiveDamage);
                    gameUpdates.Add(new GameUpdate_WeaponUpdate(mercenary.SpecialWeapon));

                    Shared_DestroyEntity(projectile);
                    return true;
                }

                // lastEntityHit keeps a piercing projectile from hitting the same target on
                // consecutive ticks while it passes through it.
                if (mercenary.Alive && mercenary != projectile.lastEntityHit && WithinImpactRange(mercenary,
                        projectile, projectile.Collider.Radius + mercenary.Collider.Radius))
                {
                    // The effect used depends on the target's relation to the shooter: owner, same
                    // team, or enemy; a relation without an effect configured lets the projectile
                    // pass.
                    if (mercenary == projectile.Weapon.Mercenary)
                    {
                        if (cmProjectile.HasOwnerEffect)
                            impactProcessed = CheckProjectileMercenaryImpact(projectile, mercenary,
                                cmProjectile.OwnerEffect);
                    }
                    else if (mercenary.TeamIndex == projectile.Weapon.Mercenary.TeamIndex)
                    {
                        if (cmProjectile.HasTeamEffect)
                            impactProcessed =
                                CheckProjectileMercenaryImpact(projectile, mercenary, cmProjectile.TeamEffect);
                    }
                    else if (cmProjectile.HasEnemyEffect)
                    {
                        impactProcessed = CheckProjectileMercenaryImpact(projectile, mercenary,
                            cmProjectile.EnemyEffect);
                    }
                }

                if (impactProcessed) return true;
            }

            // Crates and deployed enemy weapons can only be hit by projectiles that have an enemy
            // effect.
            if (cmProjectile.HasEnemyEffect)
            {
                var cratesList = new Crate[crates.Count];
                crates.Values.CopyTo(cratesList, 0);
                foreach (var crate in cratesList)
                    if (WithinImpactRange(crate, projectile, projectile.Collider.Radius + crate.Collider.Radius))
                        if (crate.Alive && crate != projectile.lastEntityHit && WithinImpactRange(crate,
                                projectile, projectile.Collider.Radius + crate.Collider.Radius))
                            if (CheckProjectileCrateImpact(projectile, crate, cmProjectile.EnemyEffect))
                                return true;

                // Deployed weapons of the shooter's own team are skipped.
                var weaponList = new Weapon[weapons.Count];
                weapons.Values.CopyTo(weaponList, 0);
                foreach (var weapon in weaponList)
                    if (WithinImpactRange(weapon, projectile, projectile.Collider.Radius + weapon.Collider.Radius))
                        if (weapon.Mercenary.TeamIndex != projectile.Weapon.Mercenary.TeamIndex)
                            if (weapon.Alive && weapon != projectile.lastEntityHit)
                                if (CheckProjectileWeaponImpact(projectile, weapon, cmProjectile.EnemyEffect))
                                    return true;
            }

            return impactProcessed;
        }

        /// <summary>
        /// A melee weapon hits at most once per swing: checks run only when it is firing and ready
        /// for melee, and ResetMelee at the end clears the ready state.
        /// </summary>
        private void CheckWeaponEffects(Weapon weapon)
        {
            if (weapon.IsFiring() && weapon.IsMelee() && weapon.ReadyForMelee)
            {
                // Process hit by the weapon
                foreach (var entity in mercenaries.Values)
                    if (entity.Alive && WithinImpactRange(entity, weapon,
                            weapon.CmWeapon.MeleeRange + entity.Collider.Radius))
                    {
                        // Owner, team and enemy hits each need the matching effect and a
                        // successful melee arc check before the effect applies.
                        if (entity == weapon.Mercenary)
                        {
                            if (weapon.CmWeapon.HasOwnerEffect &&
                                CheckMeleeWeaponEntityImpact(weapon, entity))
                                ProcessEffectOnMercenary(entity, weapon.CmWeapon.OwnerEffect, weapon);
                        }
                        else if (entity.TeamIndex == weapon.Mercenary.TeamIndex)
                        {
                            if (weapon.CmWeapon.HasTeamEffect && CheckMeleeWeaponEntityImpact(weapon, entity))
                                ProcessEffectOnMercenary(entity, weapon.CmWeapon.TeamEffect, weapon);
                        }
                        else if (weapon.CmWeapon.HasEnemyEffect)
                        {
                            // An enemy holding an active shield is protected if the attacking
                            // weapon falls inside the shield's arc; the shield takes the damage
                            // and the mercenary takes nothing.
                            if (entity.SpecialWeapon.IsFiring() && entity.SpecialWeapon.CmWeapon.Shield)
                            {
                                if (CheckMeleeWeaponEntityImpact(entity.SpecialWeapon, weapon))
                                {
                                    var effectiveDamage =
                                        weapon.GetFinalDamage(weapon.CmWeapon.EnemyEffect.Damage);
                                    entity.SpecialWeapon.DoDamage(effectiveDamage);
                                }
                            }
                            else
                            {
                                if (CheckMeleeWeaponEntityImpact(weapon, entity))
                                {
                                    var cmEffect = weapon.CmWeapon.EnemyEffect;

                                    // An enemy effect that deploys a weapon does so through the
                                    // expiration path, then kills the melee weapon so it is
                                    // removed on its next update.
                                    if (cmEffect.HasDeployWeapon)
                                    {
                                        ProcessExpirationEffect(cmEffect, weapon);
                                        weapon.Alive = false;
                                    }
                                    else
                                    {
                                        ProcessEffectOnMercenary(entity, cmEffect, weapon);
                                    }
                                }
                            }
                        }
                    }

                // Crates and enemy deployed weapons in reach are damaged with the effect's Damage
                // value.
                if (weapon.CmWeapon.HasEnemyEffect)
                {
                    var cratesList = new Crate[crates.Count];
                    crates.Values.CopyTo(cratesList, 0);
                    foreach (var entity in cratesList)
                        if (entity.Alive && WithinImpactRange(entity, weapon,
                                weapon.CmWeapon.MeleeRange + entity.Collider.Radius))
                            if (CheckMeleeWeaponEntityImpact(weapon, entity))
                            {
                                entity.DoDamage(weapon.CmWeapon.EnemyEffect.Damage, weapon);
                                gameUpdates.Add(new GameUpdate_CrateEnergyUpdate(entity));
                            }

                    var weaponList = new Weapon[weapons.Count];
                    weapons.Values.CopyTo(weaponList, 0);
                    foreach (var entity in weaponList)
                        if (weapon.Mercenary.TeamIndex != entity.Mercenary.TeamIndex)
                            if (entity.Alive && WithinImpactRange(entity, weapon,
                                    weapon.CmWeapon.MeleeRange + entity.Collider.Radius))
                                if (CheckMeleeWeaponEntityImpact(weapon, entity))
                                    entity.DoDamage(weapon.CmWeapon.EnemyEffect.Damage);
                }

                weapon.ResetMelee();
            }
        }

        private bool CheckItemMercenaryCollision(Item item, Mercenary mercenary)
        {
            return Collisions.CylinderVsCylinder(item.Collider, mercenary.Collider);
        }

        private bool CheckProjectileMercenaryImpact(Projectile projectile, Mercenary mercenary,
            CMEffect cmEffect)
        {
            if (Collisions.CylinderVsCylinder(mercenary.Collider, projectile.Collider))
            {
                // lastEntityHit is set before effects run, so a piercing projectile skips this
                // mercenary next tick.
                projectile.lastEntityHit = mercenary;
                var effectiveDamage = projectile.Weapon.GetFinalDamage(cmEffect.Damage);
                gameUpdates.Add(new GameUpdate_ProjectileImpact(projectile, mercenary, cmEffect.Id,
                    effectiveDamage));
                ProcessEffectOnMercenary(mercenary, cmEffect, projectile.Weapon);
                // A piercing projectile stays alive and returns false, so the search goes on with
                // other targets.
                if (!projectile.CmProjectile.Piercing)
                {
                    Shared_DestroyEntity(projectile);
                    return true;
                }
            }

            return false;
        }

        private bool CheckProjectileCrateImpact(Projectile projectile, Crate crate, CMEffect cmEffect)
        {
            if (Collisions.CylinderVsCylinder(crate.Collider, projectile.Collider))
            {
                var effectiveDamage = projectile.Weapon.GetFinalDamage(cmEffect.Damage);
                gameUpdates.Add(new GameUpdate_ProjectileImpact(projectile, crate, cmEffect.Id, effectiveDamage));

                projectile.lastEntityHit = crate;
                crate.DoDamage(effectiveDamage, projectile.Weapon);
                gameUpdates.Add(new GameUpdate_CrateEnergyUpdate(crate));

                if (!projectile.CmProjectile.Piercing)
                {
                    Shared_DestroyEntity(projectile);
                    return true;
                }
            }

            return false;
        }

        private bool CheckProjectileWeaponImpact(Projectile projectile, Weapon weapon, CMEffect cmEffect)
        {
            if (Collisions.CylinderVsCylinder(weapon.Collider, projectile.Collider))
            {
                var effectiveDamage = projectile.Weapon.GetFinalDamage(cmEffect.Damage);
                gameUpdates.Add(new GameUpdate_ProjectileImpact(projectile, weapon, cmEffect.Id, effectiveDamage));
                projectile.lastEntityHit = weapon;
                weapon.DoDamage(effectiveDamage);
                if (!projectile.CmProjectile.Piercing)
                {
                    Shared_DestroyEntity(projectile);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tests whether an entity is inside a weapon's melee arc and reach. With both arc angles
        /// zero any direction counts; otherwise the direction to the entity, relative to the
        /// owner's aim, must lie between MeleeStartAngle and MeleeEndAngle.
        /// </summary>
        private bool CheckMeleeWeaponEntityImpact(Weapon weapon, Entity entity)
        {
            var cmWeapon = weapon.CmWeapon;
            var weaponPosition = weapon.Collider.Position;
            // A -45 to 45 arc therefore covers a 90-degree cone in front of the aim.
            var angleAssigned = cmWeapon.MeleeStartAngle != 0 || cmWeapon.MeleeEndAngle != 0;
            var angleCheck = false;

            if (angleAssigned)
            {
                var entityPosition = entity.Collider.Position;
                var r = entityPosition - weaponPosition;
                var angle = FloatUtils.SumAngles(r.Angle(), -weapon.Mercenary.AimAngle);
                // Maps angles into -180 to 180 so arcs can cross the aim direction; for example a
                // relative angle of 340 becomes -20.
                if (angle > 180) angle -= 360f;
                if (angle >= cmWeapon.MeleeStartAngle && angle <= cmWeapon.MeleeEndAngle) angleCheck = true;
            }

            // The reach test uses a cylinder at the weapon's position with the melee range as
            // radius and the vertical range as height.
            if (!angleAssigned || angleCheck)
            {
                var entityCollider = entity.Collider;
                if (Collisions.CylinderVsCylinder(entityCollider,
                    new Cylinder(weaponPosition, cmWeapon.MeleeRange, cmWeapon.MeleeVerticalRange))) return true;
            }

            return false;
        }

        /// <summary>
        /// Explosion impacts use the same effect application as projectiles, but the explosion is
        /// never destroyed by a hit.
        /// </summary>
        private bool CheckExplosionMercenaryImpact(Explosion explosion, Mercenary mercenary,
            CMEffect cmEffect)
        {
            if (Collisions.CylinderVsCylinder(mercenary.Collider, explosion.Collider))
            {
                var effectiveDamage = explosion.Weapon.GetFinalDamage(cmEffect.Damage);
                gameUpdates.Add(new GameUpdate_ExplosionImpact(explosion, mercenary, cmEffect.Id, effectiveDamage));
                ProcessEffectOnMercenary(mercenary, cmEffect, explosion.Weapon);
                return true;
            }

            return false;
        }

        private bool CheckExplosionCrateImpact(Explosion explosion, Crate crate, CMEffect cmEffect)
        {
            if (Collisions.CylinderVsCylinder(crate.Collider, explosion.Collider))
            {

                var effectiveDamage = explosion.Weapon.GetFinalDamage(cmEffect.Damage);
                gameUpdates.Add(new GameUpdate_ExplosionImpact(explosion, crate, cmEffect.Id, effectiveDamage));

                crate.DoDamage(effectiveDamage, explosion.Weapon);
                gameUpdates.Add(new GameUpdate_CrateEnergyUpdate(crate));

                return true;
            }

            return false;
        }

        private bool CheckExplosionWeaponImpact(Explosion explosion, Weapon weapon, CMEffect cmEffect)
        {
            if (Collisions.CylinderVsCylinder(weapon.Collider, explosion.Collider))
            {

                var effectiveDamage = explosion.Weapon.GetFinalDamage(cmEffect.Damage);
                gameUpdates.Add(new GameUpdate_ExplosionImpact(explosion, weapon, cmEffect.Id, effectiveDamage));
                weapon.DoDamage(effectiveDamage);

				return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the explosion once to all mercenaries, then crates and enemy deployed weapons if
        /// it has an enemy effect, then breaks tiles in range.
        /// </summary>
        private bool DetonateExplosion(Explosion explosion)
        {
            var impactProcessed = false;

            // Dead mercenaries are skipped; each alive one gets the owner, team or enemy effect
            // depending on its relation to the explosion's weapon owner.
            foreach (var entity in mercenaries.Values)
                if (entity.Alive)
                {
                    if (entity == explosion.Weapon.Mercenary)
                    {
                        if (explosion.CmExplosion.HasOwnerEffect)
                            impactProcessed = CheckExplosionMercenaryImpact(explosion, entity,
                                explosion.CmExplosion.OwnerEffect);
                    }
                    else if (entity.TeamIndex == explosion.Weapon.Mercenary.TeamIndex)
                    {
                        if (explosion.CmExplosion.HasTeamEffect)
                            impactProcessed = CheckExplosionMercenaryImpact(explosion, entity,
                                explosion.CmExplosion.TeamEffect);
                    }
                    else if (explosion.CmExplosion.HasEnemyEffect)
                    {
                        impactProcessed = CheckExplosionMercenaryImpact(explosion, entity,
                            explosion.CmExplosion.EnemyEffect);
                    }
                }

            if (explosion.CmExplosion.HasEnemyEffect)
            {
                var cratesList = new Crate[crates.Count];
                crates.Values.CopyTo(cratesList, 0);
                foreach (var entity in cratesList)
                    if (entity.Alive)
                        impactProcessed = CheckExplosionCrateImpact(explosion, entity,
                            explosion.CmExplosion.EnemyEffect);

                var weaponList = new Weapon[weapons.Count];
                weapons.Values.CopyTo(weaponList, 0);
                foreach (var entity in weaponList)
                    if (explosion.Weapon.Mercenary.TeamIndex != entity.Mercenary.TeamIndex)
                        if (entity.Alive)
                            impactProcessed = CheckExplosionWeaponImpact(explosion, entity,
                                explosion.CmExplosion.EnemyEffect);
            }

            // Destruction range selects a TileArea shape, clamped to the largest; for example
            // range 5 uses index 3, the 37-tile shape.
            var area = TileArea[System.Math.Min(explosion.CmExplosion.DestructionRange, TileArea.Length - 1)];
            for (var i = 0; i < area.Length; i += 2)
            {
                // Offsets are applied to the explosion's tile; with range 1 at tile (4, 6) the
                // tiles x 3 to 5 by z 5 to 7 are checked.
                var x = area[i] + explosion.TileX;
                var z = area[i + 1] + explosion.TileZ;
                // Tiles outside the map are skipped, and nothing is destroyed when the explosion
                // does not affect the map.
                if (x >= 0 && x < World.Width && z >= 0 && z < World.Height &&
                    explosion.CmExplosion.AffectMap)
                {
                    var tile = World.GetTile(x, z);
                    if (tile.Breakable)
                    {
                        DestroyTile(x, z);
                        gameUpdates.Add(new GameUpdate_TileDestroyed(new DestroyingTile(tile, x, z)));
                    }
                }
            }

            // Only explosions with a non-empty prefab id are announced to clients; the gameplay
            // effects above apply either way.
            if (explosion.CmExplosion.PrefabId != null && explosion.CmExplosion.PrefabId != string.Empty)
                gameUpdates.Add(new GameUpdate_ExplosionIn(explosion));

            return impactProcessed;
        }

        /// <summary>
        /// Alive entities compute their speed, resolve the move against tiles and update with the
        /// result; dead entities still get an update without collision.
        /// </summary>
        private void UpdateEntity(Entity entity, bool collideWithNonWalkableTiles)
        {
            if (entity.Alive)
            {
                entity.ComputeSpeed();
                // Projectiles moving upward skip tile collision so they can leave the ground; all
                // other entities always collide.
                var collisionResult = CollideWithTiles(entity, collideWithNonWalkableTiles,
                    !(entity is Projectile) || entity.Speed.Y <= 0);
                entity.Update(collisionResult);
            }
            else
            {
                entity.Update();
            }
        }

        /// <summary>
        /// Resolves a move by repeatedly finding the earliest tile hit along the path and pushing
        /// the target out of it, up to 6 times, then moves the entity to the corrected position.
        /// </summary>
        private CollisionResult CollideWithTiles(Entity entity, bool checkNonWalkables, bool checkWalls)
        {
            var collision = new CollisionResult();
            // The target collider is corrected in place and compared against the entity's current
            // collider as the start of the move.
            var target = entity.GetTargetCollider();

            var collide = checkWalls;
            var someCollide = false;
            for (var counter = 6; collide && counter > 0; counter--)
            {
                var c = CollideWithTiles(entity.Collider, target, checkNonWalkables);
                switch (c.Side)
                {
                    case CollisionSide.Left:
                        // Pushes the target just past the tile's edge; tiles span half a unit
                        // around their centre, so for tile 3 and radius 0.4 the new X is 3 - 0.501
                        // - 0.4 = 2.099.
                        target.Position.X = c.TileX - 0.501f - target.Radius;
                        collision.Left = true;
                        break;
                    case CollisionSide.Right:
                        target.Position.X = c.TileX + 0.501f + target.Radius;
                        collision.Right = true;
                        break;
                    case CollisionSide.Bottom:
                        target.Position.Z = c.TileZ - 0.501f - target.Radius;
                        collision.Bottom = true;
                        break;
                    case CollisionSide.Top:
                        target.Position.Z = c.TileZ + 0.501f + target.Radius;
                        collision.Top = true;
                        break;
                    case CollisionSide.Back:
                        // A hit from below keeps the entity just under the ground.
                        target.Position.Y = -0.001f;
                        collision.Back = true;
                        break;
                    case CollisionSide.Front:
                        var tile = World.GetTile(c.TileX, c.TileZ);
                        // Tile heights are divided by 16 to get world height, and the entity rests
                        // 0.001 above the top.
                        target.Position.Y = tile.Height / 16f + 0.001f;
                        collision.Front = true;
                        break;
                    case CollisionSide.Inside:
                        // When the move starts inside a tile, the move is cancelled and the entity
                        // stays where it was.
                        target.Position = entity.Collider.Position;
                        collision.Inside = true;
                        break;
                }

                // The loop ends early on the first pass with no collision.
                collide = c.Side != CollisionSide.None;

                someCollide |= collide;
            }

            entity.Move(target.Position);

            return collision;
        }

        /// <summary>
        /// Returns the earliest hit among the tiles the target overlaps, or side None when there is
        /// none.
        /// </summary>
        private CollisionPoint CollideWithTiles(Cylinder initial, Cylinder target, bool checkNonWalkables)
        {
            var targetX1 = target.Position.X - target.Radius;
            var targetX2 = target.Position.X + target.Radius;
            var targetZ1 = target.Position.Z - target.Radius;
            var targetZ2 = target.Position.Z + target.Radius;

            // Adding 0.5 before flooring maps a coordinate to the tile centred on it; a target at
            // X 2.3 with radius 0.4 covers tiles 2 (from 1.9) to 3 (from 2.7).
            var fromX = (int) System.Math.Floor(targetX1 + 0.5f);
            var toX = (int) System.Math.Floor(targetX2 + 0.5f);
            var fromZ = (int) System.Math.Floor(targetZ1 + 0.5f);
            var toZ = (int) System.Math.Floor(targetZ2 + 0.5f);
            // The starting segment position of 2 lets any result with a smaller value replace it,
            // so the tile hit earliest along the move wins.
            var colp = new CollisionPoint {Side = CollisionSide.None, SegmentPosition = 2f};
            for (var x = fromX; x <= toX; x++)
            for (var z = fromZ; z <= toZ; z++)
            {
                var tile = World.GetTile(x, z);

                // Walkable tiles are only solid when checkNonWalkables is set.
                if (!tile.Walkable || checkNonWalkables)
                {
                    // The box spans the tile's half-unit square, from the ground up to its height.
                    var box = new Box(x - 0.5f, z + 0.5f, x + 0.5f,
                        z - 0.5f, tile.Height / 16f, 0);
                    var c = Collisions.CylinderVsBox(initial.Position, target, box);
                    if (c.SegmentPosition < colp.SegmentPosition)
                    {
                        c.TileX = x;
                        c.TileZ = z;
                        colp = c;
                    }
                }
            }

            return colp;
        }

        /// <summary>
        /// anglesAndRanges holds flat (angle, range) pairs, one per shot; for example [30, 5, 45,
        /// 5] creates two projectiles at angles 30 and 45, both aimed for range 5.
        /// </summary>
        private void FireWeapon(Weapon weapon, float[] anglesAndRanges)
        {
            // Shields never create projectiles; any other weapon with shots due sends one fire
            // update and then spawns each shot.
            if (!weapon.CmWeapon.Shield && anglesAndRanges.Length > 0)
            {
                var totalCount = anglesAndRanges.Length / 2;
                var merc = weapon.Mercenary;
                gameUpdates.Add(new GameUpdate_WeaponFire(merc, weapon == merc.SpecialWeapon,
                    weapon.FireAngle, weapon.CmWeapon.Wielded));
                var cmWeapon = weapon.CmWeapon;
                var parr = new Projectile[totalCount];
                for (var i = 0; i < totalCount; i++)
                    parr[i] = Server_CreateProjectile(weapon, cmWeapon.Projectile,
                        anglesAndRanges[i * 2], 0, anglesAndRanges[i * 2 + 1]);
            }

            // A weapon that has finished its firing sequence is stopped, shield or not.
            if (weapon.FinishedFiring) weapon.StopFiring();
        }

        /// <summary>
        /// Picks the nearest alive enemy within the weapon's projectile range, measured
        /// horizontally; weapons without a projectile are skipped. The target update is sent only
        /// when the target changes.
        /// </summary>
        public void FindTargetForWeapon(Weapon weapon)
        {
            if (weapon.CmWeapon.Projectile == null) return;

            var teamIndex = weapon.Mercenary.TeamIndex;
            Mercenary targetAssigned = null;
            var range = float.MaxValue;

            foreach (var mercenary in mercenaries.Values)
                if (mercenary.Alive && mercenary.TeamIndex != teamIndex && mercenary.TeamIndex != 255)
                {
                    var d = Point.ModuleXZ(mercenary.Collider.Position - weapon.Collider.Position);
                    if (d < weapon.CmWeapon.Projectile.Range && d < range)
                    {
                        range = d;
                        targetAssigned = mercenary;
                    }
                }

            if (targetAssigned != null)
            {
                var sendUpdate = weapon.Target != targetAssigned;
                weapon.SetTarget(targetAssigned);
                if (sendUpdate) gameUpdates.Add(new GameUpdate_WeaponSetTarget(weapon, targetAssigned));
            }
        }

        /// <summary>
        /// Picks the enemy within range whose direction deviates least from the projectile's
        /// heading; if none is in range the projectile keeps no target.
        /// </summary>
        private void FindTargetForProjectile(Projectile projectile)
        {
            var teamIndex = projectile.Weapon.Mercenary.TeamIndex;
            Mercenary targetAssigned = null;
            var angle = float.MaxValue;

            foreach (var mercenary in mercenaries.Values)
                if (mercenary.TeamIndex != teamIndex && mercenary.TeamIndex != 255)
                {
                    var p = mercenary.Collider.Position - projectile.Collider.Position;
                    if (Point.ModuleXZ(p) < projectile.CmProjectile.Range)
                    {
                        // The absolute angle difference favours the enemy closest to straight
                        // ahead, not the nearest one.
                        var a = System.Math.Abs(FloatUtils.AngleDifference(projectile.Angle, p.Angle()));
                        if (a < angle)
                        {
                            angle = a;
                            targetAssigned = mercenary;
                        }
                    }
                }

            if (targetAssigned != null)
            {
                projectile.SetTarget(targetAssigned);
                gameUpdates.Add(new GameUpdate_ProjectileSetTarget(projectile, targetAssigned));
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        ///     Handles a mercenary dead event
        /// </summary>
        /// <param name="mercenary">The mercenary that died</param>
        /// <param name="killer">The killer</param>
        private void MercenaryOnDead(Mercenary mercenary, Mercenary killer)
        {
            // Both item hooks run before the death hook, and the count updates are sent after it,
            // so clients see the counts after all processing.
            ProcessItemChange(ItemType.Battery, mercenary);
            ProcessItemChange(ItemType.Supply, mercenary);

            ProcessMercenaryDead(mercenary, killer);

            gameUpdates.Add(new GameUpdate_MercenaryItemCountUpdate(mercenary, ItemType.Battery));
            gameUpdates.Add(new GameUpdate_MercenaryItemCountUpdate(mercenary, ItemType.Supply));
        }

        /// <summary>
        ///     Handles item condumption of a mercenary
        /// </summary>
        /// <param name="type"></param>
        /// <param name="mercenary"></param>
        internal virtual void ProcessItemChange(ItemType type, Mercenary mercenary)
        {
        }

        /// <summary>
        ///     Handles mercenary or team death, for example to assign rankings and to enable spectator mode
        /// </summary>
        /// <param name="mercenary"></param>
        internal virtual void ProcessMercenaryDead(Mercenary mercenary, Mercenary killer)
        {
            // In Survival each death assigns the next rank downward, and a team gets its rank when
            // its last alive member dies.
            if (Mode == GameMode.Survival)
            {
                mercenary.GameRank = currentMercenaryRank;
                currentMercenaryRank--;

                var team = teams[mercenary.TeamIndex];
                team.AliveMembers--;
                if (team.AliveMembers <= 0)
                {
                    team.GameRank = currentTeamRank;
                    currentTeamRank--;
                }

                GameFinishedForMercenary?.Invoke(this, mercenary);
            }

            // A dead mercenary stops guiding its projectile, which keeps flying unguided.
            if (mercenary.GuidedProjectile != null)
            {
                mercenary.StopGuidingProjectile();
                gameUpdates.Add(new GameUpdate_MercenaryStopGuidingProjectile(mercenary));
            }
        }

        #endregion

        #region Event delegates and event arg classes

// ReSharper disable once InconsistentNaming
        public delegate void DeploymentTimeoutEventHandler();

        /// <summary>
        /// Signatures for the events above; each passes the game that raised it.
        /// </summary>
        public delegate void EntityAddedEventHandler(Game game, Entity entity);

        public delegate void EntityRemovedEventHandler(Game game, Entity entity);

        public delegate void GameFinishedForMercenaryEventHandler(Game game, Mercenary mercenary);

        public delegate void GameStartedEventHandler(Game game);

        #endregion
    }
}
