/*
 * Plays a timed, typewriter-style terminal printout on a UI Text when a level ends, then closes
 * the level and moves on to a menu. Awake registers the component as a static instance and hides
 * it. A caller passes the winning PlayerController to BeginOutput, which shows the object and
 * starts the PrintOutputs coroutine. The coroutine picks one of four scripts by the current locale
 * ID and appends lines and dots between scaled-time waits. Afterwards it marks the level
 * completed, switches music to the menu playlist and, from the menu fade's callback, awards
 * experience, saves progress and loads either the final result screen or the level menu.
 */
using System.Collections;
using System.Collections.Generic;
using MapGenerator.Locales;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class EndGameScreen : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the screen can be reached through this static field while its GameObject is
    /// inactive.
    /// </summary>
    public static EndGameScreen instance;
    /// <summary>
    /// Target label for the printout; every script clears it first and afterwards only appends to
    /// it.
    /// </summary>
    public Text text;

    /// <summary>
    /// Empties the text and deactivates the object at load, keeping the screen hidden until
    /// BeginOutput is called.
    /// </summary>
    private void Awake()
    {
        instance = this;
        text.text = "";
        gameObject.SetActive(false);
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// Entry point at level end; newOverlord supplies the name shown in the download source and
    /// script lines, so it must not be null for locale IDs 0 to 3.
    /// </summary>
    public void BeginOutput(PlayerController newOverlord)
    {
        // Activation has to come first, because Unity will not start a coroutine on an inactive
        // GameObject and Awake left this one inactive.
        gameObject.SetActive(true);
        StartCoroutine(PrintOutputs(newOverlord));
    }

    /// <summary>
    /// Each script runs for about 20 seconds of scaled time; case 0 totals 20.5 s, e.g. 2 s of
    /// opening waits, two 0.5 s pauses each followed by ten dots at 0.125 s (1.25 s per run), then
    /// 3.5 s of compile dots, and so on. WaitForSeconds follows Time.timeScale, so a timeScale of 0
    /// stalls the printout. The level-complete steps after the switch run only once the chosen
    /// script has finished.
    /// </summary>
    private IEnumerator PrintOutputs(PlayerController newOverlord)
    {
        // The locale ID picks the script; an ID outside 0 to 3 matches no case, so nothing is
        // printed and the coroutine runs the level-complete steps at once, in the same frame as
        // BeginOutput.
        switch (LocaleManager.Instance.CurrentLocation().ID)
        {
            case 0: //HelOS
            {
                // Cleared before the first wait so leftover text from an earlier run does not stay
                // on screen during the one-second pause.
                text.text = "";
                yield return new WaitForSeconds(1);
                text.text += "HelOS patcher v. 1.2";
                text.text += "\nInitializing takeover of all city system...";
                yield return new WaitForSeconds(1);
                // Random.Range with int arguments excludes its upper bound, so the printed number
                // lies between 16128 and 65535 and changes on every run.
                text.text += "\nDownloading main override package from source: bot." + newOverlord.info.name + ".cracked.nokey:" +
                             Random.Range(16128, 65536) + "/etc/cracked_overlord_1.0.1.takeoverpackage";
                yield return new WaitForSeconds(0.5f);
                // Ten dots at 0.125 s each make a 1.25 s progress run; the dot count and the delay
                // together set both the look and the script's length.
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.125f);
                }

                text.text += "Done!";
                text.text += "\nRunning initial checks";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.125f);
                }

                text.text += "Done!";
                text.text += "\nCompiling";
                yield return new WaitForSeconds(0.5f);
                // Seven dots at 0.5 s each make the slowest run of the script, 3.5 s.
                for (int i = 0; i < 7; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.5f);
                }

                // The error and data lines are fixed strings printed as given; only the overlord
                // name and the random number differ between runs.
                text.text += "\nError! Unknown database reference detected: 0x525553544f";
                // Each pass adds a new line holding one asterisk, 0.25 s apart.
                for (int i = 0; i < 2; i++)
                {
                    text.text += "\n*";
                    yield return new WaitForSeconds(0.25f);
                }

                text.text += "\nExternal override attempt detected! Data:";
                text.text +=
                    "\n0100100001000001010101010100101101001001001000000100111101001110 00100000010010110100000101001100010000010010000100001010";
                yield return new WaitForSeconds(1);
                text.text += "\nRebooting systems";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.15f);
                }

                // Appended without a newline, so it ends up on the same line as the reboot dots.
                text.text += "Run support.execute";
                yield return new WaitForSeconds(1);
                text.text += "\nExecuting IT-support";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.15f);
                }

                text.text += "Done!";
                text.text +=
                    "\nHelOS city takeover complete.";
                yield return new WaitForSeconds(1);
                // Case 0 ends with seven more dots at 0.5 s each and, unlike cases 1 to 3, prints
                // no script line with the overlord's name.
                for (int i = 0; i < 7; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.5f);
                }

                break;
            }
            // Case 1 repeats case 0's sequence and timings with a different header and closing
            // line, then waits one second and prints the overlord's script line instead of the
            // closing dots.
            case 1:
            {
                text.text = "";
                yield return new WaitForSeconds(1);
                text.text += "CyCorgi patcher v. 1.337";
                text.text += "\nInitializing takeover of all city system...";
                yield return new WaitForSeconds(1);
                text.text += "\nDownloading main override package from source: bot." + newOverlord.info.name + ".cracked.nokey:" +
                             Random.Range(16128, 65536) + "/etc/cracked_overlord_1.0.1.takeoverpackage";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.125f);
                }

                text.text += "Done!";
                text.text += "\nRunning initial checks";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.125f);
                }

                text.text += "Done!";
                text.text += "\nCompiling";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 7; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.5f);
                }

                text.text += "\nError! Unknown database reference detected: 0x525553544f";
                for (int i = 0; i < 2; i++)
                {
                    text.text += "\n*";
                    yield return new WaitForSeconds(0.25f);
                }

                text.text += "\nExternal override attempt detected! Data:";
                text.text +=
                    "\n0100100001000001010101010100101101001001001000000100111101001110 00100000010010110100000101001100010000010010000100001010";
                yield return new WaitForSeconds(1);
                text.text += "\nRebooting systems";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.15f);
                }

                text.text += "Run support.execute";
                yield return new WaitForSeconds(1);
                text.text += "\nExecuting IT-support";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.15f);
                }

                text.text += "Done!";
                text.text +=
                    "\nHelOS London-city takeover complete.";
                yield return new WaitForSeconds(1);
                text.text += "\nExecuting script: /" + newOverlord.info.name + "/data/credits.xd";
                break;
            }
            // Differs from case 1 only in its header, its initializing line and its closing line.
            case 2: //Gambling City
            {
                text.text = "";
                yield return new WaitForSeconds(1);
                text.text += "GambIT patcher v. 1.337";
                text.text += "\nInitializing takeover of all city & dam system...";
                yield return new WaitForSeconds(1);
                text.text += "\nDownloading main override package from source: bot." + newOverlord.info.name + ".cracked.nokey:" +
                             Random.Range(16128, 65536) + "/etc/cracked_overlord_1.0.1.takeoverpackage";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.125f);
                }

                text.text += "Done!";
                text.text += "\nRunning initial checks";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.125f);
                }

                text.text += "Done!";
                text.text += "\nCompiling";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 7; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.5f);
                }

                text.text += "\nError! Unknown database reference detected: 0x525553544f";
                for (int i = 0; i < 2; i++)
                {
                    text.text += "\n*";
                    yield return new WaitForSeconds(0.25f);
                }

                text.text += "\nExternal override attempt detected! Data:";
                text.text +=
                    "\n0100100001000001010101010100101101001001001000000100111101001110 00100000010010110100000101001100010000010010000100001010";
                yield return new WaitForSeconds(1);
                text.text += "\nRebooting systems";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.15f);
                }

                text.text += "Run support.execute";
                yield return new WaitForSeconds(1);
                text.text += "\nExecuting IT-support";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.15f);
                }

                text.text += "Done!";
                text.text +=
                    "\nHelOS Vegas-city & Hoover Dam takeover complete.";
                yield return new WaitForSeconds(1);
                text.text += "\nExecuting script: /" + newOverlord.info.name + "/data/credits.xd";
                break;
            }
            // Same sequence again with laboratory wording, plus a one-second pause and an extra
            // sign-off line before the script line.
            case 3: //IllumITnati labs
            {
                text.text = "";
                yield return new WaitForSeconds(1);
                text.text += "IllumITnati patcher v. 1.337";
                text.text += "\nInitializing takeover of all laboratory systems...";
                yield return new WaitForSeconds(1);
                text.text += "\nDownloading main override package from source: bot." + newOverlord.info.name + ".cracked.nokey:" +
                             Random.Range(16128, 65536) + "/etc/cracked_overlord_1.0.1.takeoverpackage";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.125f);
                }

                text.text += "Done!";
                text.text += "\nRunning initial checks";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.125f);
                }

                text.text += "Done!";
                text.text += "\nCompiling";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 7; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.5f);
                }

                text.text += "\nError! Unknown database reference detected: 0x525553544f";
                for (int i = 0; i < 2; i++)
                {
                    text.text += "\n*";
                    yield return new WaitForSeconds(0.25f);
                }

                text.text += "\nExternal override attempt detected! Data:";
                text.text +=
                    "\n0100100001000001010101010100101101001001001000000100111101001110 00100000010010110100000101001100010000010010000100001010";
                yield return new WaitForSeconds(1);
                text.text += "\nRebooting systems";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.15f);
                }

                text.text += "Run support.execute";
                yield return new WaitForSeconds(1);
                text.text += "\nExecuting IT-support";
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < 10; i++)
                {
                    text.text += ".";
                    yield return new WaitForSeconds(0.15f);
                }

                text.text += "Done!";
                text.text +=
                    "\nHelOS World Satellite Defence System takeover complete.";
                yield return new WaitForSeconds(1);
                text.text += "\nHave a nice day.";
                yield return new WaitForSeconds(1);
                text.text += "\nExecuting script: /" + newOverlord.info.name + "/data/credits.xd";
                break;
            }
        }

        // The game state changes as soon as the printout ends, while saving and scene loading wait
        // for the fade callback below.
        Singleton<Game>.Instance.gameState = Game.GameState.LevelCompleted;
        // The music fade takes the menu fade's duration, so audio and screen fade over the same
        // time.
        Singleton<MusicPlayer>.Instance.FadeOut(GameUI.Instance.menuUIFade.time);
        Singleton<MusicPlayer>.Instance.ChangePlaylist("MENU");

        // Being on the last locale index chooses the finish path; with 4 locales, locationID 3
        // goes to FinalResultScreen while 0 to 2 go to LevelMenu.
        if (Session.current.save.locationID == Singleton<Core>.Instance.locationDatabase.locales.Count - 1)
        {
            // The work in this delegate is handed to the fade and runs when FadeIn invokes it, not
            // at this point.
            GameUI.Instance.menuUIFade.FadeIn(delegate
            {
                // Each player's reserved experience is added before OnPostGame and before the
                // session is saved in this callback.
                Game.RunForEachPlayer(delegate(PlayerController player) { player.info.AddExp(player.reservedXP); });
                Singleton<Game>.Instance.OnPostGame();
                // Completion is flagged before totalProgress is read and the session is saved, so
                // both run with this location already marked.
                Session.current.save.locationData.completed = true;

                SavesManager.UpdateProgress(Session.current.save.totalProgress);

                Session.current.Save();
                
                // Loads the menu scene and opens the final result view instead of the level menu.
                Menu.Load("menu", "FinalResultScreen");
            });
        }
        else
        {
            GameUI.Instance.menuUIFade.FadeIn(delegate
            {
                Game.RunForEachPlayer(delegate(PlayerController player) { player.info.AddExp(player.reservedXP); });
                Singleton<Game>.Instance.OnPostGame();
                // Only this path sets Core.skipInputFrame; GameUI.OnUpdate returns early while
                // that flag is set.
                Core.skipInputFrame = true;
                Session.current.save.locationData.completed = true;

                SavesManager.UpdateProgress(Session.current.save.totalProgress);
                
                // Read after this location is flagged completed; -1 means no location is left, and
                // the last locale index is used instead, e.g. 5 locales and -1 give locationID 4.
                var nextLocation = Session.current.save.nextUncompletedLocation;
                if (nextLocation > -1)
                    Session.current.save.locationID = nextLocation;
                else
                    Session.current.save.locationID = Singleton<Core>.Instance.locationDatabase.locales.Count - 1;

                // Saved after locationID is updated, so the stored save holds the chosen location
                // before the level menu loads.
                Session.current.Save();
                Menu.Load("menu", "LevelMenu");
            });
        }
    }
}
