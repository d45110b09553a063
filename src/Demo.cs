/*
 * Ends a demo build once any player reaches levelCap. It waits until a LevelMenu exists, checks
 * player levels once, and if the cap is hit deletes the current save and shows the demo end
 * screen.
 */
using UnityEngine;
using MapGenerator;
using MapGenerator.Locales;

[ExecuteInEditMode]
public class Demo : Singleton<Demo>
{
    public int levelCap = 2;

    bool lateStarted = false;

    void Awake()
    {
        instance = this;
    }

    void LateStart()
    {
        if(null == PlayersManager.Instance)
        {
            return;
        }
        for (int i = 0; i < PlayersManager.Instance.playerSlots.Count; i++)
        {
            if (PlayersManager.Instance.playerSlots[i] != null)
            {
                int level = PlayersManager.Instance.playerSlots[i].info.level;
                Debug.Log("player " + i + " level = " + level);
                // With levelCap 2, a player at level 2 already triggers the end; the first such
                // slot stops the scan.
                if(level >= levelCap)
                {
                    Debug.Log("Level cap hit");
                    OnLevelcapHit();
                    return;
                }
            }
        }
    }

    private void LateUpdate()
    {
        // Runs LateStart once; the flag is set even if PlayersManager was missing, so there is no
        // retry.
        if(!lateStarted && FindObjectOfType<LevelMenu>())
        {
            LateStart();
            lateStarted = true;
        }
    }

    void OnLevelcapHit()
    {
        try
        {
            // Any failure to delete the save is swallowed so the end screen still shows.
            SavesManager.DeleteSave(Session.current.save.file, null);
        }
        catch { }

        FindObjectOfType<LevelMenu>().parent.Show("DemoEndScreen", false);
    }
}
