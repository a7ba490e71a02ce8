/*
 * Path rotation: follow the tangent, chain bones, or chain and scale.
 */
namespace Spine {
public enum RotateMode {
	Tangent, Chain, ChainScale
}
}
