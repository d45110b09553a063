/*
 * Publishes the assigned light map and cubemap once, at Start, as global textures that any shader
 * can sample.
 */
using UnityEngine;

public class SetBRDFEnvironment : MonoBehaviour
{
    public Texture2D lightMap;
    public Cubemap environmentMap;
    void Start()
    {
        Shader.SetGlobalTexture("_LightMap", lightMap);
		Shader.SetGlobalTexture("_CubeMap", environmentMap);
    }
}
