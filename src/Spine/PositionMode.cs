/*
 * Path position modes: a fixed distance or a percentage of length.
 */
namespace Spine {
public enum PositionMode {
	Fixed, Percent
}
}
