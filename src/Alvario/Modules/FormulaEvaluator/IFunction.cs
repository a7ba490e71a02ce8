/*
 * Evaluation node for a named function that takes argument nodes and yields a double.
 */
using System.Collections.Generic;
using Alvario.Modules.FormulaEvaluator.Items;

namespace Alvario.Modules.FormulaEvaluator
{
    /// <summary>
    /// As an IValue, a function node is read like any other operand.
    /// </summary>
    internal interface IFunction : IValue
    {
        // ****************************
        // Properties
        // ****************************
        string Identifier { get; }

        /// <summary>
        /// Parameters the function declares, as used by ApplyParameters.
        /// </summary>
        List<Parameter> Parameters { get; }
        // ****************************
        // Functions
        // ****************************
        /// <summary>
        /// Applies the parameters.
        /// </summary>
        /// <param name="parameterValues">Parameter values.</param>
        void ApplyParameters(params IValue[] parameterValues);
    }
}
