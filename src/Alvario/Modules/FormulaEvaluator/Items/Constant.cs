/*
 * A fixed named number; its ToString shows both name and value, such as "PI[3.14159...]".
 */
namespace Alvario.Modules.FormulaEvaluator.Items
{
    class Constant : IValue
    {
        public Constant(string identifier, double value)
        {
            Identifier = identifier;
            Value = value;
        }

        public double Value { get; private set;}

        public string Identifier { get; private set; }

        public override string ToString()
        {
            return Identifier + "[" + Value + "]";
        }
    }
}
