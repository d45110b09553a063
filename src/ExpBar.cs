/*
 * Mirrors experience on the HUD: expState sets the image fill and level becomes the label text.
 */
using UnityEngine.UI;

public class ExpBar : UnityEngine.MonoBehaviour
{
    public Image expImage;
    public Text levelText;

    public void SetExp(float expState, int level)
    {
        expImage.fillAmount = expState;
        levelText.text = level.ToString();
    }
}
