/*
 * Keeps the part catalogue as a Unity asset and answers lookups that span both parts and weapons,
 * with WeaponDatabase searched first or second depending on the call. Static helpers reach the
 * live asset through Instance, so they need play mode and an existing Core. Part and power-up rows
 * come from two worksheets, either fetched through the spreadsheet or read from local JSON files.
 * Both routes feed the same parsers, which merge rows into the serialized lists by Id. Filtered
 * queries share one rule: Part.Type.None matches every type, and disabled entries are skipped
 * except under Filter.All.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using UnityEngine;

public class PartDatabase : ScriptableObject {

	/// <summary>
	/// Returns the database held by the running Core; in edit mode or before Core exists it is
	/// null, so static helpers below that dereference it throw.
	/// </summary>
	public static PartDatabase Instance {
		get {
			if (Application.isPlaying && Core.Exists)
				return Core.Instance.partDatabase;
			else
				return null;
		}
	}

	public Spreadsheet spreadsheet;
	public GameObject skeleton;
	public string[] defaultParts;

	[SerializeField]
	public List<PartInfo> items = new List<PartInfo>();
    [SerializeField]
    public List<PowerUpInfo> powerUps = new List<PowerUpInfo>();

    private const string equipmentWorksheet = "Equipment";
	private const string powerUpWorksheet = "Powerups";

	/// <summary>
	/// Parts are searched before weapons; a null or empty id returns null without touching either
	/// database.
	/// </summary>
	public static ItemInfo GetItem(string id) {
		if (string.IsNullOrEmpty(id))
			return null;

		var item = Instance.Get(id) as ItemInfo;
		if (item == null)
			item = WeaponDatabase.Instance.GetWeapon(id) as ItemInfo;

		return item;
	}

	/// <summary>
	/// Arm returns only weapons, None returns weapons followed by parts, and any other type returns
	/// only matching parts, all under the same filter.
	/// </summary>
	public static ItemInfo[] GetArray(Part.Type type, Part.Filter filter = Part.Filter.Unlocked) {
		List<ItemInfo> arr = new List<ItemInfo>();

		if (type == Part.Type.Arm || type == Part.Type.None) {
			foreach (var weapon in WeaponDatabase.Instance.GetArray(filter))
				arr.Add(weapon as ItemInfo);
		}

		if (type != Part.Type.Arm || type == Part.Type.None) {
			foreach (var part in Instance.TypeOf(type, filter))
				arr.Add(part as ItemInfo);
		}

		return arr.ToArray();
	}

	/// <summary>
	/// Uses Filter.All, so disabled and locked entries are included, in the order GetArray
	/// produces.
	/// </summary>
	public static string[] GetPartNames(Part.Type filter) {
		var items = GetArray(filter, Part.Filter.All);
		var arr = new string[items.Length];

		for (var i = 0; i < items.Length; i++)
			arr[i] = items[i].id;

		return arr;
	}

	/// <summary>
	/// The index addresses the part list, not weapons. partInfo and renderers are set only when the
	/// component is added here; a model that already carries Part keeps what it had.
	/// </summary>
	public static Part Create(int index) {
		var info = Core.Instance.partDatabase.items[index];
		var obj = Pool.Instantiate(info.model);
		var part = obj.GetComponent<Part>();
		if (null == part) {
			part = obj.AddComponent<Part>();
			part.partInfo = info;
			part.SetRenderers(obj.GetComponentsInChildren<Renderer>());
		}
		return part;
	}

	/// <summary>
	/// Weapons are searched first, so the result is a weapon-list position when the id exists
	/// there, otherwise a part-list position; pair it with the matching weapon flag of GetByIndex.
	/// </summary>
	public static int GetIndex(string id) {
		if (string.IsNullOrEmpty(id))
			return -1;

		for (var i = 0; i < WeaponDatabase.Instance.items.Count; i++) {
			if (WeaponDatabase.Instance.items[i].id == id) {
				return i;
			}
		}

		for (var i = 0; i < Instance.items.Count; i++) {
			if (Instance.items[i].id == id)
				return i;
		}

		return -1;
	}

	/// <summary>
	/// Only negative indices are screened; an index past the end makes the List indexer throw
	/// ArgumentOutOfRangeException, where GetIdByIndex returns null.
	/// </summary>
	public static ItemInfo GetByIndex(int index, bool weapon = false) {
		if (index <= -1)
			return null;

		if (weapon) {
			return WeaponDatabase.Instance.items[index];
		} else {
			return Instance.items[index];
		}
	}

	public static string GetIdByIndex(int index, bool weapon = false) {
		if (index <= -1)
			return null;

		if (weapon) {
			if (index >= WeaponDatabase.Instance.items.Count)
				return null;

			return WeaponDatabase.Instance.items[index].id;
		} else {
			if (index >= Instance.items.Count)
				return null;

			return Instance.items[index].id;
		}
	}

    /// <summary>
    /// The fallback is kept unless defaultParts holds exactly five ids. Each id is resolved through
    /// GetItem, which goes via Instance rather than this asset; an unknown id puts -1 in that slot.
    /// </summary>
    public int[] GetDefaultLoadout() {
        var loadout = new int[] { 1, 0, 0, 6, 10 };
        if (defaultParts == null || defaultParts.Length != 5) return loadout;

        for (var i = 0; i < 5; i++) {
            var info = GetItem(defaultParts[i]);
            loadout[i] = info != null ? info.index : -1;
        }

        return loadout;
    }

	public PartInfo Get(string id) {
		foreach (var item in items) {
			if (item.id == id) {
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first match in list order; Unlocked and Locked differ only in the isUnlocked
	/// test, and an unhandled filter value gives null.
	/// </summary>
	public PartInfo FirstOf(Part.Type type, Part.Filter filter = Part.Filter.Unlocked) {
		switch (filter) {
			case Part.Filter.All:
					foreach (var info in items) {
						if (info.type == type || type == Part.Type.None) return info;
					}
				break;
			case Part.Filter.Enabled:
					foreach (var info in items) {
							if (info.disabled) continue;
							if (info.type == type || type == Part.Type.None) return info;
					}
				break;
			case Part.Filter.Unlocked:
					foreach (var info in items) {
							if (info.disabled) continue;
							if (info.type != type && type != Part.Type.None) continue;
							if (info.isUnlocked) return info;
					}
				break;
			case Part.Filter.Locked:
					foreach (var info in items) {
							if (info.disabled) continue;
							if (info.type != type && type != Part.Type.None) continue;
							if (!info.isUnlocked) return info;
					}
				break;
		}
		return null;
	}

	/// <summary>
	/// Same filtering as FirstOf but collects every match in list order; nothing matching yields an
	/// empty array.
	/// </summary>
	public PartInfo[] TypeOf(Part.Type type, Part.Filter filter = Part.Filter.Unlocked) {
		List<PartInfo> arr = new List<PartInfo>();
		switch (filter) {
			case Part.Filter.All:
				foreach (PartInfo info in items) {
					if (info.type == type || type == Part.Type.None)
						arr.Add(info);
				}
				break;
			case Part.Filter.Enabled:
				foreach (PartInfo info in items) {
					if (info.type == type || type == Part.Type.None) {
						if (!info.disabled)
							arr.Add(info);
					}
				}
				break;
			case Part.Filter.Unlocked:
				foreach (PartInfo info in items) {
					if (info.type == type || type == Part.Type.None) {
						if (!info.disabled && info.isUnlocked)
							arr.Add(info);
					}
				}
				break;
			case Part.Filter.Locked:
				foreach (PartInfo info in items) {
					if (info.type == type || type == Part.Type.None) {
						if (!info.disabled && !info.isUnlocked)
							arr.Add(info);
					}
				}
				break;
		}
		return arr.ToArray();
	}

	/// <summary>
	/// Integer Random.Range excludes its upper bound, so any index from 0 to Length-1 can come up;
	/// an empty result makes the indexing throw.
	/// </summary>
	public PartInfo GetRandom(Part.Type type, Part.Filter filter = Part.Filter.Unlocked) {
		PartInfo[] items = TypeOf(type, filter);
		return items[UnityEngine.Random.Range(0, items.Length)];
	}

	/// <summary>
	/// With types [Head, Torso, Head], type Head and index 1, the counter reaches 1 at i = 2, so 2
	/// is returned; fewer matches give -1.
	/// </summary>
	public int GetIndexOfNthOfType(Part.Type type, int index) {
		int counter = -1;
		for (int i = 0; i < items.Count; i++) {
			if (items[i].type == type) {
				counter++;
				if (counter == index) {
					return i;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Counts parts of the type up to and including position index: with [Head, Torso, Head] and
	/// Head, index 2 gives 1, index 1 gives 0. An index past the end gives -1.
	/// </summary>
	public int IndexToTypeIndex(Part.Type type, int index)
	{
		int returnIndex = -1;
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i].type == type)
			{
				returnIndex++;
			}
			
			if (i == index)
			{
				 return returnIndex;
			}
		}
		
		return -1;
	}

    /// <summary>
    /// The callback sends rows to the same parser used for local files, so fetched data merges into
    /// existing entries.
    /// </summary>
    public void FetchEquipmentData() {
		spreadsheet.Fetch(equipmentWorksheet, EquipmentDataReceived);
	}

	public void FetchPowerUpData()
	{
		spreadsheet.Fetch(powerUpWorksheet, PowerUpDataReceived);
	}

	void EquipmentDataReceived(JsonData[] list) {
		ParseEquipmentData(list);
	}

	void PowerUpDataReceived(JsonData[] list) {
		ParsePowerUpData(list);
	}

	/// <summary>
	/// The relative path resolves against the process working directory; a missing file or null
	/// load leaves items unchanged.
	/// </summary>
	public void LoadEquipmentData() {
		if (File.Exists(equipmentWorksheet + ".json")) {
			var list = spreadsheet.Load(equipmentWorksheet + ".json");
			if (list != null)
				ParseEquipmentData(list);
		}
	}

	public void LoadPowerUpData() {
		if (File.Exists(powerUpWorksheet + ".json")) {
			var list = spreadsheet.Load(powerUpWorksheet + ".json");
			if (list != null)
				ParsePowerUpData(list);
		}
	}

	/// <summary>
	/// An existing entry with the row's Id is updated in place; a new one is appended with index
	/// set to its list position. Rows without Id are skipped.
	/// </summary>
	void ParseEquipmentData(JsonData[] list) {
		try {
			foreach (var data in list)
			{
				if (data.Keys.Contains("Id"))
				{
					// Check for matching part
					PartInfo part = null;
					foreach (var p in items)
					{
						if (p.id == (string)data["Id"])
						{
							part = p;
							break;
						}
					}

					// Create new part
					if (part == null) {
						part = new PartInfo();
						part.id = (string)data["Id"];
						part.index = items.Count;
						items.Add(part);
					}

					// Copy properties
					foreach (string key in data.Keys)
					{
						// Keys compare case-insensitively and unknown columns are ignored, so only
						// columns present in a row overwrite fields.
						switch (key.ToLower())
						{
							case "name": part.name = data[key].ToString(); break;
							case "equipmentslot": part.type = PartInfo.ParseType(data[key].ToString()); break;
							// float.Parse uses the invariant culture, so the decimal separator
							// is a dot on every machine.
							case "speed": part.speed = float.Parse(data[key].ToString(), CultureInfo.InvariantCulture); break;
							case "health": part.health = float.Parse(data[key].ToString(), CultureInfo.InvariantCulture); break;
							case "toughness": part.toughness = float.Parse(data[key].ToString(), CultureInfo.InvariantCulture); break;
							case "acceleration": part.acceleration = float.Parse(data[key].ToString(), CultureInfo.InvariantCulture); break;
							case "reloadspeedmodifier": part.reloadSpeedModifier = float.Parse(data[key].ToString(), CultureInfo.InvariantCulture); break;
							case "magazinesizemodifier": part.magazineSizeModifier = float.Parse(data[key].ToString(), CultureInfo.InvariantCulture); break;
							case "droprate": part.dropRate = float.Parse(data[key].ToString(), CultureInfo.InvariantCulture); break;
							// Any nonzero integer counts as true; a non-integer value throws and
							// ends parsing.
							case "unlockable": part.unlockable = int.Parse(data[key].ToString()) != 0; break;
							case "energy": part.energy = float.Parse(data[key].ToString(), CultureInfo.InvariantCulture); break;
							case "energyrechargerate": part.energyRechargeRate = float.Parse(data[key].ToString(), CultureInfo.InvariantCulture); break;
							case "fuelconsumption": part.fuelConsumption = float.Parse(data[key].ToString(), CultureInfo.InvariantCulture); break;
						}
					}
				}
			}
		}
		catch (Exception e) {
			// One bad value stops the whole import: rows already processed keep their changes,
			// later rows are not read.
			Debug.LogError("Error: "+e.Message);
		}
	}

	/// <summary>
	/// Same merge-by-Id scheme as equipment, except new power-ups get no index.
	/// </summary>
	private void ParsePowerUpData(JsonData[] list)
	{
		try
		{
			foreach (var data in list)
			{
				if (data.Keys.Contains("Id"))
				{
					// Check for matching power-up
					PowerUpInfo powerUp = null;
					foreach (var p in powerUps)
					{
						if (p.id == (string)data["Id"])
						{
							powerUp = p;
							break;
						}
					}

					// Create new power-up
					if (powerUp == null)
					{
						powerUp = new PowerUpInfo();
						powerUp.id = (string)data["Id"];
						powerUps.Add(powerUp);
					}

					// Copy properties
					foreach (string key in data.Keys)
					{
						switch (key.ToLower())
						{
							case "type":      powerUp.type = PowerUpInfo.ParseType(data[key].ToString()); break;
							case "value":     powerUp.value = float.Parse(data[key].ToString(), CultureInfo.InvariantCulture); break;
							case "droprate":  powerUp.dropRate = float.Parse(data[key].ToString(), CultureInfo.InvariantCulture); break;
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Error: " + e.Message);
		}
	}
}
