/*
 * Callback signature plus the vertex, UV and colour buffers and vertex count handed to it.
 */
#define SPINE_OPTIONAL_NORMALS

using UnityEngine;

namespace Spine.Unity {
public delegate void MeshGeneratorDelegate (MeshGeneratorBuffers buffers);

public struct MeshGeneratorBuffers {
	public int vertexCount;
	public Vector3[] vertexBuffer;
	public Vector2[] uvBuffer;
	public Color32[] colorBuffer;
	public MeshGenerator meshGenerator;
}
}
