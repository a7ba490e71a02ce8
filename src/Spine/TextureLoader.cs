/*
 * Loads and unloads the textures of atlas pages by path.
 */
namespace Spine {
public interface TextureLoader {
	void Load (AtlasPage page, string path);
	void Unload (object texture);
}
}
