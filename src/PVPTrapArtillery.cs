/*
 * Artillery trap: it sets up one reusable strike and target point, then each activation shells a
 * random spot near a random player and blocks further activations for 25 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PVPTrapArtillery : PVPTrap
{
    public ArtilleryStrike artilleryStrike;

    ArtilleryStrike strike;
    Transform targetPoint;

    /// <summary>
    /// Must run before Activate, which uses the strike and target created here.
    /// </summary>
    public override void Initialize()
    {
        targetPoint = new GameObject("ArtilleryTrapTarget").transform;
        targetPoint.position = Vector3.zero;
        strike = Instantiate(artilleryStrike);
        base.Initialize();
    }

    public override void Activate()
    {
        allowActivation = false;
        strike.customTarget = targetPoint;
        // Needs at least one player; the target lands up to 5 units off that player on each
        // horizontal axis.
        targetPoint.transform.position = Singleton<Game>.Instance.players[UnityEngine.Random.Range(0, Singleton<Game>.Instance.players.Count)].transform.position + new Vector3(UnityEngine.Random.Range(-5.0f, 5.0f), 0, UnityEngine.Random.Range(-5.0f, 5.0f));
        // The int overloads exclude the upper bound, so these give 4 to 7 and 8 to 15.
        strike.Strike(targetPoint.position, Random.Range(4, 8), Random.Range(20.0f, 55.0f), Random.Range(8,16), Random.Range(0.5f, 1.5f));
        strike.transform.localRotation = Quaternion.identity;
        StartCoroutine(Finalize(strike, 25.0f));
        base.Activate();
    }

    IEnumerator Finalize(ArtilleryStrike strike, float time = 25.0f) {
        yield return new WaitForSeconds(25.0f);
        allowActivation = true;
    }
}
