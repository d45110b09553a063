/*
 * Checks Steam achievement thresholds against stored stats and holds the serializable data that
 * describes achievements, their triggers and XBL events. CheckAchievement reads one Steam stat for
 * the given achievement id and calls AchievementManager.StoreStats once that stat reaches the
 * achievement's threshold. UserStats keeps one cached instance per user id in a static dictionary
 * and queues callbacks until that instance reports its stats loaded. AchievementData looks up
 * events, stats and achievements by id. AchievementInfo and AchievementTrigger carry the
 * per-achievement rules and deep-copy themselves through Clone.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace PlatformSupport
{
    class SteamAchievementHelper
    {       
        /// <summary>
        /// Each case reads a single integer Steam stat by name and compares it against a fixed
        /// minimum with &gt;=. An id that matches no case does nothing.
        /// </summary>
        public static void CheckAchievement(int userId, string achievementId) 
        {
            // Locals declared in different case sections share the switch block's scope, which is
            // why each case needs its own distinct variable name.
            switch(achievementId)
            {
                // The five EnemyKills tiers require 128, 256, 1024, 16384 and 65536 kills. A
                // player with 300 kills passes this case and Day_at_the_docks but fails Fluxisle.
                case "Walk_in_a_park":
                    int enemyKills;
                    Steamworks.SteamUserStats.GetStat("EnemyKills", out enemyKills);
                    if (enemyKills >= 128)
                        AchievementManager.StoreStats (false);
                    break;
                case "Day_at_the_docks":
                    int enemyKills_;
                    Steamworks.SteamUserStats.GetStat("EnemyKills", out enemyKills_);
                    if (enemyKills_ >= 256)
                        AchievementManager.StoreStats (false);
                    break;
                case "Fluxisle":
                    int enemyKills__;
                    Steamworks.SteamUserStats.GetStat("EnemyKills", out enemyKills__);
                    if (enemyKills__ >= 1024)
                        AchievementManager.StoreStats (false);
                    break;
                case "Resistance_is_futile":
                    int enemyKills___;
                    Steamworks.SteamUserStats.GetStat("EnemyKills", out enemyKills___);
                    if (enemyKills___ >= 16384)
                        AchievementManager.StoreStats (false);
                    break;
                case "Salvation_by_slaughter":
                    int enemyKills____;
                    Steamworks.SteamUserStats.GetStat("EnemyKills", out enemyKills____);
                    if (enemyKills____ >= 65536)
                        AchievementManager.StoreStats (false);
                    break;

                // MaxLevel tiers need 8, 16, 32 and 50, so a max level of 40 satisfies every tier
                // except Mr_Roboto.
                case "Machine_servant":
                    int maxLevel;
                    Steamworks.SteamUserStats.GetStat("MaxLevel", out maxLevel);
                    if (maxLevel >= 8)
                        AchievementManager.StoreStats (false);
                    break;
                case "Automata":
                    int maxLevel_;
                    Steamworks.SteamUserStats.GetStat("MaxLevel", out maxLevel_);
                    if (maxLevel_ >= 16)
                        AchievementManager.StoreStats (false);
                    break;
                case "Android":
                    int maxLevel__;
                    Steamworks.SteamUserStats.GetStat("MaxLevel", out maxLevel__);
                    if (maxLevel__ >= 32)
                        AchievementManager.StoreStats (false);
                    break;
                case "Mr_Roboto":
                    int maxLevel___;
                    Steamworks.SteamUserStats.GetStat("MaxLevel", out maxLevel___);
                    if (maxLevel___ >= 50)
                        AchievementManager.StoreStats (false);
                    break;

                case "Around_we_go":
                    int citiesCompleted;
                    Steamworks.SteamUserStats.GetStat("CitiesCompleted", out citiesCompleted);
                    if (citiesCompleted >= 10)
                        AchievementManager.StoreStats (false);
                    break;

                // Each weapon case needs 256 kills in its own stat. The stat names are passed to
                // GetStat exactly as written, including their mixed capitalisation.
                case "Mincer":
                    int flechetteKills;
                    Steamworks.SteamUserStats.GetStat("FlechetteKills", out flechetteKills);
                    if (flechetteKills >= 256)
                        AchievementManager.StoreStats (false);
                    break;

                case "Repairbot":
                    int bolterKills;
                    Steamworks.SteamUserStats.GetStat("BolterKills", out bolterKills);
                    if (bolterKills >= 256)
                        AchievementManager.StoreStats (false);
                    break;

                case "Conductor":
                    int railgunKills;
                    Steamworks.SteamUserStats.GetStat("RailgunKills", out railgunKills);
                    if (railgunKills >= 256)
                        AchievementManager.StoreStats (false);
                    break;

                case "Broadside":
                    int rocketLauncherKills;
                    Steamworks.SteamUserStats.GetStat("rocketLauncherKills", out rocketLauncherKills);
                    if (rocketLauncherKills >= 256)
                        AchievementManager.StoreStats (false);
                    break;

                case "Would_you_like_a_drink":
                    int grenadeLauncherKills;
                    Steamworks.SteamUserStats.GetStat("grenadeLauncherKills", out grenadeLauncherKills);
                    if (grenadeLauncherKills >= 256)
                        AchievementManager.StoreStats (false);
                    break;

                case "Nailed_it":
                    int SpeargunKills;
                    Steamworks.SteamUserStats.GetStat("SpeargunKills", out SpeargunKills);
                    if (SpeargunKills >= 256)
                        AchievementManager.StoreStats (false);
                    break;

                case "Super_electric":
                    int eBolaKills;
                    Steamworks.SteamUserStats.GetStat("eBolaKills", out eBolaKills);
                    if (eBolaKills >= 256)
                        AchievementManager.StoreStats (false);
                    break;

                case "Pacifist":
                    int ShieldRicochetKills;
                    Steamworks.SteamUserStats.GetStat("ShieldRicochetKills", out ShieldRicochetKills);
                    if (ShieldRicochetKills >= 256)
                        AchievementManager.StoreStats (false);
                    break;
            }
        }
    }

    public class UserStats
    {
        /// <summary>
        /// Delivers its result through the callback, not a return value. The first call for a user
        /// creates and caches that user's instance, and later calls reuse it. Every caller for that
        /// user therefore shares the same flags and queued callbacks.
        /// </summary>
        public static void GetUserStats(int userId, System.Action<UserStats> callback) {
            var id = userId.ToString ();
            UserStats thisUserStats = null;
            if (UserStats.stats.ContainsKey (id)) {
                thisUserStats = UserStats.stats [id];
            } 
            else {
                // The assignment inside the Add call stores the new instance in both the
                // dictionary and the local variable.
                UserStats.stats.Add(id, thisUserStats = new UserStats(userId));   
            }
            thisUserStats.LoadUserStats (callback);
        }

        public UserStats(int userId) {
            this.userId = userId;
        }

        /// <summary>
        /// Forces a fresh load for this user only. Clearing statsReady makes LoadUserStats queue
        /// the request rather than answer at once, and the empty callback exists only to start the
        /// load.
        /// </summary>
        private void OnUserSignedIn(int userId) {
            if (this.userId == userId) {
                statsReady = false;
                LoadUserStats (delegate(UserStats stats) { });
            }
        }

        /// <summary>
        /// A ready instance answers immediately. Otherwise the callback joins onStatsLoaded, and
        /// only the first waiting caller starts LoadStats. Two requests made during one load
        /// therefore share a single load, and both get called back.
        /// </summary>
        public void LoadUserStats(System.Action<UserStats> callback) {
            if (statsReady) {
                callback (this);
            } else {
                onStatsLoaded += callback;
                if (!statsLoading) {
                    statsLoading = true;
                    LoadStats(delegate(UserStats stats) 
                    {
                        statsLoading = false;
                        statsReady = true;
                        // The delegate is copied and the field cleared before invoking, so each
                        // queued callback runs once. A caller that arrives during invocation sees
                        // statsReady and is answered directly instead of being queued again.
                        var action = onStatsLoaded;
                        onStatsLoaded = null;                        
                        if (action != null)
                            action(this);
                    });
                }
            }
        }

        /// <summary>
        /// Lists eleven stat names in the same order as the eleven counter fields declared below,
        /// with per-weapon kills nested under EnemyKills.KilledWith.
        /// </summary>
        static string[] statList = new string[] {    
            "EnemyKills", 
            "CitiesCompleted",
            "MaxLevel",
            "EnemyKills.KilledWith.Flechette", 
            "EnemyKills.KilledWith.Bolter", 
            "EnemyKills.KilledWith.Railgun",
            "EnemyKills.KilledWith.rocketLauncher",
            "EnemyKills.KilledWith.grenadeLauncher",
            "EnemyKills.KilledWith.Speargun",
            "EnemyKills.KilledWith.eBola",
            "EnemyKills.KilledWith.Shield.KilledWithType.2",
        };

        /// <summary>
        /// Cache shared by all users, keyed by the decimal string of the user id, so user 42 maps
        /// to "42".
        /// </summary>
        public static Dictionary<string, UserStats> stats = new Dictionary<string, UserStats>();

        public int EnemyKills;
        public int CitiesCompleted;
        public int MaxLevel;
        public int FlechetteKills;
        public int BolterKills;
        public int RailgunKills;
        public int rocketLauncherKills;
        public int grenadeLauncherKills;
        public int SpeargunKills;
        public int eBolaKills;
        public int ShieldRicochetKills;
        public int userId;
        private bool statsReady;
        private bool statsLoading;
        private System.Action<UserStats> onStatsLoaded;

        /// <summary>
        /// Completes at once by calling back with this instance without assigning any counter. As a
        /// result, LoadUserStats and GetUserStats invoke their callbacks before returning.
        /// </summary>
        private void LoadStats(Action<UserStats> callback) {
            callback(this);
        }
    }
    
    [System.Serializable]
    public class AchievementData
    {
        public List<AchievementEvent> events = new List<AchievementEvent>();
        public List<AchievementStat> stats = new List<AchievementStat>();
        public List<AchievementInfo> achievements = new List<AchievementInfo>();
        public List<XBLEvent> xblEvents = new List<XBLEvent>();
        public List<XBLEventMetadata> xblEventsMetadata = new List<XBLEventMetadata>();
        public List<XBLStat> xblStats = new List<XBLStat>();
        public string xblEventManifestContent = "";


        /// <summary>
        /// The three lookups use List.Find, which walks the list and returns the first item whose
        /// id matches. When nothing matches it returns the type's default, so callers must handle a
        /// missing id.
        /// </summary>
        public AchievementEvent GetEvent(int id)
        {
            return events.Find(item => item.id == id);
        }

        public AchievementStat GetStat(int id) {
            return stats.Find(item => item.id == id);
        }

        public AchievementInfo GetAchievement(string id) {
            return achievements.Find(item => item.id == id);
        }

        /// <summary>
        /// Collects, in list order, the enabled metadata entries whose eventName matches the name
        /// of no AchievementEvent. Events are rescanned for each metadata entry, so the cost grows
        /// with both list sizes.
        /// </summary>
        public List<XBLEventMetadata> GetUniqueXBLEvents() {

            List<XBLEventMetadata> metadataEvents = new List<XBLEventMetadata>();

            foreach(XBLEventMetadata evt in this.xblEventsMetadata) {
                if (evt.enabled && this.events.Find(item => item.name == evt.eventName) == null) 
                    metadataEvents.Add(evt);
            }

            return metadataEvents;
        }
    }

    [System.Serializable]
    public class AchievementInfo {
        public string id;
        public string name;
        public string description;
        public bool steamEnabled;
        public string steamAPINameValue;
        public string xblId;

        public int progressStatId = -1; // this achievement requires %complete, otherwise, achievent is gained simply by having the item.
        public float maxProgress;
        public List<AchievementTrigger> triggers = new List<AchievementTrigger>();

        /// <summary>
        /// Yields the stored name only when Steam is enabled and the name is not empty. A null
        /// stored value also ends up as null, since null differs from string.Empty and is returned
        /// as it is.
        /// </summary>
        public string steamAPIName {
            get 
            {
                if(steamEnabled && steamAPINameValue != string.Empty)
                    return steamAPINameValue;
                return null;
            }
        }
        public bool canProgress {
            get 
            {
                // -1 is the sentinel for no progress stat, so any other id, even 0, makes the
                // achievement progressive.
                return progressStatId != -1;
            }
        }

        /// <summary>
        /// True when at least one trigger has an eventId other than the -1 default, and an empty
        /// trigger list gives false. anyStatConditions below applies the same test to statId.
        /// </summary>
        public bool anyEventConditions {
            get {
                return triggers.Find(con => con.eventId != -1) != null;
            }
        }

        public bool anyStatConditions {
            get {
                return triggers.Find(con => con.statId != -1) != null;
            }
        }

        public override string ToString ()
        {
            // A null or empty id shows as [Unnamed].
            return 	!string.IsNullOrEmpty(id) ? id : "[Unnamed]";
        }

        /// <summary>
        /// Copies the scalar fields and builds a new trigger list filled with each trigger's own
        /// Clone. Adding, removing or editing triggers on the copy therefore leaves the original's
        /// list untouched.
        /// </summary>
        public AchievementInfo Clone() {
            var achieve = new AchievementInfo() {
                id = this.id,
                name = this.name,
                description = this.description,
                steamEnabled = this.steamEnabled,
                steamAPINameValue = this.steamAPINameValue,
                xblId = this.xblId,
                progressStatId = this.progressStatId,
                maxProgress = this.maxProgress
            };

            for(int i=0; i < this.triggers.Count; i++) {
                achieve.triggers.Add(this.triggers[i].Clone ());
            }

            return achieve;
        }
    }

    [System.Serializable]
    public class AchievementTrigger {
        /// <summary>
        /// Both ids default to -1, the value AchievementInfo treats as not set when it checks for
        /// event or stat conditions.
        /// </summary>
        public int eventId = -1;
        public int statId = -1;

        /// <summary>
        /// Holds an operator and a float constant to compare against; this class only stores and
        /// copies them.
        /// </summary>
        public CompareOperator compare;
        public float constant;

        public List<EventCondition> eventConditions = new List<EventCondition>();

        public AchievementTrigger Clone() {
            var achieve = new AchievementTrigger() {
                eventId = this.eventId,
                statId = this.statId,
                compare = this.compare,
                constant = this.constant
            };
            // Each event condition is copied through its own Clone into the new trigger's list,
            // the same way AchievementInfo.Clone copies triggers.
            for (int i = 0; i < this.eventConditions.Count; i++) {
                achieve.eventConditions.Add(this.eventConditions[i].Clone());
            }
            return achieve;
        }
    }
}
