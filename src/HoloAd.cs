/*
 * Builds a flat quad or an open cylinder mesh showing one randomly chosen tile of a material
 * atlas, optionally lit in a colour tied to that tile. Start creates the mesh and the light, then
 * UpdateHolo rebuilds geometry and UVs from scratch: on every editor frame outside play mode, and
 * from a coroutine every updateFrequency seconds while playing. Each rebuild picks a new random
 * tile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class HoloAd : MonoBehaviour
{

    public enum HoloAdModel
    {
        Plane,
        Cylinder
    }


    public HoloAdModel model;

    /// <summary>
    /// Atlas grid size; UpdateHolo raises either value to 1 if it is set lower.
    /// </summary>
    public int horizontalTiles = 4;
    public int verticalTiles = 4;

    public Material material;
    int tile_v;
    int tile_h;

    public float width = 1;
    public float height = 3;

    /// <summary>
    /// Serialized but hidden, so the generated mesh and component references are stored with the
    /// object without showing in the Inspector.
    /// </summary>
    [SerializeField, HideInInspector]
    Mesh mesh;
    [SerializeField, HideInInspector]
    MeshFilter meshFilter;
    [SerializeField, HideInInspector]
    MeshRenderer meshRenderer;

    Vector3[] vertices;
    Vector2[] uv;

    public float updateFrequency = 5;

    public bool enableLight;
    Light light;
    public float lightRange = 10;
    public float lightIntensity = 1;
    /// <summary>
    /// Indexed by tile number in row-major order; tiles past the end of the array give a black
    /// light.
    /// </summary>
    public Color[] lightColors;

    // Use this for initialization
    void Start()
    {
        mesh = new Mesh();
        meshFilter = GetComponent<MeshFilter>();
        meshRenderer = GetComponent<MeshRenderer>();

        // The light takes the colour of the shown tile; it sits at the middle of the ad.
        if (enableLight && Application.isPlaying)
        {
            light = new GameObject("HoloAd Light").AddComponent<Light>();
            light.transform.SetParent(transform, false);
            // The mesh rises from y 0 to height, so height * 0.5 is its vertical middle.
            light.transform.localPosition = new Vector3(0f, height * .5f, 0f);
            light.type = LightType.Point;
            light.range = lightRange;
            light.intensity = lightIntensity;
        }

        UpdateHolo();

        if (Application.isPlaying)
        {
            StartCoroutine(UpdateHoloAsync());
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Runs only in the editor outside play mode, rebuilding every frame so Inspector changes
        // show at once.
        if (!Application.isPlaying && Application.isEditor)
        {
            UpdateHolo();
        }
    }

    IEnumerator UpdateHoloAsync()
    {
        while (true)
        {
            UpdateHolo();
            // A ±0.1 s jitter keeps several ads from switching in step.
            yield return new WaitForSeconds(updateFrequency + Random.Range(-.1f, .1f));
        }
    }

    public void UpdateHolo()
    {
        verticalTiles = Mathf.Max(verticalTiles, 1);
        horizontalTiles = Mathf.Max(horizontalTiles, 1);

        tile_v = Random.Range(0, verticalTiles);
        tile_h = Random.Range(0, horizontalTiles);

        int currentTile;

        // Only used when playing, after Start has made the light.
        if (enableLight && Application.isPlaying) {
            // Row-major index: on a 4x4 atlas, tile_h 1 and tile_v 2 give 1 + 2*4 = 9.
            currentTile = (tile_h) + ((tile_v) * horizontalTiles);

            if (currentTile >= lightColors.Length) {
                light.color = Color.black;
            }
            else {
                light.color = lightColors[currentTile];
            }
        }

        switch (model)
        {
            case HoloAdModel.Plane:
                vertices = new Vector3[]
                {
                new Vector3(-width*.5f, 0,0),
                new Vector3(width*.5f, 0,0),
                new Vector3(width*.5f, height,0),
                new Vector3(-width*.5f, height,0)
                };

                uv = new Vector2[4];

                // Bottom corners take v (tile_v-1)/verticalTiles and top corners
                // tile_v/verticalTiles, and the left vertex gets the right u edge; with 4x4,
                // tile_h 1 and tile_v 2, u runs 0.25 to 0.5 and v 0.25 to 0.5.
                uv[0] = new Vector2((tile_h + 1f) / horizontalTiles, (tile_v - 1f) / verticalTiles);
                uv[1] = new Vector2((tile_h) / (horizontalTiles * 1f), (tile_v - 1f) / verticalTiles);
                uv[2] = new Vector2(tile_h / (horizontalTiles * 1f), (tile_v) / (verticalTiles * 1f));
                uv[3] = new Vector2((tile_h + 1f) / (horizontalTiles * 1f), (tile_v) / (verticalTiles * 1f));

                mesh.vertices = vertices;
                mesh.triangles = new int[]
                {
                    0,1,2,0,2,3
                };
                mesh.uv = uv;

                meshRenderer.sharedMaterial = material;
                meshFilter.sharedMesh = mesh;

                break;
            case HoloAdModel.Cylinder:

                // Eight segments per half circle, and arc counts their nine edge points.
                int resolution = 8;
                int arc = resolution + 1;

                // Two halves, each with a bottom and a top arc, give 4*9 = 36 vertices, and 8
                // quads * 2 halves * 6 indices give 96 triangle indices.
                vertices = new Vector3[4 * arc];
                uv = new Vector2[vertices.Length];
                int[] triangles = new int[resolution * 12];

                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < arc; j++)
                    {
                        // Angles run from 0 to π, a half circle; scaling by width*(i-0.5) gives
                        // radius width/2 and flips half 0 to the opposite side, so the two halves
                        // close into a full ring.
                        vertices[j + i * arc * 2] = new Vector3(
                            Mathf.Cos(j * Mathf.PI / resolution),
                            0,
                            Mathf.Sin(j * Mathf.PI / resolution)
                        ) * width * (i - .5f);

                        vertices[j + arc + i * arc * 2] = vertices[j + i * arc * 2] + (Vector3.up) * height;

                        // u moves across the tile's column as j goes from 0 to 8, but since it
                        // divides by arc, the last point reaches 8/9 of the tile width.
                        uv[j + i * arc * 2] = new Vector2(Mathf.Lerp(tile_h / (horizontalTiles * 1f), (tile_h + 1f) / horizontalTiles, j / (arc * 1f)), (tile_v - 1f) / verticalTiles);
                        uv[j + arc + i * arc * 2] = new Vector2(Mathf.Lerp(tile_h / (horizontalTiles * 1f), (tile_h + 1f) / horizontalTiles, j / (arc * 1f)), (tile_v) / (verticalTiles * 1f));
                    }
                }

                for (int k = 0; k < 2; k++)
                {
                    for (int i = 0; i < resolution; i++)
                    {
                        int n = i + 1;
                        // Each segment i joins bottom i, top i and bottom i+1, then bottom i+1,
                        // top i and top i+1; half k is offset by 2*arc vertices and 6*resolution
                        // indices.
                        triangles[i * 6 + 6 * resolution * k] = (i) + (arc * 2 * k);
                        triangles[i * 6 + 1 + 6 * resolution * k] = (i) + arc + (arc * 2 * k);
                        triangles[i * 6 + 2 + 6 * resolution * k] = (n) + (arc * 2 * k);
                        triangles[i * 6 + 3 + 6 * resolution * k] = (n) + (arc * 2 * k);
                        triangles[i * 6 + 4 + 6 * resolution * k] = (i) + arc + (arc * 2 * k);
                        triangles[i * 6 + 5 + 6 * resolution * k] = (n) + arc + (arc * 2 * k);
                    }
                }

                mesh.vertices = vertices;
                mesh.triangles = triangles;

                mesh.uv = uv;

                meshRenderer.sharedMaterial = material;
                meshFilter.sharedMesh = mesh;

                break;
        }

    }
}
