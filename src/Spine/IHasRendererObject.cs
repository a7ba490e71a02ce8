/*
 * Exposes the object a renderer uses, typed only as object.
 */
namespace Spine {
public interface IHasRendererObject {
	object RendererObject { get; }
}
}
