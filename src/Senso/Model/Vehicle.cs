/*
 * A mercenary steered by two button flags. ComputeSpeed turns them into heading and linear speed
 * through a direction state machine. From None, one flag turns the vehicle and sets forward speed.
 * Holding both for several ticks switches to Backwards, and releasing both leaves Forward or
 * Backwards. Stun skips steering, confusion flips which button maps to which side, and anchor
 * zeroes speed.
 */
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Math;
using Pellabex.Senso.Physics;
using Pellabex.Senso.Utils;

namespace Pellabex.Senso.Model
{
	public class Vehicle : Mercenary
	{
		MercenaryDirection direction;

		readonly float maxEnergy;

		int walkBackwardsCounter = 0;
		int stunCounter = 0;
		int confusionCounter = 0;
		int hazardCounter = 0;
		int anchorCounter = 0;
		int energyRecoveryCounter;

		bool FiringSpecial;
		Point FireTarget;

		int revealedCounter = 0;

		public bool LeftPressed = false;
		public bool RightPressed = false;

		public Vehicle(int id, CMClass cmClass, byte teamIndex, byte mercenaryIndex, Game game) : base(id, 1, cmClass, game, string.Empty, 255 , 0)
        {
		}

        public override void ComputeSpeed()
        {
			if (stunCounter > 0) return;

			// Without confusion, the local left flag reads RightPressed and right reads
			// LeftPressed; a positive confusionCounter flips this mapping.
			bool left = confusionCounter > 0 ? LeftPressed : RightPressed;
			bool right = confusionCounter > 0 ? RightPressed : LeftPressed;

			if (!Alive) return;
			// While both flags are held, a countdown armed at 5 ticks down, and reaching 0 sets
			// Backwards with target speed BackwardSpeed per tick. Any tick without both flags
			// re-arms it at 5, and a held tick that finds it at 0 also re-arms it. For example,
			// from 5 the fifth consecutive held tick switches.
			if (this.direction != MercenaryDirection.Backwards)
			{
				if (left && right)
				{
					if (this.walkBackwardsCounter == 0)
					{
						this.walkBackwardsCounter = 5;
					}
					else
					{
						this.walkBackwardsCounter--;

						if (walkBackwardsCounter == 0)
						{
							// Walk Backwards
							this.TargetLinearSpeed = this.CmClass.BackwardSpeed / game.ServerUpdateFrequency;
							this.direction = MercenaryDirection.Backwards;
						}
					}
				}
				else
				{
					this.walkBackwardsCounter = 5;
				}
			}

			// Rotate & Move
			switch (this.direction)
			{
				// From None, a single flag turns one rotation step and sets the forward target
				// speed; holding both changes nothing here.
				case MercenaryDirection.None:
					if (left && right)
					{

					}
					else if (!left && right)
					{
						Angle += CmClass.ForwardRotationSpeed / game.ServerUpdateFrequency;
						// Each step wraps Angle back into the 0 to 360 range.
						if (Angle > 360f) Angle -= 360f;

						TargetLinearSpeed = CmClass.ForwardSpeed / game.ServerUpdateFrequency;
						direction = MercenaryDirection.Forward;
					}
					else if (left && !right)
					{
						Angle -= CmClass.ForwardRotationSpeed / game.ServerUpdateFrequency;
						if (Angle < 0f) Angle += 360f;

						TargetLinearSpeed = CmClass.ForwardSpeed / game.ServerUpdateFrequency;
						direction = MercenaryDirection.Forward;
					}
					break;
				// Forward only turns, at ForwardRotationSpeed per second divided into ticks, and
				// releasing both flags returns to None.
				case MercenaryDirection.Forward:
					if (left && right)
					{

					}
					else if (!left && right)
					{
						Angle += CmClass.ForwardRotationSpeed / game.ServerUpdateFrequency;
						if (Angle > 360f) Angle -= 360f;
					}
					else if (left && !right)
					{
						Angle -= CmClass.ForwardRotationSpeed / game.ServerUpdateFrequency;
						if (Angle < 0f) Angle += 360f;
					}
					else
					{
						direction = MercenaryDirection.None;
					}
					break;
				case MercenaryDirection.Backwards:
					if (left && right)
					{

					}
					else if (!left && right)
					{
						Angle += CmClass.BackwardRotationSpeed / game.ServerUpdateFrequency;
						if (Angle > 360f) Angle -= 360f;
					}
					else if (left && !right)
					{
						Angle -= CmClass.BackwardRotationSpeed / game.ServerUpdateFrequency;
						if (Angle < 0f) Angle += 360f;
					}
					else
					{
						// Releasing both in Backwards zeroes the target speed before returning to
						// None.
						TargetLinearSpeed = 0;
						direction = MercenaryDirection.None;
					}
					break;
			}

			// An active anchor stops the vehicle at once. Otherwise speed eases toward the target
			// using the interpolation factor of the current direction.
			if (anchorCounter > 0)
			{
				CurrentLinearSpeed = 0f;
				TargetLinearSpeed = 0f;
			}
			else if (direction == MercenaryDirection.None || direction == MercenaryDirection.Forward)
				CurrentLinearSpeed = FloatUtils.Interpolate(CurrentLinearSpeed, TargetLinearSpeed, this.CmClass.ForwardInterpolationFactor);
			else
				CurrentLinearSpeed = FloatUtils.Interpolate(CurrentLinearSpeed, TargetLinearSpeed, this.CmClass.BackwardInterpolationFactor);


            Speed = new Point(CurrentLinearSpeed, Angle);
        }

		/// <summary>
		/// Applies the position only when not stunned, but always turns the heading toward the
		/// requested position through ApproximateToAngle at rate 5, with the goal first wrapped
		/// into 0 to 360.
		/// </summary>
		public override void Move(Point position)
		{
			if (stunCounter==0) base.Move(position);

			Point newDir = position - Collider.Position;
			float goal = newDir.Angle();

			if (goal < 0) goal += 360;
			if (goal > 360) goal -= 360;

			Angle = FloatUtils.ApproximateToAngle(Angle, goal, 5f, 85);
		}

		public override string ToString()
		{
			return $"{TeamIndex}:{Id}";
		}
	}
}
