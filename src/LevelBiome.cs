/*
 * Holds the inspector-set palette for one generated city style: building material sets for street
 * and upper levels, street and zone materials, fences, props, decals, sign text, colours and
 * lighting. The fields are public for other code to read, and the few methods here pick random
 * entries with UnityEngine.Random, so their results follow the global random seed and each call
 * advances it. Nested serializable classes group per-building, per-fence and per-street-lining
 * settings so they can be edited as array elements in the inspector. Nothing here holds runtime
 * state beyond the serialized fields.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.SceneManagement;

public class LevelBiome : MonoBehaviour
{
    /// <summary>
    /// x is the lower and y the upper bound that GetStreetWidth draws between, so with the defaults
    /// a secondary street gets a multiplier from 0.5 to 0.75.
    /// </summary>
    [Tooltip("Min & max secondary street width multipliers")]
    public Vector2 streetWidthLimits = new Vector2(0.5f, 0.75f);
    public bool labMap = false;
    [Tooltip("There should be the material sets for street level walls")]
    public BuildingSettings[] streetLevelBuildingBiomes;

    [Tooltip("These will be used when building upper levels of the buildings")]
    public BuildingSettings[] upperLevelBuildingBiomes;
    public Material streetMaterial;

    public Material sidewalkMaterial;
    public Material sidewalkBorderMaterial;
    public Material crosswalkMaterial;
    public Material parkingZoneMaterial;
    public Material grassMaterial;
    public Material emptyZoneMaterial;

    public FenceSettings[] parkFences;
    public FenceSettings[] emptyZoneFences;
    public bool emptyZoneFenceTwosided = false;
    public float emptyZoneFenceHeight = 2f;
    public float emptyZoneFenceHeightVariation = 0.2f;
    public float emptyZoneFenceWidth = 0.1f;

    public LevelProp[] props;
    public LevelProp[] carProps;
    [Range(0f, 1f)]
    [Tooltip("Larger number, more cars")]
    public float parkedCarFrequency = 0.75f;
    public StreetLiningPropSettings[] streetLiningProps;
    [Range(0f, 1f)]
    [Tooltip("Larger number, more street lights, palm trees and such")]
    public float streetLiningPropFrequency = 0.25f;
    [Range(0f, 1f)]
    public float plazaFrequency = 0.1f;
    public LevelProp[] parkProps;
    public LevelProp[] emptyZoneProps;

    /// <summary>
    /// The six zone sliders below are independent 0 to 1 values and are not normalised against each
    /// other; the defaults add up to 2.2.
    /// </summary>
    [Range(0f, 1f)]
    public float urban = 0.5f;
    [Range(0f, 1f)]
    public float suburban = 0f;
    [Range(0f, 1f)]
    public float industrial = 0.2f;
    [Range(0f, 1f)]
    public float residential = 1f;
    [Range(0f, 1f)]
    public float emptyZone = 0.1f;
    [Range(0f, 1f)]
    public float park = 0.4f;

    public WorldspaceTextMesh.WorldspaceTextFont[] textMeshFonts;
    public string[] textMeshContent;
    public Color[] textMeshColors;
    [Range(0f, 1f)]
    public float neonTextFrequency = 0.125f;
    [MinMaxSlider(0, 100)]
    [Tooltip("Decal count range perlevel cell")]
    public Vector2 decalCount = new Vector2(10, 90);
    
    public StreetDecal[] streetDecals;

    public BuildingStreetLevelPart[] streetLevelWallParts;
    public GameObject[] middleLevelWallParts;
    public GameObject[] topLevelWallParts;
    
    public BuildingDecoration[] buildingWallProps;

    public Color[] buildingColors;
    public Color[] buildingDetailColors;

    public Color sunColor = new Color(0.6f, 0.8f, 0.4f, 1f);
    public Color ambientLightColor = new Color(0.6f, 0.6f, 0.6f, 1f);
    
    public Vector3 sunDirection = new Vector3(50, 30, 0);

    /// <summary>
    /// Uses the float overload of Random.Range, so both limits can be returned; each call advances
    /// the global random state.
    /// </summary>
    public float GetStreetWidth()
    {
        return Random.Range(streetWidthLimits.x, streetWidthLimits.y);
    }

    /// <summary>
    /// Returns one entry of buildingColors, and when doNotMix is false blends two entries about one
    /// call in seven, since 142857 of the integers 0 to 999999 are multiples of 7. The integer draw
    /// happens before doNotMix is checked, so it consumes random state even when mixing is off.
    /// buildingColors must hold at least one colour, because unlike GetDetailColor there is no
    /// fallback for an empty array.
    /// </summary>
    public Color GetBuildingColor(bool doNotMix = true)
    {
        if(Random.Range(0, 1000000) % 7 == 0 && !doNotMix)
        {
            Color colorA = buildingColors[Random.Range(0, buildingColors.Length)];
            Color colorB = buildingColors[Random.Range(0, buildingColors.Length)];
            // The blend factor lies in 0.25 to 0.75, so a mixed colour sits between the two picks
            // rather than at either end: red and blue with f = 0.5 give (0.5, 0, 0.5). Both picks
            // may be the same entry, which returns that colour unchanged.
            float f = 0.25f + Random.Range(0f, 0.5f);

            return Color.Lerp(colorA, colorB, f);
        }
        else
        {
            return buildingColors[Random.Range(0, buildingColors.Length)];
        }
    }

    /// <summary>
    /// Same selection and one-in-seven blending as GetBuildingColor but over buildingDetailColors,
    /// returning white when that array is null or empty so biomes without detail colours still
    /// produce a value.
    /// </summary>
    public Color GetDetailColor(bool doNotMix = true)
    {
        if(buildingDetailColors == null || buildingDetailColors.Length == 0)
        {
            return Color.white;
        }

        if (Random.Range(0, 1000000) % 7 == 0 && !doNotMix)
        {
            Color colorA = buildingDetailColors[Random.Range(0, buildingDetailColors.Length)];
            Color colorB = buildingDetailColors[Random.Range(0, buildingDetailColors.Length)];
            float f = 0.25f + Random.Range(0f, 0.5f);

            return Color.Lerp(colorA, colorB, f);
        }
        else
        {
            return buildingDetailColors[Random.Range(0, buildingDetailColors.Length)];
        }
    }

    /// <summary>
    /// One material and geometry set for building walls; LevelBiome keeps separate arrays of these
    /// for street-level and upper-level stories. Each Vector2 range below stores its lower bound in
    /// x and its upper bound in y.
    /// </summary>
    [System.Serializable]
    public class BuildingSettings
    {
        public Material footer;

        public Material wallBase;
        public Material wallMaskable;
        public Material wallHighlight;

        public Material window;
        public Material[] sunShadeMaterials;

        public Material roof;
        public Material proceduralHolo;

        public StorefrontWindowDecal[] storefrontWindowDecals;

        public RoofProp[] roofProps;

        public GameObject[] wallProps;

        /// <summary>
        /// sunShadeMaterials must be non-empty; there is no null or empty check here.
        /// </summary>
        public Material GetSunShadeMaterial()
        {
            return sunShadeMaterials[Random.Range(0, sunShadeMaterials.Length)];
        }

        /// <summary>
        /// Returns null rather than throwing when no decals are set, so callers must treat null as
        /// no decal.
        /// </summary>
        public StorefrontWindowDecal GetStorefrontDecal()
        {
            if(storefrontWindowDecals == null || storefrontWindowDecals.Length == 0)
            {
                return null;
            }

            return storefrontWindowDecals[Random.Range(0, storefrontWindowDecals.Length)];
        }

        /// <summary>
        /// Chooses uniformly among the non-null roof props whose placementMode shares at least one
        /// flag bit with filter, without allocating a list: the first pass counts candidates, r is
        /// drawn from that count, and the second pass walks the same candidates to the r-th. With
        /// modes 1, null, 2 and 3 and filter 1, the candidates are entries 0 and 3, and r = 1
        /// returns entry 3. A filter of 0 matches nothing and yields null.
        /// </summary>
        public RoofProp GetRoofProp(RoofProp.PlacementMode filter)
        {
            int potentialCount = 0;

            for(int i = 0; i < roofProps.Length; i++)
            {
                if(null == roofProps[i])
                {
                    continue;
                }

                if((filter & roofProps[i].placementMode) == 0)
                {
                    continue;
                }

                potentialCount++;
            }

            if(potentialCount == 0)
            {
                return null;
            }

            int r = Random.Range(0, potentialCount);
            // The count is reset so the second pass can reuse it as the index of candidates seen;
            // both passes must skip exactly the same entries or r would land on a different prop.
            potentialCount = 0;

            for (int i = 0; i < roofProps.Length; i++)
            {
                if (null == roofProps[i])
                {
                    continue;
                }

                if ((filter & roofProps[i].placementMode) == 0)
                {
                    continue;
                }

                if (r == potentialCount)
                {
                    return roofProps[i];
                }

                potentialCount++;
            }

            return null;
        }

        [Tooltip("Height range. The story this biome applies gets height within this range")]
        [MinMaxSlider(3.2f, 4f)]
        public Vector2 heightRange;
        [Tooltip("Number of stories range")]
        [MinMaxSlider(0, 8)]
        public Vector2 storyCount;
        [Tooltip("Storefront slot scaling")]
        [MinMaxSlider(0.1f, 1)]
        public Vector2 storefrontStepping;
        [Tooltip("Building offset range")]
        [MinMaxSlider(-4, 4)]
        public Vector2 buildingOffsetRange;

        [Tooltip("Corner trim probability")]
        [Range(0f, 1f)]
        public float cornerTrimmingProbability;
        [Tooltip("Corner trimming thickness 1 range")]
        [MinMaxSlider(0.1f, 1f)]
        public Vector2 cornerTrimThickness0;
        [Tooltip("Corner trimming thickness 2 range")]
        [MinMaxSlider(0.1f, 1f)]
        public Vector2 cornerTrimThickness1;

        [Tooltip("Corner trimming bottom thickness range")]
        [MinMaxSlider(0.1f, 1f)]
        public Vector2 cornerTrimBottomThickness;

        [Tooltip("Corner trimming bottom thickness range")]
        [MinMaxSlider(0.1f, 1f)]
        public Vector2 cornerTrimTopThickness;

        [Tooltip("Corner trimming complexity range")]
        [MinMaxSlider(4f, 16f)]
        public Vector2 cornerTrimComplexity;

        [Tooltip("Corner trimming smoothing probability")]
        [Range(0f, 1f)]
        public float cornerTrimSmoothingProbability;


        [Tooltip("Story top trim probability")]
        [Range(0f, 1f)]
        public float storyTopTrimProbability;
        [Tooltip("Story top trim thickness")]
        [MinMaxSlider(0.1f, 1f)]
        public Vector2 storyTopTrimThickness;
        [Tooltip("Story top trim distance from wall")]
        [MinMaxSlider(0.05f, 1f)]
        public Vector2 storyTopTrimDepth;
        [Tooltip("Story top trim complexity")]
        [MinMaxSlider(1, 10)]
        public Vector2 storyTopTrimComplexity;
        //window geometry

        [Tooltip("Window slot horizontal spacing. Smaller number means more windows")]
        [MinMaxSlider(0.5f, 6.5f)]
        public Vector2 windowSlotWidthRange;

        [Tooltip("Window height spacing range relative to story height")]
        [MinMaxSlider(0.01f, 0.99f)]
        public Vector2 windowHeightRange;

        [Tooltip("Window width spacing range relative to window slot")]
        [MinMaxSlider(0.01f, 0.99f)]
        public Vector2 windowWidthRange;

        [Tooltip("Window cavity depth range")]
        [MinMaxSlider(0.01f, 0.5f)]
        public Vector2 windowSlotDepthRange;

        
        //window props
        [Range(0f, 1f)]
        public float storefrontWindowPropFrequency;
        [Tooltip("Storefront window props")]
        public WindowProp[] storefrontWindowProps;

        [Tooltip("Story window props")]
        public WindowProp[] storyWindowProps;

        //window borders
        [Range(0f, 1f)]
        [Tooltip("Window border probability")]
        public float windowBorderProbability;
        [Tooltip("Adjusts how likely windows will be lit")]
        [Range(0f, 1f)]
        public float windowLightProbability = 0.25f;
        /// <summary>
        /// Defaults to a gradient from yellow at 0 to white at 1; only colour keys are set, so the
        /// alpha keys are left as the Gradient constructor makes them.
        /// </summary>
        [Tooltip("Lit window color will be picked from this gradient and applied as emission")]
        public Gradient windowLightColor = new Gradient{ colorKeys = new GradientColorKey[2] { new GradientColorKey(new Color(1f, 1f, 0f, 1f), 0f), new GradientColorKey(new Color(1f, 1f, 1f, 1f), 1f) } };
        public Gradient windowDarkColor = new Gradient { colorKeys = new GradientColorKey[2] { new GradientColorKey(new Color(0.05f, 0.05f, 0.1f, 1f), 0f), new GradientColorKey(new Color(0.1f, 0.1f, 0.2f, 0f), 1f) } };
        [Tooltip("Window overall complexity")]
        [MinMaxSlider(0,6)]
        public Vector2 windowBorderComplexity;

        [Tooltip("Top border size range")]
        [MinMaxSlider(0.01f, 0.5f)]
        public Vector2 windowTopBorderSize;
        [Tooltip("Bottom border size range")]
        [MinMaxSlider(0.01f, 0.5f)]
        public Vector2 windowBottomBorderSize;
        [Tooltip("Side border size range")]
        [MinMaxSlider(0.01f, 0.5f)]
        public Vector2 windowSideBorderSize;
        [Tooltip("Window Arc scaling range")]
        [MinMaxSlider(0.1f, 0.9f)]
        public Vector2 windowArcScaling;

        [Range(0f, 1f)]
        public float centerRoofPropFrequency = 0.25f;
        [Range(0f, 1f)]
        public float roofPropFrequency = 0.5f;
        [Range(0f, 1f)]
        public float wallPropFrequency = 0.9f;
        [Range(0f, 1f)]
        public float storyWindowPropFrequency = 0.2f;

        [Tooltip("Should the first level above storefront have different visuals to the rest of the levels")]
        public bool differentFirstStory = true;
        [Tooltip("Should the topmost level have different visuals to the rest of the levels")]
        public bool differentTopStory = true;
    }

    /// <summary>
    /// Describes one fence style; LevelBiome holds separate arrays of these for parks and empty
    /// zones.
    /// </summary>
    [System.Serializable]
    public class FenceSettings
    {
        [Tooltip("the first part will be the lowest and rest piling up")]
        public FencePart[] parts;

        [System.Serializable]
        public class FencePart
        {
            public Material material;
            [Tooltip("Height")]
            [MinMaxSlider(0.1f, 4f)]
            public Vector2 height = new Vector2(0.1f, 5f);
            [Tooltip("Thickness")]
            [MinMaxSlider(0, 2)]
            public Vector2 width = new Vector2(0.3f, 0.5f);
        }
    }

    /// <summary>
    /// One group of LevelProp prefabs together with the street width, spacing, frequency and offset
    /// values for lining streets with them.
    /// </summary>
    [System.Serializable]
    public class StreetLiningPropSettings
    {
        public enum StreetLiningPropPlacementMode
        {
            Center = 0,
            Edge = 1
        }

        public string name;
        public float minimumStreetWidth = 0f;
        public float spacing = 2f;
        [Range(0f, 1f)]
        public float frequency = 1f;
        public float positionOffset = 0.1f;
        public LevelProp[] propObjects;
    }
}
