/*
 * Texture wrapping options for atlas pages; MirroredRepeat is the zero default.
 */
namespace Spine {
public enum TextureWrap {
	MirroredRepeat,
	ClampToEdge,
	Repeat
}
}
