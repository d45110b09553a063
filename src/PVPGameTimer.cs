/*
 * Shows the match countdown only while the game state is Running, and hides it otherwise by
 * scaling it to zero. SetTime takes elapsed seconds and fills the bar and text from the modifier
 * time limit. It does nothing when no limit is set.
 */
using UnityEngine;
using UnityEngine.UI;


public class PVPGameTimer : MonoBehaviour {

    public Image progressBar;
    public Text timerText;
    System.TimeSpan time;

    void Start() {

    }

    void Update() {
        if(Singleton<Game>.Instance.gameState == Game.GameState.Running) {
            transform.localScale = Vector3.one;
        }
        else {
            transform.localScale = Vector3.zero;
        }
    }

    public void SetTime(float elapsed) {
        if (Selnoto.PVP.PVPDatabase.gameModifiers.timeLimit <= 0)
            return;

        // The fill shrinks from 1 to 0 as the match runs: with a limit of 300 and 75 elapsed, it
        // is 1 - 0.25 = 0.75.
        progressBar.fillAmount = 1f - Mathf.Clamp01(elapsed / Selnoto.PVP.PVPDatabase.gameModifiers.timeLimit);

        float timeRemaining = Selnoto.PVP.PVPDatabase.gameModifiers.timeLimit - elapsed;

        time = System.TimeSpan.FromSeconds(timeRemaining);
        // Only minutes and seconds are shown, so 90 seconds remaining reads 01:30.
        timerText.text = string.Format("{0}:{1}", time.Minutes.ToString("00"), time.Seconds.ToString("00"));
    }

}
