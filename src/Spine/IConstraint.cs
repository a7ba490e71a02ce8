/*
 * Updatable constraint whose Order gives its place in the update sequence.
 */
namespace Spine {
public interface IConstraint : IUpdatable {
	int Order { get; }
}
}
