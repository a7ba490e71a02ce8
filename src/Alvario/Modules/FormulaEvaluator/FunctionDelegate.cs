namespace Alvario.Modules.FormulaEvaluator
{
    /// <summary>
    /// Delegate for a function which calculates a value from its parameters.
    /// </summary>
    internal delegate double FunctionDelegate(params double[] p);
}
