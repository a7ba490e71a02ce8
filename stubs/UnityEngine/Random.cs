// Stand-in for the Unity engine: Random (engine-wide random numbers).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random generator = new System.Random();

        // Float range: both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // Int range: the maximum is excluded (min == max gives min; max < min gives a value in (max, min]).
        public static int Range(int min, int max)
        {
            if (max == min)
            {
                return min;
            }
            if (max < min)
            {
                return min - generator.Next(0, min - max);
            }
            return generator.Next(min, max);
        }

        // A number in [0, 1], both ends included.
        public static float value
        {
            get { return (float)(generator.Next(0, 16777217) / 16777216.0); }
        }
    }
}
