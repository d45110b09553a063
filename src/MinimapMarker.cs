/*
 * Places one map icon, plus an optional direction arrow spawned from the MiniMap prefab, according
 * to the MiniMap's mode. On its first Update the marker records its world position as the target,
 * creates the arrow and registers with MiniMap.instance. In Small mode the icon shows only while
 * the target is off the main camera's screen, pinned to an ellipse around the players. In Large
 * mode it sits at the target, clamped to a rectangle around them.
 */
using MapGenerator;
using UnityEngine;

public class MinimapMarker : MonoBehaviour
{
	/// <summary>
	/// Taken on the first Update; the icon then moves, but placement is always computed from this
	/// value.
	/// </summary>
	public Vector3 originalPosition;

	private bool isInitialized;

	public GameObject directionView;

	public MapIconType type;

	/// <summary>
	/// Recorded in Start before the renderer children move to the MinimapIcons layer, and put back
	/// on the root in Large mode along with the parent.
	/// </summary>
	private int originalLayer;

	private Transform originalParent;

	private Plane groundPlane;

	private ParticleSystem highlight;

	private void Start()
	{
		groundPlane = new Plane(Vector3.up, 0.01f);
		originalLayer = base.gameObject.layer;
		originalParent = base.transform.parent;
		Renderer[] componentsInChildren = GetComponentsInChildren<Renderer>();
		foreach (Renderer obj in componentsInChildren)
		{
			obj.gameObject.layer = LayerMask.NameToLayer("MinimapIcons");
		}
	}

	private void Update()
	{
		if (Singleton<Game>.Instance.gameState != Game.GameState.Running)
		{
			if ((bool)directionView)
			{
				directionView.transform.localScale = Vector3.zero;
			}
			base.transform.localScale = Vector3.zero;
		}
		// Set-up waits for the first Update, so the stored target is wherever the marker sits
		// then.
		if (!isInitialized)
		{
			isInitialized = true;
			originalPosition = base.transform.position;
			if ((bool)MiniMap.instance.directionalArrowPrefab)
			{
				directionView = Object.Instantiate(MiniMap.instance.directionalArrowPrefab);
				highlight = directionView.GetComponentInChildren<ParticleSystem>();
				// Called once highlight is found, so emission starts switched off.
				SetHighlightActive(active: false);
			}
			if ((bool)directionView)
			{
				directionView.gameObject.layer = LayerMask.NameToLayer("MinimapIcons");
			}
			MiniMap.instance.markers.Add(this);
		}
		Vector3 playerCenter = Flatten(Singleton<Game>.Instance.AveragePlayerPosition());
		Vector3 targetPosition = Flatten(originalPosition);
		switch (MiniMap.instance.mode)
		{
		case MiniMap.MinimapMode.Small:
		{
			Vector3 targetScreenPoint = Singleton<CameraController>.Instance.cam.WorldToScreenPoint(targetPosition);
			// In Small mode only targets off the main camera's screen get an icon.
			if (targetScreenPoint.x > (float)Singleton<CameraController>.Instance.cam.pixelWidth || targetScreenPoint.x < 0f || targetScreenPoint.y > (float)Singleton<CameraController>.Instance.cam.pixelHeight || targetScreenPoint.y < 0f)
			{
				Vector3 position = targetPosition;
				Vector3 toTarget = targetPosition - playerCenter;
				Vector3 normalized = toTarget.normalized;
				// Scales the unit direction per axis, so icons lie on an ellipse: direction (0.6,
				// 0, 0.8) with sizes 100 and 56.25 gives offset (60, 0, 45).
				position = playerCenter + new Vector3(normalized.x * MiniMap.instance.iconsOnlyMapXSize, 0f, normalized.z * MiniMap.instance.iconsOnlyMapYSize);
				base.transform.position = position;
				base.transform.localScale = Vector3.one * MiniMap.instance.smallModeIconScale * 0.75f;
				if ((bool)directionView)
				{
					directionView.gameObject.SetActive(value: true);
					directionView.transform.localScale = Vector3.one * MiniMap.instance.smallModeIconScale;
					directionView.transform.rotation = Quaternion.LookRotation(targetPosition - playerCenter, Vector3.up);
				}
			}
			else
			{
				if ((bool)directionView)
				{
					directionView.gameObject.SetActive(value: false);
				}
				// On-screen targets are hidden by zero scale, not by deactivation.
				base.transform.localScale = Vector3.zero;
			}
			base.transform.rotation = Quaternion.identity;
			break;
		}
		case MiniMap.MinimapMode.Large:
		{
			base.transform.parent = originalParent;
			base.gameObject.layer = originalLayer;
			if ((bool)directionView)
			{
				directionView.transform.localScale = Vector3.one * MiniMap.instance.largeModeIconScale;
			}
			// Clamps each axis separately: an X offset of 150 with fullScreenMapXSize 100 becomes
			// 100.
			float clampedOffsetX = Mathf.Clamp(targetPosition.x - playerCenter.x, 0f - MiniMap.instance.fullScreenMapXSize, MiniMap.instance.fullScreenMapXSize);
			float clampedOffsetZ = Mathf.Clamp(targetPosition.z - playerCenter.z, 0f - MiniMap.instance.fullScreenMapYSize, MiniMap.instance.fullScreenMapYSize);
			base.transform.position = playerCenter + new Vector3(clampedOffsetX, 0f, clampedOffsetZ);
			// True when either axis hit its bound, so the target is at or past the rectangle edge
			// and the arrow points from the pinned icon to the real target.
			if (Mathf.Abs(clampedOffsetX) >= MiniMap.instance.fullScreenMapXSize || Mathf.Abs(clampedOffsetZ) >= MiniMap.instance.fullScreenMapYSize)
			{
				if ((bool)directionView)
				{
					directionView.SetActive(value: true);
					directionView.transform.rotation = Quaternion.LookRotation(targetPosition - base.transform.position, Vector3.up);
				}
				// t is deltaTime × 20, which reaches 1 at 20 fps or slower, so the scale snaps
				// there.
				base.transform.localScale = Vector3.Lerp(base.transform.localScale, Vector3.one * MiniMap.instance.largeModeIconScale * 0.75f, Time.deltaTime * 20f);
			}
			else
			{
				if ((bool)directionView)
				{
					directionView.SetActive(value: false);
				}
				base.transform.localScale = Vector3.Lerp(base.transform.localScale, Vector3.one * MiniMap.instance.largeModeIconScale, Time.deltaTime * 20f);
			}
			base.transform.rotation = Quaternion.identity;
			break;
		}
		}
		if ((bool)directionView)
		{
			// Runs after either branch has placed the icon, keeping the arrow 0.25 units above it.
			directionView.transform.position = base.transform.position + Vector3.up * 0.25f;
		}
	}

	public void SetActive(bool active)
	{
		if ((bool)directionView)
		{
			directionView.SetActive(active);
		}
		base.gameObject.SetActive(active);
	}

	/// <summary>
	/// Does nothing when no arrow prefab is set, since highlight is then never found.
	/// </summary>
	public void SetHighlightActive(bool active)
	{
		if ((bool)highlight)
		{
			ParticleSystem.EmissionModule emission = highlight.emission;
			emission.enabled = active;
		}
	}

	/// <summary>
	/// Drops the height so screen tests, directions and clamps all work on the ground plane.
	/// </summary>
	private static Vector3 Flatten(Vector3 v)
	{
		v.y = 0f;
		return v;
	}

	private void OnDrawGizmos()
	{
		// Needs the Game singleton, so gizmos draw only in play mode.
		if (!Application.isPlaying)
		{
			return;
		}
		Vector3 playerCenter = Flatten(Singleton<Game>.Instance.AveragePlayerPosition());
		Vector3 targetPosition = Flatten(originalPosition);
		Gizmos.color = Color.magenta;
		Gizmos.DrawLine(playerCenter, targetPosition);
		Vector3 intersection = targetPosition;
		for (int i = 0; i < 4; i++)
		{
			Vector3 a = playerCenter;
			float x = ((i == 0 || i == 3) ? (0f - MiniMap.instance.iconsOnlyMapXSize) : MiniMap.instance.iconsOnlyMapXSize);
			Vector3 a2 = a + new Vector3(x, 0f, (i == 0 || i == 1) ? MiniMap.instance.iconsOnlyMapYSize : (0f - MiniMap.instance.iconsOnlyMapYSize));
			int nextCornerIndex = (i + 1) % 4;
			Vector3 nextCornerOrigin = playerCenter;
			float x2 = ((nextCornerIndex == 0 || nextCornerIndex == 3) ? (0f - MiniMap.instance.iconsOnlyMapXSize) : MiniMap.instance.iconsOnlyMapXSize);
			Vector3 lineEnd = nextCornerOrigin + new Vector3(x2, 0f, (nextCornerIndex == 0 || nextCornerIndex == 1) ? MiniMap.instance.iconsOnlyMapYSize : (0f - MiniMap.instance.iconsOnlyMapYSize));
			// Casts a 1000-unit ray from the players toward the target and marks where it crosses
			// each side of the icon rectangle.
			if (CityGenerator.LinesIntersect(a2, lineEnd, playerCenter, playerCenter + (targetPosition - playerCenter).normalized * 1000f, out intersection))
			{
				Gizmos.DrawSphere(intersection, 0.5f);
			}
		}
	}
}
