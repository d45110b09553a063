using UnityEngine;

public class FillWithHexagons : MonoBehaviour
{
	public RectTransform prefab;

	public float xStep = 256f;

	public float yStep = 224f;

	private void Awake()
	{
		// Runs one row and column past each edge of a 1920x1080 area, so no gap shows at the
		// borders. With yStep 224 the rows go from -1 to 5.
		for (float row = -1f; row <= 1080f / yStep + 1f; row += 1f)
		{
			for (int i = -1; (float)i <= 1920f / xStep + 1f; i++)
			{
				RectTransform rectTransform = Object.Instantiate(prefab);
				rectTransform.SetParent(prefab.parent);
				rectTransform.localScale = prefab.localScale;
				// Odd rows shift by half a step to interlock the hexagons. For row = -1, -1 % 2 is
				// -1, which is non-zero, so that row is shifted too.
				rectTransform.localPosition = new Vector3((float)i * xStep + ((row % 2f != 0f) ? (xStep * 0.5f) : 0f), row * yStep);
			}
		}
	}
}
