/*
 * A leaf that stands for a function parameter; its value and text both come from that Parameter's
 * current binding.
 */
using Alvario.Modules.FormulaEvaluator.Items;

namespace Alvario.Modules.FormulaEvaluator.Nodes
{
    class ParameterNode : ValueNode
    {
        public ParameterNode(Parameter parameter) : base(parameter.Name, parameter)
        {

        }

        public Parameter Parameter { get { return Content as Parameter; } }

        public override string ToString()
        {
            // Prints the bound argument when one is bound, else the parameter name.
            return Parameter.ToString();
        }
    }
}
