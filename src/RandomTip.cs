/*
 * Shows one randomly chosen tip from tipsDB when the object starts. The list must not be empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class RandomTip : MonoBehaviour
{
    public Text randomTipText;
    public TipsDatabase tipsDB;
    private int tipIndex;

    void Start ()
    {
        tipIndex = Random.Range(0, tipsDB.tips.Count);
        randomTipText.text = tipsDB.tips[tipIndex];

    }

    void Update ()
    {

    }
}
