/*
 * Represents one combatant in a match: its energy (health) and maximum, class weapons, timed
 * status effects, carried supplies and battery bonuses, plus the per-tick logic for movement,
 * firing, damage, death and respawn. Status effects, hazard, recovery and reveal are integer
 * counters measured in updates, derived from seconds times game.ServerUpdateFrequency.
 * InternalUpdate runs the weapons, turns joystick input into a target speed and recovers energy.
 * ComputeSpeed turns that target into Speed, and Update counts down effects, or the respawn timer
 * while dead, before calling the base entity. DoDamage leads into ProcessDead, which drops items
 * and raises Dead, the event a MercenaryController listens to.
 */
using System;
using System.Collections.Generic;
using Verso.Net;
using Pellabex.Senso;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model;
using Pellabex.Senso.Physics;

namespace Pellabex.Senso.Model
{
	public class Mercenary : Entity
	{
		public delegate void TeamChangedEventHandler( Mercenary mercenary, byte oldTeam, byte newTeam );
		/// <summary>
		/// A public field rather than an event, so outside code can also assign or invoke it;
		/// SetTeam raises it with the previous and new index.
		/// </summary>
		public TeamChangedEventHandler TeamChanged = null;
		public uint Level { get; }
        public bool Ready = false;
        public string Name = "";
		public CMClass CmClass { get; set; }
		public byte TeamIndex { get; private set; }
		public Weapon Weapon { get; set; }
		public Weapon SpecialWeapon { get; set; }
		public Weapon ThirdWeapon { get; set; }
		public Point SurvivalDeploymentPoint = new Point( -50.0f, 0.0f, -50.0f );
    	public float CurrentLinearSpeed = 0.0f;
		/// <summary>
		/// baseMaxEnergy is the class energy set by SetClass. maxEnergy is that value scaled by
		/// battery health bonus; ClearItemStats resets it to the base and UpdateEnergy overwrites
		/// it.
		/// </summary>
		private float baseMaxEnergy = 0.0f;
	    private float maxEnergy = 0.0f;
		public float Energy { get; private set; }
		public float MaxEnergy { get { return maxEnergy; } }
		/// <summary>
		/// Effect counters are remaining update counts; an effect is active while its counter is
		/// above zero and ends when Update brings it to zero.
		/// </summary>
		private int stunCounter = 0;
		private int confusionCounter = 0;
		private int hazardCounter = 0;
		private int anchorCounter = 0;
		private int energyRecoveryCounter = 0;
		private int invulnerableCounter = 0;
		private bool FiringSpecial = false;
		/// <summary>
		/// Holds supplies keyed by item id; RemoveItems also adds generated batteries here briefly
		/// so they are dropped together with the supplies.
		/// </summary>
		private Dictionary<int, Item> Items = new Dictionary<int, Item>();
		private Point FireTarget = new Point();
		private int revealedCounter = 0;
		public bool Revealed { get { return revealedCounter > 0; } }
		public bool Invulnerable { get { return invulnerableCounter > 0; } }
		/// <summary>
		/// Zero means no respawn is pending; while dead, Update counts it down and sets Alive when
		/// it reaches zero.
		/// </summary>
		private int respawnTimer = 0;
        /// <summary>
        /// Fraction added to max energy, e.g. a battery with EnergyBonus 20 adds 0.2.
        /// </summary>
        private float healthBonus = 0.0f;
		public delegate void EnergyUpdatedEventHandler( Mercenary mercenary, float energy );
		public event EnergyUpdatedEventHandler EnergyUpdated = null;
		public delegate void DeadEventHandler( Mercenary mercenary, Mercenary Killer );
		public event DeadEventHandler Dead = null;
		public delegate void RespawnedEventHandler( Mercenary mercenary );
		public event RespawnedEventHandler Respawned = null;
		public delegate void EffectStateChangedEventHandler( Mercenary mercenary, string effect, bool state );
		public event EffectStateChangedEventHandler EffectStateChanged = null;
		public delegate void ItemDroppedEventHandler( Mercenary mercenary, Item item );
		public event ItemDroppedEventHandler ItemDropped = null;
		public delegate void FlareStatusChangedEventHandler( Mercenary mercenary, bool status );
		public event FlareStatusChangedEventHandler FlareStatusChanged = null;
		public MercenaryController Controller { get; private set; }
	    public float JoystickIntensity = 0.0f;
		public float JoystickAngle = 0.0f;
		public float FixedForwardSpeed = 0.0f;
		public bool FirePressed = false;
		public int MaxRespawns = 1;
		public int SpawnCounter = 0;
		public int Deaths = 0;
		public int Frags = 0;
		public int Supplies = 0;
		public float DamageBonus = 0.0f;
		public float SpecialDamageBonus = 0.0f;
		public int ItemCount { get { return Items.Count; } }
        public int MatchmakingRank = 0;
        public int GameRank = 0;
        public float FireAngle = 0.0f;
        public float AimAngle = 0.0f;
        /// <summary>
        /// Sum of Value over batteries picked up; on death half of it is turned back into dropped
        /// batteries.
        /// </summary>
        public int BatteryNumericalValue = 0;
        public bool HasFlare = false;
        /// <summary>
        /// While set, ComputeSpeed holds the mercenary still.
        /// </summary>
        public Projectile GuidedProjectile = null;

		/// <summary>
		/// The base constructor runs first, so game is set before SetClass spawns the weapons and
		/// sets energy from the class.
		/// </summary>
		public Mercenary( int id, uint level, CMClass cmClass, Game game, string name, byte teamIndex, int gameRank ) : base( game, id, EntityType.Mercenary )
		{
			Level = level;
			SetClass( cmClass );
			TeamIndex = teamIndex;
			Deaths = 0;
			Frags = 0;
			Ready = false;
			Controller = null;
			MaxRespawns = 1;
			GameRank = gameRank;
            Name = name;
            Deployed = false;
			ClearItemStats();
		}
		/// <summary>
		/// Called by MercenaryController.SetMercenary; calling it directly does not subscribe the
		/// controller to Dead.
		/// </summary>
		public void SetController( MercenaryController controller, int matchmakingRank )
		{
			Controller = controller;
			MatchmakingRank = matchmakingRank;
		}
		public void SetTeam( byte teamIndex )
		{
			byte oldTeam = TeamIndex;
			TeamIndex = teamIndex;
			TeamChanged?.Invoke( this, oldTeam, teamIndex );
		}
        public void StartGuidingProjectile( Projectile projectile )
        {
            GuidedProjectile = projectile;
        }
        public void StopGuidingProjectile()
        {
            GuidedProjectile = null;
        }
		/// <summary>
		/// Batteries are never stored: their bonuses are summed and maxEnergy is recomputed, e.g.
		/// base 100 with two EnergyBonus 10 batteries gives 100 * 1.2 = 120, without raising
		/// current Energy. Supplies are kept once per id, a flare only sets the flag, and other
		/// item types are ignored.
		/// </summary>
		public void AddItem( Item item )
		{
			switch ( item.ItemType )
			{
				case ItemType.Battery:
					var battery = ( ( Battery ) item ).CmBattery;
					BatteryNumericalValue += battery.Value;
					healthBonus += battery.EnergyBonus / 100.0f;
					DamageBonus += battery.DamageBonus / 100.0f;
					SpecialDamageBonus += battery.SpecialDamageBonus / 100.0f;
					maxEnergy = baseMaxEnergy * ( 1.0f + healthBonus );
					return;
				case ItemType.Supply:
					if ( Items.ContainsKey( item.Id ) )
						return;
					Items.Add( item.Id, item );
					Supplies++;
					return;
                case ItemType.Flare:
                    SetHasFlare( true );
                    return;
			}
		}
        /// <summary>
        /// Only items held in Items are affected, so in practice supplies; each removal lowers
        /// Supplies by one.
        /// </summary>
        public void RemoveItem( Item item )
        {
            if ( !Items.ContainsKey( item.Id ) )
                return;

            Items.Remove( item.Id );

			switch ( item.ItemType )
			{
				case ItemType.Supply:
					Supplies--;
					return;
			}
        }
        /// <summary>
        /// Raises FlareStatusChanged only when the flag actually changes.
        /// </summary>
        public void SetHasFlare( bool hasFlare )
        {
            if ( HasFlare == hasFlare )
                return;
            HasFlare = hasFlare;
			FlareStatusChanged?.Invoke( this, hasFlare );
        }

		/// <summary>
		/// Picks the configured battery with the highest Value not above value, e.g. values 1, 3, 5
		/// and value 4 give the 3. Batteries with Value 0 or less are never picked, and null means
		/// none fits.
		/// </summary>
		private CMBattery BestBatteryForValue( int value )
		{
			int currentBestValue = 0;
			CMBattery currentBestCmBattery = null;
			for ( int i = 0; i < game.ConfigModel.Batteries.Length; i++ )
			{
				var cmBattery = game.ConfigModel.Batteries[ i ];
				if ( cmBattery.Value <= value && cmBattery.Value > currentBestValue )
				{
					currentBestCmBattery = cmBattery;
					currentBestValue = cmBattery.Value;
				}
			}
			return currentBestCmBattery;
		}

		/// <summary>
		/// Converts half the battery value (integer division) into batteries, greedily taking the
		/// largest that fits. For example 9 gives 4, which with values 1, 3, 5 yields a 3 then a 1.
		/// The loop ends once nothing fits the remainder. Every held item is then spawned in a ring
		/// around the mercenary, removed and reported through ItemDropped.
		/// </summary>
		public void RemoveItems()
		{
			var batteryValueToUse = BatteryNumericalValue / 2; // Remove half the battery value of the mercenary
			// In Survival even a mercenary with no battery value drops a battery worth 1, if one
			// is configured.
			if ( game.Mode == GameMode.Survival && batteryValueToUse < 1 )
				batteryValueToUse = 1;

			CMBattery cmBatteryToUse = null;
			do
			{
				cmBatteryToUse = BestBatteryForValue( batteryValueToUse );
				if ( cmBatteryToUse != null )
				{
					var id = Entity.GetNewId();
					Items.Add( id, new Battery( this.game, id, cmBatteryToUse ) );
					batteryValueToUse -= cmBatteryToUse.Value;
				}
			}
			while ( cmBatteryToUse != null );

			int numberOfItems = Items.Count;
			// A single item drops in place; otherwise the ring widens with the count, e.g. 4 items
			// give 0.02 + 4 * 0.002 = 0.028.
			var displacementRadius = numberOfItems > 1 ? 0.02f + ( ( float ) Items.Count * 0.002f ) : 0.0f;
			var itemArray = new Item[ Items.Count ];
			// The items are copied to an array because the loop removes them from the dictionary,
			// which is not allowed while enumerating it.
			Items.Values.CopyTo( itemArray, 0 );
			for ( int i = 0; i < itemArray.Length; i++ )
			{
				var item = itemArray[ i ];
				// Items are evenly spaced by 2π/n, offset by π/2, so item 0 gets sin 1 and cos 0
				// and moves along +X.
				var placementAngle = ( float ) ( System.Math.PI * 2.0 * i ) / ( numberOfItems ) + System.Math.PI * 0.5;
				var position = new Point()
				{
                    X = Collider.Position.X,
                    Y = 0.15f, // Assuming item falls
                    Z = Collider.Position.Z
				};
				var displacement = new Point()
				{
					X = ( float ) System.Math.Sin( placementAngle ) * displacementRadius,
					Y = 0.25f,  // Assuming item falls
					Z = ( float ) System.Math.Cos( placementAngle ) * displacementRadius
				};
				
				switch( item.ItemType )
				{
					case ItemType.Supply:
						// We assume the item falls
						game.Shared_SpawnEntity( item, 0.4f, 0.5f, position, displacement, 0.0f, 0.0f, true );

						Items.Remove( item.Id );
						ItemDropped?.Invoke( this, item );
						break;
					case ItemType.Battery:
						// We assume the item falls
						var battery = item as Battery;
						game.Shared_SpawnEntity( item, battery.CmBattery.Radius, 0.5f, position, displacement, 0.0f, 0.0f, true );

						Items.Remove( item.Id );
						ItemDropped?.Invoke( this, item );
						break;
				}
			}
			// Resets the bonuses and maxEnergy now that the batteries have been dropped.
			ClearItemStats();
		}
		/// <summary>
		/// Each call builds and spawns fresh weapons from the class and sets Energy to the class
		/// energy. baseMaxEnergy must be set before ClearItemStats, because that call copies it
		/// into maxEnergy.
		/// </summary>
		public void SetClass( CMClass cmClass )
		{
			CmClass = cmClass;
			Weapon = new Weapon( game, GetNewId(), CmClass.Weapon, this, false );
			SpecialWeapon = new Weapon( game, GetNewId(), CmClass.SpecialWeapon, this, true );
			Weapon.Spawn( Weapon.CmWeapon.ColliderRadius, Weapon.CmWeapon.ColliderHeight, new Point(), new Point(), 0.0f, 0.0f, true );
			SpecialWeapon.Spawn( SpecialWeapon.CmWeapon.ColliderRadius, SpecialWeapon.CmWeapon.ColliderHeight, new Point(), new Point(), 0.0f, 0.0f, true );
			Energy = CmClass.Energy;
			TargetLinearSpeed = 0.0f;
			CurrentLinearSpeed = 0.0f;
            baseMaxEnergy = CmClass.Energy;
			ClearItemStats();
			SpecialWeapon.StoppedFiring += SpecialWeapon_StoppedFiring;
		}
		/// <summary>
		/// Ends any fixed forward push when the special weapon stops, so UpdateInput returns to
		/// joystick-driven speed.
		/// </summary>
		private void SpecialWeapon_StoppedFiring( Weapon weapon )
		{
			FixedForwardSpeed = 0.0f;
		}
		public bool CanFireWeapon( bool special )
		{
			if ( !Alive )
				return false;
			if ( special )
				return SpecialWeapon.CanFire();
			return Weapon.CanFire();
		}
		/// <summary>
		/// Only records a pending request; StartFiringWeapon consumes it. The angle is measured
		/// from the collider position to the target in the XZ plane.
		/// </summary>
		public void RequestFire( bool special, float x, float z )
		{
			FirePressed = true;
			FiringSpecial = special;
			FireTarget = new Point( x, 0.0f, z );
			FireAngle = ( FireTarget - Collider.Position ).Angle();
		}
		public void RequestAim( bool special, float x, float z )
		{
			var aimTarget = new Point( x, 0.0f, z );
			AimAngle = ( aimTarget - Collider.Position ).Angle();
		}
		/// <summary>
		/// While stunned it returns without touching Speed. Anchor or a guided projectile zero both
		/// speeds. Otherwise the speed eases toward the target, and the water multiplier is stored,
		/// so the next interpolation starts from the reduced value.
		/// </summary>
		public override void ComputeSpeed()
		{
			if ( stunCounter > 0 )
				return;
			if ( !Alive )
				return;
			if ( anchorCounter > 0 || GuidedProjectile != null )
			{
				CurrentLinearSpeed = 0.0f;
				TargetLinearSpeed = 0.0f;
			}
			else
			{
				CurrentLinearSpeed = FloatUtils.Interpolate( CurrentLinearSpeed, TargetLinearSpeed, CmClass.ForwardInterpolationFactor );
				if ( IsInWater() )
					CurrentLinearSpeed *= CmClass.WaterMultiplier;
			}
			Speed = new Point( CurrentLinearSpeed, Angle );
		}
		/// <summary>
		/// Water is a tile that is not walkable and has height 0.
		/// </summary>
		public bool IsInWater()
		{
			var tile = game.World.GetTile( TileX, TileZ );
			return !tile.Walkable && tile.Height == 0;
		}
        /// <summary>
        /// Weapons update before input so this tick's state is current. The extra weapon is
        /// discarded once it stops firing, and the main weapon's recovery is called with a full
        /// fraction each time.
        /// </summary>
        public void InternalUpdate()
		{
			Weapon.Update( null );
			SpecialWeapon.Update( null );
            if (ThirdWeapon != null)
            {
                if ( ThirdWeapon.IsFiring() )
                    ThirdWeapon.Update( null );
                else 
                    ThirdWeapon = null;
            }
			
			UpdateInput();
			RecoverEnergy();

            Weapon.RecoverEnergy( 1.0f ); // 1.0f == 100 % of its energy
		}
		/// <summary>
		/// Per-second speeds become per-update ones, e.g. ForwardSpeed 3 at 30 updates and
		/// intensity 0.5 give 3 / 30 * 0.5 = 0.05. The heading only follows the joystick while
		/// moving, so releasing it keeps the last angle.
		/// </summary>
		public void UpdateInput()
		{
			if ( FixedForwardSpeed > 0 )
				TargetLinearSpeed = FixedForwardSpeed / game.ServerUpdateFrequency;
			else
				TargetLinearSpeed = CmClass.ForwardSpeed / game.ServerUpdateFrequency * JoystickIntensity;
			if ( JoystickIntensity > 0.0f || FixedForwardSpeed > 0.0f )
				Angle = JoystickAngle;
		}
        /// <summary>
        /// Team index 255 sees every tile; any other team defers to its team's visibility.
        /// </summary>
        public bool IsTileVisible( int x, int z )
        {
            if ( TeamIndex == 255 )
                return true;
            return game.GetTeam( TeamIndex ).IsTileVisible( x, z );
        }
		/// <summary>
		/// Effect counters tick only while alive, and each expiry raises EffectStateChanged with
		/// false; the reveal ends silently. While dead only the respawn timer ticks. The base
		/// update runs in every case.
		/// </summary>
		public override void Update( CollisionResult collisions )
		{
            if ( Alive )
            {
    			if ( revealedCounter > 0 )
    				revealedCounter--;
    			if ( stunCounter > 0 )
    			{
    				stunCounter--;
    				if ( stunCounter == 0 )
    					EffectStateChanged?.Invoke( this, "stun", false );
    			}
    			if ( confusionCounter > 0 )
    			{
    				confusionCounter--;
    				if ( confusionCounter == 0 )
    					EffectStateChanged?.Invoke( this, "confusion", false );
    			}
    			if ( anchorCounter > 0 )
    			{
    				anchorCounter--;
    				if ( anchorCounter == 0 )
    					EffectStateChanged?.Invoke( this, "anchor", false );
    			}
    			if ( invulnerableCounter > 0 )
    			{
    				invulnerableCounter--;
    				if ( invulnerableCounter == 0 )
    					EffectStateChanged?.Invoke( this, "invulnerability", false );
    			}
            }
            else if ( respawnTimer > 0 )
            {
                respawnTimer--;
                if ( respawnTimer == 0 )
                {
                    Alive = true;
                    Respawned?.Invoke( this );
                    DispatchUpdatedEvent();
                }
            }
			base.Update( collisions );
		}
		/// <summary>
		/// These effect methods add to the remaining duration and raise the start event on every
		/// positive call, even if the effect is already active; amounts of zero or less are
		/// ignored.
		/// </summary>
		public void SetInvulnerability( int amount )
		{
			if ( amount > 0 )
			{
				invulnerableCounter += amount;
				EffectStateChanged?.Invoke( this, "invulnerability", true );
			}
		}
		public void Stun( int amount )
		{
			if ( amount > 0 )
			{
				stunCounter += amount;
				EffectStateChanged?.Invoke( this, "stun", true );
			}
		}
		public void Confusion( int amount )
		{
			if ( amount > 0 )
			{
				confusionCounter += amount;
				EffectStateChanged?.Invoke( this, "confusion", true );
			}
		}
		public bool Confused()
		{
			return confusionCounter > 0;
		}
		public void Anchor( int amount )
		{
            if ( amount > 0 )
			{
				anchorCounter += amount;
				EffectStateChanged?.Invoke( this, "anchor", true );
			}
		}
		/// <summary>
		/// Ignored while dead; the result is capped at maxEnergy.
		/// </summary>
		public void Heal( float amount )
		{
            if ( !Alive )
                return;
			Energy += amount;
			if ( Energy > maxEnergy )
				Energy = maxEnergy;
		}
		/// <summary>
		/// Each hit restarts the hazard delay, the recovery interval and the reveal time. The
		/// killer is the weapon's owner, or this mercenary when there is no weapon.
		/// </summary>
		public void DoDamage( float damage, Weapon weapon )
		{
			if ( !Alive )
				return;
			Energy -= damage;
			hazardCounter = (int) ( CmClass.Hazard * game.ServerUpdateFrequency );
			energyRecoveryCounter = (int) ( CmClass.EnergyRecoveryRate * game.ServerUpdateFrequency );
            revealedCounter = (int) ( CmClass.DamageRevealTime * game.ServerUpdateFrequency );
			if ( Energy <= 0.0f )
			{
				Energy = 0.0f;
				ProcessDead( weapon != null ? weapon.Mercenary : this );
			}
		}
		/// <summary>
		/// killer must not be null, since it is dereferenced when it differs from this. Alive is
		/// cleared and items are dropped, using BatteryNumericalValue before it is reset, and
		/// weapons are reset before Dead is raised, so listeners see the final state.
		/// </summary>
		public void ProcessDead( Mercenary killer )
		{
            respawnTimer = 0;
			Energy = 0.0f;
			Deaths++;
			if ( killer != this )
				killer.Frags++;
			Alive = false;
			RemoveItems();
			Weapon.Reset( true );
			SpecialWeapon.Reset( false );
			Dead?.Invoke( this, killer );
		}
		public void Reveal( bool damage )
		{
			if ( damage )
				revealedCounter = (int)( CmClass.DamageRevealTime * game.ServerUpdateFrequency );
			else
				revealedCounter = (int)( CmClass.FireRevealTime * game.ServerUpdateFrequency );
		}
		/// <summary>
		/// Applies externally supplied values: a drop counts as a damage reveal. Reaching zero
		/// clears Alive without calling ProcessDead, so no death, frag or item drop is recorded
		/// here.
		/// </summary>
		public void UpdateEnergy( float energy, float maxEnergy )
		{
			if ( energy < Energy )
				Reveal( true );
            this.maxEnergy = maxEnergy;
			Energy = energy;
			if ( Energy <= 0.0f )
				Alive = false;
			DispatchUpdatedEvent();
			EnergyUpdated?.Invoke( this, energy );
		}
		/// <summary>
		/// While the hazard counter runs, no recovery happens. After that, every EnergyRecoveryRate
		/// seconds the mercenary gains EnergyRecovery times the class energy, e.g. 0.05 * 200 = 10
		/// every 30 calls at 30 Hz with a 1 s rate. A counter at zero recovers on the first call.
		/// </summary>
		public void RecoverEnergy()
		{
            if ( !Alive )
                return;
			if ( hazardCounter > 0 )
			{
				hazardCounter--;
				return;
			}
			energyRecoveryCounter--;
			if ( energyRecoveryCounter <= 0 )
			{
				energyRecoveryCounter = (int) ( CmClass.EnergyRecoveryRate * game.ServerUpdateFrequency );
				Energy += CmClass.EnergyRecovery * CmClass.Energy; // Recovery is per second, so we don't need to divide here
				if ( Energy > maxEnergy )
					Energy = maxEnergy;
			}
		}
		/// <summary>
		/// While a wielded projectile weapon is firing, StartFiringWeapon leaves FirePressed set,
		/// so the request waits.
		/// </summary>
		private bool FiringWieldedWeapon()
		{
			var wieldedAndFiringWeapon = Weapon.IsFiring() && Weapon.CmWeapon.Wielded && Weapon.CmWeapon.Projectiles > 0;
			var wieldedAndFiringSpecialWeapon = SpecialWeapon.IsFiring() && SpecialWeapon.CmWeapon.Wielded && SpecialWeapon.CmWeapon.Projectiles > 0;
			return wieldedAndFiringWeapon || wieldedAndFiringSpecialWeapon;
		}
		/// <summary>
		/// Consumes a pending request. With a flare and a special request it fires a new
		/// flare_launcher from the current position and returns null. Otherwise the chosen weapon
		/// fires if it can, draining 1 / CmWeapon.Energy, e.g. 0.25 for 4. Targets within 0.1 are
		/// dropped after the request is consumed.
		/// </summary>
		public Weapon StartFiringWeapon()
		{
			if ( FirePressed )
			{
				if ( FiringWieldedWeapon() )
					return null;
				FirePressed = false;
				var target = new Point( FireTarget.X, 0.0f, FireTarget.Z );
				var delta = target - Collider.Position;
				var distance = Point.ModuleXZ( delta );
                if ( HasFlare && FiringSpecial )
                {
                    SetHasFlare( false );
                    var weapon = game.ConfigModel.GetWeaponById( "flare_launcher" );
                    ThirdWeapon = new Weapon( game, GetNewId(), weapon, this, false );
                    ThirdWeapon.Spawn( weapon.ColliderRadius, weapon.ColliderHeight, Collider.Position, new Point(), 0.0f, 0.0f, true );
                    ThirdWeapon.StartFiring( delta.Angle(), distance );
                    revealedCounter = (int) ( CmClass.FireRevealTime * game.ServerUpdateFrequency );
                }
                else
                {
    				var weapon = FiringSpecial ? SpecialWeapon : Weapon;
    				if ( weapon.CanFire() )
    				{
    					// Firing only refreshes a hazard delay that is already running; it never
    					// starts one.
    					if ( hazardCounter > 0 )
    						hazardCounter = (int) ( CmClass.Hazard * game.ServerUpdateFrequency );
    					if ( distance > 0.1f )
    					{
    						weapon.DrainEnergy( 1.0f / weapon.CmWeapon.Energy );
    						weapon.StartFiring( delta.Angle(), distance );
    						revealedCounter = (int) ( CmClass.FireRevealTime * game.ServerUpdateFrequency );
    						return weapon;
    					}
    				}
                }
			}
			return null;
		}
		/// <summary>
		/// Stages a respawn without setting Alive; Update sets it when the timer reaches zero. With
		/// a time of 0 the countdown never runs, so Update does not revive. Energy is restored
		/// after ClearItemStats, so it equals the unbonused maximum.
		/// </summary>
		public void Respawn( int time, Point position, float angle )
		{
			ClearItemStats();
			respawnTimer = time;
			Collider.Position = position;
			Angle = angle;
			Speed = new Point();
			CurrentLinearSpeed = 0.0f;
			TargetLinearSpeed = 0.0f;
			SpawnCounter++;
			Energy = maxEnergy;
			JoystickAngle = 0.0f;
			JoystickIntensity = 0.0f;
			FirePressed = false;
			Weapon.Energy = 1.0f;
			FixedForwardSpeed = 0.0f;
		}
		/// <summary>
		/// Raises Respawned without changing any state.
		/// </summary>
		public void ExternalDispatchRespawnedEvent()
		{
			Respawned?.Invoke( this );
		}
		/// <summary>
		/// Position changes are ignored while stunned.
		/// </summary>
		public override void Move( Point position )
		{
			if ( stunCounter == 0 )
				base.Move( position );
		}
		/// <summary>
		/// Clears stats derived from items but not the Items dictionary; a held flare is removed
		/// through SetHasFlare, so FlareStatusChanged fires.
		/// </summary>
		private void ClearItemStats()
		{
			Supplies = 0;
			healthBonus = 0.0f;
			DamageBonus = 0.0f;
			SpecialDamageBonus = 0.0f;
			BatteryNumericalValue = 0;
            if ( HasFlare )
                SetHasFlare( false );
            maxEnergy = baseMaxEnergy;
		}
		public override string ToString()
		{
			return string.Format( "{0}:{1}", TeamIndex, CmClass.Id );
		}
	}

	/// <summary>
	/// Binds to at most one mercenary at a time and reacts to its death; subclasses supply the
	/// behaviour through the virtual members.
	/// </summary>
	public class MercenaryController
	{
		public delegate void MercenaryChangedEventHandler( MercenaryController controller, Mercenary oldMercenary, Mercenary newMercenary );
		public event MercenaryChangedEventHandler MercenaryChanged = null;
		public Mercenary Mercenary { get; private set; }
		public MercenaryController()
		{
		}
		/// <summary>
		/// Detaches from the previous mercenary, unsubscribing from Dead and clearing its
		/// controller, before attaching the new one, so a replaced mercenary's death no longer
		/// reaches this controller. Passing null just detaches. MercenaryChanged is raised in every
		/// case.
		/// </summary>
		public virtual void SetMercenary( Mercenary mercenary, int matchmakingRank )
		{
            Mercenary oldMercenary = Mercenary;
			if ( Mercenary != null )
			{
				Mercenary.Dead -= Mercenary_Dead;
				Mercenary.SetController( null, 0 );
			}
			Mercenary = mercenary;
			if ( mercenary != null )
			{
				Mercenary.Dead += Mercenary_Dead;
				Mercenary.SetController( this, matchmakingRank );
			}
			MercenaryChanged?.Invoke( this, oldMercenary, mercenary );
		}
		private void Mercenary_Dead( Mercenary mercenary, Mercenary Killer )
		{
			ProcessMercenaryDeath();
		}
		/// <summary>
		/// The base value is 0; subclasses override it.
		/// </summary>
		public virtual float GetMatchmakingValue()
		{
			return 0;
		}
		protected virtual void ProcessMercenaryDeath()
		{
		}
	}
}
