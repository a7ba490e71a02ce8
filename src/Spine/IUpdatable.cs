/*
 * Contract for anything the skeleton advances through a single Update call.
 */
namespace Spine {
public interface IUpdatable {
	void Update();
}
}
