/*
 * Animates a filled health bar toward health, with a trailing burn bar that drops after a delay.
 * In edit mode both images snap to health; in play mode the main fill moves at healthSpeed per
 * second, and the burn fill follows it up at once but lags on the way down.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class HealthBar : MonoBehaviour
{
    [Range(0f, 1f)]
    public float health = 1f;
    public float healthSpeed = 2f;
    public float burnSpeed = 1f;
    public float burnDelay = 0.5f;

    public Image healthImage;
    public Image burnEffectImage;

    float timer;

	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
        if(!Application.isPlaying)
        {
            healthImage.fillAmount = health;
            if(burnEffectImage != null)
            {
                burnEffectImage.fillAmount = health;
            }
        }
        healthImage.fillAmount = Mathf.MoveTowards(healthImage.fillAmount, health, healthSpeed * Time.deltaTime);
        if(burnEffectImage != null)
        {
            // When health rises, the burn image jumps up to the main fill and its delay starts
            // over.
            if(burnEffectImage.fillAmount < healthImage.fillAmount)
            {
                burnEffectImage.fillAmount = healthImage.fillAmount;
                timer = 0f;
            }
            // timer 0 means idle; counting starts once burn is above health, then burnDelay passes
            // before draining, e.g. a drop from 1 to 0.6 with the defaults: main fill 0.2 s, burn
            // waits 0.5 s, then drains in 0.4 s.
            if(timer <= 0f)
            {
                if(burnEffectImage.fillAmount > health)
                {
                    timer += Time.deltaTime;
                }
            }
            else if(timer >= burnDelay)
            {
                burnEffectImage.fillAmount = Mathf.MoveTowards(burnEffectImage.fillAmount, health, burnSpeed * Time.deltaTime);
                if(burnEffectImage.fillAmount <= health)
                {
                    timer = 0f;
                }
            }
            else
            {
                timer += Time.deltaTime;
            }

            // Images at zero fill are disabled so they draw nothing.
            burnEffectImage.enabled = burnEffectImage.fillAmount > 0f;
        }
        healthImage.enabled = healthImage.fillAmount > 0f;
    }
}
