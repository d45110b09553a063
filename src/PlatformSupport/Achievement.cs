/*
 * Serializable definitions for achievement events and the stats they feed, with no runtime logic
 * beyond lookups and copying. An AchievementEvent holds an ordered list of EventField. StatEvent
 * and EventCondition point into that list by index, with -1 meaning no field. AchievementStat ties
 * a stat to its Steam and Xbox Live names and lists the StatEvents that change it. Each Clone
 * builds new nested lists and arrays instead of sharing the original's.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PlatformSupport
{
	[System.Serializable]
	public class EventField
	{
		public string name;
		public EventFieldType type;
		/// <summary>
		/// Negative means the field uses no enumeration; a non-negative value is an index for
		/// PlatformManagerEditorData.GetEnum.
		/// </summary>
		public int enumeration = -1; // Id of platform manager enumeration
		/// <summary>
		/// Both conditions must hold: the field type is Int and an enumeration index is set.
		/// </summary>
		public bool isEnum { get { return type == EventFieldType.Int && enumeration > -1; } }
		/// <summary>
		/// True for the nine integer and floating-point types listed below; any other
		/// EventFieldType falls through to false.
		/// </summary>
		public bool isNumeric
		{
			get
			{
				switch (type)
				{
					case EventFieldType.Short:
					case EventFieldType.UShort:
					case EventFieldType.Int:
					case EventFieldType.UInt:
					case EventFieldType.Long:
					case EventFieldType.ULong:
					case EventFieldType.Float:
					case EventFieldType.Double:
					case EventFieldType.Decimal:
						return true;
				}
				return false;
			}
		}
		public override string ToString()
		{
			return name + " (" + type + ")";
		}

		public EventField Clone()
		{
			return new EventField()
			{
				name = name,
				type = type,
				enumeration = enumeration
			};
		}
	}

	[System.Serializable]
	public class AchievementEvent
	{
		public int id; // Event Id
		public string name;
		public string comment;
		public bool storeStats;

		public List<EventField> fields = new List<EventField>();

		/// <summary>
		/// An index outside the list, including the -1 that StatEvent and EventCondition use for no
		/// field, returns null instead of throwing.
		/// </summary>
		public EventField GetField(int index)
		{
			if (index < 0 || index >= fields.Count)
				return null;
			return fields[index];
		}

		public override string ToString()
		{
			return id + " : " + ((string.IsNullOrEmpty(name)) ? "[Unnamed]" : name);
		}

		public AchievementEvent Clone()
		{
			AchievementEvent e = new AchievementEvent();
			e.name = name;
			e.comment = comment;
			e.storeStats = storeStats;
			for (int i = 0; i < fields.Count; ++i)
				e.fields.Add(fields[i].Clone());
			return e;
		}
	}

	[System.Serializable]
	public class AchievementStat
	{
		public int id;
		public string name;
		public StatType type;
		public string steamAPIName;
		public string xblStat;
		/// <summary>
		/// Fills one xblFields value after each subfield. For example, xblStat "Kills.Weapon" with
		/// xblFields ["Sword"] gives "Kills.Weapon.Sword". A name with no dot is returned
		/// unchanged, and too few values gives null.
		/// </summary>
		public string xblId
		{
			get
			{
				if (string.IsNullOrEmpty(xblStat))
					return null;
				string[] stat = xblStat.Split('.');
				if (stat.Length == 1)
					return xblStat; // Base stat
				if (xblFields == null || xblFields.Length < (stat.Length - 1))
					return null;
				string id = stat[0];
				for (int i = 1; i < stat.Length; ++i)
				{
					// Add field in between the stat subfields
					id += "." + stat[i] + "." + xblFields[i - 1];
				}
				return id;
			}
		}
		/// <summary>
		/// Runs the same checks as xblId. It also rejects any required xblFields entry that is null
		/// or empty, which xblId would still join into the id.
		/// </summary>
		public bool isValidXblId
		{
			get
			{
				if (string.IsNullOrEmpty(xblStat))
					return false;
				string[] stat = xblStat.Split('.');
				if (stat.Length == 1)
					return true;
				if (xblFields == null || xblFields.Length < (stat.Length - 1))
					return false;
				for (int i = 1; i < stat.Length; ++i)
				{
					if (string.IsNullOrEmpty(xblFields[i - 1]))
						return false;
				}
				return true;
			}
		}

		public List<StatEvent> events = new List<StatEvent>();
		
		/// <summary>
		/// Holds one value for each dotted subfield of xblStat after the first, in order. Entries
		/// beyond that count are ignored.
		/// </summary>
		public string[] xblFields;

		public override string ToString()
		{
			return id + " : " + ((string.IsNullOrEmpty(name)) ? "[Unnamed]" : name);
		}

		public AchievementStat Clone()
		{
			AchievementStat s = new AchievementStat();
			s.name = name;
			s.type = type;
			s.steamAPIName = steamAPIName;
			s.xblStat = xblStat;
			for (int i = 0; i < events.Count; ++i)
				s.events.Add(events[i].Clone());
			if (xblFields != null)
			{
				// Uses a new array so that editing the clone's values leaves the original
				// untouched.
				s.xblFields = new string[xblFields.Length];
				for (int i = 0; i < xblFields.Length; ++i)
					s.xblFields[i] = xblFields[i];
			}
			return s;
		}
	}

	[System.Serializable]
	public class StatEvent
	{
		public int eventId = -1;
		public int fieldIndex = -1;
		/// <summary>
		/// A negative fieldIndex means the stat changes by constant instead of by a field read from
		/// the event.
		/// </summary>
		public bool isConstant { get { return fieldIndex < 0; } }
		public float constant;
		public StatOperator op;
		public List<EventCondition> conditions = new List<EventCondition>();

		public StatEvent Clone()
		{
			StatEvent e = new StatEvent();
			e.eventId = eventId;
			e.fieldIndex = fieldIndex;
			e.constant = constant;
			e.op = op;
			for (int i = 0; i < conditions.Count; ++i)
				e.conditions.Add(conditions[i].Clone());
			return e;
		}
	}

	[System.Serializable]
	public class EventCondition
	{
		/// <summary>
		/// Index into the event's fields list; -1 means no field is chosen.
		/// </summary>
		public int fieldIndex = -1;
		public CompareOperator compare;
		public float constant;
		public string constantStr;
		public int enumeration = -1; // Use platform manager enum

		public EventCondition Clone()
		{
			return new EventCondition
			{
				fieldIndex = fieldIndex,
				compare = compare,
				constant = constant,
				constantStr = constantStr,
				enumeration = enumeration
			};
		}
	}
}
