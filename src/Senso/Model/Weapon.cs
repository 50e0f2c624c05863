/*
 * Models a weapon owned by a mercenary. Times in seconds from its CMWeapon config become counters
 * in server ticks, which Update, RecoverEnergy and UpdateFire count down. StartFiring arms a
 * burst: it sets the first-shot delay, the firing lockout, the life span and the reload pause,
 * then raises StartedFiring. UpdateFire hands back due shots as angle and range pairs, and Update,
 * DoDamage or Destroy end the burst through StopFiring. Unwielded weapons die when their burst or
 * health is spent, while wielded ones follow their mercenary. Homing weapons re-acquire targets
 * through the game and steer toward them in ComputeSpeed.
 */
using System;
using System.Collections.Generic;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Math;
using Pellabex.Senso.Physics;

using Point = Pellabex.Senso.Math.Point;

namespace Pellabex.Senso.Model
{
	public class Weapon : Entity
	{
		public CMWeapon CmWeapon;
		
		public Mercenary Mercenary;

		/// <summary>
		/// Charge from 0 to 1. Reset sets it to 0 for special weapons and 1 otherwise.
		/// RecoverEnergy caps it at 1, DrainEnergy floors it at 0, and UpdateEnergy writes it
		/// unclamped.
		/// </summary>
		public float Energy;
		public float EnergyRecovery;

		public Mercenary Target;

		public float FireAngle;
		public float FireRange;
		public float Health;

		private int fireCounter;
		private int fireIndex;
		private bool firing;
		private float firstAngle;
		private float angleStep;

		/// <summary>
		/// Tick counters: reloadCounter pauses energy recovery, firingCounter blocks CanFire, and
		/// durationCounter ends the burst when it reaches zero.
		/// </summary>
		private int reloadCounter;
		private int firingCounter;
		private int durationCounter;
		private float currentLinearSpeed;
		private bool isSpecial;

		private int meleeInterval;
		private int meleeIntervalCounter;

		public bool FinishedFiring;

		public Weapon(Game game, int id, CMWeapon cmWeapon, Mercenary mercenary, bool isSpecial = false)
			: base(game, id, EntityType.Weapon)
		{
			this.isSpecial = isSpecial;

			this.CmWeapon = cmWeapon;
			this.Mercenary = mercenary;
			
			// Normal weapons spread recovery over one second of ticks: 0.5 at 10 updates per
			// second adds 0.05 per RecoverEnergy call. Special weapons add the full amount per
			// call.
			this.EnergyRecovery = (this.CmWeapon.EnergyRecovery) / (isSpecial ? 1 : this.game.ServerUpdateFrequency);

			// Spread is split evenly per projectile; with Angle 30 and 3 projectiles the shots go
			// at -10, 0 and +10 around FireAngle.
			this.angleStep = this.CmWeapon.Angle / this.CmWeapon.Projectiles;
			// Seconds become ticks by multiplying by the update frequency and truncating: Duration
			// 1.5 at 10 updates per second gives 15 ticks. A count of zero never expires in
			// Update.
			this.durationCounter = (int)(this.CmWeapon.Duration * this.game.ServerUpdateFrequency);

			// With a single projectile the step equals the whole spread, so the first angle is 0
			// and the shot goes straight along FireAngle.
			this.firstAngle = -this.CmWeapon.Angle / 2 + this.angleStep / 2;

			// Cooldown length that ResetMelee starts; Update counts it down and ReadyForMelee
			// turns true at zero.
			this.meleeInterval = (int)(this.CmWeapon.MeleeInterval * this.game.ServerUpdateFrequency);
			this.meleeIntervalCounter = 0;

			Reset (true);
		}

		public bool IsSpecial {
			get {
				return this.isSpecial;
			}
		}

		public bool ReadyForMelee {
			get {
				return meleeIntervalCounter <= 0;
			}
		}

		public void Reset(bool resetEnergy)
		{
			if (resetEnergy) {
				this.Energy = isSpecial ? 0 : 1;
			}
			this.Health = this.CmWeapon.Health;
			this.fireCounter = 0;
			this.fireIndex = 0;
			this.reloadCounter = 0;
			this.firingCounter = 0;

			this.currentLinearSpeed = 0;

			StopFiring();
		}

		public void SetTarget(Mercenary target)
		{
			this.Target = target;
		}

		public void UpdateEnergy(float energy)
		{
			this.Energy = energy;
			this.DispatchUpdatedEvent();
		}

		public void DrainEnergy(float amount)
		{
			this.Energy -= amount;
			if (this.Energy < 0) {
				this.Energy = 0;
			}
		}

		public void RecoverEnergy(float multiplier)
		{
			// While a reload is pending, each call only counts it down and adds no energy.
			if (this.reloadCounter <= 0) {
				this.Energy += this.EnergyRecovery * multiplier;

				if (this.Energy > 1) {
					this.Energy = 1;
				}
			} else {
				this.reloadCounter--;
			}
		}

		public bool IsFiring()
		{
			return this.firing;
		}

		public bool IsMelee()
		{
			return this.CmWeapon.MeleeRange > 0; 
		}

		public void StartFiring(float angle, float range)
		{
			this.firing = true;
			// The first shot waits FireDelay[0]; later shots take their delays in UpdateFire.
			this.fireCounter = (int)(this.CmWeapon.FireDelay[0] * this.game.ServerUpdateFrequency);
			this.FireAngle = angle;
			this.FireRange = range;
			this.fireIndex = 0;
			this.firingCounter = (int)(this.CmWeapon.FiringDuration * this.game.ServerUpdateFrequency);
			this.durationCounter = (int)(this.CmWeapon.Duration * this.game.ServerUpdateFrequency);

			// Restarting the reload on every burst pauses energy recovery for ReloadDuration after
			// each StartFiring.
			this.reloadCounter = (int)(this.CmWeapon.ReloadDuration * this.game.ServerUpdateFrequency);
			this.meleeIntervalCounter = 0;

			if (this.StartedFiring != null) {
				this.StartedFiring(this);
			}
		}		
		
		public void ResetMelee()
		{
			this.meleeIntervalCounter = this.meleeInterval;
		}

		public override void Update (CollisionResult collisions)
		{
			if (this.Alive) {
				if (this.firingCounter > 0) {
					this.firingCounter--;
				}

				if (this.durationCounter > 0) {
					this.durationCounter--;
					// Expiry stops firing for every weapon, but only unwielded ones are removed.
					if (this.durationCounter <= 0) {
						if (!this.CmWeapon.Wielded) {
							this.Alive = false;
						}
						this.StopFiring();
					}
				}

				if (this.meleeIntervalCounter > 0) {
					this.meleeIntervalCounter--;
				}

				// Wielded weapons copy their mercenary's position and facing each tick instead of
				// moving on their own.
				if (this.CmWeapon.Wielded) {
					this.Collider.Position = this.Mercenary.Collider.Position;
					this.Angle = this.Mercenary.Angle;
				}

				// A target beyond the projectile's range, measured in the XZ plane, is dropped.
				// The game is then asked for a new one whenever none is held or the held one is
				// dead.
				if (this.CmWeapon.Homing > 0 && this.CmWeapon.Projectile != null) {
					if (this.Target != null && Point.DistanceXZ (this.Collider.Position, this.Target.Collider.Position) > this.CmWeapon.Projectile.Range) {
						this.Target = null;
					}

					if (this.Target == null || !this.Target.Alive) {
						this.game.FindTargetForWeapon(this);
					}
				}
			}

			// The base update runs even for dead weapons.
			base.Update (collisions);
		}

		public void StopFiring()
		{
			// StoppedFiring is raised only on the change from firing to not firing, so repeated
			// calls raise it once.
			if (this.firing) {
				this.firing = false;
				if (this.StoppedFiring != null) {
					this.StoppedFiring(this);
				}
			}
		}

		public delegate void StartedFiringEventHandler(Weapon weapon);
		public event StartedFiringEventHandler StartedFiring;

		public delegate void StoppedFiringEventHandler(Weapon weapon);
		public event StoppedFiringEventHandler StoppedFiring;

		public override void ComputeSpeed()
		{
			if (this.firing && this.CmWeapon.Homing > 0 && this.Target != null) {
				float[] po = this.CmWeapon.ProjectileOffset;
				// Distance is measured from the muzzle: the configured offset turned by the
				// mercenary's angle and added to the weapon's position.
				Point origin = this.Collider.Position + new Point(po[0], po[1], po[2]).RotateY(this.Mercenary.Angle); 
				Point delta = this.Target.Collider.Position - origin;
				float deltaModule = Point.ModuleXZ(delta);

				// The weapon advances when more than 2 units away, backs off when closer than 1,
				// and holds in between. The speed eases toward that value rather than jumping.
				float linearSpeed = deltaModule > 2 ? CmWeapon.Speed : deltaModule < 1 ? -CmWeapon.Speed : 0;
				this.currentLinearSpeed = FloatUtils.Interpolate(this.currentLinearSpeed, linearSpeed, 0.1f);
				this.Speed = new Point(this.currentLinearSpeed, this.Angle);

				// Turning is skipped when nearly on top of the target, where the direction angle
				// is not meaningful.
				if (deltaModule > 0.01f) {
					this.Angle = FloatUtils.ApproximateToAngle (this.Angle, delta.Angle(), this.CmWeapon.Homing, 200);
				}
			}
		}

		public float[] UpdateFire()
		{
			FinishedFiring = false;
			List<float> fires = new List<float>();

			if (this.firing) {
				if (this.CmWeapon.Projectiles > 0) {
					// Several shots can leave in one call when their delays are zero or already
					// spent. Each adds an angle and a range, so the array is a flat list of pairs.
					while (this.fireIndex < CmWeapon.Projectiles && this.fireCounter <= 0) {
						// ForwardFire shoots along the weapon's current heading and ignores the
						// spread.
						float angle = this.CmWeapon.ForwardFire ? this.Angle : FireAngle + this.firstAngle + this.angleStep * fireIndex;
						fires.Add (angle);
						fires.Add(this.FireRange);
						this.fireIndex++;

						// After the last projectile FinishedFiring is set for this call only,
						// since every call first clears it.
						if (this.fireIndex >= this.CmWeapon.Projectiles) {
							FinishedFiring = true;
							if (!CmWeapon.Wielded) {
								this.Alive = false;
							}
						} else {
							int fireDelayIndex = this.fireIndex;
							// Shots past the end of FireDelay reuse its last entry: with two
							// delays and four projectiles, shots 2 and 3 both wait FireDelay[1].
							if (fireDelayIndex > this.CmWeapon.FireDelay.Length - 1) {
								fireDelayIndex = this.CmWeapon.FireDelay.Length - 1;
							}
							this.fireCounter = (int)(this.CmWeapon.FireDelay[fireDelayIndex] * this.game.ServerUpdateFrequency);
						}
					}
					
					// Homing missiles are managed every frame, not every shot
					if (this.CmWeapon.Homing == 0 || this.Target != null) {
						// A homing weapon with no target does not count down, so its next shot
						// waits until a target is found.
						this.fireCounter--;
					}
				} else {
					// Special, Target position fires
					return new float[] { FireAngle };
				}
			}
			// A weapon that is not firing returns an empty array.
			return fires.ToArray();
		}

		public bool CanFire()
		{
			// 1 / CmWeapon.Energy is the charge one shot needs: Energy 4 needs 0.25. The small
			// tolerance lets a value rounded just below the threshold pass. The lockout set by
			// StartFiring must also have run out.
			return Energy + 0.0001f >= 1 / CmWeapon.Energy && firingCounter <= 0;
		}

		public float GetFinalDamage(float damage)
		{
			if (Mercenary != null) {
				float ratioBonus = (IsSpecial ? Mercenary.SpecialDamageBonus : Mercenary.DamageBonus);

				// Special weapons use the mercenary's special bonus: 10 damage with a 0.2 bonus
				// becomes 12. Without a mercenary the damage is returned unchanged.
				damage *= 1f + ratioBonus;
			}

			return damage;
		}

		public void DoDamage(float damage)
		{
			this.Health -= damage;
			// Health is clamped at 0. Every weapon stops firing, but only unwielded ones die.
			if (this.Health <= 0) {
				this.Health = 0;
				if (!this.CmWeapon.Wielded) {
					this.Alive = false;
				}
				this.StopFiring();
			}
		}

		public override void Destroy ()
		{
			this.Alive = false;
			this.fireCounter = 0;
			StopFiring();			
		}
	}
}
