using UnityEngine;

/// <summary>
/// One mountable piece of a player mech: an arm carrying a Weapon, or a head, torso or legs
/// described by a PartInfo. Built by WeaponDatabase.Create and PartDatabase.Create, held by a
/// PlayerModel, and dropped as a PickUp.
/// </summary>
public class Part : MonoBehaviour
{
	/// <summary>
	/// Slot on the mech. The values are the indices of PlayerInfo.parts: 0-1 the weapon arms,
	/// 2-4 the body parts; None comes last and stands for "every slot".
	/// </summary>
	public enum Position
	{
		LeftArm,
		RightArm,
		Head,
		Torso,
		Legs,
		None
	}

	/// <summary>
	/// Kind of item: both arm slots take an Arm (a weapon). None matches every kind.
	/// </summary>
	public enum Type
	{
		Head,
		Torso,
		Legs,
		Arm,
		None
	}

	/// <summary>
	/// Which database entries a lookup returns. UnlockedOnly and VisibleOnly are the loadout
	/// menu's names: it lists unlocked items only, or every item that is not disabled (locked
	/// ones shown too).
	/// </summary>
	public enum Filter
	{
		All,
		Enabled,
		Unlocked,
		Locked,
		UnlockedOnly = Unlocked,
		VisibleOnly = Enabled
	}

	/// <summary>
	/// Set for arms only.
	/// </summary>
	public Weapon weapon;

	/// <summary>
	/// Set for head, torso and legs only.
	/// </summary>
	public PartInfo partInfo;

	public bool isDroppedByDepot;

	public Renderer[] renderers = new Renderer[0];

	private Material[] materials;

	public ItemInfo itemInfo
	{
		get { return null != weapon ? (ItemInfo)weapon.info : partInfo; }
	}

	/// <summary>
	/// Index in the weapon list for arms, in the part list otherwise.
	/// </summary>
	public int index
	{
		get { return itemInfo.index; }
	}

	public string displayName
	{
		get { return itemInfo.displayName; }
	}

	public Type type
	{
		get { return null != weapon ? Type.Arm : partInfo.type; }
	}

	/// <summary>
	/// An arm belongs to the side its weapon was built for; a body part to the slot of its type.
	/// </summary>
	public Position position
	{
		get
		{
			if (null != weapon)
				return weapon.isLeft ? Position.LeftArm : Position.RightArm;
			switch (partInfo.type)
			{
				case Type.Head: return Position.Head;
				case Type.Torso: return Position.Torso;
				case Type.Legs: return Position.Legs;
			}
			return Position.None;
		}
	}

	public static Position OtherArm(Position position)
	{
		return position == Position.LeftArm ? Position.RightArm : Position.LeftArm;
	}

	public static Type GetType(Position position)
	{
		switch (position)
		{
			case Position.LeftArm:
			case Position.RightArm:
				return Type.Arm;
			case Position.Head: return Type.Head;
			case Position.Torso: return Type.Torso;
			case Position.Legs: return Type.Legs;
		}
		return Type.None;
	}

	public void SetRenderers(Renderer[] renderers_)
	{
		renderers = renderers_;
		materials = null;
	}

	/// <summary>
	/// The part's own materials, copied from the renderers on first use so that colouring one
	/// player's part does not change the shared asset.
	/// </summary>
	private Material[] GetMaterials()
	{
		if (null == materials)
		{
			materials = new Material[renderers.Length];
			for (int i = 0; i < renderers.Length; ++i)
			{
				materials[i] = renderers[i].material;
			}
		}
		return materials;
	}

	/// <summary>
	/// Sets the player colours on the part's own materials.
	/// </summary>
	public void SetColor(PlayerColor color)
	{
		Material[] mats = GetMaterials();
		for (int i = 0; i < mats.Length; ++i)
		{
			mats[i].SetColor("_DecalCol1", color.decal1);
			mats[i].SetColor("_DecalCol2", color.decal2);
			mats[i].SetColor("_DecalCol3", color.decal3);
		}
	}

	/// <summary>
	/// Draws every renderer with material (stealth, hologram, locked preview); null puts the
	/// part's own materials back.
	/// </summary>
	public void OverrideMaterial(Material material)
	{
		Material[] mats = GetMaterials();
		for (int i = 0; i < renderers.Length; ++i)
		{
			renderers[i].sharedMaterial = null != material ? material : mats[i];
		}
	}
}
