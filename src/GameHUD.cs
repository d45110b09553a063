/*
 * Sets up one player HUD per player slot and hands out pooled button prompts. In non-competitive
 * games OnInitialize clones the scene's PlayerHUD view into four HUDs, binds each one to the
 * matching PlayersManager slot and hides those whose slot is inactive. GetButtonPrompt and
 * ReleaseButtonPrompt take prompts from Pool and give them back.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameHUD : MenuView
{
    static GameHUD instance;

    public static GameHUD Instance => instance;

    public List<PlayerHUD> huds;

    public GameObject buttonPromptPrefab;

    protected override void OnInitialize()
    {
        instance = this;
        if(!Singleton<Game>.Instance.isCompetitve)
        {
            var mainHUD = GetViewByName("PlayerHUD").GetComponent<PlayerHUD>();
            huds.Add(mainHUD);
            // Starts at 1 because the scene's own HUD is index 0; three clones make four, so
            // playerSlots needs at least four entries.
            for(int i = 1; i < 4; ++i)
            {
                var newHUD = UnityEngine.Object.Instantiate(mainHUD);
                // Passing false keeps the clone's local layout under the shared parent instead of
                // preserving its world position.
                newHUD.transform.SetParent(mainHUD.transform.parent, false);
                children.Add(newHUD);
                huds.Add(newHUD);
            }

            for(int i = 0; i < huds.Count; ++i)
            {
                huds[i].slot = Singleton<PlayersManager>.Instance.playerSlots[i];
                huds[i].SetToIndex(i);
                huds[i].gameObject.SetActive(huds[i].slot.isActive);
            }
        }    
    }

    public GameObject GetButtonPrompt(PlayerSlot slot, string text = "HOLD", string itemText = "")
    {
        GameObject prompt = Pool.Instantiate(buttonPromptPrefab);
        prompt.transform.SetParent(transform, false);
       
        prompt.GetComponent<ButtonPrompt>().SetText(text, itemText);        
        // The glyph is set only when a slot is given; with a null slot the prompt shows its text
        // alone.
        if(slot != null) GlyphDatabase.Instance.SetImage(prompt.GetComponent<ButtonPrompt>().image, slot.input, RewiredActions.Interact);
        return prompt;
    }

    public void ReleaseButtonPrompt(GameObject obj)
    {
        Pool.Destroy(obj);
    }
}
