namespace Pellabex.Senso.Math
{
    /// <summary>
    /// Float helpers for the simulation, which keeps to floats and degrees.
    /// </summary>
    public static class FloatUtils
    {
        public static float Abs(float f)
        {
            return f < 0 ? -f : f;
        }

        public static float Sqrt(float f)
        {
            return (float)System.Math.Sqrt(f);
        }

        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        /// <summary>
        /// Moves current toward target by the fraction factor of the gap, e.g. 0 toward 10 with
        /// 0.1 gives 1. Called once per tick it eases in smoothly.
        /// </summary>
        public static float Interpolate(float current, float target, float factor)
        {
            return current + (target - current) * factor;
        }

        /// <summary>
        /// Sum of two angles in degrees, brought into 0 to 360: 350 + 20 gives 10 and 10 - 20
        /// gives 350.
        /// </summary>
        public static float SumAngles(float a, float b)
        {
            float sum = (a + b) % 360f;
            if (sum < 0)
            {
                sum += 360f;
            }
            return sum;
        }

        /// <summary>
        /// Signed smallest turn in degrees from a to b, from -180 to 180: from 350 to 10 gives 20,
        /// from 10 to 350 gives -20.
        /// </summary>
        public static float AngleDifference(float a, float b)
        {
            float difference = SumAngles(b, -a);
            if (difference >= 180f)
            {
                difference -= 360f;
            }
            return difference;
        }

        /// <summary>
        /// Turns current toward target by at most rate degrees, the short way round, and returns
        /// the new angle in 0 to 360. A target more than maxDifference degrees away is not
        /// followed and current is returned as it is: a vehicle backing up (about 180 degrees off
        /// its heading) keeps facing forward with 85, while 200 always turns.
        /// </summary>
        public static float ApproximateToAngle(float current, float target, float rate, float maxDifference)
        {
            float difference = AngleDifference(current, target);
            if (Abs(difference) > maxDifference)
            {
                return current;
            }
            if (Abs(difference) <= rate)
            {
                return SumAngles(current, difference);
            }
            return SumAngles(current, difference > 0 ? rate : -rate);
        }
    }
}
