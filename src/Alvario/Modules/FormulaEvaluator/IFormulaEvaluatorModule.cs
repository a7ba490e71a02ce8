using Alvario.Modules.Core;

namespace Alvario.Modules.FormulaEvaluator
{
    /// <summary>
    /// Interface for formula evaluator module.
    /// </summary>
    public interface IFormulaEvaluatorModule : IModule
    {
        /// <summary>
        /// Gets a value indicating whether this instance has his functionsalready initialized.
        /// </summary>
        /// <value><c>true</c> if this instance is initialized; otherwise, <c>false</c>.</value>
        bool InitializedDefault { get; }

        /// <summary>
        /// Evaluate the specified expression.
        /// </summary>
        /// <param name="expression">Expression.</param>
        double Evaluate(string expression);

        /// <summary>
        /// Initializes the general purpose math functions.
        /// </summary>
        void InitializeDefaultFunctionsAndConstants();

        /// <summary>
        /// Initializes a custom function.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="functionBody">Function body.</param>
        /// <param name="parameterNames">Parameters of the function.</param>
        void AddFunction(string name, string functionBody, params string[] parameterNames);

        /// <summary>
        /// Initializes a custom function from a file.
        /// </summary>
        /// <param name="lines">Lines.</param>
        /// <param name="cellSeparator">Cell separator.</param>
        /// <param name="parameterSeparator">Parameter separator.</param>
        void AddFunctionsFromFile(string[] lines, char cellSeparator = ';', char parameterSeparator = ',');

        /// <summary>
        /// Initializes a custom constant.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="value">Value.</param>
        void AddConstant(string name, double value);

        /// <summary>
        /// Initializes custom constants from a file.
        /// </summary>
        /// <param name="lines">Lines.</param>
        /// <param name="cellSeperator">Cell seperator.</param>
        void AddConstantsFromFile(string[] lines, char cellSeperator = ';');

        /// <summary>
        /// Checks, whether a function with the given name exists.
        /// </summary>
        bool ContainsFunction(string name);

        /// <summary>
        /// Checks, whether a constant with the given name exists.
        /// </summary>
        bool ContainsConstant(string name);
    }
}
