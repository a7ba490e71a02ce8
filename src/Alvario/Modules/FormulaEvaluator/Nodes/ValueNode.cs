/*
 * Leaf wrapper around any value; OperatorNode, FunctionNode and ParameterNode build on it and
 * store their operand, function or parameter as Content.
 */
using System;
using Alvario.Modules.FormulaEvaluator.Items;

namespace Alvario.Modules.FormulaEvaluator.Nodes
{
    class ValueNode : Node, IValue
    {
        public ValueNode(string identifier, IValue content)
        {
            Identifier = identifier;
            Content = content;
        }

        public IValue Content { get; private set; }

        public string Identifier { get; private set; }

        /// <summary>
        /// A node without content evaluates to 0 instead of throwing.
        /// </summary>
        public override double Value { get { return Content != null ? Content.Value : 0; } }

        public override string ToString()
        {
            // A node without content prints as an empty string, even with brackets enabled.
            return Content == null ? String.Empty : (useBrackets ? "[" : String.Empty) + Content.ToString() + (useBrackets ? "]" : String.Empty);
        }
    }

    class ValueNodeException : Exception
    {
        public ValueNodeException(string message) : base(message)
        {

        }
    }
}
