/*
 * Serializable Xbox Live definitions: stats with named subfields, events with typed fields, and
 * metadata that enables events and optionally renames them and their fields. XBLStat.fullName
 * builds the dotted name form that AchievementStat.xblStat splits on dots. Metadata finds its
 * XBLEvent and event fields by exact name match.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PlatformSupport
{
	[System.Serializable]
	public class XboxOneSettings
	{
		public bool allowGuests = false;
	}

	[System.Serializable]
	public class XBLStat
	{
		[System.Serializable]
		public class Field
		{
			public string name;
			public XBLType type;

			public override string ToString()
			{
				return (string.IsNullOrEmpty(name) ? "[Unknown]" : name) + " (" + type + ")";
			}
			public Field Clone()
			{
				return new Field() { name = name, type = type };
			}
		}
		
		public string name;
		public XBLType type;

		public List<Field> fields = new List<Field>();

		/// <summary>
		/// For example, name "Kills" with fields "Weapon" and "Mode" gives "Kills.Weapon.Mode".
		/// With no fields it is just "Kills".
		/// </summary>
		public string fullName
		{
			get
			{
				// Include each of the subfields name to get the full name of the stat
				string ret = name;
				foreach (Field @field in fields)
					ret += "." + @field.name;
				return ret;
			}
		}

		public override string ToString()
		{
			// An empty name shows "[Unknown]" even when subfields exist.
			return (!string.IsNullOrEmpty(name)) ? fullName : "[Unknown]";
		}

		public XBLStat Clone()
		{
			XBLStat s = new XBLStat();
			s.name = name;
			s.type = type;
			for (int i = 0; i < fields.Count; ++i)
				s.fields.Add(fields[i].Clone());
			return s;
		}
	}

	[System.Serializable]
	public class XBLEvent
    {
		[System.Serializable]
		public class Field
		{
			public string name;
			public XBLType type;

			public override string ToString()
			{
				return (string.IsNullOrEmpty(name) ? "[Unknown]" : name) + " (" + type + ")";
			}
		}

		public string name;

		public List<Field> fields = new List<Field>();
		

		public override string ToString()
		{
			return (!string.IsNullOrEmpty(name)) ? name : "[Unknown]";
		}
	}

	[System.Serializable]
	public class XBLEventMetadata
	{
		[System.Serializable]
		public class Field
        {
			public string name;
			public string customName;
            /// <summary>
            /// customName takes precedence over name, and "[Unnamed]" is used when both are empty.
            /// </summary>
            public string fieldName { get { return (!string.IsNullOrEmpty(customName)) ? customName : (!string.IsNullOrEmpty(name)) ? name : "[Unnamed]"; } }

			/// <summary>
			/// Returns the first field whose name equals this one, or null when none matches.
			/// </summary>
			public XBLEvent.Field GetField(XBLEvent evt)
            {
				return evt.fields.Find(delegate (XBLEvent.Field item) { return item.name == name; });
            }
		}

		public string name;
		public string customName;
		public bool enabled;

		public string eventName { get { return (!string.IsNullOrEmpty(customName)) ? customName : ((!string.IsNullOrEmpty(name)) ? name : "[Unnamed]"); } }

		public List<Field> fields = new List<Field>();

		/// <summary>
		/// Matches on name, not customName, and returns null if the list has no such event.
		/// </summary>
		public XBLEvent GetEvent(List<XBLEvent> list)
        {
			return list.Find(delegate (XBLEvent item) { return item.name == name; });
        }
		public override string ToString()
		{
			return eventName;
		}
	}
}
