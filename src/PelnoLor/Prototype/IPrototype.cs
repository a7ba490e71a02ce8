using System;
using PelnoLor.Processes;
using PelnoLor.Medicine;

namespace PelnoLor.Prototype
{
	/// <summary>
	/// Interface which has a Prototype class.
	/// </summary>
	public interface IPrototype
	{
		/// <summary>
		/// Gets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		string Id { get; }

		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <value>The type.</value>
		string Type { get; }

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		string Name { get; }
	}
}
