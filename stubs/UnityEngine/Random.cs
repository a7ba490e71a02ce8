// Stand-in for the Unity engine: Random (engine-wide random numbers).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random generator = new System.Random();
        private static int currentSeed;

        public static void InitState(int seed)
        {
            currentSeed = seed;
            generator = new System.Random(seed);
        }

        public static int seed
        {
            get { return currentSeed; }
            set { InitState(value); }
        }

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

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = generator.NextDouble() * Math.PI * 2.0;
                double radius = Math.Sqrt(generator.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do
                {
                    v = new Vector3((float)(generator.NextDouble() * 2.0 - 1.0), (float)(generator.NextDouble() * 2.0 - 1.0), (float)(generator.NextDouble() * 2.0 - 1.0));
                }
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }
    }
}
