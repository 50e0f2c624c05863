/*
 * Wraps one shared Random for float and int draws. The lower bound is inclusive and the upper
 * bound exclusive.
 */
using System;

namespace Pellabex.Senso.Utils
{
	public class RandomUtils
	{
		private static Random rnd = new Random ();

		public RandomUtils ()
		{
		}

		public static float GetRandom(float min, float max)
		{
			float range = max - min;
			// Scales a draw in [0,1) onto [min,max): min 2 and max 6 with 0.5 gives 4.
			return (float)rnd.NextDouble () * range + min;
		}

		public static int GetRandom(int min, int max)
		{
			return rnd.Next (min, max);
		}
	}
}
