/*
 * Holds the settings of one cell in a preset grid layout: whether it opens as an active cell, its
 * street spacing and cell type, whether generated streets may join or enter it, its turret chance,
 * and flags marking special spots for end, death squad and tutorial levels.
 */
using UnityEngine;

namespace MapGenerator
{
    /// <summary>
    /// One cell of a MapLayoutPreset, with the flags the generator reads.
    /// </summary>
    [System.Serializable]
    public class MapLayoutPresetBlock
    {
        [Tooltip("Open blocks become active cells")]
        public bool open = false;
        /// <summary>
        /// The default of 1 equals LocaleManager's default streetWidthCarThreshold, the value its
        /// tooltip compares street spacing against for parked cars.
        /// </summary>
        public float streetSpacing = 1f;
        public CityGenerator.Cell.CellType cellType = CityGenerator.Cell.CellType.Street;
        [Tooltip("Generated streets may join the layout here")]
        public bool allowStreetConnection = false;
        [Tooltip("Generated streets may not enter this block")]
        public bool disabled = false;
        [Range(0f, 1f)]
        public float turretProbability = 0f;

        [Header("End level")]
        public bool endlevelBoss = false;
        public bool endlevelGenerator = false;

        [Header("Death squad")]
        public bool deathSquadGoalPoint = false;

        [Header("Tutorial")]
        public bool tutorialSpawnPoint = false;
        public bool tutorialGoalPoint = false;
        public bool tutorialCarSpawn = false;
        public bool tutorialGate = false;
        public bool tutorialExtControlGate = false;
        public bool tutorialGateGenerator = false;
        public bool tutorialEnemySpawnPoint = false;
    }
}
