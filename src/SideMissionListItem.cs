using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A side-mission row of the level menu: the mission text and its fuel cell amount.
/// </summary>
public class SideMissionListItem : MonoBehaviour
{
    public Text textElement;

    public Text cellTextElement;
}
