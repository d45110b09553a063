/*
 * Holds the weapon catalogue as a ScriptableObject asset, reached through Core at play time, and
 * builds weapon parts from it. Stats come from a spreadsheet worksheet: FetchWeaponData requests
 * the rows, WeaponDataReceived receives them, and ParseData updates entries matched by id or
 * appends new ones. Create instantiates an arm prefab for a catalogue index and wires a Weapon
 * onto it. Looking up by id goes through each entry's index field, so that index must equal the
 * entry's position in items. GetArray and GetRandom filter the catalogue by the disabled, unlock
 * and randomize flags.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System.Globalization;

public class WeaponDatabase : ScriptableObject {
	const string weaponWorksheet = "GunStatistics";

	public bool explosionDamageShieldBlock = true;
	public float blockedExplosionDamageReduction = 0.5f;

	public Spreadsheet spreadsheet;
	public List<WeaponInfo> items;
	public float projectileMaxDistance;
	public AnimationCurve defaultExplosionDamageCurve;

	public LayerMask damageLayerMask;
	public bool disableOtherWeaponWhenShieldIsActive = true;

	/// <summary>
	/// Returns null in edit mode or when no Core singleton exists.
	/// </summary>
	public static WeaponDatabase Instance {
		get {
			return Application.isPlaying && Singleton<Core>.Exists ? Singleton<Core>.Instance.weaponDatabase : null;
		}
	}

	/// <summary>
	/// The id must be present in items, because GetWeapon returns null otherwise and reading index
	/// on null throws.
	/// </summary>
	public static Part Create(string id, bool isLeft)
	{
		return Create(WeaponDatabase.Instance.GetWeapon(id).index, isLeft);
	}

	public static Part Create(int index, bool isLeft)
	{
		WeaponInfo info = Singleton<Core>.Instance.weaponDatabase.items[index];
		GameObject root = Pool.Instantiate(isLeft ? info.leftArmPrefab : info.rightArmPrefab);
		
		Part part = root.GetComponent<Part>();

		// A root that already carries a Part is returned as is; only a bare instance gets the
		// wiring below.
		if(null == part)
		{
			GameObject muzzle = null;
			// The first transform, from the root down, whose name contains BARREL_END becomes the
			// muzzle. Without one, the Weapon goes on a new empty object.
			foreach(Transform transform in root.GetComponentsInChildren<Transform>())
			{
				if(transform.name.Contains("BARREL_END")) 
				{
					muzzle = transform.gameObject;
					break;
				}
			}

			part = root.AddComponent<Part>();
			part.weapon = (muzzle != null ? muzzle : new GameObject()).AddComponent<Weapon>();
			part.weapon.root = root;
			// Setting a component's name renames its GameObject, so the muzzle object takes the
			// catalogue id.
			part.weapon.name = info.id;
			part.weapon.isLeft = isLeft;
			part.weapon.info = info;
			part.weapon.ResetState();
			part.weapon.Initialize();
			part.SetRenderers(root.GetComponentsInChildren<Renderer>());
		}

		return part;
	}

	public static bool CanRandomizeWith(int index1, int index2)
	{
		WeaponInfo info1 = Singleton<Core>.Instance.weaponDatabase.items[index1];
		WeaponInfo info2 = Singleton<Core>.Instance.weaponDatabase.items[index2];
		// Both entries must allow the pair: each one's cantRandomizeWith is checked against the
		// other's id.
		return info1.CanRandomizeWith(info2.id) && info2.CanRandomizeWith(info1.id);
	}

	public WeaponInfo GetWeapon(string id)
	{
		// This is a linear search for an exact id. It returns the first match, or null if none
		// matches.
		foreach(WeaponInfo weaponInfo in this.items) 
		{
			if(weaponInfo.id == id)
			{
				return weaponInfo;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Enabled keeps entries that are not disabled. Unlocked and Locked split those by isUnlocked,
	/// and All also includes disabled entries. Each call returns a new array, which is empty when
	/// nothing matches.
	/// </summary>
	public WeaponInfo[] GetArray(Part.Filter filter = Part.Filter.Unlocked)
	{
		List<WeaponInfo> list = new List<WeaponInfo>();

		switch(filter)
		{
		case Part.Filter.All:
			list.AddRange(items);
			break;
		case Part.Filter.Enabled:
			for( int i=0;i<items.Count;i++ ) 
			{
				WeaponInfo info = items[i]; 
				if( !info.disabled ) 
				{
					list.Add(info);
				}
			}
			break;
		case Part.Filter.Unlocked:
			for( int i=0;i<items.Count;i++ ) 
			{
				WeaponInfo info = items[i]; 
				if( !info.disabled && info.isUnlocked ) 
				{
					list.Add(info);
				}
			}
			break;
		case Part.Filter.Locked:
			for( int i=0;i<items.Count;i++ ) 
			{
				WeaponInfo info = items[i]; 
				if( !info.disabled && !info.isUnlocked ) 
				{
					list.Add(info);
				}
			}
			break;
		}

		return list.ToArray();
	}
	
	/// <summary>
	/// Uses the same filters as GetArray, but Enabled and Unlocked also require canRandomize.
	/// Random.Range with int bounds excludes the upper bound, so it yields a valid index from 0 to
	/// Count-1.
	/// </summary>
	public WeaponInfo GetRandom(Part.Filter filter = Part.Filter.Unlocked)
	{
		List<WeaponInfo> list = new List<WeaponInfo>();

		switch(filter)
		{
		case Part.Filter.All:
			list.AddRange(items);
			break;
		case Part.Filter.Enabled:
			for( int i=0;i<items.Count;i++ ) 
			{
				WeaponInfo info = items[i]; 
				if( !info.disabled && info.canRandomize ) 
				{
					list.Add(info);
				}
			}
			break;
		case Part.Filter.Unlocked:
			for( int i=0;i<items.Count;i++ ) 
			{
				WeaponInfo info = items[i]; 
				if( !info.disabled && info.canRandomize && info.isUnlocked ) 
				{
					list.Add(info);
				}
			}
			break;
		}

		return list[Random.Range(0, list.Count)];
	}

	public void FetchWeaponData()
	{
		Debug.Log("Fetching Weapon Data...");
		// Passes WeaponDataReceived as the callback; items change only when the rows arrive there.
		spreadsheet.Fetch(weaponWorksheet, WeaponDataReceived);
	}
	
	void WeaponDataReceived(JsonData[] list)
	{
		Debug.Log("Weapon Data Received (" + list.Length + ")");
		ParseData(list);
	}
	
	/// <summary>
	/// Rows without an Id key are skipped. Column names are lower-cased before matching, so header
	/// case does not matter, and unknown columns are ignored. A parse failure jumps to the catch:
	/// earlier rows stay applied, the failing row stays partly applied and later rows are not read.
	/// </summary>
	void ParseData(JsonData[] list)
	{
		string debugOutput = "";
		try
		{
			foreach(JsonData row in list)
			{
				if(row.Keys.Contains("Id"))
				{
					// Existing entries are updated in place, so their index stays the same. New
					// entries get an index equal to their position in the list.
					WeaponInfo item = items.Find(info => info.id == (string)row["Id"]);
					
					if(item == null)
					{
						item = new WeaponInfo();
						item.id = (string)row["Id"];
						item.index = items.Count;
						items.Add(item);
					}
					
					foreach(string column in row.Keys) 
					{
						// debugOutput keeps the column=value pair being parsed, so the error log
						// names the one that failed.
						debugOutput = column + "=" + row[column];

						// The Id column lower-cases to id, which matches no case, so it serves
						// only for lookup.
						switch(column.ToLower())
						{
						case "name":
							item.name = row[column].ToString();
							break;
						case "reloadlength":
							// float.Parse uses the invariant culture, so the decimal separator
							// is always a dot regardless of the device locale.
							item.reloadTime = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							break;
						case "firerate":
							item.fireRate = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							break;
						case "ammofired":
							item.ammoFired = int.Parse(row[column].ToString());
							break;
						case "ammofiredelay":
							item.ammoInterval = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							break;
						case "spreadtype":
							item.spreadType = (Weapon.SpreadType)int.Parse(row[column].ToString());
							break;
						case "spread":
							item.spread = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							break;
						case "spreadrate":
							item.spreadChangeRate = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							break;
						case "maximumspread":
							item.maxSpreadChange = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							break;
						case "clipsize":
							item.clipSize = int.Parse(row[column].ToString());
							break;
						case "cooldown":
							item.cooldownRate = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							break;
						case "range":
							item.range = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							break;
						case "damage":
							// The damage setter writes the first key of damageCurve.
							item.damage = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							break;
						case "lifetime":
							// With a projectile prefab, lifetime and bulletspeed go to the
							// Projectile component on that prefab. Otherwise lifetime goes to
							// weaponLifetime and bulletspeed is dropped.
							if(null != item.projectile)
							{
								item.projectile.baseLifetime = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							}
							else
							{
								item.weaponLifetime = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							}
							break;
						case "bulletspeed":
							if(null != item.projectile)
							{
								item.projectile.baseSpeed = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							}
							break;
						case "droprate":
							item.dropRate = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							break;
						case "knockback":
							item.knockback = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							break;
						case "unlockable":
							// Any nonzero integer, such as 2, counts as true.
							item.unlockable = int.Parse(row[column].ToString()) != 0;
							break;
						case "energy":
							item.energy = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							break;
						case "energyrechargerate":
							item.energyRechargeRate = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							break;
						case "fuelconsumption":
							item.fuelConsumption = float.Parse(row[column].ToString(), CultureInfo.InvariantCulture);
							break;
						}
					}
				}
			}
		}
		catch(System.Exception ex)
		{
			Debug.LogError("Error: " + ex.Message + " (" + debugOutput + ")");
		}
	}
}
