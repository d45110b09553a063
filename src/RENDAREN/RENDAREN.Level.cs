/*
 * Describes a playable level and resolves its saved data from the current session through
 * locationID and levelIndex. Tutorial levels instead use a lazily created in-memory SaveLevel of
 * type Tutorial. GetDifficulty combines difficultyInfo into a single threat score and returns the
 * first difficulty rating whose limits contain that score.
 */
namespace RENDAREN
{
    using UnityEngine;

    public class Level
    {
        public int seed;
        public LevelInfo info;
        public LevelDifficultyInfo difficultyInfo;
        public int ring;
        public int locationID;
        public int levelIndex;
        private SaveLevel tempLevelData_;
        public bool isTutorial;

        public ChapterInfo chapterInfo
        {
            get
            {
                // Chapters are indexed by ring, so ring must be within the layout's chapter list.
                return ChapterDatabase.GetLayoutData(Session.current.save).chapters[this.ring];
            }
        }

        public SaveLevel levelData
        {
            get
            {
                if (!this.isTutorial)
                {
                    return Session.current.save.locations[this.locationID].levels[this.levelIndex];
                }
                // Created once and cached, so tutorial levels always return the same object, which
                // is not stored in the save.
                return this.tempLevelData_ ?? (this.tempLevelData_ = new SaveLevel
                {
                    levelType = LevelType.Tutorial
                });
            }
        }

        public LevelType levelType
        {
            get
            {
                return this.levelData.levelType;
            }
        }

        public bool isGateLevel
        {
            get
            {
                return this.levelType == LevelType.Gate;
            }
        }

        public bool isCoreLevel
        {
            get
            {
                return this.levelType == LevelType.Core;
            }
        }

        public bool isTutorialLevel
        {
            get
            {
                // A global override can make every level count as a tutorial.
                return this.isTutorial || Core.Instance.overrides.alwaysTutorial;
            }
        }

        /// <summary>
        /// -1 means no squad is tied to this level. Any index of 0 or above marks a squad level.
        /// </summary>
        public int deathsquadIndex = -1;

        public bool isDeathSquadLevel
        {
            get
            {
                return this.deathsquadIndex > -1;
            }
        }

        public LevelDifficultyRating GetDifficulty()
        {
            float unitMaxThreat = this.difficultyInfo.unitMaxThreat;
            float levelMaxThreat = this.difficultyInfo.levelMaxThreat;
            float unitFrequency = this.difficultyInfo.maxEnemyUnits;
            float staticDefenceFrequency = this.difficultyInfo.staticDefenceFrequency;
            float staticDefenceDifficulty = this.difficultyInfo.staticDefenceDifficulty;
            float spawnRate = this.difficultyInfo.spawnRate;
            // Example: unit threat 4, max units 6, level threat 16, spawn rate 2, static frequency
            // 2 and difficulty 8 give (4 + 6) × 4 / 2 + √16 = 24. A spawnRate of 0 divides by
            // zero.
            float threatLevel = (unitMaxThreat + unitFrequency) * Mathf.Sqrt(levelMaxThreat) / spawnRate + Mathf.Sqrt(staticDefenceFrequency * staticDefenceDifficulty);
            // The first rating in list order whose limits contain the score wins, so list order
            // decides overlaps. If no rating matches, the result is null.
            for (int i = 0; i < Core.Instance.chapterDatabase.levelDifficulties.Count; i++)
            {
                if (Core.Instance.chapterDatabase.levelDifficulties[i].IsInLimits(threatLevel))
                {
                    return Core.Instance.chapterDatabase.levelDifficulties[i];
                }
            }
            return null;
        }
    }
}
