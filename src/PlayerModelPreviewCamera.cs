/*
 * Renders a player model into a texture and eases it toward a pose stored for each part. FadeState
 * picks a target pose and Update moves toward it, while SetState picks one and jumps to it at
 * once. Turn lets the user spin the model once it has settled, which stops the automatic rotation
 * until the next pose is chosen. SetCameraActive tracks which object switched the camera on.
 */
using System;
using UnityEngine;

public class PlayerModelPreviewCamera : MonoBehaviour
{
	[Serializable]
	public class State
	{
		public Part.Position part;

		public Vector3 position;

		public Vector3 rotation;

		public Vector3 baseRotation;
	}

	public int width = 512;

	public int height = 512;

	public PlayerModel model;

	public Transform baseTransform;

	public State[] states = new State[0];

	public float speed = 5f;

	private State targetState;

	private float angle;

	private bool manualAngle;

	private GameObject cameraStateSetter;

	public Texture GetTexture()
	{
		Camera component = GetComponent<Camera>();
		// Creates the render texture on first use, at width×height with a 24-bit depth buffer, and
		// returns the same texture afterward.
		if (null == component.targetTexture)
		{
			component.targetTexture = new RenderTexture(width, height, 24);
		}
		return component.targetTexture;
	}

	private void Update()
	{
		if (targetState != null)
		{
			// Uses unscaled time, so the easing still runs while Time.timeScale is 0.
			model.transform.localPosition = Vector3.Lerp(model.transform.localPosition, targetState.position, Time.unscaledDeltaTime * speed);
			baseTransform.localRotation = Quaternion.Lerp(baseTransform.localRotation, Quaternion.Euler(targetState.baseRotation), Time.unscaledDeltaTime * speed);
			if (!manualAngle)
			{
				model.transform.localRotation = Quaternion.Lerp(model.transform.localRotation, Quaternion.Euler(targetState.rotation), Time.unscaledDeltaTime * speed);
			}
		}
	}

	public void SetState(Part.Position part)
	{
		FadeState(part);
		// Assumes FadeState found a state, since targetState is read directly here.
		model.transform.localPosition = targetState.position;
		baseTransform.localRotation = Quaternion.Euler(targetState.baseRotation);
		model.transform.localRotation = Quaternion.Euler(targetState.rotation);
	}

	public void FadeState(Part.Position part)
	{
		manualAngle = false;
		State[] array = states;
		foreach (State state in array)
		{
			// The first state for the part wins; if none matches, the previous target is kept.
			if (state.part == part)
			{
				targetState = state;
				break;
			}
		}
	}

	public void Turn(float by)
	{
		// Manual turning starts only once the model's yaw is within 3 degrees of the target yaw.
		if (!manualAngle && Mathf.Abs(Mathf.DeltaAngle(model.transform.localRotation.eulerAngles.y, targetState.rotation.y)) < 3f)
		{
			manualAngle = true;
		}
		if (manualAngle)
		{
			model.transform.localRotation = Quaternion.Euler(model.transform.localRotation.eulerAngles + new Vector3(0f, by, 0f));
		}
	}

	public void SetCameraActive(GameObject sender, bool active)
	{
		Camera component = GetComponent<Camera>();
		if (!component.enabled && active)
		{
			component.enabled = true;
			cameraStateSetter = sender;
		}
		else if (component.enabled && !active && (!cameraStateSetter || cameraStateSetter == sender))
		{
			component.enabled = false;
			cameraStateSetter = null;
		}
	}
}
