/*
 * A named slot inside a function that points at whatever value the current call bound to it.
 */
using System;

namespace Alvario.Modules.FormulaEvaluator.Items
{
    class Parameter : IValue
    {
        public Parameter(string name, int index)
        {
            Name = name;
            Index = index;
        }

        public IValue Content { get; set; }

        /// <summary>
        /// With nothing bound it evaluates to 0; otherwise the bound value is read on every access.
        /// </summary>
        public double Value
        {
            get
            {
                if (Content == null)
                    return 0;
                return Content.Value;
            }
        }

        public string Name { get; private set; }

        public int Index { get; private set; }

        /// <summary>
        /// Shows the bound argument's text when one is bound, else the parameter's name.
        /// </summary>
        public override string ToString()
        {
            return Content != null ? Content.ToString() : Name;
        }
    }

    class ParameterException : Exception
    {
        public ParameterException(string message) : base(message)
        {

        }
    }
}
