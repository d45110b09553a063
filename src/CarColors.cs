/*
 * On start, picks one random main colour and one random highlight colour and writes both into the
 * decal colours of every listed renderer's material, so all parts of one car match.
 */
using UnityEngine;

public class CarColors : MonoBehaviour
{

    public Renderer[] renderers;
    public Color[] mainColors;
    public Color[] highlightColors;

    void Start()
    {
        var mainCol = mainColors[Random.Range(0, mainColors.Length)];
        var highCol = highlightColors[Random.Range(0, highlightColors.Length)];

        for (int i = 0; i < renderers.Length; i++)
        {
            Material mat = renderers[i].material;
            mat.SetColor("_DecalCol1", mainCol);
            mat.SetColor("_DecalCol2", highCol);
            renderers[i].material = mat;
        }
    }

}
