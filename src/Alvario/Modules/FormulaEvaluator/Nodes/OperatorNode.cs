/*
 * An arithmetic node: Add and Multiply combine all of their children, while Subtract and Divide
 * are unary and act on their single wrapped Content instead of on children. A difference or
 * quotient is therefore expressed by nesting, for example a Multiply node with children 8 and a
 * Divide node over 2 evaluates to 8 * 0.5 = 4.
 */
using System;
using System.Linq;
using Alvario.Modules.FormulaEvaluator.Items;

namespace Alvario.Modules.FormulaEvaluator.Nodes
{
    class OperatorNode : ValueNode
    {
        /// <summary>
        /// The enum name becomes the node identifier; Subtract or Divide built without content
        /// throws at once rather than failing later at evaluation.
        /// </summary>
        public OperatorNode(Operators op) : base(op.ToString(), null)
        {
            Operator = op;
            if (Content == null && RequiredContent)
                throw new OperatorNodeException("Operator requires a IValue! " + Operator);
        }

        public OperatorNode(Operators op, IValue value) : base(op.ToString(), value)
        {
            Operator = op;
            if (Content == null && RequiredContent)
                throw new OperatorNodeException("Operator requires a IValue! " + Operator);
        }

        public Operators Operator { get; private set; }

        /// <summary>
        /// Only the two unary operators need Content; Add and Multiply read their children.
        /// </summary>
        public bool RequiredContent { get { return Operator == Operators.Divide || Operator == Operators.Subtract; } }

        public override double Value
        {
            get
            {
                switch (Operator)
                {
                    case Operators.Add:
                        // A node with no children sums to 0.
                        return children.Select(v => v.Value).Sum();
                    case Operators.Subtract:
                        return -Content.Value;
                    case Operators.Multiply:
                        // Aggregate needs at least one child; with none it throws
                        // InvalidOperationException.
                        return children.Select(v => v.Value).Aggregate((v1, v2) => v1 * v2);
                    case Operators.Divide:
                        // Double division, so content equal to 0 yields positive infinity rather
                        // than an exception.
                        return (1 / Content.Value);
                    default:
                        throw new OperatorNodeException("Invalid operator! " + Operator);
                }
            }
        }

        public override string ToString()
        {
            switch (Operator)
            {
                case Operators.Add:
                    // Children are joined with "+" inside one pair of brackets, so Add over 1 and
                    // 2 prints "(1+2)".
                    return (useBrackets ? "[" : "(") + String.Join("+", children.Select(v => v.ToString()).ToArray()) + (useBrackets ? "]" : ")");
                case Operators.Subtract:
                    return (useBrackets ? "[" : "(") + "-" + Content.ToString() + (useBrackets ? "]" : ")");
                case Operators.Multiply:
                    return (useBrackets ? "[" : "(") + String.Join("*", children.Select(v => v.ToString()).ToArray()) + (useBrackets ? "]" : ")");
                case Operators.Divide:
                    return (useBrackets ? "[" : "(") + "1 / " + Content.ToString() + (useBrackets ? "]" : ")");
                default:
                    throw new OperatorNodeException("Invalid operator! " + Operator);
            }
        }
    }

    class OperatorNodeException : Exception
    {
        public OperatorNodeException(string message) : base(message)
        {

        }
    }
}
