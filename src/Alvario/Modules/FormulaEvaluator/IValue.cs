namespace Alvario.Modules.FormulaEvaluator
{
    /// <summary>
    /// Interface, used by all evaluation nodes. It is used in order to calculate a result
    /// of a formula.
    /// </summary>
    internal interface IValue
    {
        // ****************************
        // Properties
        // ****************************
        double Value { get; }
    }
}
