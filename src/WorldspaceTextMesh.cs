using UnityEngine;

/// <summary>
/// A line of text built as a mesh of glyph quads, used for shop and neon signs on generated
/// buildings. The text is centred on the object, hangs down from its origin, and reads left to
/// right along +X for a viewer looking along +Z. Letters are font.height tall unless the line would
/// be wider than maxWidth; then the whole line is shrunk to fit.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class WorldspaceTextMesh : MonoBehaviour
{
    /// <summary>
    /// A monospaced bitmap font: the material's texture holds the glyphs of characters in a grid
    /// of columns x rows cells, row by row from the top left. Characters not in the string (such as
    /// the space) leave an empty cell's width.
    /// </summary>
    [System.Serializable]
    public class WorldspaceTextFont
    {
        public Material material;
        public string characters;
        public int columns = 16;
        public int rows = 16;
        [Tooltip("Glyph cell width divided by its height")]
        public float glyphAspect = 0.6f;
        [Tooltip("Letter height in metres")]
        public float height = 1f;
    }

    public void Initialize(string text, WorldspaceTextFont font, Color color, float maxWidth)
    {
        float height = font.height;
        float glyphWidth = height * font.glyphAspect;
        if (glyphWidth * text.Length > maxWidth)
        {
            glyphWidth = maxWidth / text.Length;
            height = glyphWidth / font.glyphAspect;
        }

        int glyphCount = 0;
        for (int i = 0; i < text.Length; i++)
        {
            if (font.characters.IndexOf(text[i]) >= 0)
            {
                glyphCount++;
            }
        }

        Vector3[] vertices = new Vector3[glyphCount * 4];
        Vector3[] normals = new Vector3[glyphCount * 4];
        Vector2[] uv = new Vector2[glyphCount * 4];
        Color[] colors = new Color[glyphCount * 4];
        int[] triangles = new int[glyphCount * 6];

        float left = glyphWidth * text.Length * -0.5f;
        int g = 0;
        for (int i = 0; i < text.Length; i++)
        {
            int index = font.characters.IndexOf(text[i]);
            if (index < 0)
            {
                continue;
            }

            float x0 = left + glyphWidth * i;
            float x1 = x0 + glyphWidth;
            float u0 = (float)(index % font.columns) / font.columns;
            float u1 = u0 + 1f / font.columns;
            float v1 = 1f - (float)(index / font.columns) / font.rows;
            float v0 = v1 - 1f / font.rows;

            int v = g * 4;
            // Bottom left, top left, top right, bottom right: clockwise seen from -Z.
            vertices[v] = new Vector3(x0, -height, 0f);
            vertices[v + 1] = new Vector3(x0, 0f, 0f);
            vertices[v + 2] = new Vector3(x1, 0f, 0f);
            vertices[v + 3] = new Vector3(x1, -height, 0f);
            uv[v] = new Vector2(u0, v0);
            uv[v + 1] = new Vector2(u0, v1);
            uv[v + 2] = new Vector2(u1, v1);
            uv[v + 3] = new Vector2(u1, v0);
            for (int k = 0; k < 4; k++)
            {
                normals[v + k] = Vector3.back;
                colors[v + k] = color;
            }

            int t = g * 6;
            triangles[t] = v;
            triangles[t + 1] = v + 1;
            triangles[t + 2] = v + 2;
            triangles[t + 3] = v;
            triangles[t + 4] = v + 2;
            triangles[t + 5] = v + 3;
            g++;
        }

        Mesh mesh = new Mesh();
        mesh.name = "Text Mesh";
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.normals = normals;
        mesh.uv = uv;
        mesh.colors = colors;
        mesh.RecalculateBounds();

        GetComponent<MeshFilter>().sharedMesh = mesh;
        GetComponent<MeshRenderer>().sharedMaterial = font.material;
    }
}
