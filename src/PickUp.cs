/*
 * Makes an object collectible by players standing inside a sphere trigger around it. Trigger
 * events fill a list of nearby players. Each frame Update filters them through CanPickUp, shows
 * one HUD prompt with the fuel cost difference, keeps it over the object and watches for a press
 * or a long enough hold. PickUpObject, guarded by pickedUp, then hands a part to the player or
 * sends OnPickUp to the target. A positive lifetime removes the pickup and its part once it runs
 * out.
 */
using UnityEngine;
using System.Collections.Generic;

public class PickUp : MonoBehaviour {
	public delegate void OnPickedUpDelegate();
	public OnPickedUpDelegate OnPickedUp {
		get;
		set;
	}

	public Color markerColor;
	public GameObject target;
	public float holdTime = 1f;
	public bool autoPickUp = false;
	public float lifetime = 0f;

	float timer = 0f;
	Part part;

	GameObject tipObj;
	public bool pickedUp = false;
	public Objective pickupObjective;

	/// <summary>
	/// Returns any child PickUp not yet collected instead of adding another. A hold of -1 switches
	/// to automatic pick-up on entry. A Part gets a rotation-locked Rigidbody and a Debris-layer
	/// BoxCollider sized by slot; arms also have their weapon deactivated.
	/// </summary>
	public static PickUp Attach(GameObject obj, float radius = 1f, float hold = 1f) {
		if (null == obj)
			return null;

		PickUp pickup = null;
		var pickups = obj.GetComponentsInChildren<PickUp>();
		for (var i = 0; i < pickups.Length; i++) {
			if (!pickups[i].pickedUp) {
				pickup = pickups[i];
				break;
			}
		}

		if (null != pickup)
			return pickup;

		var part = obj.GetComponent<Part>();

		pickup = new GameObject("PickUp").AddComponent<PickUp>();
		pickup.transform.SetParent(obj.transform, false);
		pickup.target = obj;
		pickup.autoPickUp = hold == -1f;
		pickup.holdTime = hold;
		pickup.SetRadius(radius);

		if (null != part) {
			pickup.part = part;
			var rb = obj.GetComponent<Rigidbody>();
			if (null == rb)
				rb = obj.AddComponent<Rigidbody>();

			rb.freezeRotation = true;
		
			var col = obj.GetComponent<BoxCollider>();
			if (null == col)
				col = obj.AddComponent<BoxCollider>();
			col.gameObject.layer = LayerMask.NameToLayer("Debris");

			switch (part.position) {
				case Part.Position.LeftArm:
				case Part.Position.RightArm:
					col.size = new Vector3(0.2f, 1f, 0.2f);
					col.center = new Vector3(0.5f, 1f, 0f);
					part.weapon.Deactivate();
					break;
				case Part.Position.Head:
				{
					var scale = 0.4f;
					col.size = new Vector3(scale, scale, scale);
					break;
				}
				case Part.Position.Torso:
				{
					var scale = 0.6f;
					col.size = new Vector3(scale, scale, scale);
					break;
				}
				case Part.Position.Legs:
				{
					var scale = 0.6f;
					col.size = new Vector3(scale, scale, scale);
					break;
				}
			}
		}

		return pickup;
	}

	/// <summary>
	/// Resets per-use state on every enable, so a reused instance starts uncollected with no
	/// tracked players or prompt.
	/// </summary>
	void OnEnable() {
		pickedUp = false;
		timer = 0f;
		players.Clear();

		if (null != tipObj) {
			GameHUD.Instance.ReleaseButtonPrompt(tipObj);
			tipObj = null;
		}
	}

	/// <summary>
	/// Non-part pickups use markerColor, depot-dropped parts the marker's depot colour, and other
	/// parts keep its default colour.
	/// </summary>
	void Start() {

		PickupMarker marker = Instantiate(
			Singleton<Game>.Instance.pickupMarkerPrefab,
			new Vector3(transform.position.x, 0.1f, transform.position.z),
			Quaternion.identity) as PickupMarker;
		marker.transform.parent = transform;
		marker.transform.position = new Vector3(transform.position.x, 0.1f, transform.position.z);

		if (part == null) {
			marker.color = markerColor;
		}
		else {
			if (part.isDroppedByDepot)
			{
				marker.color = marker.depotItemColor;
				marker.isDepotItem = true;
			}
		}
	}

	void Update() {
		timer += Time.deltaTime;
		// A lifetime of 0 disables expiry; timer counts from the last enable.
		if (lifetime > 0 && timer > lifetime) {

			pickedUp = true;

			if (null != tipObj) {
				GameHUD.Instance.ReleaseButtonPrompt(tipObj);
				tipObj = null;
			}

			if (part) {

				Destroy(target.GetComponent<Rigidbody>());
				Destroy(target.GetComponent<Collider>());
				Pool.Destroy(part.gameObject);

			}
		
			Pool.Destroy(gameObject);

			return;
		}
		
		List<Player> pls = new List<Player>();
		foreach (var p in players) {
			if (CanPickUp(p.player)) {
				pls.Add(p);
			}
		}

		// The prompt is built once, for the first eligible player, and not rebuilt while it stays
		// open.
		if (null == tipObj && pls.Count > 0) {

			var cost = 0;

			// Cost is the new part's fuelConsumption minus the equipped one, rounded up: 3.2
			// against 1.5 gives ceil(1.7) = 2, shown "+2"; 1.0 against 2.5 gives ceil(-1.5) = -1,
			// shown "-1". An empty slot costs the full value.
			if (!Game.Instance.isCompetitve && null != part)
			{
				switch (part.type)
				{
					case Part.Type.Head:
						if (pls[0].player.model.HasPart(Part.Position.Head)) {
							cost = Mathf.CeilToInt(part.partInfo.fuelConsumption - pls[0].player.model.GetPart(Part.Position.Head).partInfo.fuelConsumption);
						}
						else {
							cost = Mathf.CeilToInt(part.partInfo.fuelConsumption);
						}
						break;
					case Part.Type.Torso:
						if (pls[0].player.model.HasPart(Part.Position.Torso)) {
							cost = Mathf.CeilToInt(part.partInfo.fuelConsumption - pls[0].player.model.GetPart(Part.Position.Torso).partInfo.fuelConsumption);
						}
						else {
							cost = Mathf.CeilToInt(part.partInfo.fuelConsumption);
						}
						break;
					case Part.Type.Legs:
						if (pls[0].player.model.HasPart(Part.Position.Legs))
						{
							cost = Mathf.CeilToInt(part.partInfo.fuelConsumption - pls[0].player.model.GetPart(Part.Position.Legs).partInfo.fuelConsumption);
						}
						else
						{
							cost = Mathf.CeilToInt(part.partInfo.fuelConsumption);
						}
						break;
					case Part.Type.Arm:
						var wpn = part.weapon.info;
						// If either arm is empty the full weapon cost is shown, whichever side
						// this part belongs to.
						if (!pls[0].player.model.HasPart(Part.Position.LeftArm) || !pls[0].player.model.HasPart(Part.Position.RightArm))
						{
							cost = Mathf.CeilToInt(wpn.fuelConsumption);
						}
						else
						{
							if (part.position == Part.Position.LeftArm)
							{
								cost = Mathf.CeilToInt(wpn.fuelConsumption - pls[0].player.model.GetPart(Part.Position.LeftArm).weapon.info.fuelConsumption);
							}
							else if (part.position == Part.Position.RightArm)
							{
								cost = Mathf.CeilToInt(wpn.fuelConsumption - pls[0].player.model.GetPart(Part.Position.RightArm).weapon.info.fuelConsumption);
							}
						}
						break;
				}
			}

			tipObj = GameHUD.Instance.GetButtonPrompt(pls[0].player.info.slot, holdTime > 0 ? "HOLD" : "", null != part && null != part.displayName ? 
				"TO PICK-UP\n" + part.displayName.ToUpper() + (cost != 0 ? "\n" + (cost < 0 ? "" : "+") + cost.ToString() + " <color=#0000>$</color>" : "") : "");
		}
		else if (null != tipObj && pls.Count == 0) {
			GameHUD.Instance.ReleaseButtonPrompt(tipObj);
			tipObj = null;
		}

		// Converts the world position to screen space each frame while keeping the prompt's own
		// depth.
		if (null != tipObj) {
			Vector3 pos = Camera.main.WorldToScreenPoint(transform.position);
			RectTransform rect = (RectTransform)tipObj.transform;
			pos.z = rect.position.z;
			rect.position = pos;
		}

		// holdTime 0 needs a single press; otherwise each player's holdTimer accumulates while the
		// button is held. At most one pick-up happens per frame.
		foreach (var pl in pls) {
			if (holdTime == 0) {
				if (pl.player.info.input.GetButtonDown(InputButton.Action)) {
					PickUpObject(pl.player);
					break;
				}
			}
			else {
				if (pl.player.info.input.GetButton(InputButton.Action)) {
					pl.holdTimer += Time.deltaTime;
					if (pl.holdTimer >= holdTime) {
						PickUpObject(pl.player);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// pickedUp limits this to one run per use; OnPickedUp fires before the item changes hands.
	/// </summary>
	void PickUpObject(PlayerController byPlayer) {
		if (pickedUp)
			return;
		if (!byPlayer.enabled)
			return;

		pickedUp = true;

		if (OnPickedUp != null)
			OnPickedUp.Invoke();

		if (null != tipObj) {
			GameHUD.Instance.ReleaseButtonPrompt(tipObj);
			tipObj = null;
		}

		if (null == target)
			target = gameObject;

		// The target's Rigidbody and collider are removed before the player takes the part; then
		// only this pickup object is destroyed.
		if (null != part) {
			Destroy(target.GetComponent<Rigidbody>());
			Destroy(target.GetComponent<Collider>());
			byPlayer.PickUpPart(part.position, target);

			Destroy(gameObject);
		}
		else {
			target.SendMessage("OnPickUp", byPlayer);
		}

		if (pickupObjective){
			pickupObjective.status = Objective.ObjectiveStatus.Success;
		}
	}

	/// <summary>
	/// Part pickups need CanPickUpParts; a non-torso part for a player who cannot consume pickups
	/// is allowed only with a torso equipped, and that answer skips the enabled check.
	/// </summary>
	public bool CanPickUp(PlayerController player) {
		if (null != part) {

			if (!player.CanPickUpParts) {
				return false;
			}

			if (part.position != Part.Position.Torso) {
				if (!player.canConsumePartPickUps) {
					return player.model.HasPart(Part.Position.Torso);
				}
			}
		
		}

		return player.enabled;
	}

	/// <summary>
	/// Adds a trigger sphere only when this object has no collider; otherwise the radius is
	/// ignored.
	/// </summary>
	public void SetRadius(float radius) {
		if (null == GetComponent<Collider>()) {
			var col = gameObject.AddComponent<SphereCollider>();
			col.isTrigger = true;
			col.radius = radius;
		}
	}

	List<Player> players = new List<Player>();

	/// <summary>
	/// Duplicates are ignored, so repeated trigger entries track a player once.
	/// </summary>
	void AddPlayer(PlayerController pl) {
		for (var i = 0; i < players.Count; i++) {
			if (players[i].player == pl) {
				return;
			}
		}

		players.Add(new Player() { player = pl });
	}

	void RemovePlayer(PlayerController pl) {
		for (var i = 0; i < players.Count; i++) {
			if (players[i].player == pl) {
				players.RemoveAt(i);
				return;
			}
		}
	}

	/// <summary>
	/// Auto mode collects at once, except that a health power-up is left for a player already at
	/// full health; otherwise the player is only tracked.
	/// </summary>
	void OnTriggerEnter(Collider other) {
		PlayerController pl = other.GetComponent<PlayerController>();
		if (null != pl && pl.isActive && pl.enabled) {
			if (autoPickUp) {

				var powerUp = GetComponent<PowerUp>();
				if (null != powerUp) {
					if (powerUp.info.type == PowerUpInfo.Type.Health && pl.health >= pl.maxHealth)
						return;
				}

				PickUpObject(pl);
			}
			else {
				AddPlayer(pl);
			}
		}
	}

	void OnTriggerExit(Collider other) {
		PlayerController pl = other.GetComponent<PlayerController>();
		if (null != pl && !autoPickUp) {
			RemovePlayer(pl);
		}
	}

	/// <summary>
	/// Hold progress for one player, kept while that player stays in range.
	/// </summary>
	public class Player {
		public PlayerController player;
		public float holdTimer = 0f;
	}
}
