/*
 * On the game-over screen, reads the Continue and Back buttons of active players each frame and
 * grows a hold-to-confirm fill for rematch or exit. Holding for one second starts that action
 * once, then input is ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Selnoto.PVP
{
	public class PVPResultScreen : MonoBehaviour
	{
		public Image rematchFill;
		public Image exitFill;

		protected bool interactable = true;
		float rematch = 0;
		float exit = 0;

		protected virtual void Update()
		{
			if (!interactable)
				return;

			if (Game.Instance.gameState == Game.GameState.GameOver)
			{
				bool rematch = false;
				bool exit = false;
				// The first active player pressing a button decides the frame. Continue is checked
				// first, so a player holding both buttons counts as rematch.
				foreach (PlayerSlot player in PlayersManager.Instance.playerSlots)
				{
					if (player.isActive)
					{
						if (player.input.GetButton("Continue"))
						{
							rematch = true;
							break;
						}
						else if (player.input.GetButton("Back"))
						{
							exit = true;
							break;
						}
					}
				}

				if (rematch)
				{
					// Unscaled time keeps the hold advancing even when timeScale is zero. Any
					// release resets the count, so fill 1 needs one unbroken second.
					this.rematch += Time.unscaledDeltaTime;
					this.exit = 0;
				}
				else
				{
					this.rematch = 0;
				}

				if (exit)
				{
					this.exit += Time.unscaledDeltaTime;
					this.rematch = 0;
				}
				else
				{
					this.exit = 0;
				}

				rematchFill.fillAmount = this.rematch;
				exitFill.fillAmount = this.exit;

				if (this.exit >= 1)
				{
					rematchFill.fillAmount = 0;
					exitFill.fillAmount = 0;
					// Clearing this makes Update return early, so the exit cannot fire again on
					// later frames.
					interactable = false;
					Game.Instance.ExitToMenu("CompetitiveSetup");
				}

				if (this.rematch >= 1)
				{
					rematchFill.fillAmount = 0;
					exitFill.fillAmount = 0;
					interactable = false;


					// The scene load waits for the fade to finish through its callback.
					GameUI.Instance.menuUIFade.FadeIn(() => {
						LoadingScreen.sceneToLoad = "localmultiplayer";
						SceneManager.LoadScene("loading");
					});

				}
			}
		}

		/// <summary>
		/// Empty hook that subclasses may override.
		/// </summary>
		public virtual void SetStats(PVPRuleset ruleset) {
		}
	}
}
