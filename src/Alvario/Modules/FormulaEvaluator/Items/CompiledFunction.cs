/*
 * Wraps a delegate as a callable function whose arguments arrive through the Parameter objects the
 * base class creates.
 */
using System;
using System.Linq;

namespace Alvario.Modules.FormulaEvaluator.Items
{
    class CompiledFunction : Function
    {
        FunctionDelegate function;

        public CompiledFunction(string identifier, FunctionDelegate function, params string[] parameters) : base(identifier, parameters)
        {
            this.function = function;
        }

        /// <summary>
        /// Collects each parameter's current value in declaration order and passes the array to the
        /// delegate; a parameter with no bound content contributes 0.
        /// </summary>
        public override double Value { get { return function(Parameters.Select(v => v.Value).ToArray()); } }

        public override string ToString()
        {
            return Identifier + "(" + String.Join(", ", Parameters.Select(v => v.ToString()).ToArray()) + ")";
        }
    }

    class CompiledFunctionException : Exception
    {
        public CompiledFunctionException(string message) : base(message)
        {

        }
    }
}
