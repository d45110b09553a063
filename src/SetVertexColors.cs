/*
 * Colours every vertex of this object's mesh with one colour at Start, and removes itself when
 * there is no MeshFilter or mesh.
 */
using UnityEngine;

public class SetVertexColors : MonoBehaviour
{
	public Color color;

    void Start()
    {
		var meshFilter = GetComponent<MeshFilter>();
		if(!meshFilter || !meshFilter.sharedMesh) { Destroy(this); return; }

		// Reading mesh gives this renderer its own copy, so the shared mesh keeps its colours.
		var mesh = meshFilter.mesh;
		var colors = new Color[mesh.vertexCount];
		for(int i = 0; i < colors.Length; i++)
		{
			colors[i] = color;
		}
		mesh.colors = colors;
		meshFilter.mesh = mesh;
    }
}
