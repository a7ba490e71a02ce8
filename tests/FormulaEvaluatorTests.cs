/*
 * Tests FormulaEvaluatorModule after InitializeDefaultFunctionsAndConstants. It covers operator
 * precedence, brackets, unary minus, PI and built-in functions, then constants and functions added
 * from text lines, and errors for an unknown function and an unclosed bracket.
 */
using System;
using Alvario.Modules.FormulaEvaluator;
using Xunit;

namespace Game.Tests
{
    public class FormulaEvaluatorTests
    {
        private static FormulaEvaluatorModule Create()
        {
            var module = new FormulaEvaluatorModule();
            module.InitializeDefaultFunctionsAndConstants();
            return module;
        }

        [Fact]
        public void EvaluatesOperatorsBracketsConstantsAndFunctions()
        {
            var module = Create();
            Assert.Equal(14, module.Evaluate("2+3*4"));
            Assert.Equal(20, module.Evaluate("(2+3)*4"));
            Assert.Equal(8, module.Evaluate("10-4/2"));
            Assert.Equal(2, module.Evaluate("-3+5"));
            Assert.Equal(2 * Math.PI, module.Evaluate("2*PI"), 10);
            // max(2,3) is 3 and sqrt(16)*pow(2,1) is 4*2 = 8, so the sum is 11.
            Assert.Equal(11, module.Evaluate("max(2,3)+sqrt(16)*pow(2,1)"));
        }

        [Fact]
        public void EvaluatesUserFunctionsAndConstantsLoadedFromText()
        {
            var module = Create();
            module.AddConstantsFromFile(new[] { "rate;0.5", "base;100" });
            // Function lines read name;body;parameters. cost(4) = 100*16*0.5 = 800, and
            // area(2,3)+cost(2) = 6 + 100*4*0.5 = 206. The test checks that the other lines still
            // work when the list includes "broken line", which has no separators.
            module.AddFunctionsFromFile(new[] { "cost;base * pow(x,2) * rate;x", "area;w*h;w, h", "broken line" });

            Assert.Equal(800, module.Evaluate("cost(4)"));
            Assert.Equal(6 + 200, module.Evaluate("area(2,3)+cost(2)"));
        }

        [Fact]
        public void UnknownFunctionAndUnclosedBracketAreRejected()
        {
            var module = Create();
            Assert.Contains("Unknown function", Assert.ThrowsAny<Exception>(() => module.Evaluate("foo(2)")).Message);
            Assert.Contains("Unclosed bracket", Assert.ThrowsAny<Exception>(() => module.Evaluate("(2+3")).Message);
        }
    }
}
