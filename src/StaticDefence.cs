using UnityEngine;

/// <summary>
/// Base of the stationary enemy defences (sewer turrets, wall turrets). A defence starts Dormant
/// and does nothing until the city generator or the defence itself switches it to Searching;
/// aggroValue then builds toward attackThreshold while players are in range. MasterAI finds
/// every defence at level start and destroys them all at game end through ReceiveDamage.
/// </summary>
public abstract class StaticDefence : MonoBehaviour
{
    public enum StaticDefenceStatus
    {
        Dormant = 0,
        Searching,
        Aggressive,
        Destroyed
    }

    public StaticDefenceStatus status;

    public float health = 10f;

    [Tooltip("Seconds a player must stay in range before the defence attacks")]
    public float attackThreshold = 1f;
    [Tooltip("Seconds an attacking defence keeps attacking before it may cool down")]
    public float minimumAggroTime = 5f;
    protected float aggroValue;

    [Tooltip("Level difficulty scale: damage dealt is multiplied by it and damage taken divided by it")]
    public float difficultyMultiplier = 1f;

    /// <summary>
    /// Keeps props from being placed on the defence while the level is built. The subclass
    /// removes it once the game runs.
    /// </summary>
    protected SphereCollider spacer;

    protected virtual void Awake()
    {
        spacer = new GameObject("Spacer").AddComponent<SphereCollider>();
        spacer.gameObject.layer = LayerMask.NameToLayer("PropSpacer");
        spacer.radius = 2f;
        spacer.transform.SetParent(transform, false);
    }

    public abstract void ReceiveDamage(float damage);

    /// <summary>
    /// Called by MasterAI every frame while the threat is at its maximum. An awake defence is put
    /// on full alert: it attacks as soon as a player is in range and does not cool down.
    /// </summary>
    public virtual void OnThreatMaxed()
    {
        if (status == StaticDefenceStatus.Searching || status == StaticDefenceStatus.Aggressive)
        {
            aggroValue = attackThreshold;
        }
    }
}
