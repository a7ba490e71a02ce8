/*
 * Blending options for drawn attachments; Normal is the default zero value.
 */
namespace Spine {
public enum BlendMode {
	Normal,
	Additive,
	Multiply,
	Screen
}
}
