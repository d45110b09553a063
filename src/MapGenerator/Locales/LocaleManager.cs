using System.Collections.Generic;
using UnityEngine;

namespace MapGenerator.Locales
{
    /// <summary>
    /// The list of cities (locales) of the campaign, in play order. A save's locationID indexes
    /// this list, and the last locale is the final city.
    /// </summary>
    [CreateAssetMenu(fileName = "LocaleManager", menuName = "Asset/Locale Manager")]
    public class LocaleManager : ScriptableObject
    {
        /// <summary>
        /// The same asset as Core.locationDatabase. Null outside play mode or before the Core
        /// singleton exists.
        /// </summary>
        public static LocaleManager Instance { get { return Application.isPlaying && Singleton<Core>.Exists ? Singleton<Core>.Instance.locationDatabase : null; } }

        public List<Locale> locales = new List<Locale>();

        [Tooltip("Parked cars are placed only on streets whose spacing is above this")]
        public float streetWidthCarThreshold = 1f;

        /// <summary>
        /// The locale of the current save.
        /// </summary>
        public Locale CurrentLocation()
        {
            return locales[Session.current.save.locationID];
        }
    }
}
