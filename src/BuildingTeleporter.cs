/*
 * Any collider with a PlayerController entering this trigger gets that player logged and
 * teleported to the group.
 */
using UnityEngine;

public class BuildingTeleporter : MonoBehaviour
{

    void OnTriggerEnter(Collider c)
    {
        var player = c.GetComponent<PlayerController>();
        if (player)
        {
            Debug.Log("Teleporting " + player.name + " to group");
            player.TeleportToGroupNow();
        }
    }

}
