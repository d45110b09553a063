using UnityEngine;

/// <summary>
/// The building of a level's depot objective. When the game starts it puts out the objective's
/// item as a pickup marked as dropped by a depot; players steal it by picking it up, and keeping
/// it to the end of the level unlocks it.
/// </summary>
public class SupplyDepot : MonoBehaviour
{
    /// <summary>
    /// Index into the current level's depot objectives.
    /// </summary>
    public int objectiveID;

    private bool isInitialized;

    void Update()
    {
        // Waits until the game runs, as the fuel station does, so the item is not put out while
        // the level is only generated or previewed.
        if (isInitialized || Singleton<Game>.Instance.gameState != Game.GameState.Running)
            return;

        isInitialized = true;

        LevelObjective objective = Session.current.currentLevel.levelData.GetObjectives(LevelObjectiveType.Depot)[objectiveID];
        GameObject item = Singleton<Game>.Instance.DropPart(PartDatabase.GetItem(objective.item));
        if (item)
        {
            item.GetComponent<Part>().isDroppedByDepot = true;
            item.transform.position = transform.position + Vector3.up;
        }
    }
}
