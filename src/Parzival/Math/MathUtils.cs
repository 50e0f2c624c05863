/*
 * Provides lerp helpers for floats, vectors and angles. Each does a plain fixed-fraction lerp or,
 * when UserExpLerp is set, an exponential approach scaled by deltaTime.
 */
using UnityEngine;

namespace Pellabex.Parzival.Math
{
	public static class MathUtils
	{
		public static bool UserExpLerp = false;

		private const int LerpBase = 2;
		
		public static float Lerp(this float source, float target, float rate, float deltaTime = 1)
		{
          
			if (Mathf.Approximately(source, target))
			{
				return source;
			}

			if (!UserExpLerp)
			{
				return Mathf.Lerp(source, target, rate);
			}
			
			// Converts the per-step fraction into a rate per second at 60 steps a second. For
			// example, rate 0.5 gives 60, and with deltaTime 1/60 the weight is 2^-1, which is
			// halfway. Rate 0 keeps the source, and rate 1 reaches the target.
			rate = -60 * Mathf.Log(1 - rate, LerpBase);
            
			return Mathf.Lerp(target, source, Mathf.Pow(LerpBase, -rate * deltaTime));
		}

		public static Vector3 Lerp(Vector3 source, Vector3 target, float rate, float deltaTime = 1)
		{
			// Unity's Vector3 == compares approximately, matching the float overloads'
			// Mathf.Approximately check.
			if (source == target)
			{
				return source;
			}
			
			if (!UserExpLerp)
			{
				return Vector3.Lerp(source, target, rate);
			}
			
			rate = -60 * Mathf.Log(1 - rate, LerpBase);
            
			return new Vector3
			{
				x = Mathf.Lerp(target.x, source.x, Mathf.Pow(LerpBase, -rate * deltaTime)),
				y = Mathf.Lerp(target.y, source.y, Mathf.Pow(LerpBase, -rate * deltaTime)),
				z = Mathf.Lerp(target.z, source.z, Mathf.Pow(LerpBase, -rate * deltaTime))
			};
		}
		
		public static float LerpAngle(this float source, float target, float rate, float deltaTime = 1)
		{
			if (Mathf.Approximately(source, target))
			{
				return source;
			}

			if (!UserExpLerp)
			{
				return Mathf.LerpAngle(source, target, rate);
			}
			
			rate = -60 * Mathf.Log(1 - rate, LerpBase);
			return Mathf.LerpAngle(target, source, Mathf.Pow(LerpBase, -rate * deltaTime));
		}
	}
}
