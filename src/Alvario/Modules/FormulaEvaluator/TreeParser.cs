/*
 * Builds a Node tree from a formula string by splitting text rather than tokenizing it. Parse
 * first swaps every outermost bracket group for a "&N;" reference, keeping the group's text in
 * bracketHeap. It then splits the rest at the first operator class it finds, in the order comma,
 * plus, minus, times, divide, so earlier symbols bind more loosely. Pieces are parsed recursively
 * with the new node as parent, and a reference is expanded only when a piece consists of nothing
 * else. Leaves are function calls, constants, parameters or numbers, and anything else raises
 * TreeParseException.
 */
using Alvario.Modules.FormulaEvaluator.Items;
using Alvario.Modules.FormulaEvaluator.Nodes;

using System;
using System.Collections.Generic;
using System.Globalization;

namespace Alvario.Modules.FormulaEvaluator
{
	internal class TreeParser
	{
		private const char openBracket  = '(';
		private const char closeBracket = ')';

		/// <summary>
		/// Entry N holds the inner text of the group replaced by "&amp;N;". Entries are only
		/// appended, so indices stay valid until ClearBracketHeap runs, which must not happen while
		/// a tree is still being built.
		/// </summary>
		private List<string> bracketHeap = new List<string>();


		public TreeParser()
		{
		}

		public Node Parse(Node parent, string input, ValueContainer<ParsedFunction> parsed, ValueContainer<CompiledFunction> compiled, ValueContainer<Constant> constants, params Parameter[] parameters)
		{
			input = input.Trim();
			if(string.IsNullOrEmpty(input))
				return null;

			// Each pass takes the first '(' left and replaces its whole balanced group, so no '('
			// remains afterwards and nested groups wait in the heap. Example: "2*(3+(4-1))"
			// becomes "2*&0;" with heap[0] = "3+(4-1)", and the inner pair is substituted only
			// when "&0;" is parsed.
			for(int index = input.IndexOf(openBracket); index > -1; index = input.IndexOf(openBracket))
				SubstitudeBracket(ref input, index, openBracket, closeBracket);

			// "2*3+4" splits at '+' into "2*3" and "4", giving Add(Multiply(2,3),4). Because '-'
			// is tested before '*', "a*b-c" becomes "a*b" minus "c".
			if(input.Contains(","))
				return CreateParameterNode(parent, input, parsed, compiled, constants, parameters);

			if(input.Contains("+"))
				return CreateAddNode(parent, input, parsed, compiled, constants, parameters);

			if(input.Contains("-"))
				return CreateSubtractNode(parent, input, parsed, compiled, constants, parameters);

			if(input.Contains("*"))
				return CreateMultiplyNode(parent, input, parsed, compiled, constants, parameters);

			if(input.Contains("/"))
				return CreateDivideNode(parent, input, parsed, compiled, constants, parameters);

			// After substitution a call such as "sin(x)" reads "sin&0;", so the text before the
			// first '&' is the function name. An empty name means the input starts with a bare
			// reference, which is handled further down.
			int functionIndicator = input.IndexOf("&");
			if(functionIndicator != -1)
			{
				string functionName = input.Substring(0, functionIndicator);
				
				if(!string.IsNullOrEmpty(functionName))
				{
					if(parsed.Contains(functionName) || compiled.Contains(functionName))
					{
						Function function = null;
						if(parsed.Contains(functionName))
						{
							function = parsed.Get(functionName);
						}

						// A name present in both containers resolves to the compiled entry.
						if(compiled.Contains(functionName))
						{
							function = compiled.Get(functionName);
						}

						// The remaining "&N;" is parsed with functionNode as parent, so the
						// bracket contents are attached before ApplyParameters runs. For example,
						// "a,b" is attached as a ParameterListNode.
						string functionInput = input.Substring(functionName.Length);

						FunctionNode functionNode = new FunctionNode(function) { Parent = parent };
						Node root = Parse(functionNode, functionInput, parsed, compiled, constants, parameters);
						functionNode.ApplyParameters();
						return functionNode;
					}
					else
					{
						throw new TreeParseException("Unknown function identifier! " + functionName);
					}
				}
			}

			// Constants are checked before parameters, so a parameter with a constant's name is
			// never matched.
			if(constants.Contains(input))
				return new ValueNode(input, constants.Get(input)) { Parent = parent };

			foreach(Parameter parameter in parameters)
			{
				if(parameter.Name == input)
					return new ParameterNode(parameter) { Parent = parent };
			}

			// In a bare reference such as "&0;", '&' is at 0 and ';' at 2, so the digits between
			// them select the stored text. That text is parsed with the same parent. An unreadable
			// or out-of-range index falls through to the number check.
			int currentBracketIndex  = input.IndexOf('&');
			int nextBracketIndex     = input.IndexOf(';');
			if(currentBracketIndex >= 0 && nextBracketIndex >= 2)
			{
				string bracketIndexStr = input.Substring(currentBracketIndex + 1, nextBracketIndex - currentBracketIndex - 1);
				int bracketIndex;
				if(int.TryParse(bracketIndexStr, out bracketIndex) && bracketHeap.Count > bracketIndex && bracketIndex >= 0)
					return Parse(parent, bracketHeap[bracketIndex], parsed, compiled, constants, parameters);
			}

			// The invariant culture makes '.' the decimal separator whatever the device locale.
			if(double.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
				return new ValueNode(input, new Number(d)) { Parent = parent };

			throw new TreeParseException("Reached unexpected end within the parsing tree! " + input);
		}

		/// <summary>
		/// Commas inside nested brackets are still hidden in the heap, so only this level is split.
		/// Each piece gets the list node as parent, and the return value is not kept.
		/// </summary>
		private Node CreateParameterNode(Node parent, string input, ValueContainer<ParsedFunction> parsed, ValueContainer<CompiledFunction> compiled, ValueContainer<Constant> constants, params Parameter[] parameters)
		{
			ParameterListNode parameterListNode = new ParameterListNode{
				Parent    = parent,
			};

			string[] subInputs = input.Split(',');
			for(int i = 0; i < subInputs.Length; i++)
				Parse(parameterListNode, subInputs[i], parsed, compiled, constants, parameters);

			return parameterListNode;
		}

		/// <summary>
		/// Every '+' piece becomes a child of one n-ary Add node. An empty piece, as in "+3",
		/// parses to null.
		/// </summary>
		private Node CreateAddNode(Node parent, string input, ValueContainer<ParsedFunction> parsed, ValueContainer<CompiledFunction> compiled, ValueContainer<Constant> constants, params Parameter[] parameters)
		{
			OperatorNode operatorNode = new OperatorNode(Operators.Add) { Parent = parent };

			string[] subInputs = input.Split('+');
			for(int i = 0; i < subInputs.Length; i++)
				Parse(operatorNode, subInputs[i], parsed, compiled, constants, parameters);

			return operatorNode;
		}

		private Node CreateMultiplyNode(Node parent, string input, ValueContainer<ParsedFunction> parsed, ValueContainer<CompiledFunction> compiled, ValueContainer<Constant> constants, params Parameter[] parameters)
		{
			OperatorNode operatorNode = new OperatorNode(Operators.Multiply) { Parent = parent };

			string[] subInputs = input.Split('*');
			for(int i = 0; i < subInputs.Length; i++)
				Parse(operatorNode, subInputs[i], parsed, compiled, constants, parameters);

			return operatorNode;
		}

		/// <summary>
		/// Subtraction becomes an Add holding the leading term and one Subtract node per
		/// subtrahend, so "a-b-c" gives Add(a, Subtract(b), Subtract(c)). Pieces are parsed with a
		/// null parent and relinked afterwards.
		/// </summary>
		private Node CreateSubtractNode(Node parent, string input, ValueContainer<ParsedFunction> parsed, ValueContainer<CompiledFunction> compiled, ValueContainer<Constant> constants, params Parameter[] parameters)
		{
			OperatorNode root = new OperatorNode(Operators.Add) { Parent = parent };
			
			string[] subInputs = input.Split('-');
			subInputs[0] = subInputs[0].Trim();

			List<Node> nodes = new List<Node>();
			// An empty leading term, as in "-x", yields null and adds nothing.
			Node node = Parse(null, subInputs[0], parsed, compiled, constants, parameters);
			if(node != null)
			{
				node = new ValueNode(input, node) { Parent = root };
				nodes.Add(node);
			}

			for(int i = 1; i < subInputs.Length; i++)
			{
				subInputs[i] = subInputs[i].Trim();
				if(!string.IsNullOrEmpty(subInputs[i]))
				{
					node   = Parse(null, subInputs[i], parsed, compiled, constants, parameters);

					OperatorNode operatorNode = new OperatorNode(Operators.Subtract, node) { Parent = root };
					node.Parent = operatorNode;

					nodes.Add(operatorNode);
				}
			}

			// With a single collected node the Add wrapper is dropped, so its Parent, set at
			// construction, is reset and the node is attached to parent instead. Example: "-x"
			// returns Subtract(x).
			if(nodes.Count == 1)
			{
				root.Parent    = null;
				nodes[0].Parent = parent;
				return nodes[0];
			}
			return root;
		}

		/// <summary>
		/// Mirrors subtraction with a Multiply wrapper and Divide nodes, so "a/b/c" gives
		/// Multiply(a, Divide(b), Divide(c)). Since '*' is split first, "a*b/c" only reaches here
		/// as "b/c".
		/// </summary>
		private Node CreateDivideNode(Node parent, string input, ValueContainer<ParsedFunction> parsed, ValueContainer<CompiledFunction> compiled, ValueContainer<Constant> constants, params Parameter[] parameters)
		{
			OperatorNode root = new OperatorNode(Operators.Multiply) { Parent = parent };
			
			string[] subInputs = input.Split('/');
			subInputs[0] = subInputs[0].Trim();

			List<Node> nodes = new List<Node>();
			Node node = Parse(null, subInputs[0], parsed, compiled, constants, parameters);
			if(node != null)
			{
				node = new ValueNode(input, node) { Parent = root };
				nodes.Add(node);
			}

			for(int i = 1; i < subInputs.Length; i++)
			{
				subInputs[i] = subInputs[i].Trim();
				if(!string.IsNullOrEmpty(subInputs[i]))
				{
					node = Parse(null, subInputs[i], parsed, compiled, constants, parameters);

					OperatorNode operatorNode = new OperatorNode(Operators.Divide, node) { Parent = root };
					node.Parent = operatorNode;

					nodes.Add(operatorNode);
				}
			}

			if(nodes.Count == 1)
			{
				root.Parent     = null;
				nodes[0].Parent = parent;
				return nodes[0];
			}
			return root;
		}

		public void ClearBracketHeap()
		{
			bracketHeap.Clear();
		}

		/// <summary>
		/// The group is cut out, its inner text is appended to bracketHeap, and it is replaced by
		/// "&amp;" plus the new index plus ";". A '(' without a match raises TreeParseException.
		/// </summary>
		private void SubstitudeBracket(ref string text, int index, char open = '(', char close = ')')
		{
			int end = FindClosingBracket(ref text, index, open, close);
			if(end > index)
			{
				string		 content	= text.Substring(index + 1, end - index - 1);
				string		 substring	= "&" + bracketHeap.Count + ";";

				bracketHeap.Add(content);

				text		= text.Substring(0, index) + substring + text.Substring(end + 1);
			}
			else
			{
				throw new TreeParseException("Unclosed bracket! " + text);
			}
		}

		/// <summary>
		/// Depth is counted from start, which holds an open bracket, and the first position where
		/// depth returns to 0 is the match. Example: "(a(b))" runs 1,1,2,2,1,0, giving 5. The
		/// method returns -1 if the string ends first.
		/// </summary>
		private static int FindClosingBracket(ref string text, int start, char open = '(', char close = ')')
		{ 
			int counter = 0;
			for(int i = start; i < text.Length; i++)
			{ 
				if(text[i] == open)
				{
					counter++;
				}
				
				if(text[i] == close)
				{
					counter--;
				}

				if(counter == 0)
				{
					return i;
				}
			}

			return -1;
		}
	}

	class TreeParseException : Exception
	{
		public TreeParseException(string message) : base(message) { }
	}
}
