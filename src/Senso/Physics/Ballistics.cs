using System;
using Pellabex.Senso.Math;

using Point = Pellabex.Senso.Math.Point;

namespace Pellabex.Senso.Physics
{
	public class Ballistics
	{
		public Ballistics ()
		{
		}

		/*
		 * Solves v0x & v0y to impact a given range
		 * 
		 * nominalSpeed speed.x controls the flight time to impact when range is known 
		 * speed.y is used to determine the launch angle on both axis
		 * 
		 * result 0 means no solution possible
		 */
		public static Point GetSpeedForRange(float range, float gravity, float yStart, Point nominalSpeed)
		{
			Point result = new Point ();
			if (range == 0) {
				return result;
			}

			// With no gravity or no horizontal nominal speed there is no solution, leaving a zero
			// result.
			if (gravity != 0 && nominalSpeed.X != 0) {
				float a1 = gravity;
				float r1 = nominalSpeed.Y / nominalSpeed.X;
				float r2 = range * FloatUtils.Sqrt (FloatUtils.Abs (a1));
				// Abs keeps the square root defined when the launch height and range make the term
				// negative.
				float r3 = FloatUtils.Sqrt(2) * FloatUtils.Sqrt (FloatUtils.Abs (r1 * r1 * -yStart - r1 * range));

				result.Y = r2 / r3;
				result.X = result.Y * r1;
			}

			return	result;
		}
	}	
}
