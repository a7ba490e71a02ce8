/*
 * Keeps named definitions of one IValue type in a dictionary keyed by name. Add rejects a second
 * entry under an existing name, and Get throws ValueContainerException for an absent name, so
 * callers test Contains first.
 */
using Alvario.Modules.FormulaEvaluator.Items;
using System;
using System.Collections.Generic;

namespace Alvario.Modules.FormulaEvaluator
{
	internal class ValueContainer<T> where T : IValue
	{
		private readonly Dictionary<string, T> definitions = new Dictionary<string, T>();

		public IEnumerable<T> Values { get { return definitions.Values; } }


		public ValueContainer() { }

		public void Add(string name, T definition)
		{
			if(!Contains(name))
				definitions.Add(name, definition);
			else
				throw new ValueContainerException("Definition " + name + " is already in the container!");
		}

		public bool Contains(string name)
		{
			return definitions.ContainsKey(name);
		}

		/// <summary>
		/// Searches every stored value, so its cost grows with the container's size.
		/// </summary>
		public bool Contains(T definition)
		{
			return definitions.ContainsValue(definition);
		}

		public T Get(string name)
		{
			if(Contains(name))
				return definitions[name];
			else
				throw new ValueContainerException("Definition " + name + " doesn't exist!");
		}

		public void RemoveAll()
		{
			definitions.Clear();
		}
	}

	class ValueContainerException : Exception
	{
		public ValueContainerException(string message) : base(message) { }
	}
}
