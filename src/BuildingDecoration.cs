/*
 * Resolves overlaps between decoration props once the game is running. On the first running frame,
 * each prop tests its own box collider for overlapping props, and of any two that overlap, the one
 * with the lower priority is destroyed. Each prop runs the check once, and a prop already marked
 * removed by another is skipped both as a target and as a tester.
 */
using UnityEngine;

public class BuildingDecoration : MonoBehaviour
{
    [Tooltip("In case of props overlapping, the one with smaller priority gets destroyed")]
    public int priority;

    private void Start()
    {
    }

    private bool testedSurroundings;

    private bool removed;

    void Update()
    {
        if (Singleton<Game>.Instance.gameState == Game.GameState.Running)
        {
            if (!testedSurroundings)
            {
                BoxCollider col = GetComponent<BoxCollider>();
                if (col)
                {
                    // The box centre and half extents are converted to world space with
                    // lossyScale, so a scaled prop tests its real footprint. The result also holds
                    // this prop's own collider, which is why the self check follows.
                    Collider[] mask = Physics.OverlapBox(transform.TransformPoint(col.center), Vector3.Scale(col.size * 0.5f, transform.lossyScale), transform.rotation);
                    for (int i = 0; i < mask.Length; i++)
                    {
                        if (mask[i].gameObject != gameObject)
                        {
                            BuildingDecoration deco = mask[i].gameObject.GetComponent<BuildingDecoration>();
                            if (deco && !deco.removed)
                            {
                                // Ties go against this prop. With equal priorities, such as 2 and
                                // 2, this one is destroyed and the other survives.
                                if (deco.priority < priority)
                                {
                                    // Destroy only takes effect at the end of the frame, so these
                                    // flags keep the doomed prop from running its own test or
                                    // being counted again by another prop this frame.
                                    deco.testedSurroundings = true;
                                    deco.removed = true;
                                    Destroy(deco.gameObject);
                                }
                                else
                                {
                                    // Returning at once keeps a prop that has lost from destroying
                                    // any further neighbours.
                                    removed = true;
                                    Destroy(gameObject);
                                    return;
                                }
                            }
                        }
                    }

                }
                // This is set even when there is no BoxCollider, so props without one are never
                // tested again.
                testedSurroundings = true;
            }
        }
    }
}
