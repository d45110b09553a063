using UnityEngine;

/// <summary>
/// The visible mech: holds one Part per Part.Position, mounts them, turns legs and torso, plays
/// their animations, colours them and sums their stats. Used by the player, the holo decoy and
/// the menu previews.
/// </summary>
public class PlayerModel : MonoBehaviour
{
	/// <summary>
	/// Whose colours the parts take; stays null (not serialized) for models that only show
	/// parts, such as the holomap icons.
	/// </summary>
	[System.NonSerialized]
	public PlayerInfo playerInfo;

	/// <summary>
	/// Turns with the torso angle; torso, head and arms hang on it.
	/// </summary>
	public Transform torsoTransform;

	/// <summary>
	/// Mount per Part.Position (LeftArm, RightArm, Head, Torso, Legs). An empty entry mounts the
	/// legs on the model itself and the other parts on torsoTransform.
	/// </summary>
	public Transform[] mounts = new Transform[5];

	/// <summary>
	/// World yaw of the torso in degrees.
	/// </summary>
	[HideInInspector]
	public float torsoAngle;

	private Part[] parts = new Part[5];

	private Transform GetMount(Part.Position position)
	{
		Transform mount = (int)position < mounts.Length ? mounts[(int)position] : null;
		if (null != mount)
			return mount;
		return position == Part.Position.Legs ? transform : torsoTransform;
	}

	public bool HasPart(Part.Position position)
	{
		return null != parts[(int)position];
	}

	public Part GetPart(Part.Position position)
	{
		return parts[(int)position];
	}

	/// <summary>
	/// Item index per position, -1 for an empty slot; the form SetAllParts takes.
	/// </summary>
	public int[] GetAllParts()
	{
		int[] indices = new int[parts.Length];
		for (int i = 0; i < parts.Length; ++i)
		{
			indices[i] = null != parts[i] ? parts[i].index : -1;
		}
		return indices;
	}

	public void SetAllParts(int[] indices)
	{
		for (int i = 0; i < parts.Length; ++i)
		{
			SetPart((Part.Position)i, indices[i]);
		}
	}

	/// <summary>
	/// Parts by item id, one per position.
	/// </summary>
	public void SetAllParts(string[] ids)
	{
		for (int i = 0; i < parts.Length; ++i)
		{
			SetPart((Part.Position)i, PartDatabase.GetIndex(ids[i]));
		}
	}

	/// <summary>
	/// Builds the item with this index for the position (a weapon for the arms, a part from the
	/// part database otherwise); -1 leaves the slot empty. The previous part is destroyed.
	/// </summary>
	public void SetPart(Part.Position position, int index)
	{
		if (-1 == index)
		{
			SetPart(position, (GameObject)null);
			return;
		}
		Part part;
		if (position == Part.Position.LeftArm || position == Part.Position.RightArm)
			part = WeaponDatabase.Create(index, position == Part.Position.LeftArm);
		else
			part = PartDatabase.Create(index);
		SetPart(position, part.gameObject);
	}

	/// <summary>
	/// Mounts obj (a Part) at position; null only empties the slot. A part already there is
	/// destroyed, so take it with Drop first to keep it.
	/// </summary>
	public void SetPart(Part.Position position, GameObject obj)
	{
		if (HasPart(position))
		{
			// A pooled arm comes back as it went: its weapon is deactivated here, so the next
			// owner activates it for itself (else it keeps firing for this player).
			Weapon weapon = parts[(int)position].weapon;
			if (null != weapon && weapon.isActive)
				weapon.Deactivate();
			Pool.Destroy(Drop(position));
		}
		if (null == obj)
			return;

		parts[(int)position] = obj.GetComponent<Part>();
		obj.transform.SetParent(GetMount(position), false);
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localRotation = Quaternion.identity;

		if (null != playerInfo)
			UpdateColor(position);
	}

	/// <summary>
	/// Takes the part off the model and leaves it in the world where it is. Returns its
	/// GameObject, or null for an empty slot.
	/// </summary>
	public GameObject Drop(Part.Position position)
	{
		Part part = parts[(int)position];
		if (null == part)
			return null;

		parts[(int)position] = null;
		part.transform.SetParent(null, true);
		part.OverrideMaterial(null);
		return part.gameObject;
	}

	/// <summary>
	/// Gives the part at position the colours of playerInfo; None colours every part.
	/// </summary>
	public void UpdateColor(Part.Position position)
	{
		PlayerColor color = playerInfo.teamColor;
		for (int i = 0; i < parts.Length; ++i)
		{
			if (null != parts[i] && (position == Part.Position.None || (int)position == i))
			{
				parts[i].SetColor(color);
			}
		}
	}

	/// <summary>
	/// Draws every part with material; null gives the parts their own materials back.
	/// </summary>
	public void OverrideMaterial(Material material)
	{
		for (int i = 0; i < parts.Length; ++i)
		{
			if (null != parts[i])
				parts[i].OverrideMaterial(material);
		}
	}

	public void SetTorsoAngle(float angle)
	{
		torsoAngle = angle;
		torsoTransform.rotation = Quaternion.Euler(0f, torsoAngle, 0f);
	}

	/// <summary>
	/// Turns the whole model; the torso keeps its own world angle.
	/// </summary>
	public void SetLegsAngle(float angle)
	{
		transform.rotation = Quaternion.Euler(0f, angle, 0f);
		SetTorsoAngle(torsoAngle);
	}

	/// <summary>
	/// Runs the legs' walk cycle at speed; 0 holds it still.
	/// </summary>
	public void PlayWalkAnimation(float speed)
	{
		Part legs = parts[(int)Part.Position.Legs];
		if (null == legs)
			return;
		LegsController controller = legs.GetComponent<LegsController>();
		if (null != controller && controller.anim && controller.anim.GetClip(controller.animationName))
		{
			controller.anim[controller.animationName].speed = speed;
		}
	}

	/// <summary>
	/// Plays the torso's own animation (its idle motion) at speed.
	/// </summary>
	public void PlayTorsoAnimation(float speed)
	{
		Part torso = parts[(int)Part.Position.Torso];
		if (null == torso)
			return;
		Animation anim = torso.GetComponentInChildren<Animation>();
		if (null != anim && null != anim.clip)
		{
			anim[anim.clip.name].speed = speed;
			anim.Play(anim.clip.name);
		}
	}

	private static float GetValue(PartInfo info, Stat stat)
	{
		switch (stat)
		{
			case Stat.Speed: return info.speed;
			case Stat.Health: return info.health;
			case Stat.Energy: return info.energy;
			case Stat.EnergyRecharge: return info.energyRechargeRate;
			case Stat.Toughness: return info.toughness;
			case Stat.Acceleration: return info.acceleration;
			case Stat.MagazineSize: return info.magazineSizeModifier;
			case Stat.ReloadSpeed: return info.reloadSpeedModifier;
			case Stat.Cells: return info.fuelConsumption;
		}
		return 0f;
	}

	/// <summary>
	/// Flat stat a weapon brings: energy, energy recharge and cells; 0 for the others.
	/// </summary>
	private static float GetValue(WeaponInfo info, Stat stat)
	{
		switch (stat)
		{
			case Stat.Energy: return info.energy;
			case Stat.EnergyRecharge: return info.energyRechargeRate;
			case Stat.Cells: return info.fuelConsumption;
		}
		return 0f;
	}

	/// <summary>
	/// Sum of the stat over all parts, weapons included, for flat stats such as energy.
	/// </summary>
	public float GetStat(Stat stat)
	{
		float value = 0f;
		for (int i = 0; i < parts.Length; ++i)
		{
			if (null == parts[i])
				continue;
			if (null != parts[i].weapon)
				value += GetValue(parts[i].weapon.info, stat);
			else
				value += GetValue(parts[i].partInfo, stat);
		}
		return value;
	}

	/// <summary>
	/// Product of the stat over the body parts, for multipliers such as speed or health.
	/// </summary>
	public float GetStatMultiplier(Stat stat)
	{
		float value = 1f;
		for (int i = (int)Part.Position.Head; i <= (int)Part.Position.Legs; ++i)
		{
			if (null != parts[i])
				value *= GetValue(parts[i].partInfo, stat);
		}
		return value;
	}
}
