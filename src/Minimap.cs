/*
 * Draws the city's road layout as a mesh and moves a separate map camera between a small on-screen
 * view and a large view rendered into a texture. Initialize runs with the generator's cell grid
 * and builds filled road geometry plus an outline strip, centred on the grid's active cells. Each
 * frame Update toggles mode on the Map button and forces Small in the post-game or while paused.
 * It then places the camera above the players' average position. MinimapMarker objects reach this
 * component through the static instance, register in markers, and read mode and the size fields to
 * place their icons.
 */
using System.Collections.Generic;
using MapGenerator;
using MeshGenerator;
using UnityEngine;

[RequireComponent(typeof(ProceduralMesh))]
public class MiniMap : MonoBehaviour
{
	public enum MinimapMode
	{
		Small,
		Large
	}

	public bool enableMinimap = true;

	public MinimapMode mode;

	public Color mainColor = Color.red;

	public float largeModeZoom = 80f;

	public float largeModeRotation = 90f;

	public float smallModeZoom = 45f;

	public float smallModeRotation = 45f;

	public float smallModeOffset = 10f;

	public float smallModeIconScale = 0.25f;

	public float largeModeIconScale = 1f;

	public float nearRadius = 50f;

	[HideInInspector]
	public float farRadius = 130f;

	/// <summary>
	/// Half-extent on X within which MinimapMarker clamps icons in Large mode; the Y field below
	/// does the same on Z.
	/// </summary>
	[HideInInspector]
	public float fullScreenMapXSize = 100f;

	[HideInInspector]
	public float fullScreenMapYSize = 60f;

	/// <summary>
	/// Half-width of the area where MinimapMarker puts off-screen icons in Small mode;
	/// iconsOnlyMapYSize is recomputed from it every Update.
	/// </summary>
	public float iconsOnlyMapXSize = 100f;

	public float iconsOnlyMapYSize = 60f;

	public Renderer backgroundRenderer;

	public Material material;

	public Camera mapCamera;

	public Transform fullscreenIconViewRoot;

	public RenderTexture miniMapTarget;

	public RenderTexture fullscreenMapTarget;

	public GameObject directionalArrowPrefab;

	public GameObject smallMinimap;

	public GameObject largeMinimap;

	/// <summary>
	/// Each MinimapMarker adds itself here on its first Update; HideMarkers and HighlightMarkers
	/// walk this list.
	/// </summary>
	public List<MinimapMarker> markers = new List<MinimapMarker>();

	/// <summary>
	/// Set in Awake with no duplicate check, so the last MiniMap to wake is the one markers use,
	/// and it must be set before any marker's first Update.
	/// </summary>
	public static MiniMap instance { get; private set; }

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
	}

	private void Update()
	{
		if (CInput.GetButtonDown(RewiredActions.Map))
		{
			// Small is the enum's zero value, so a press in Large returns to Small and a press in
			// Small opens Large.
			mode = ((mode != 0) ? MinimapMode.Small : MinimapMode.Large);
		}
		// Runs after the toggle, so in the post-game or while paused a Map press cannot keep the
		// map in Large.
		if (Game.isPostGame || Singleton<Game>.Instance.gameState == Game.GameState.Paused)
		{
			mode = MinimapMode.Small;
		}
		// Keeps the icon area at the main camera's aspect: with X 100 and aspect 16/9, Y becomes
		// 56.25.
		iconsOnlyMapYSize = iconsOnlyMapXSize * (1f / Singleton<CameraController>.Instance.cam.aspect);
		switch (mode)
		{
		case MinimapMode.Small:
			backgroundRenderer.sharedMaterial.SetFloat("_Alpha", 1f);
			// Small mode draws straight to the screen over the existing image, clearing depth
			// only, with orthographic size smallModeZoom.
			mapCamera.clearFlags = CameraClearFlags.Depth;
			mapCamera.targetTexture = null;
			mapCamera.orthographic = true;
			mapCamera.orthographicSize = smallModeZoom;
			mapCamera.cullingMask = 4194304;
			if ((bool)largeMinimap)
			{
				largeMinimap.SetActive(value: false);
			}
			smallMinimap.SetActive(enableMinimap);
			largeMinimap.SetActive(value: false);
			// The camera snaps to smallModeZoom above the players and smallModeOffset behind them
			// on Z, while its rotation eases.
			mapCamera.transform.position = Singleton<Game>.Instance.AveragePlayerPosition() + Vector3.up * smallModeZoom - Vector3.forward * smallModeOffset;
			// Quaternion.Lerp clamps t to 1, so at 60 fps t is about 0.58, and at frame times over
			// 1/35 s the rotation snaps.
			mapCamera.transform.rotation = Quaternion.Lerp(mapCamera.transform.rotation, Quaternion.Euler(smallModeRotation, 0f, 0f), Time.deltaTime * 35f);
			break;
		case MinimapMode.Large:
			// Large mode renders into fullscreenMapTarget with a solid clear and perspective
			// projection, so largeModeZoom acts only as a height.
			mapCamera.targetTexture = fullscreenMapTarget;
			backgroundRenderer.sharedMaterial.SetFloat("_Alpha", 1f);
			mapCamera.clearFlags = CameraClearFlags.SolidColor;
			mapCamera.orthographic = false;
			if ((bool)largeMinimap)
			{
				largeMinimap.SetActive(value: false);
			}
			smallMinimap.SetActive(value: false);
			largeMinimap.SetActive(value: true);
			mapCamera.cullingMask = 4456448;
			// Unlike Small mode, position is eased as well, at the same rate as rotation.
			mapCamera.transform.position = Vector3.Lerp(mapCamera.transform.position, Singleton<Game>.Instance.AveragePlayerPosition() + Vector3.up * largeModeZoom, Time.deltaTime * 35f);
			mapCamera.transform.rotation = Quaternion.Lerp(mapCamera.transform.rotation, Quaternion.Euler(largeModeRotation, 0f, 0f), Time.deltaTime * 35f);
			break;
		}
	}

	/// <summary>
	/// Every active cell adds filled road geometry in a darker shade, then an outline strip in
	/// mainColor. width, curve and steepFix go to CityGenerator.GetPoint for each sampled point.
	/// Needs at least one active cell, since the centre is an average over them.
	/// </summary>
	public void Initialize(CityGenerator.Cell[,] mapData, float width, float curve, float steepFix)
	{
		Vector3 zero = Vector3.zero;
		int activeCellCount = 0;
		for (int i = 0; i < mapData.GetLength(0); i++)
		{
			for (int j = 0; j < mapData.GetLength(1); j++)
			{
				if (mapData[i, j].isActive)
				{
					zero += mapData[i, j].centerPont;
					activeCellCount++;
				}
			}
		}
		// Must happen before any vertex is added: every point below goes through
		// InverseTransformPoint, so vertices are stored relative to this centre.
		base.transform.position = zero / activeCellCount;
		// Each curve is cut into 10 segments, sampled at t = 0, 0.1, ... 1.0.
		int stepCount = 10;
		ProceduralMesh component = GetComponent<ProceduralMesh>();
		component.material = material;
		// Fill colour is mainColor a quarter of the way to black, so red (1,0,0) becomes
		// (0.75,0,0).
		Color color = Color.Lerp(mainColor, Color.black, 0.25f);
		component.BeginEditMesh();
		for (int k = 0; k < mapData.GetLength(0); k++)
		{
			for (int l = 0; l < mapData.GetLength(1); l++)
			{
				if (!mapData[k, l].isActive)
				{
					continue;
				}
				List<CityGenerator.Cell> neighbors = mapData[k, l].GetNeighbors();
				// Exactly two neighbours gives a strip of quads; any other count uses the triangle
				// fan in the else branch.
				if (neighbors.Count == 2)
				{
					int index = 0;
					int index2 = 1;
					for (int m = 0; m < stepCount; m++)
					{
						float value = (float)m / (float)stepCount;
						float value2 = (float)(m + 1) / (float)stepCount;
						CityGenerator.current.SolveCurve(out var bezierStart, out var bezierEnd, mapData[k, l], neighbors[index], neighbors[index2]);
						Vector3 v = base.transform.InverseTransformPoint(CityGenerator.GetPoint(mapData[k, l], neighbors[index], neighbors[index2], value, width, curve, steepFix, bezierStart, bezierEnd));
						Vector3 v2 = base.transform.InverseTransformPoint(CityGenerator.GetPoint(mapData[k, l], neighbors[index], neighbors[index2], value2, width, curve, steepFix, bezierStart, bezierEnd));
						// The second pair swaps the neighbours and mirrors t to 1 - t, and the
						// vertices are passed as t, t+0.1, 1-(t+0.1), 1-t so they go round the
						// quad; vertices are not shared between quads.
						Vector3 v3 = base.transform.InverseTransformPoint(CityGenerator.GetPoint(mapData[k, l], neighbors[index2], neighbors[index], 1f - value, width, curve, steepFix, bezierStart, bezierEnd));
						Vector3 v4 = base.transform.InverseTransformPoint(CityGenerator.GetPoint(mapData[k, l], neighbors[index2], neighbors[index], 1f - value2, width, curve, steepFix, bezierStart, bezierEnd));
						int[] vertexIndices = new int[4]
						{
							component.AddVertex(v, Vector3.up, Vector2.zero, color),
							component.AddVertex(v2, Vector3.up, Vector2.zero, color),
							component.AddVertex(v4, Vector3.up, Vector2.zero, color),
							component.AddVertex(v3, Vector3.up, Vector2.zero, color)
						};
						component.AddQuad(vertexIndices);
					}
				}
				else
				{
					// Fan centre: every fill triangle of this cell shares this one vertex.
					int vertexIndex = component.AddVertex(base.transform.InverseTransformPoint(mapData[k, l].centerPont), Vector3.up, Vector2.zero, color);
					for (int n = 0; n < neighbors.Count; n++)
					{
						// Wraps so the last neighbour pairs with the first: with three neighbours
						// the pairs are (0,1), (1,2), (2,0).
						int index3 = (n + 1) % neighbors.Count;
						CityGenerator.current.SolveCurve(out var bezierStart, out var bezierEnd, mapData[k, l], neighbors[n], neighbors[index3]);
						float posValue = 1f;
						float posValue2 = 0f;
						Vector3 v5 = base.transform.InverseTransformPoint(CityGenerator.GetPoint(mapData[k, l], neighbors[n], neighbors[index3], posValue, width, curve, steepFix, bezierStart, bezierEnd));
						Vector3 v6 = base.transform.InverseTransformPoint(CityGenerator.GetPoint(mapData[k, l], neighbors[index3], neighbors[n], posValue2, width, curve, steepFix, bezierStart, bezierEnd));
						int edgeStartVertex = component.AddVertex(v5, Vector3.up, Vector2.zero, color);
						int edgeEndVertex = component.AddVertex(v6, Vector3.up, Vector2.zero, color);
						// Joins the t = 1 end of the curve toward neighbour n to the t = 0 end of
						// the swapped curve, before the loop fans along the curve itself.
						component.AddTriangles(new int[3] { vertexIndex, edgeStartVertex, edgeEndVertex });
						for (int step = 0; step < stepCount; step++)
						{
							posValue = (float)step / (float)stepCount;
							posValue2 = (float)(step + 1) / (float)stepCount;
							v5 = base.transform.InverseTransformPoint(CityGenerator.GetPoint(mapData[k, l], neighbors[n], neighbors[index3], posValue, width, curve, steepFix, bezierStart, bezierEnd));
							v6 = base.transform.InverseTransformPoint(CityGenerator.GetPoint(mapData[k, l], neighbors[n], neighbors[index3], posValue2, width, curve, steepFix, bezierStart, bezierEnd));
							edgeStartVertex = component.AddVertex(v5, Vector3.up, Vector2.zero, color);
							edgeEndVertex = component.AddVertex(v6, Vector3.up, Vector2.zero, color);
							component.AddTriangles(new int[3] { vertexIndex, edgeStartVertex, edgeEndVertex });
						}
					}
				}
				// Outline pass, run for every active cell whatever its neighbour count.
				for (int neighborIndex = 0; neighborIndex < neighbors.Count; neighborIndex++)
				{
					int index4 = (neighborIndex + 1) % neighbors.Count;
					CityGenerator.current.SolveCurve(out var bezierStart, out var bezierEnd, mapData[k, l], neighbors[neighborIndex], neighbors[index4]);
					for (int step = 0; step < stepCount; step++)
					{
						float value3 = (float)step / (float)stepCount;
						float value4 = (float)(step + 1) / (float)stepCount;
						// Each outline quad spans from width + 0.25 in to width over one 0.1 step;
						// these vertices use normal Vector3.one and UV Vector2.one where fill
						// vertices use Vector3.up and Vector2.zero.
						int vertexIndex2 = component.AddVertex(base.transform.InverseTransformPoint(CityGenerator.GetPoint(mapData[k, l], neighbors[neighborIndex], neighbors[index4], value3, width + 0.25f, curve, steepFix, bezierStart, bezierEnd)), Vector3.one, Vector2.one, mainColor);
						int vertexIndex3 = component.AddVertex(base.transform.InverseTransformPoint(CityGenerator.GetPoint(mapData[k, l], neighbors[neighborIndex], neighbors[index4], value4, width + 0.25f, curve, steepFix, bezierStart, bezierEnd)), Vector3.one, Vector2.one, mainColor);
						int vertexIndex4 = component.AddVertex(base.transform.InverseTransformPoint(CityGenerator.GetPoint(mapData[k, l], neighbors[neighborIndex], neighbors[index4], value4, width, curve, steepFix, bezierStart, bezierEnd)), Vector3.one, Vector2.one, mainColor);
						int vertexIndex5 = component.AddVertex(base.transform.InverseTransformPoint(CityGenerator.GetPoint(mapData[k, l], neighbors[neighborIndex], neighbors[index4], value3, width, curve, steepFix, bezierStart, bezierEnd)), Vector3.one, Vector2.one, mainColor);
						component.AddQuad(new int[4] { vertexIndex2, vertexIndex3, vertexIndex4, vertexIndex5 });
					}
				}
			}
		}
		// Closes the single BeginEditMesh after every cell has been added.
		component.EndEditMesh();
	}

	public void HideMarkers()
	{
		foreach (MinimapMarker marker in markers)
		{
			marker.SetActive(active: false);
		}
	}

	public void HighlightMarkers(MapIconType type)
	{
		foreach (MinimapMarker marker in markers)
		{
			// Passing None turns every highlight off; otherwise only markers of that type light up
			// and all others are switched off.
			marker.SetHighlightActive(type != MapIconType.None && marker.type == type);
		}
	}

	private void OnDrawGizmos()
	{
		// Draws the icon area as a ground-level rectangle of half-size iconsOnlyMapXSize by
		// iconsOnlyMapYSize around the map camera.
		Vector3 position = mapCamera.transform.position;
		position.y = 0f;
		for (int i = 0; i < 4; i++)
		{
			Vector3 cornerOrigin = position;
			// Corners run 0 (-X,+Y), 1 (+X,+Y), 2 (+X,-Y), 3 (-X,-Y); (i + 1) % 4 closes the loop
			// from 3 back to 0.
			float x = ((i == 0 || i == 3) ? (0f - iconsOnlyMapXSize) : iconsOnlyMapXSize);
			Vector3 a = cornerOrigin + new Vector3(x, 0f, (i == 0 || i == 1) ? iconsOnlyMapYSize : (0f - iconsOnlyMapYSize));
			int nextCornerIndex = (i + 1) % 4;
			Vector3 nextCornerOrigin = position;
			float x2 = ((nextCornerIndex == 0 || nextCornerIndex == 3) ? (0f - iconsOnlyMapXSize) : iconsOnlyMapXSize);
			Vector3 a2 = nextCornerOrigin + new Vector3(x2, 0f, (nextCornerIndex == 0 || nextCornerIndex == 1) ? iconsOnlyMapYSize : (0f - iconsOnlyMapYSize));
			Gizmos.color = Color.magenta;
			Gizmos.DrawLine(a, a2);
		}
	}
}
