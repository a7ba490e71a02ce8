/*
 * Supplies the built-in math functions that FormulaEvaluatorModule registers as compiled
 * functions. Each takes its arguments as one double array and reads them by position with
 * FirstOrDefault or ElementAtOrDefault, so a missing argument counts as 0 instead of throwing.
 */
using System;
using System.Linq;

namespace Alvario.Modules.FormulaEvaluator
{
    static class Functions
    {
        public static double Abs(params double[] values)
        {
            return Math.Abs(values.FirstOrDefault());
        }

        public static double Floor(params double[] values)
        {
            return Math.Floor(values.FirstOrDefault());
        }

        public static double Ceil(params double[] values)
        {
            return Math.Ceiling(values.FirstOrDefault());
        }

        /// <summary>
        /// With only one argument the second reads as 0, so Min over [5] returns 0, not 5.
        /// </summary>
        public static double Min(params double[] values)
        {
            return Math.Min(values.ElementAtOrDefault(0), values.ElementAtOrDefault(1));
        }

        public static double Max(params double[] values)
        {
            return Math.Max(values.ElementAtOrDefault(0), values.ElementAtOrDefault(1));
        }

        public static double Sqrt(params double[] values)
        {
            return Math.Sqrt(values.ElementAtOrDefault(0));
        }

        /// <summary>
        /// Math.Log(value, base): the first element is the value and the second is the base, so [8,
        /// 2] gives 3.
        /// </summary>
        public static double Log(params double[] values)
        {
            return Math.Log(values.ElementAtOrDefault(0), values.ElementAtOrDefault(1));
        }

        public static double Ln(params double[] values)
        {
            return Math.Log(values.ElementAtOrDefault(0));
        }

        public static double Pow(params double[] values)
        {
            return Math.Pow(values.ElementAtOrDefault(0), values.ElementAtOrDefault(1));
        }

        public static double Exp(params double[] values)
        {
            return Math.Exp(values.ElementAtOrDefault(0));
        }

        /// <summary>
        /// Math.Round without a mode rounds midpoints to the nearest even number, so 2.5 gives 2
        /// and 3.5 gives 4.
        /// </summary>
        public static double Round(params double[] values)
        {
            return Math.Round(values.ElementAtOrDefault(0));
        }

        /// <summary>
        /// The digit count is truncated toward zero by the int cast, so [1.2345, 2.9] rounds to 2
        /// digits and gives 1.23; Math.Round throws ArgumentOutOfRangeException for a digit count
        /// outside 0 to 15.
        /// </summary>
        public static double RoundDecimal(params double[] values)
        {
            return Math.Round(values.ElementAtOrDefault(0), (int)values.ElementAtOrDefault(1));
        }

        public static double Sin(params double[] values)
        {
            return Math.Sin(values.ElementAtOrDefault(0));
        }

        public static double Cos(params double[] values)
        {
            return Math.Cos(values.ElementAtOrDefault(0));
        }

        public static double Tan(params double[] values)
        {
            return Math.Tan(values.ElementAtOrDefault(0));
        }

        public static double ArcSin(params double[] values)
        {
            return Math.Asin(values.ElementAtOrDefault(0));
        }

        public static double ArcCos(params double[] values)
        {
            return Math.Acos(values.ElementAtOrDefault(0));
        }

        public static double ArcTan(params double[] values)
        {
            return Math.Atan(values.ElementAtOrDefault(0));
        }
    }
}
