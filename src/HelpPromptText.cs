/*
 * Blinks a label between two colors: Update flips the target color on a timer and eases the text
 * color toward it every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpPromptText : MonoBehaviour
{
    public Text text;
    public float blinkRate = 0.75f;

    bool state;

    public Color targetColor;
    public Color colorA;
    public Color colorB;

    float lastTime;

    // Start is called before the first frame update
    void Start()
    {
        targetColor = colorA;
        text.color = colorA;
        text = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        if(Time.time > lastTime)
        {
            // Phases differ in length: the colorB phase lasts twice blinkRate and the colorA phase
            // once, so 1.5 s and 0.75 s with the default.
            lastTime = Time.time + (blinkRate * (state ? 1 : 2));
            targetColor = state ? colorA : colorB;
            state = !state;
        }
        // Each frame closes Time.deltaTime × 3 of the remaining gap, e.g. 5% at 60 fps, so the
        // color eases in rather than switching.
        text.color = Color.Lerp(text.color, targetColor, Time.deltaTime * 3);
    }
}
