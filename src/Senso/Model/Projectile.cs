/*
 * Advances one projectile per update. While it is alive, gravity and horizontal acceleration are
 * scaled to the server update rate, collisions become bounces or death, range is spent by distance
 * moved, and guided or homing shots are steered. The base entity update is then always called.
 * Bounces and Range are per-instance counters copied from the CMProjectile config, whose other
 * values are read on each tick.
 */
using System;
using System.Linq;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Physics;
using Pellabex.Senso.Math;

namespace Pellabex.Senso.Model
{
    public class Projectile : Entity
    {
        // Reference
        public CMProjectile CmProjectile;

        // Projectile
        public Weapon Weapon;
        public int Bounces;
        public float Range;

        // Guided
        public Mercenary Target;
        public Entity lastEntityHit;

        /// <summary>
        /// Square of the update frequency. Config accelerations are divided by it to become
        /// per-tick speed changes; for example, at 20 updates a second, gravity is divided by 400.
        /// </summary>
        float squareFreq;

        public Projectile(Game game, int id, CMProjectile cmProjectile, Weapon weapon) : base(game, id, EntityType.Projectile)
        {
            CmProjectile = cmProjectile;
            this.Weapon = weapon;
            Bounces = cmProjectile.Bounces;
            Range = cmProjectile.Range;

            // Precalcule
            squareFreq = this.game.ServerUpdateFrequency;
            squareFreq *= squareFreq;
        }

        public override void Update(CollisionResult collisions)
        {

            if (Alive)
            {
                if (CmProjectile.Gravity != 0f)
                {
                    Speed.Y += CmProjectile.Gravity / squareFreq;
                }

                if (CmProjectile.AccelerationXZ > 0)
                {
                    // Adds acceleration along the current heading, then clamps horizontal speed to
                    // MaxSpeedXZ while keeping that heading.
                    Speed += new Point(CmProjectile.AccelerationXZ / squareFreq, Speed.Angle());
                    if (Point.ModuleXZ(Speed) > CmProjectile.MaxSpeedXZ)
                    {
                        Speed = new Point(CmProjectile.MaxSpeedXZ, Speed.Angle());
                    }
                }


                if (collisions.Any)
                {
                    ProcessCollision(collisions);
                }


                // Check Range
				Range -= Point.ModuleXZ(Speed);
                // Range has just been reduced by this tick's horizontal distance. At zero or
                // below, the projectile dies and no steering is applied this tick.
                if (Range <= 0)
                {
                    Alive = false;
                }
				else if (CmProjectile.Guided && Weapon.Mercenary.GuidedProjectile == this) // guided to mouse target
				{
					// Follows the owner's facing at rate 20, but only while the owner's
					// GuidedProjectile still refers to this projectile.
					TurnToAngle(Weapon.Mercenary.Angle, 20f);
				}
				else if (CmProjectile.Homing > 0 && Target != null) // guided to mercenary
				{
					// Homing turns toward the target's current position at the configured Homing
					// rate, but only when a target was set through SetTarget.
					TurnToAngle((Target.Collider.Position - Collider.Position).Angle(), CmProjectile.Homing);
				}
            }

            base.Update(collisions);
        }

		/// <summary>
		/// Moves the heading toward the angle through ApproximateToAngle, then rebuilds Speed from
		/// the horizontal magnitude, so steering changes direction but keeps horizontal speed.
		/// </summary>
		void TurnToAngle(float angle, float rate)
		{
			Angle = FloatUtils.ApproximateToAngle(Angle, angle, rate, 200f);
			Speed = new Point(Point.ModuleXZ(Speed), Angle);
		}

        public void SetTarget(Mercenary target)
        {
            Target = target;
        }

        /// <summary>
        /// The projectile dies when no bounces remain or the collision reports it inside. Otherwise
        /// each pair of faces hit reflects one speed component with drag and costs one bounce, so
        /// touching two pairs in one tick costs two. Angle is then re-derived from the reflected
        /// speed.
        /// </summary>
        void ProcessCollision(CollisionResult collisions)
        {
            if (Bounces <= 0 || collisions.Inside)
            {
                // No more bounces
                Alive = false;
                return;
            }

            // Bounce on wall (X axis)
            if (collisions.Right || collisions.Left)
            {
                Speed.X = -Speed.X * CmProjectile.BounceDragXZ;
                Speed.Z = Speed.Z * CmProjectile.BounceDragXZ;
                Bounces--;
            }

            // Bounce on wall (Y axis)
            if (collisions.Back || collisions.Front)
            {
                Speed.Y = -Speed.Y * CmProjectile.BounceDragY;
                Bounces--;
            }

            // Bounce on floor (Z axis)
            if (collisions.Bottom || collisions.Top)
            {
                Speed.Z = -Speed.Z * CmProjectile.BounceDragXZ;
                Speed.X = Speed.X * CmProjectile.BounceDragXZ;
                Bounces--;
            }

            // Fix angle
            Angle = Speed.Angle();
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
