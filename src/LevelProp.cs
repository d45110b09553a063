/*
 * Lets a placed scenery object take part in level generation and combat: TestSpacing checks its
 * spacer volumes against other objects and settles clashes by priority, placement flags say where
 * it may go, and pathfinding blocks it covers are recorded so they can be reopened. TakeDamage
 * lowers health and, on reaching zero, plays effects, frees those blocks, removes or disables the
 * prop and drops loot depending on the game mode. Start builds the hidden destroy effect that
 * TakeDamage later shows, so that effect only appears if Start ran first.
 */
using System.Collections.Generic;
using UnityEngine;
using gardador.Pathfinding;

public class LevelProp : MonoBehaviour, iDestroyableObject
{
    public bool ignorePathfinding;
    public GibletExplosion gibletExplosion;
    private PropSpacer[] spacers;

    public bool disableRigidbodies = false;

    public Transform dropPosition;

    [System.FlagsAttribute]
    public enum LevelPropPlacementType
    {
        /// <summary>
        /// This value sets bit 0 of every nibble (0x11111111), so the bits 2 to 2048 are mostly not
        /// set. Because of that, IsPlacementTypeOf treats the default value as matching every
        /// type.
        /// </summary>
        Any = 286331153,
        AlignToWall = 1,
        Sidewalk = 2,
        AlignToSidewalk = 4,
        Street = 8,
        AlignToStreet = 16,
        Crossroads = 32,
        SidewalkCenter = 64,
        AlignToWindow = 128,
        ParkCenter = 256,
        EmptyZoneCenter = 512,
        Park = 1024,
        EmptyZone = 2048
    }

    public enum TutorialDropType
    {
        None = -1,
        Weapon = 0,
        Cells,
        Health
    }
    public TutorialDropType tutorialDropType = TutorialDropType.None;

    [Tooltip("Makes spacing test ignore buildings and only consider other props. Use this if props near walls tend to disappear")]
    public bool ignoreWalls = true;
    [Range(0f, 1f)]
    public float spawnRate = 0.5f;
    /// <summary>
    /// Compared by TestSpacing: a strictly higher priority removes an overlapping prop, while equal
    /// or lower priority makes this prop fail.
    /// </summary>
    [Range(0f, 1f)]
    public float priority = 0.5f;
    [EnumFlag]
    public LevelPropPlacementType placementType = LevelPropPlacementType.Any;
    public int placementCriteria = -1;

    /// <summary>
    /// Outside the Any case every bit of t must be present: with placementType Sidewalk|Street
    /// (10), t = Street (8) passes but t = Street|Crossroads (40) fails because 10 &amp; 40 is 8. A
    /// t of 0 always passes.
    /// </summary>
    public bool IsPlacementTypeOf(LevelPropPlacementType t)
    {
        return placementType == LevelPropPlacementType.Any || (placementType & t) == t;
    }

    /// <summary>
    /// The integer Random.Range excludes its upper bound, so the exponent is 0 to 7 and the result
    /// is one of the single flags AlignToWall (1) through AlignToWindow (128), each equally likely.
    /// </summary>
    public static LevelPropPlacementType GetRandomType()
    {
        return (LevelPropPlacementType)(int)Mathf.Pow(2f, (float)Random.Range(0, 8));
    }

    /// <summary>
    /// Draws 0 to 127 and rounds up to a power of two, with Max lifting 0 to 1, so the result is 1
    /// to 128 but unevenly spread: 37 becomes 64, and every draw from 65 to 127 becomes 128, which
    /// is 63 of the 128 outcomes.
    /// </summary>
    public static int GetStreetPropPlacementType()
    {
        return Mathf.Max(1, Mathf.NextPowerOfTwo(Random.Range(0, 128)));
    }

    private bool Contains(Collider[] dataSet, Collider target)
    {
        for (int i = 0; i < dataSet.Length; i++)
        {
            if (dataSet[i] == target)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Starts from a 1-unit box at the pivot, so the result is never smaller than that box even
    /// without colliders, then grows to enclose the world bounds of every collider on active
    /// children.
    /// </summary>
    public Bounds GetBounds()
    {
        Bounds b = new Bounds(transform.position, Vector3.one);
        var cs = GetComponentsInChildren<Collider>();

        for(int i = 0; i < cs.Length; i++)
        {
            b.Encapsulate(cs[i].bounds);
        }

        return b;
    }

    [Tooltip("Destroyable prop HP")]
    public float health = 1f;

    [Tooltip("VFX to play on destroy. -1 means no effect")]
    public int onDestroyVfxID = -1;
    public float onDestroyVfxScale = 1f;

    [Tooltip("Should the area around prop be walkable by AI once the prop has been destroyed")]
    public bool freeAreaForPathfindingOnDestroy = true;

    [Tooltip("Should the original prop object be removed when the prop is destroyed")]
    public bool removeOnDestroy = true;

    /// <summary>
    /// Returns true when no spacer overlaps anything outside this prop's own hierarchy. An
    /// overlapping LevelProp of strictly lower priority is destroyed and checking goes on; any
    /// other overlap, including a plain collider or a prop of equal or higher priority, ends the
    /// test with false. At priority 0.7 a 0.5 neighbour is removed, while two 0.5 props block each
    /// other. Props removed before a later failure stay removed.
    /// </summary>
    public bool TestSpacing()
    {
        spacers = GetComponentsInChildren<PropSpacer>();
        bool result = true;
        Collider[] ownColliders = GetComponentsInChildren<Collider>();
        for(int i = 0; i < spacers.Length; i++)
        {
            var spacing = spacers[i].GetOverlap(ignoreWalls);
            for(int j = 0; j < spacing.Length; j++)
            {
                if(spacing[j] && !Contains(ownColliders, spacing[j]))
                {
                    LevelProp l = spacing[j].GetComponent<LevelProp>();

                    if(l)
                    {
                        if(priority > l.priority)
                        {
                            Destroy(l.gameObject);
                            continue;
                        }

                        result = false;
                        break;
                    }
                    else
                    {
                        result = false;
                        break;
                    }
                    
                }
            }

            // The break above only leaves the collider loop; this check stops the spacer loop too.
            if(!result)
            {
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// With disableRigidbodies set, all child rigidbodies are removed. The destroy effect is
    /// created now, inactive, under Game.Instance.otherObjects at the prop's pose at Start, so it
    /// stays there even if the prop later moves.
    /// </summary>
    void Start ()
    {
        gibletExplosion = GetComponent<GibletExplosion>();

        if(disableRigidbodies)
        {
            Rigidbody[] rbs = GetComponentsInChildren<Rigidbody>();

            for(int i = 0; i < rbs.Length; i++)
            {
                Destroy(rbs[i]);
            }
        }

        if(null != onDestroyEffectPrefab)
        {
            onDestroyObject = Instantiate(onDestroyEffectPrefab, transform.position, transform.rotation, Game.Instance.otherObjects);
            onDestroyObject.SetActive(false);
        }
    }

    void Update ()
    {
		
	}

    /// <summary>
    /// Created on first use and left null for props that are not destroyable or do not free their
    /// area; SetOccupiedBlock and FreeBlocks share the same guards, so only blocks that will be
    /// freed get recorded.
    /// </summary>
    List<PathfindingService.PathfindingBlock> occupiedBlocks;

    public void SetOccupiedBlock(PathfindingService.PathfindingBlock block)
    {
        if (!destroyable)
        {
            return;
        }

        if(!freeAreaForPathfindingOnDestroy)
        {
            return;
        }

        if (null == occupiedBlocks)
        {
            occupiedBlocks = new List<PathfindingService.PathfindingBlock>();
        }

        occupiedBlocks.Add(block);
    }

    /// <summary>
    /// Marks every recorded block walkable again; the list is kept, so another call sets the same
    /// blocks again.
    /// </summary>
    public void FreeBlocks()
    {
        if(!destroyable)
        {
            return;
        }

        if (!freeAreaForPathfindingOnDestroy)
        {
            return;
        }

        if (null == occupiedBlocks)
        {
            return;
        }

        for(int i = 0; i < occupiedBlocks.Count; i++)
        {
            occupiedBlocks[i].state = PathfindingService.PathfindingBlock.PathfindingBlockState.Walkable;
        }
    }

    [Tooltip("Makes this prop destroyable by weapons. There must be a collider attached directly to this object for hit detection to work")]
    public bool destroyable = false;
    [Tooltip("Object to instantiate at prop position when the prop is destroyed")]
    public GameObject onDestroyEffectPrefab;

    private GameObject onDestroyObject = null;
    [Tooltip("Particles to emit when taking damage")]
    public ParticleSystem onTakeDamageParticleSystem;

    /// <summary>
    /// Acts only when destroyable and while health is above zero, so the destruction sequence runs
    /// once: with health 1 and hits of 0.4, health goes 0.6, 0.2, then -0.2 on the third hit, which
    /// destroys. f becomes the giblet explosion's external fire probability.
    /// </summary>
    public void TakeDamage(float d, PlayerController sender, Vector3 hitPoint, float f = 0f)
    {
        if (!destroyable)
        {
            return;
        }

        if(health > 0)
        {
            health -= d;

            if(onTakeDamageParticleSystem)
            {
                onTakeDamageParticleSystem.transform.position = hitPoint;
                onTakeDamageParticleSystem.Play();
            }

            if(health <= 0)
            {
                if(sender && name.Contains("MediumVan"))
                {
                    sender.stats.carsDestroyed++;
                }

                if(onDestroyVfxID > -1)
                {
                    ProjectileHitVFXManager.instance.Get(onDestroyVfxID, onDestroyVfxScale, transform.position).gameObject.SetActive(true);
                }

                if (onDestroyObject)
                {
                    onDestroyObject.SetActive(true);
                    onDestroyObject.gameObject.SendMessage("OnParentPropDestroyed", SendMessageOptions.DontRequireReceiver);
                }

                if (gibletExplosion)
                {
                    gibletExplosion.externalFireProbability = f;
                    gibletExplosion.Explode();
                }

                // The damage particles are moved to the prop's parent so they outlive the prop,
                // and are destroyed one second after their start lifetime.
                if (onTakeDamageParticleSystem)
                {
                    onTakeDamageParticleSystem.Stop();
                    onTakeDamageParticleSystem.transform.parent = transform.parent;
                    onTakeDamageParticleSystem.transform.position = hitPoint;
                    Destroy(onTakeDamageParticleSystem.gameObject, onTakeDamageParticleSystem.startLifetime + 1);
                }

                // Destroy is deferred to the end of the frame, so the loot code below still runs
                // with this object intact.
                FreeBlocks();
                if (removeOnDestroy)
                {
                    Destroy(gameObject);
                }
                else
                {
                    enabled = false;
                }

                // Tutorial levels outside competitive mode drop by tutorialDropType, where None
                // drops nothing; dropLoot is not consulted on this path.
                if(Game.Instance.isCompetitve == false && Session.current.currentLevel.isTutorialLevel)
                {
                    GameObject l = null;

                    switch(tutorialDropType)
                    {
                        case TutorialDropType.Cells:
                            l = Game.Instance.DropFuel();
                            break;
                        case TutorialDropType.Health:
                            l = Game.Instance.DropHealth();
                            break;
                        case TutorialDropType.Weapon:
                            l = Game.Instance.DropUnlockedPart();
                            break;
                    }

                    if(null != l)
                    {
                        // drop loot!
                        if (dropPosition)
                        {
                            l.transform.position = dropPosition.position;
                        }
                        else
                        {
                            l.transform.position = this.transform.position;
                        }
                    }
                }
                else if (dropLoot && false == Game.Instance.isCompetitve)
                {
                    // Tries an item first and falls back to an unlocked part when DropItem returns
                    // null.
                    GameObject l = Game.Instance.DropItem();
                    
                    if(null == l)
                    {
                        l = Game.Instance.DropUnlockedPart();
                    }

                    if (null != l)
                    {
                        // drop loot!
                        
                        if(dropPosition)
                        {
                            l.transform.position = dropPosition.position;
                        }
                        else
                        {
                            l.transform.position = this.transform.position;
                        }
                        
                    }
                }
            }
        }
    }

    [Tooltip("Does this drop loot when destroyed")]
    public bool dropLoot = true;
}
