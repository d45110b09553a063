/*
 * Drives a pitched camera rig that follows the enabled players on the ground plane and zooms out
 * as they spread apart. Each frame Update rebuilds the follow list, then recomputes zoom and the
 * border clamps. FixedUpdate damps the rig position and zoom distance toward their targets, and
 * LateUpdate sets the next position target from the group's centre. UpdateCameraBounds projects
 * the viewport's bottom and top edges onto a horizontal plane to get a trapezoid footprint, and
 * GetViewportPoint and GetWorldPoint convert between that footprint and world XZ. PVPOverride
 * short-circuits the per-frame, bounds and follow methods.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class CameraController : Singleton<CameraController>
{
	/// <summary>
	/// When true, Update, FixedUpdate, LateUpdate, UpdateTransformPosition, UpdateCameraBounds,
	/// UpdateFollowTargets, ResetPosition and UpdateZoom all return early, so the rig keeps
	/// whatever transform it already has.
	/// </summary>
	public bool PVPOverride = false;
	public bool enableOnAwake = true;

	public Vector3 offset = Vector3.zero;
	/// <summary>
	/// Base distance of the child camera behind the rig along its local -Z. The damped zoomDistance
	/// is added on top of it.
	/// </summary>
	public float distance = 82;
	public float angle = 60.0f;
	public float zoomSmoothTime = 0.3f;
	public float movementSmoothTime = 0.3f;
	/// <summary>
	/// maxZoomOut is the extra distance at full zoom, zoom is the 0..1 value from ZoomValue, and
	/// zoomOutLimit acts as a floor on zoom. For example, zoom 0.25, zoomOutLimit 0.5 and
	/// maxZoomOut 40 give a target of 20.
	/// </summary>
	public float maxZoomOut;
	public float zoom;
	public float zoomOutLimit;

	Camera _camera;

	public float nearClipPlane { get { return null != cam ? cam.nearClipPlane : 0.0f; } set { if(null != cam) cam.nearClipPlane = value; } }
	public float farClipPlane { get { return null != cam ? cam.farClipPlane : 0.0f; } set { if(null != cam) cam.farClipPlane = value; } }
	public float fieldOfView { get { return null != cam ? cam.fieldOfView : 0.0f; } set { if(null != cam) cam.fieldOfView = value; } }

	/// <summary>
	/// Cached lazily from the children. The clip-plane and field-of-view properties above read 0
	/// and ignore writes when no camera is found.
	/// </summary>
	public Camera cam { get { if(null == _camera) _camera = GetComponentInChildren<Camera>(); return _camera; } }

	Vector3 localPosition_;
	/// <summary>
	/// Logical rig position on the ground, without offset or shake. The setter turns NaN components
	/// into 0 so they never reach the transform, then writes the transform as this value plus
	/// offset plus shakeOffset.
	/// </summary>
	Vector3 localPosition { 
		get{ return localPosition_; }
		set{
			if(float.IsNaN(value.x))
				value.x = 0;
			if(float.IsNaN(value.y))
				value.y = 0;
			if(float.IsNaN(value.z))
				value.z = 0;
			localPosition_ = value;
			transform.localPosition = localPosition_ + offset + shakeOffset;
		}
	}

	/// <summary>
	/// Current damped extra distance. In play mode FixedUpdate moves it toward targetZoomDistance;
	/// in edit mode Update copies the target straight across.
	/// </summary>
	float zoomDistance = 0;
	float targetZoomDistance { get { return Mathf.Max(zoom, zoomOutLimit) * maxZoomOut; } }

	float zoomVelocity;
	Vector2 targetPosition;
	Vector2 cameraVelocity;

	/// <summary>
	/// Reused between frames. Only the first followTargetCount entries are valid, and
	/// UpdateFollowTargets enlarges the array when there are more players than slots.
	/// </summary>
	Transform[] followTargetBuffer = new Transform[4];
	int followTargetCount = 0;

	/// <summary>
	/// Replaces the buffer with a new array of maxSize and drops the previous entries. The array
	/// can still grow later on demand.
	/// </summary>
	public void CreateFollowTargetBuffer(int maxSize)
	{
		followTargetBuffer = new Transform[maxSize];
	}

	/// <summary>
	/// World XZ of the footprint's centre, which is the rig position plus the centre offset from
	/// the last bounds update.
	/// </summary>
	public Vector2 cameraCenterPosition { get { return new Vector2(localPosition.x, localPosition.z) + cameraCenterOffset; } }

	public CanvasGroup borderCanvasGroup;

	/// <summary>
	/// Horizontal plane near y = 0 that the viewport corner rays are cast against.
	/// </summary>
	Plane plane;
	/// <summary>
	/// For each edge, x is the full width of that edge of the footprint and y is its Z distance
	/// from the rig position.
	/// </summary>
	Vector2 cameraTop;
	Vector2 cameraBottom;
	/// <summary>
	/// cameraCenterSize is the average of the two edge widths by the depth between the edges.
	/// cameraCenterOffset is the offset from the rig to the footprint's centre.
	/// </summary>
	Vector2 cameraCenterSize;
	Vector2 cameraCenterOffset;

	public float borderTopLimit = 0;
	public float borderBottomLimit = 0;
	public float borderSideLimit = 0;
	/// <summary>
	/// x is the group-to-border size ratio at which the warning starts and y the ratio at which it
	/// is full. A y of 0 turns the warning off. zoomLimit uses the same scheme for zoom.
	/// </summary>
	public Vector2 borderWarningLimit = new Vector2();
	public Vector2 zoomLimit;

	/// <summary>
	/// Fraction of the group's world depth that GetGroupCenter adds to the target Z.
	/// </summary>
	public float groupHeightOffset = 0;

	/// <summary>
	/// Border size captured at Awake. ZoomValue compares against it, because the live border grows
	/// as the camera zooms out and would otherwise shrink the ratio it measures.
	/// </summary>
	Vector2 originalBorderSize;

	Vector2 screenSize;

	/// <summary>
	/// The order matters here: the plane has to exist and the camera has to be placed, which also
	/// computes cameraCenterSize, before GetBorderSize reads it.
	/// </summary>
	void Awake()
	{
		plane = new Plane(Vector3.up, 0.001f);
		cam.clearStencilAfterLightingPass = true;
		cam.enabled = enableOnAwake;
		UpdateTransformPosition();
		originalBorderSize = GetBorderSize();
	}

	public float shakeDuration = 0.50f;
	public float shakeMagnitude = 0.1f;
	Vector3 shakeOffset;

	public void Shake()
	{
		if (false == Settings.current.enableCameraShake)
			return;

		StartCoroutine(ShakeCamera());
	}

	/// <summary>
	/// The damper stays at 1 for the first 75% of the duration and then falls linearly to 0. For
	/// example, at 87.5% the value 4*0.875-3 = 0.5 gives a damper of 0.5. The loop ends early if
	/// the game stops, and shakeOffset is zeroed afterwards in both cases.
	/// </summary>
	IEnumerator ShakeCamera()
	{
		float elapsed = 0.0f;
		while (elapsed < shakeDuration)
		{
			if (false == Game.isRunning)
				break;
			elapsed += Time.deltaTime;
			float percentComplete = elapsed / shakeDuration;
			float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);
			// Random values in [-1, 1] for the X and Z jitter; Y is not shaken.
			float x = Random.value * 2.0f - 1.0f;
			float y = Random.value * 2.0f - 1.0f;
			x *= shakeMagnitude * damper;
			y *= shakeMagnitude * damper;
			shakeOffset = new Vector3(x, 0, y);
			// Assigning localPosition to itself rewrites the transform with the new shakeOffset.
			localPosition = localPosition;
			yield return null;
		}
		shakeOffset = Vector3.zero;
	}
	
	/// <summary>
	/// Flattens the logical position to y = 0, pitches the rig by angle, then places the camera and
	/// recomputes the footprint.
	/// </summary>
	public void UpdateTransformPosition()
	{
		if (PVPOverride)
			return;

		var pos = localPosition;
		pos.y = 0;
		localPosition = pos;

		transform.localRotation = Quaternion.Euler(angle, 0, 0);
		UpdateCameraPosition();
	}

	void UpdateCameraPosition()
	{
		cam.transform.localRotation = Quaternion.identity;
		// Because the camera sits on the rig's local -Z axis, the rig's pitch points it down at
		// the rig origin.
		cam.transform.localPosition = new Vector3(0, 0, -distance - zoomDistance);
		UpdateCameraBounds();
	}

	/// <summary>
	/// Casts rays through the bottom-left and top-left viewport corners. The width of each edge is
	/// twice the corner's X distance from the rig, with offset.x compensated. For example, with the
	/// rig and offset at x = 0, a bottom-left hit at x = -10 gives cameraBottom.x = 20.
	/// </summary>
	void UpdateCameraBounds()
	{
		if (PVPOverride)
			return;

		if (false == Application.isPlaying)
			plane = new Plane(Vector3.up, 0.001f);
		var localPosition = this.localPosition;
		Ray ray;
		float distance;
		Vector3 pt;

		ray = cam.ViewportPointToRay(new Vector3(0, 0, 0));
		plane.Raycast(ray, out distance);
		pt = ray.GetPoint(distance);
		cameraBottom = new Vector2((localPosition.x - pt.x + offset.x) * 2, pt.z - localPosition.z);

		ray = cam.ViewportPointToRay(new Vector3(0, 1, 0));
		plane.Raycast(ray, out distance);
		pt = ray.GetPoint(distance);
		cameraTop = new Vector2((localPosition.x - pt.x + offset.x) * 2, pt.z - localPosition.z);

		// With bottom y = 5 and top y = 45, the centre depth is 40 and the centre offset Z is 5 +
		// 20 = 25.
		cameraCenterSize = new Vector2((cameraTop.x + cameraBottom.x) / 2, cameraTop.y - cameraBottom.y);
		cameraCenterOffset = new Vector2(offset.x, cameraBottom.y + cameraCenterSize.y * 0.5f);
	}

	/// <summary>
	/// Collects the transforms of enabled players that are not ignored by the camera. If none of
	/// them is active, the count is set back to 0, so the camera stops following and the border
	/// logic switches off.
	/// </summary>
	void UpdateFollowTargets()
	{
		if (PVPOverride)
			return;

		followTargetCount = 0;

		if (Game.Exists && Game.instance.players.Count > followTargetBuffer.Length)
			followTargetBuffer = new Transform[Game.instance.players.Count];

		bool hasActivePlayer = false;

		if (Game.Exists)
		{
			foreach (var pl in Game.Instance.players)
			{
				if (false == pl.enabled || pl.isIgnoredInCamera)
					continue;

				if (pl.isActive)
					hasActivePlayer = true;

				followTargetBuffer[followTargetCount] = pl.transform;
				++followTargetCount;
			}
		}

		if (false == hasActivePlayer)
			followTargetCount = 0;
	}

	/// <summary>
	/// Sets the damping target that FixedUpdate moves toward. Passing instant also snaps the
	/// logical position straight there.
	/// </summary>
	public void SetPosition(Vector2 pos, bool instant = false)
	{
		targetPosition = pos;
		if(instant)
			localPosition = new Vector3(pos.x, 0, pos.y);
	}

	/// <summary>
	/// The follow list is refreshed before UpdateZoom and UpdateBorder because both read
	/// followTargetCount and the buffer. In edit mode zoom is applied at once and the whole
	/// transform is rebuilt instead.
	/// </summary>
	void Update()
	{
		if (PVPOverride)
			return;

		if (false == Application.isPlaying)
		{
			zoomDistance = targetZoomDistance;
			UpdateTransformPosition();
		}
		else
			UpdateFollowTargets();

		UpdateZoom();
		UpdateBorder();
	}

	/// <summary>
	/// Position and zoom are damped in the fixed step. The camera is repositioned, and the bounds
	/// recomputed, only when zoomDistance actually changed.
	/// </summary>
	void FixedUpdate()
	{
		if (PVPOverride)
			return;

		if (Application.isPlaying)
		{
			var newPosition = localPosition;
			newPosition = Vector2.SmoothDamp(new Vector2(newPosition.x, newPosition.z), targetPosition, ref cameraVelocity, movementSmoothTime);
			localPosition = new Vector3(newPosition.x, 0, newPosition.y);

			var prevZoomDistance = zoomDistance;
			zoomDistance = Mathf.SmoothDamp(zoomDistance, targetZoomDistance, ref zoomVelocity, zoomSmoothTime);
			if (prevZoomDistance != zoomDistance)
				UpdateCameraPosition();
		}
	}

	/// <summary>
	/// Runs after the targets have moved this frame. The target it sets is picked up by the next
	/// FixedUpdate.
	/// </summary>
	void LateUpdate()
	{
		if (PVPOverride)
			return;

		if (false == Application.isPlaying)
			return;

		if (followTargetCount > 0)
		{
			SetPosition(GetGroupCenter());
		}
	}

	/// <summary>
	/// Refreshes the follow list immediately and snaps to the group centre, without waiting for the
	/// next Update or any damping.
	/// </summary>
	public void ResetPosition()
	{
		if (PVPOverride)
			return;

		UpdateFollowTargets();
		if (followTargetCount > 0)
		{
			SetPosition(GetGroupCenter(), true);
		}
	}

	void UpdateZoom()
	{
		if (PVPOverride)
			return;

		zoom = ZoomValue();
	}

	/// <summary>
	/// Corners in rig-relative XZ, in the order top-left, top-right, bottom-right, bottom-left. The
	/// y values are measured from the rig position, not from the footprint centre.
	/// </summary>
	public Vector2[] GetScaledCorners(float scale) {
		Vector2[] corners = new Vector2[4];
		corners[0] = new Vector2(-cameraTop.x * 0.5f, cameraTop.y);
		corners[1] = new Vector2(cameraTop.x * 0.5f, cameraTop.y);
		corners[2] = new Vector2(cameraBottom.x * 0.5f, cameraBottom.y);
		corners[3] = new Vector2(-cameraBottom.x * 0.5f, cameraBottom.y);
		if(scale != 1)
		{
			for(int i=0; i<4; ++i) {
				corners[i] *= scale;
			}
		}
		return corners;
	}

	/// <summary>
	/// Rectangle centred on the origin with the average width and the depth of the footprint.
	/// </summary>
	public Rect GetCameraBounds()
	{
		return new Rect(-cameraCenterSize.x * 0.5f, -cameraCenterSize.y * 0.5f, cameraCenterSize.x, cameraCenterSize.y);
	}

	/// <summary>
	/// Normalises the depth from the bottom edge to get v, interpolates the edge width at that
	/// depth, then normalises x across that width; values outside 0..1 are off the footprint. For
	/// example, bottom y 5, depth 40, rig at 0, world z 25 gives v 0.5; widths 20 and 60 give 40;
	/// world x 10 gives (10+20)/40 = 0.75.
	/// </summary>
	public Vector2 GetViewportPoint(Vector2 worldPos) {
		var pt = Vector2.zero;
		float rectPointY = (worldPos.y - localPosition.z - cameraBottom.y) / cameraCenterSize.y;
		float rectWidth = cameraBottom.x + (cameraTop.x - cameraBottom.x) * rectPointY;
		float value = (worldPos.x - localPosition.x + rectWidth * 0.5f) / rectWidth;
		pt = new Vector2(value, rectPointY);
		return pt;
	}

	/// <summary>
	/// Inverse of GetViewportPoint: it interpolates the width at viewport.y, then maps x across it
	/// and y along the depth, relative to the rig position.
	/// </summary>
	public Vector2 GetWorldPoint(Vector2 viewport) {
		var pt = Vector2.zero;
		float rectWidth = cameraBottom.x + (cameraTop.x - cameraBottom.x) * viewport.y;
		float rectPointY = viewport.y * cameraCenterSize.y + cameraBottom.y + localPosition.z;
		pt.y = rectPointY;
		pt.x = viewport.x * rectWidth - rectWidth * 0.5f + localPosition.x;
		return pt;
	}

	/// <summary>
	/// Needs at least two targets. It takes the larger of the group-to-border width and height
	/// ratios and remaps it from the x..y range to 0..1. For example, limits (0.6, 1) and a ratio
	/// of 0.8 give 0.5.
	/// </summary>
	public float BorderWarningValue()
	{
		if (2 > followTargetCount || 0 == borderWarningLimit.y)
			return 0;
		var borderSize = GetBorderSize();
		var groupSize = GetGroupSize();

		float side = groupSize.x / borderSize.x;
		float vertical = groupSize.y / borderSize.y;
		if (vertical > side)
			side = vertical;

		side -= borderWarningLimit.x;
		side /= borderWarningLimit.y - borderWarningLimit.x;

		return Mathf.Clamp01(side);
	}

	/// <summary>
	/// Uses the same remap as BorderWarningValue, but against originalBorderSize. With no targets
	/// the group size is zero, so the ratio starts from 0.
	/// </summary>
	public float ZoomValue() {
		if (followTargetCount == 1 || 0 == zoomLimit.y)
			return 0;
		var borderSize = originalBorderSize;
		var groupSize = GetGroupSize();
		
		float side = groupSize.x / borderSize.x;
		float vertical = groupSize.y / borderSize.y;
		if (vertical > side)
			side = vertical;

		side -= zoomLimit.x;
		side /= zoomLimit.y - zoomLimit.x;

		return Mathf.Clamp01(side);
	}

	/// <summary>
	/// Takes the centre of the group's viewport bounds, maps it back to the world and adds
	/// groupHeightOffset times the group's world depth. With a single target the group size is
	/// zero, so no offset is added.
	/// </summary>
	public Vector2 GetGroupCenter()
	{
		if (followTargetCount == 0)
			return new Vector2(localPosition.x, localPosition.z);

		var center = Vector2.zero;

		var rect = GetGroupBounds01();
		center = new Vector2(rect.x + rect.width*0.5f, rect.y + rect.height*0.5f);

		return GetWorldPoint(center) + new Vector2(0, groupHeightOffset * GetGroupSize().y);
	}

	/// <summary>
	/// The min values accumulate in x and y and the max values in width and height, which start at
	/// float.MinValue so the first point sets them. They are then turned into sizes.
	/// </summary>
	public Rect GetGroupBounds01()
	{
		if (followTargetCount == 0)
			return new Rect();

		var rect = new Rect(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);

		for(int i=0; i<followTargetCount; ++i) {
			Vector3 pos = followTargetBuffer[i].position;
			Vector2 pt2 = GetViewportPoint(new Vector2(pos.x, pos.z));
			
			rect.x = Mathf.Min(rect.x, pt2.x);
			rect.y = Mathf.Min(rect.y, pt2.y);
			rect.width = Mathf.Max(rect.width, pt2.x);
			rect.height = Mathf.Max(rect.height, pt2.y);
		}
		rect.width -= rect.x;
		rect.height -= rect.y;

		return rect;
	}

	/// <summary>
	/// Viewport bounds scaled to world units by the average footprint size. Because the real width
	/// varies with depth, the result is approximate. One or no target gives zero.
	/// </summary>
	public Vector2 GetGroupSize()
	{
		if (1 >= followTargetCount)
			return Vector2.zero;

		var rect = new Rect(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);

		for(int i=0; i<followTargetCount; ++i) {
			Vector3 pos = followTargetBuffer[i].position;
			Vector2 pt2 = GetViewportPoint(new Vector2(pos.x, pos.z));
			
			rect.x = Mathf.Min(rect.x, pt2.x);
			rect.y = Mathf.Min(rect.y, pt2.y);
			rect.width = Mathf.Max(rect.width, pt2.x);
			rect.height = Mathf.Max(rect.height, pt2.y);
		}
		rect.width -= rect.x;
		rect.height -= rect.y;

		return new Vector2(rect.width * cameraCenterSize.x, rect.height * cameraCenterSize.y);
	}

	/// <summary>
	/// The side limit removes borderSideLimit times the half-width from each side; the top and
	/// bottom limits each remove their fraction of the half-depth. For example, a size of (40, 40)
	/// with side 0.2, top 0.1 and bottom 0.3 gives (32, 32).
	/// </summary>
	public Vector2 GetBorderSize()
	{
		return new Vector2(cameraCenterSize.x - cameraCenterSize.x*0.5f * borderSideLimit * 2, cameraCenterSize.y - cameraCenterSize.y*0.5f * borderTopLimit - (cameraCenterSize.y * 0.5f) * borderBottomLimit);
	}

	/// <summary>
	/// Measures against an axis-aligned rectangle of the average footprint size around the
	/// footprint centre. An axis stays at -1 when the point is within range on that axis. The
	/// result is that axis's gap alone, or the smaller gap when both axes are outside; for example,
	/// 3 to the left and 5 above gives 3.
	/// </summary>
	public float DistanceToScreen(Vector2 point) {
		var r = new Rect(cameraCenterPosition.x - cameraCenterSize.x * 0.5f, cameraCenterPosition.y - cameraCenterSize.y * 0.5f, cameraCenterSize.x, cameraCenterSize.y);
		if(r.Contains(point)){
			return 0.0f; //already in screen
		}
			
		var distance = -Vector2.one;

		if(point.x < r.xMin){
			distance.x = (r.xMin - point.x);
		}
		else if(point.x > r.xMax){
			distance.x = (point.x - r.xMax);
		}
		
		if(point.y < r.yMin){
			distance.y = (r.yMin - point.y);
		}
		else if(point.y > r.yMax){
			distance.y = (point.y - r.yMax);
		}
		if(distance.y < 0)
			return distance.x;
		else if(distance.x < 0)
			return distance.y;
		else
			return Mathf.Min(distance.x, distance.y);
	}

	/// <summary>
	/// Tests in pixel screen space using the cached _camera. The second overload shrinks the
	/// accepted area by offset pixels on every side.
	/// </summary>
	public bool IsVisible(Vector3 point) {
		var inViewport = _camera.WorldToScreenPoint(point);
		if(inViewport.x < 0 || inViewport.x > _camera.pixelWidth || inViewport.y < 0 || inViewport.y > _camera.pixelHeight){
			return false;
		}
		return true;
	}
	
	public bool IsVisible(Vector3 point, float offset) {
		var inViewport = _camera.WorldToScreenPoint(point);
		if(inViewport.x < offset || inViewport.x > _camera.pixelWidth - offset || inViewport.y < offset || inViewport.y > _camera.pixelHeight - offset){
			return false;
		}
		return true;
	}

	/// <summary>
	/// Hides the warning overlay when there are fewer than two targets. Otherwise it sets the
	/// overlay alpha and pushes each moving target back inside the inner border by writing its
	/// transform directly. Targets without a PlayerController count as having no input and are left
	/// alone.
	/// </summary>
	void UpdateBorder()
	{
		if (followTargetCount <= 1)
		{
			if (null != borderCanvasGroup)
				borderCanvasGroup.alpha = 0;
			return;
		}

		if (null != borderCanvasGroup)
			borderCanvasGroup.alpha = BorderWarningValue();

		for (int i = 0; i < 1; ++i)
			for (int index = 0; index < followTargetCount; ++index)
			{
				var movementInput = Vector2.zero;
				var pc = followTargetBuffer[index].GetComponent<PlayerController>();
				if (null != pc)
					movementInput = pc.movementInput;
				if (i == 0 && movementInput.sqrMagnitude > 0.0f ||
					i == 1 && movementInput.sqrMagnitude == 0.0f)
				{
					var pos = followTargetBuffer[index].position;
					var viewportPos = GetViewportPoint(new Vector2(pos.x, pos.z));
					if (viewportPos.x < borderSideLimit*0.5f)
					{
						// Only .y of the GetWorldPoint result is used for the vertical clamps
						// below, which is why they pass x = 0.
						pos.x = GetWorldPoint(new Vector2(borderSideLimit*0.5f, viewportPos.y)).x;
					}
					else if (viewportPos.x > 1 - borderSideLimit*0.5f)
					{
						pos.x = GetWorldPoint(new Vector2(1 - borderSideLimit*0.5f, viewportPos.y)).x;
					}
					if (viewportPos.y < borderBottomLimit*0.5f)
					{
						pos.z = GetWorldPoint(new Vector2(0, borderBottomLimit*0.5f)).y;
					}
					else if (viewportPos.y > 1 - borderTopLimit*0.5f)
					{
						pos.z = GetWorldPoint(new Vector2(0, 1 - borderTopLimit*0.5f)).y;
					}
					followTargetBuffer[index].position = pos;
				}
			}
	}

	/// <summary>
	/// Draws the footprint trapezoid at ground level. It then draws the bounds rectangle shifted by
	/// the depth plus 1 along Z, with its red inner border and each target as a sphere mapped into
	/// it.
	/// </summary>
	void OnDrawGizmos()
	{
		Gizmos.color = Color.grey;
		Gizmos.DrawLine(localPosition, transform.localPosition);
		if(null != cam)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawRay(transform.localPosition, -cam.transform.forward);
		}

		var drawTransform = localPosition + new Vector3(cameraCenterOffset.x, 0.1f, cameraCenterOffset.y);

		Gizmos.color = Color.Lerp(Color.cyan, Color.grey, 0.7f);
		Gizmos.DrawLine(drawTransform + new Vector3(-cameraCenterSize.x*0.5f, 0, 0), drawTransform + new Vector3(cameraCenterSize.x*0.5f, 0, 0));
		Gizmos.DrawLine(drawTransform + new Vector3(0, 0, -cameraCenterSize.y*0.5f), drawTransform + new Vector3(0, 0, cameraCenterSize.y*0.5f));

		Gizmos.color = Color.cyan;
		Gizmos.DrawLine(drawTransform + new Vector3(-cameraTop.x*0.5f, 0, cameraCenterSize.y*0.5f), drawTransform + new Vector3(cameraTop.x*0.5f, 0, cameraCenterSize.y*0.5f));
		Gizmos.DrawLine(drawTransform + new Vector3(-cameraBottom.x*0.5f, 0, -cameraCenterSize.y*0.5f), drawTransform + new Vector3(cameraBottom.x*0.5f, 0, -cameraCenterSize.y*0.5f));
		Gizmos.DrawLine(drawTransform + new Vector3(-cameraTop.x*0.5f, 0, cameraCenterSize.y*0.5f), drawTransform + new Vector3(-cameraBottom.x*0.5f, 0, -cameraCenterSize.y*0.5f));
		Gizmos.DrawLine(drawTransform + new Vector3(cameraTop.x*0.5f, 0, cameraCenterSize.y*0.5f), drawTransform + new Vector3(cameraBottom.x*0.5f, 0, -cameraCenterSize.y*0.5f));

		Gizmos.color = Color.green;
		var r = GetCameraBounds();
		Vector3 offset = new Vector3(0, 0, cameraCenterSize.y + 1);
		DrawRect(r, drawTransform + offset);

		Gizmos.color = Color.red;
		float borderTop = cameraCenterSize.y*0.5f - borderTopLimit*(cameraCenterSize.y*0.5f);
		float borderBottom = -cameraCenterSize.y*0.5f + borderBottomLimit*(cameraCenterSize.y*0.5f);
		float borderSide = -cameraCenterSize.x*0.5f + borderSideLimit*(cameraCenterSize.x*0.5f);
		Gizmos.DrawLine(drawTransform + offset + new Vector3(-borderSide, 0, borderBottom), drawTransform + offset + new Vector3(borderSide, 0, borderBottom));
		Gizmos.DrawLine(drawTransform + offset + new Vector3(-borderSide, 0, borderTop), drawTransform + offset + new Vector3(borderSide, 0, borderTop));
		Gizmos.DrawLine(drawTransform + offset + new Vector3(-borderSide, 0, borderTop), drawTransform + offset + new Vector3(-borderSide, 0, borderBottom));
		Gizmos.DrawLine(drawTransform + offset + new Vector3(borderSide, 0, borderTop), drawTransform + offset + new Vector3(borderSide, 0, borderBottom));

		if (followTargetCount == 0)
			return;

		Gizmos.color = Color.red;
		for (int i = 0; i < followTargetCount; ++i)
		{
			var pos = GetViewportPoint(new Vector2(followTargetBuffer[i].position.x, followTargetBuffer[i].position.z));
			Gizmos.DrawSphere(drawTransform + offset + new Vector3(r.x + r.width*pos.x, 0, r.y + r.height*pos.y), 0.5f);
		}
	}

	/// <summary>
	/// Draws a flat wire box in the XZ plane at the rect's centre plus offset.
	/// </summary>
	void DrawRect(Rect rect, Vector3 offset)
	{
		Gizmos.DrawWireCube(new Vector3(rect.center.x, 0, rect.center.y) + offset, new Vector3(rect.width, 0, rect.height));
	}
	
	public void EnableCamera()
	{
		_camera.enabled = true;
	}
	
	/// <summary>
	/// Only logs a message; no blur is applied.
	/// </summary>
	public void EnableBlur()
	{
		Debug.Log("TODO: Use post process stack to blur");
	}
	
	public void DisableBlur()
	{
		Debug.Log("TODO: Use post process stack to blur");
	}
}
