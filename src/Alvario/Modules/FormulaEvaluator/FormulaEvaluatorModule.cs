/*
 * Holds the formula engine's registries and is its entry point: one container each for built-in
 * delegate functions, user functions parsed from text, and named constants, plus a store of
 * finished results. Evaluate first checks that store by expression text; otherwise a lazily
 * created TreeParser builds a node tree against the three containers, the tree's Value is read,
 * and the number is stored. The built-in functions and constants are not added by the constructor,
 * so InitializeDefaultFunctionsAndConstants must run before expressions can use them. Dispose
 * empties and nulls the three containers and the parser.
 */
using System;
using System.Linq;
using System.Globalization;
using Alvario.Modules.Core;
using Alvario.Modules.FormulaEvaluator.Nodes;
using Alvario.Modules.FormulaEvaluator.Items;

namespace Alvario.Modules.FormulaEvaluator
{
    public class FormulaEvaluatorModule : IFormulaEvaluatorModule
    {
        /// <summary>
        /// Created on first use by Evaluate, GetParsedExpression or AddFunction, then reused for
        /// every later parse.
        /// </summary>
        TreeParser parser;

        ValueContainer<CompiledFunction> compiled;
        ValueContainer<ParsedFunction> parsed;
        ValueContainer<Constant> constants;

        /// <summary>
        /// Holds evaluated numbers keyed by the exact expression string passed to Evaluate.
        /// </summary>
        CalculationResults results;

        public FormulaEvaluatorModule()
        {
            compiled = new ValueContainer<CompiledFunction>();
            parsed = new ValueContainer<ParsedFunction>();
            constants = new ValueContainer<Constant>();
            results = new CalculationResults();
        }

        public bool InitializedDefault { get; private set; }


        public double Evaluate(string expression)
        {
            // A stored result is returned without parsing, even if constants or functions were
            // added or changed after it was stored.
            if (results.Contains(expression))
                return results.Get(expression);
            if (parser == null)
                parser = new TreeParser();
            // The top-level expression gets an empty parameter array, so any parameter it reads
            // has no binding; reading Value evaluates the whole tree at once.
            var value = parser.Parse(null, expression, parsed, compiled, constants, new Parameter[0]).Value;
            parser.ClearBracketHeap();
            results.Add(expression, value);
            GC.Collect();
            return value;
        }

        /// <summary>
        /// Parses the same way as Evaluate but neither reads nor fills the result store; the
        /// returned text is the root node's ToString, for example "(1+2)" when the root is an Add
        /// operator.
        /// </summary>
        public string GetParsedExpression(string expression)
        {
            if (parser == null)
                parser = new TreeParser();
            var value = parser.Parse(null, expression, parsed, compiled, constants, new Parameter[0]);
            parser.ClearBracketHeap();
            return value.ToString();
        }

        #region Init prodecures
        public void InitializeDefaultFunctionsAndConstants()
        {
            // The flag makes repeated calls no-ops; constants are registered before the compiled
            // functions.
            if (InitializedDefault) return;
            InitializeConstants();
            InitializeCompiledFunctions();
            InitializedDefault = true;
        }
        /// <summary>
        /// The number of parameter names given for each entry fixes how many arguments a call must
        /// supply, because FunctionNode rejects any other count; for example "log" takes a and then
        /// base.
        /// </summary>
        void InitializeCompiledFunctions()
        {
            compiled.Add("abs", new CompiledFunction("abs", Functions.Abs, "x"));

            compiled.Add("min", new CompiledFunction("min", Functions.Min, "x", "y"));
            compiled.Add("max", new CompiledFunction("max", Functions.Max, "x", "y"));

            compiled.Add("log", new CompiledFunction("log", Functions.Log, "a", "base"));
            compiled.Add("ln", new CompiledFunction("ln", Functions.Ln, "x"));
            compiled.Add("pow", new CompiledFunction("pow", Functions.Pow, "base", "exponent"));
            compiled.Add("exp", new CompiledFunction("exp", Functions.Exp, "x"));
            compiled.Add("sqrt", new CompiledFunction("sqrt", Functions.Sqrt, "x"));

            compiled.Add("ceil", new CompiledFunction("ceil", Functions.Ceil, "x"));
            compiled.Add("floor", new CompiledFunction("floor", Functions.Floor, "x"));
            compiled.Add("round", new CompiledFunction("round", Functions.Round, "x"));
            compiled.Add("roundDecimal", new CompiledFunction("roundDecimal", Functions.RoundDecimal, "x", "digits"));

            compiled.Add("sin", new CompiledFunction("sin", Functions.Sin, "x"));
            compiled.Add("cos", new CompiledFunction("cos", Functions.Cos, "x"));
            compiled.Add("tan", new CompiledFunction("tan", Functions.Tan, "x"));
            compiled.Add("asin", new CompiledFunction("asin", Functions.ArcSin, "x"));
            compiled.Add("acos", new CompiledFunction("acos", Functions.ArcCos, "x"));
            compiled.Add("atan", new CompiledFunction("atan", Functions.ArcTan, "x"));
        }
        void InitializeConstants()
        {
            constants.Add("E", new Constant("E", Math.E));
            constants.Add("PI", new Constant("PI", Math.PI));
        }
        #endregion

        #region Function
        /// <summary>
        /// The function is added to the container before its body is parsed, and the parser
        /// receives the function's own Parameter objects, which ApplyParameters later fills with
        /// the call's arguments.
        /// </summary>
        public void AddFunction(string name, string functionBody, params string[] parameterNames)
        {
            if (parser == null)
                parser = new TreeParser();
            var newParsedFunction = new ParsedFunction(name, functionBody, parameterNames);
            parsed.Add(name, newParsedFunction);
            newParsedFunction.ParsedBody = parser.Parse(null, newParsedFunction.RawBody, parsed, compiled, constants, newParsedFunction.Parameters.ToArray());
        }

        /// <summary>
        /// A line must split into exactly three cells (name, body, parameter list) with a non-empty
        /// name and body, or it is skipped without error; spaces are stripped, so "sq;x * x;x"
        /// becomes AddFunction("sq", "x*x", "x").
        /// </summary>
        public void AddFunctionsFromFile(string[] lines, char cellSeparator = ';', char parameterSeparator = ',')
        {
            foreach (string line in lines)
            {
                string[] cells = line.Split(cellSeparator);
                if (cells.Length == 3 && cells[0] != String.Empty && cells[1] != String.Empty)
                    AddFunction(cells[0], cells[1].Replace(" ", String.Empty), cells[2].Replace(" ", String.Empty).Split(parameterSeparator));
            }
        }

        public bool ContainsFunction(string name)
        {
            return compiled.Contains(name) || parsed.Contains(name);
        }
        #endregion

        #region Constant
        public void AddConstant(string name, double value)
        {
            constants.Add(name, new Constant(name, value));
        }

        /// <summary>
        /// A line needs exactly two non-empty cells; the value is parsed with the invariant
        /// culture, so "g;9.81" uses a dot as decimal separator, and text that is not a number
        /// throws a FormatException.
        /// </summary>
        public void AddConstantsFromFile(string[] lines, char cellSeparator = ';')
        {
            foreach (string line in lines)
            {
                string[] cells = line.Split(cellSeparator);
                if (cells.Length == 2)
                    if (cells[0] != String.Empty && cells[1] != String.Empty)
                        AddConstant(cells[0], Double.Parse(cells[1], CultureInfo.InvariantCulture));
            }
        }

        public bool ContainsConstant(string name)
        {
            return constants.Contains(name);
        }
        #endregion


        public void OnRegister()
        {

        }

        public void OnGameInitialized()
        {
        }

        /// <summary>
        /// The result store is left as it is; only the containers and the parser are cleared.
        /// </summary>
        public void Dispose()
        {
            compiled.RemoveAll();
            compiled = null;
            parsed.RemoveAll();
            parsed = null;
            constants.RemoveAll();
            constants = null;
            parser = null;
        }
    }
}
