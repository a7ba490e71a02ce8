using System;
using System.Linq;
using Alvario.Modules.FormulaEvaluator.Items;

namespace Alvario.Modules.FormulaEvaluator.Nodes
{
    /// <summary>
    /// Groups a call's arguments as children so FunctionNode can read them in order; the list
    /// itself has no numeric value.
    /// </summary>
    class ParameterListNode : Node
    {
        public ParameterListNode()
        {

        }

        /// <summary>
        /// Reading Value always throws; consumers must go through Values instead.
        /// </summary>
        public override double Value { get { throw new ParameterListNodeException("Parameter nodes can't be evaluated!"); } }

        /// <summary>
        /// Returns the child nodes themselves, in order, so each argument is evaluated when the
        /// function reads it.
        /// </summary>
        public IValue[] Values { get { return children.ToArray(); } }

        public override string ToString()
        {
            return (useBrackets ? "[" : String.Empty) + String.Join(", ", children.Select(v => v.ToString()).ToArray()) + (useBrackets ? "]" : String.Empty);
        }
    }

    class ParameterListNodeException : Exception
    {
        public ParameterListNodeException(string message) : base(message)
        {

        }
    }
}
