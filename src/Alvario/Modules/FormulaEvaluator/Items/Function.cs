/*
 * Base for compiled and parsed functions: it turns parameter names into indexed Parameter objects
 * and binds call arguments to them by position.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Alvario.Modules.FormulaEvaluator.Items
{
    abstract class Function : IFunction
    {
        public Function(string identifier, params string[] parameters)
        {
            Identifier = identifier;
            // Each Parameter's Index equals its position in the names array.
            Parameters = new List<Parameter>(parameters.Length);
            for (int i = 0; i < parameters.Length; i++)
                Parameters.Add(new Parameter(parameters[i], i));
        }

        public virtual double Value { get { return 0; } }

        public string Identifier { get; private set; }

        public List<Parameter> Parameters { get; private set; }

        /// <summary>
        /// The argument count must match exactly or a FunctionException is thrown before any
        /// binding; on success each Parameter's Content is replaced with the argument at the same
        /// position.
        /// </summary>
        public void ApplyParameters(params IValue[] parameterValues)
        {
            if (Parameters.Count != parameterValues.Length)
                throw new FunctionException("Invalid count of values! " + parameterValues.Length + " / " + Parameters.Count);
            for (int i = 0; i < Parameters.Count; i++)
                Parameters[i].Content = parameterValues[i];
        }
    }

    class FunctionException : Exception
    {
        public FunctionException(string message) : base(message)
        {

        }
    }
}
