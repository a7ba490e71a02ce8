/*
 * A tree node that calls a function: its children supply the arguments, which are bound to the
 * function's parameters each time the node is evaluated or printed. Argument extraction accepts a
 * single expression child, a single plain value child, a single ParameterListNode, or several
 * value children.
 */
using System;
using System.Linq;
using Alvario.Modules.FormulaEvaluator.Items;
using System.Collections.Generic;
using UnityEngine;

namespace Alvario.Modules.FormulaEvaluator.Nodes
{
    class FunctionNode : ValueNode
    {
        public FunctionNode(IFunction function) : base(function.Identifier, function)
        {
            Function = function;
        }

        public IFunction Function { get; private set; }

        /// <summary>
        /// Binding happens on every read, immediately before Function.Value, so the parameters hold
        /// this node's arguments at the moment of evaluation.
        /// </summary>
        public override double Value { get { ApplyParameters(); return Function.Value; } }

        public IValue[] ParameterValues
        {
            get
            {
                IValue[] values = null;
                // A single OperatorNode or FunctionNode child is passed as the node itself so it
                // is evaluated when the function reads it; a plain ValueNode passes its wrapped
                // Content; any other single child is treated as a ParameterListNode, and its
                // children become the arguments.
                if (ChildCount == 1)
                {
                    Node child = children[0];
                    if (child is ValueNode)
                    {
                        if (child is OperatorNode || child is FunctionNode)
                            values = new IValue[] { child };
                        else
                            values = new IValue[] { ((ValueNode)child).Content };
                    }
                    else
                    {
                        values = (child as ParameterListNode).Values;
                    }
                }
                else
                {
                    // With zero or several children, only ValueNode children count and each
                    // contributes its Content; no children gives an empty array.
                    List<IValue> pValues = new List<IValue>();
                    for (int i = 0; i < ChildCount; i++)
                        if (children[i] is ValueNode)
                            pValues.Add(((ValueNode)children[i]).Content);
                    values = pValues.ToArray();
                }
                return values;
            }
        }

        public void ApplyParameters()
        {
            var parameterValues = ParameterValues;
            // Checks the count here so the message names the function; Function.ApplyParameters
            // repeats the check.
            if (parameterValues.Length != Function.Parameters.Count)
                throw new FunctionNodeException("Parameter count for " + Function.Identifier + " is not correct! " + parameterValues.Length + " / " + Function.Parameters.Count);
            Function.ApplyParameters(parameterValues);
        }

        public override string ToString()
        {
            ApplyParameters();
            // A root node prints the function with its bound arguments; otherwise it prints the
            // identifier followed by its children's text.
            if (IsRoot)
                return Function.ToString();
            return Function.Identifier + "(" + String.Join(", ", children.Select(v => v.ToString()).ToArray()) + ")";
        }
    }

    class FunctionNodeException : Exception
    {
        public FunctionNodeException(string message) : base(message)
        {

        }
    }
}
