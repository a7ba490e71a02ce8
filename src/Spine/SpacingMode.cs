/*
 * Path spacing modes: bone length, fixed distance, or a percentage.
 */
namespace Spine {
public enum SpacingMode {
	Length, Fixed, Percent
}
}
