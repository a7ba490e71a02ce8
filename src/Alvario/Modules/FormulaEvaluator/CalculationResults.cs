using System.Collections.Generic;

namespace Alvario.Modules.FormulaEvaluator
{
    /// <summary>
    /// Keeps the result of every evaluated expression, so an expression is parsed only once.
    /// </summary>
    internal class CalculationResults
    {
        private readonly Dictionary<string, double> results = new Dictionary<string, double>();

        public CalculationResults() { }

        public void Add(string expression, double value)
        {
            results[expression] = value;
        }

        public bool Contains(string expression)
        {
            return results.ContainsKey(expression);
        }

        public double Get(string expression)
        {
            return results[expression];
        }
    }
}
