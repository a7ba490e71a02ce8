/*
 * A user function whose body is text parsed into a node tree after construction.
 */
using Alvario.Modules.FormulaEvaluator.Nodes;

namespace Alvario.Modules.FormulaEvaluator.Items
{
    class ParsedFunction : Function
    {
        public ParsedFunction(string identifier, string body, params string[] parameters) : base(identifier, parameters)
        {
            RawBody = body;
        }

        /// <summary>
        /// Reads ParsedBody directly, so ParsedBody must be assigned before Value or ToString is
        /// used.
        /// </summary>
        public override double Value { get { return ParsedBody.Value;} }

        public string RawBody { get; private set; }

        public Node ParsedBody { get; set; }

        public override string ToString()
        {
            return ParsedBody.ToString();
        }
    }
}
