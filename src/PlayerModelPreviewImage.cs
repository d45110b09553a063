/*
 * Connects a raw image to one of four preview cameras that are shared by every image. The first
 * image for a slot index creates the camera and moves it into the "menu" scene. Later images with
 * that index reuse the existing camera and its texture.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerModelPreviewImage : MonoBehaviour
{
	public PlayerModelPreviewCamera cameraPrefab;

	public PlayerModelPreviewCamera cameraInstance;

	private static PlayerModelPreviewCamera[] instances;

	public PlayerModel model
	{
		get
		{
			if (!(null != cameraInstance))
			{
				return null;
			}
			return cameraInstance.model;
		}
	}

	public void Initialize(int index)
	{
		if (instances == null)
		{
			instances = new PlayerModelPreviewCamera[4];
		}
		if (null == instances[index])
		{
			// Each camera is placed at x = -(index+1)*10, so index 0 sits at -10 and index 3 at
			// -40, keeping the previews apart.
			cameraInstance = (instances[index] = Object.Instantiate(cameraPrefab));
			SceneManager.MoveGameObjectToScene(cameraInstance.gameObject, SceneManager.GetSceneByName("menu"));
			GetComponent<RawImage>().texture = cameraInstance.GetTexture();
			// Starts disabled; SetCameraActive turns it on when needed.
			cameraInstance.GetComponent<Camera>().enabled = false;
			cameraInstance.transform.localPosition = new Vector3((-(index + 1) * 10), 0f, 0f);
		}
		else
		{
			cameraInstance = instances[index];
			GetComponent<RawImage>().texture = cameraInstance.GetTexture();
		}
	}
}
