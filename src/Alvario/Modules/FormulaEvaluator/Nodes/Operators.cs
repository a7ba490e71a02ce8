/*
 * The four arithmetic operators a formula node can apply.
 */
namespace Alvario.Modules.FormulaEvaluator.Nodes
{
    internal enum Operators
    {
        Add,
        Subtract,
        Multiply,
        Divide
    }
}
