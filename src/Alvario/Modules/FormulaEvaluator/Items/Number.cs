using System.Globalization;

namespace Alvario.Modules.FormulaEvaluator.Items
{
    /// <summary>
    /// A numeric literal of a formula, e.g. the "2.5" in "2.5*x".
    /// </summary>
    class Number : IValue
    {
        public Number(double value)
        {
            Value = value;
        }

        public double Value { get; private set; }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
