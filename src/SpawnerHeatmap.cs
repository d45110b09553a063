using UnityEngine;

/// <summary>
/// Heat over the map's ground plane, in square tiles: the tiles the players stand on heat up,
/// the others cool down. heat is the heat under the players, 0..1; MasterAI reads it, and the
/// longer the players stay in one place, the less often the threat starts to grow again.
/// </summary>
public class SpawnerHeatmap : MonoBehaviour
{
    private const float TILE_SIZE = 4f;

    [Tooltip("Heat gained per second on the tiles the players stand on")]
    public float heatUpRate = 1f;
    [Tooltip("Heat lost per second on the tiles no player stands on")]
    public float heatDissipateRate = 1f;

    public float heat { get; private set; }

    private float[,] tiles;

    /// <summary>
    /// Covers sizeX by sizeZ world units from origin (the map's lower left corner) and makes this
    /// the heatmap MasterAI reads.
    /// </summary>
    public void Initialize(Vector3 origin, int sizeX, int sizeZ)
    {
        transform.position = origin;
        tiles = new float[Mathf.Max(1, Mathf.CeilToInt(sizeX / TILE_SIZE)), Mathf.Max(1, Mathf.CeilToInt(sizeZ / TILE_SIZE))];
        heat = 0f;
        MasterAI.heatmap = this;
    }

    void Update()
    {
        if (tiles == null || !Game.isRunning)
            return;

        int width = tiles.GetLength(0), depth = tiles.GetLength(1);
        bool[,] occupied = new bool[width, depth];
        foreach (PlayerController player in Singleton<Game>.Instance.players)
        {
            if (!player.isActive || player.isDisabled)
                continue;

            int x = Mathf.FloorToInt((player.transform.position.x - transform.position.x) / TILE_SIZE);
            int z = Mathf.FloorToInt((player.transform.position.z - transform.position.z) / TILE_SIZE);
            if (x >= 0 && z >= 0 && x < width && z < depth)
                occupied[x, z] = true;
        }

        float sum = 0f;
        int count = 0;
        for (int x = 0; x < width; x++)
        {
            for (int z = 0; z < depth; z++)
            {
                if (occupied[x, z])
                {
                    tiles[x, z] = Mathf.Min(1f, tiles[x, z] + heatUpRate * Time.deltaTime);
                    sum += tiles[x, z];
                    count++;
                }
                else
                {
                    tiles[x, z] = Mathf.Max(0f, tiles[x, z] - heatDissipateRate * Time.deltaTime);
                }
            }
        }

        heat = count > 0 ? sum / count : 0f;
    }
}
