using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Big centre-screen messages of a PVP match ("FIGHT!", the countdown, the winner). Each message
/// replaces the last one and is shown for its duration in unscaled time, so it still shows and
/// hides while FinishGame has the game paused.
/// </summary>
public class PVPScreenAnnouncer : MonoBehaviour
{
    public static PVPScreenAnnouncer instance;

    public Text announceText;

    float timeLeft;

    void Awake()
    {
        instance = this;
        announceText.gameObject.SetActive(false);
    }

    public void Announce(string message, float duration)
    {
        announceText.text = message;
        announceText.gameObject.SetActive(true);
        timeLeft = duration;
    }

    void Update()
    {
        if (timeLeft > 0f)
        {
            timeLeft -= Time.unscaledDeltaTime;
            if (timeLeft <= 0f)
                announceText.gameObject.SetActive(false);
        }
    }
}
