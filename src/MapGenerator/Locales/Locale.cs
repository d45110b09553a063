using System.Collections.Generic;
using UnityEngine;

namespace MapGenerator.Locales
{
    /// <summary>
    /// One city of the campaign: its look, its biomes, the enemies and defences that appear there
    /// and the preset layouts of its end and death squad levels.
    /// </summary>
    [System.Serializable]
    public class Locale
    {
        public string name;

        /// <summary>
        /// The locale's position in LocaleManager.locales, the value saves store as locationID.
        /// </summary>
        public int ID { get { return LocaleManager.Instance.locales.IndexOf(this); } }

        [Header("Import")]
        public string chapterDataSheetName;
        public string difficultyDataSheetName;

        [Header("World map")]
        public Vector3 globeMarkerRotation;
        public GameObject metamapVotepillarPrefab;

        [Header("Level")]
        public List<LevelBiome> biomes = new List<LevelBiome>();
        public GameObject startAreaPrefab;
        public GameObject goalAreaPrefab;
        public GameObject votePillarPrefab;
        public Texture ambientLightMap;
        public Texture envMap;
        [Range(0f, 1f)]
        public float rainProbability;
        [Tooltip("Min & max rain strength")]
        public Vector2 rainFrequency;
        public List<MapLayoutPreset> endLevelLayouts = new List<MapLayoutPreset>();
        public List<MapLayoutPreset> deathSquadArenaLayouts = new List<MapLayoutPreset>();

        [Header("Enemies")]
        public List<AIAgent> enemies = new List<AIAgent>();
        public List<AIAgent> minibosses = new List<AIAgent>();
        public List<SewerTurret> sewerTurretPrefabs = new List<SewerTurret>();
        public List<WallTurret> wallTurretPrefabs = new List<WallTurret>();
    }
}
