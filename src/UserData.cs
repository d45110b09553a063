/*
 * Keeps a user's unlock list and per-difficulty progress, and moves them to and from user storage
 * as a BDM record. Load reads the stored record asynchronously and reports through its callback.
 * Save writes the current state back, and UpdateProgress saves whenever a difficulty's best score
 * improves.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserData
{
    private const string USERDATAFOLDER = "";
    private const string USERDATANAME = "profile.bdm";
    private const byte VERSION = 2;
    private const int numOfDifficulties = 4;

    public PlayerProfile profile;
    public List<string> unlocks;
    public float[] progress;

    public int creationVersion = VERSION;

    public float totalProgress
    {
        get
        {
            if (progress == null)
                return 0;

            float total = 0;
            for (int i = 0; i < progress.Length; i++)
            {
                total += progress[i];
            }
            // Mean across difficulties; for example, 1, 0.5, 0 and 0.5 average to 0.5.
            return total / progress.Length;
        }
    }

    public void UpdateProgress(int difficulty, float progress_)
    {
        if (progress == null)
            progress = new float[numOfDifficulties];

        // Shorter arrays are padded with zeros to four entries; difficulty must still be a valid
        // index.
        if (progress.Length < numOfDifficulties)
            System.Array.Resize(ref progress, numOfDifficulties);

        // Only a higher value is stored and saved, so progress never decreases.
        if (progress[difficulty] < progress_)
        {
            progress[difficulty] = progress_;
            this.Save();
        }
    }

    public void Load(System.Action<bool> callback)
    {
        if (SavesManager.userStorage == null)
        {
            callback(false);
            return;
        }

        profile = SavesManager.userStorage.profile;

        SavesManager.userStorage.GetData(USERDATAFOLDER, USERDATANAME, delegate (KeyValuePair<string, byte[]>[] data, AsyncResult op)
        {
            BDM bdm = null;
            if (op.success)
            {
                bdm = new BDM(data[0].Value);

                // Records without a version count as version 1, and a missing creation version
                // falls back to the stored version.
                var version = bdm.GetByteValue("version", 1);
                creationVersion = bdm.GetByteValue("cv", version);

                // On success, absent keys leave the current fields untouched and possibly null;
                // Save fills any nulls before writing.
                if (bdm.Contains("unlocks"))
                    unlocks = new List<string>(bdm["unlocks"].stringArray);

                if (bdm.Contains("progress"))
                    progress = bdm["progress"].floatArray;
            }
            else
            {
                unlocks = new List<string>();
                progress = new float[numOfDifficulties];
            }

            callback(true);
        });
    }

    public void Save()
    {
        if (SavesManager.userStorage == null)
            return;

        // Writing is skipped when storage now holds a different profile from the one captured in
        // Load.
        if (SavesManager.userStorage.profile != profile)
            return;

        if (unlocks == null)
            unlocks = new List<string>();

        if (progress == null)
            progress = new float[numOfDifficulties];

        var bdm = BDM.Object();

        // Meta
        bdm.Set("version", VERSION);
        bdm.Set("cv", (byte)creationVersion);

        // Stuff
        bdm.Set("unlocks", BDM.Array(unlocks.ToArray()));
        bdm.Set("progress", BDM.Array(progress));

        SavesManager.userStorage.SubmitData(USERDATAFOLDER, USERDATANAME, bdm.GetBytes(), delegate (AsyncResult op)
        {
            if (!op.success)
                Debug.LogError("UserData.Save(): Error");
        });
    }
}
