/*
 * Serializable configuration holding output names, debug-class options, event flags and a list of
 * named enumerations. The integer enumeration ids on EventField and EventCondition are resolved
 * through GetEnum.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PlatformSupport
{
	[System.Serializable]
	public class PlatformManagerEditorData
	{
		[System.Serializable]
		public class Enumeration
		{
			[System.Serializable]
			public class Value
			{
				public string name;
				public int value;
				public override string ToString()
				{
					return (string.IsNullOrEmpty(name)) ? "[Unnamed]" : name;
				}
				public Value Clone()
				{
					return new Value() { name = name, value = value };
				}
			}

			/// <summary>
			/// Selects how an enumeration is treated: Enum, Constant or ExistingEnum.
			/// </summary>
			public enum Type { Enum, Constant, ExistingEnum }

			public Type type;
			public string name;

			public List<Value> values = new List<Value>();

			public override string ToString()
			{
				return (string.IsNullOrEmpty(name)) ? "[Unnamed]" : name;
			}
			public Enumeration Clone()
			{
				// Copies each Value into a new list so that the clone's values can be edited
				// separately.
				Enumeration e = new Enumeration();
				e.name = name;
				e.type = type;
				for (int i = 0; i < values.Count; ++i)
					e.values.Add(values[i].Clone());
				return e;
			}
		}
		
		public string outputFilename = "PlatformSupport";
		public string lastOutputPath;
		public string eventClassName = "Events";
		public string eventFunctionPrefix = "Send";
		public string achievementIdListName = "Achievements";
		public bool createAchievementIdList = false;
		public bool debugLogEvents = false;
		public bool disableEvents = false;
		public List<Enumeration> enumerations = new List<Enumeration>();
		public bool rewardSteamAchievementsInstantly = true;
		
		public enum DebugClassOption { PlatformManager, UnityEngine, Custom }
		public DebugClassOption debugClass = DebugClassOption.PlatformManager;
		public string customDebugClass;
		
		/// <summary>
		/// Returns null for -1 and for any other index outside the list.
		/// </summary>
		public Enumeration GetEnum(int index)
		{
			if (index >= 0 && index < enumerations.Count)
				return enumerations[index];
			return null;
		}
	}
}
