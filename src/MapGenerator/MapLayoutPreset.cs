using UnityEngine;

namespace MapGenerator
{
    /// <summary>
    /// A fixed grid of map cells (the tutorial map, end level and death squad arena layouts),
    /// centred on the generator's grid.
    /// </summary>
    [CreateAssetMenu(fileName = "MapLayoutPreset", menuName = "Asset/Map Layout Preset")]
    public class MapLayoutPreset : ScriptableObject
    {
        public int width = 5;
        public int height = 5;

        /// <summary>
        /// Row-major: the block of column x and row y is blocks[x + y * width].
        /// </summary>
        public MapLayoutPresetBlock[] blocks = new MapLayoutPresetBlock[0];
    }
}
