/*
 * Lets a designer lay out a building footprint from corner objects in the editor, then builds the
 * building when play starts. In edit mode, Start places four corners if there are none, Update
 * drops corners whose objects were deleted, and OnDrawGizmos previews walls from the corner order.
 * In play mode, Start packs the corner positions into a BuildingZone and passes it to a new
 * BuildingFace parented under this object. SwapWinding reverses the corner order.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Selnoto.PVP
{
	[ExecuteInEditMode]
	public class PVPLevelProceduralBuilding : MonoBehaviour
	{
		/// <summary>
		/// Wall height is used only by the gizmo preview; Start does not pass it into the zone.
		/// </summary>
		public float height = 4;

		/// <summary>
		/// The corner order matters: each entry and the next, with the last wrapping to the first,
		/// form one wall. Reversing the order flips each wall's marker.
		/// </summary>
		public List<PVPLevelBuildingCorner> corners;
		public LevelBiome biome;

		void Start ()
		{
			if(Application.isPlaying)
			{
				GameObject folder = new GameObject("Building");
				BuildingFace building = folder.AddComponent<BuildingFace>();
				MapGenerator.CityGenerator.BuildingZone zone = new MapGenerator.CityGenerator.BuildingZone();

				List<Vector3> positions = new List<Vector3>();
				bool[] primaryWalls = new bool[corners.Count];
				bool[] disableOnStreetLevel = new bool[corners.Count];
			
				zone.origin = Vector3.zero;

				for(int i = 0; i < corners.Count; ++i)
				{
					positions.Add(corners[i].transform.position);
					primaryWalls[i] = true;
					disableOnStreetLevel[i] = false;
					zone.origin += corners[i].transform.position;
				}

				// origin is the mean corner position; for example, corners at (0,0,0) and (4,0,2)
				// give (2,0,1).
				zone.origin /= corners.Count;

				zone.corners = positions.ToArray();
				zone.disableAllOnStreetLevel = disableOnStreetLevel;
				zone.primaryWalls = primaryWalls;
				// activeWalls and primaryWalls refer to the same array, so a write through either
				// field shows in both.
				zone.activeWalls = primaryWalls;
				zone.biome = biome;

				building.Build(zone);
				building.transform.parent = transform;
				building.SetRenderers(true);
			}
			else
			{
				if(corners.Count == 0)
				{
					for(int i = 0; i < 4; ++i)
					{
						// Places a 5 by 5 square centred on this object. i%2 gives x offsets -0.5,
						// 0.5, -0.5, 0.5 and integer i/2 gives z offsets -0.5, -0.5, 0.5, 0.5,
						// each scaled by 5.
						CreateCorner().gameObject.transform.position = transform.position + new Vector3(i % 2 - 0.5f, 0, i / 2 - 0.5f) * 5;
					}
				}
			}
		}

		void Update () 
		{
			if(!Application.isPlaying)
			{
				// The loop walks backwards so RemoveAt does not shift entries not yet visited.
				// Unity's null test drops corners whose objects were deleted.
				for(int i = corners.Count - 1; i > -1; --i)
				{
					if(!corners[i])
					{
						corners.RemoveAt(i);
					}
				}
			}
		}

		public void AddCorner()
		{
			var newCorner = CreateCorner();

			// CreateCorner has already appended the new corner, so Count-3 and Count-2 are the two
			// corners that were last before it. With four corners, the fifth lands halfway between
			// corners 2 and 3. Otherwise it keeps its world-origin position.
			if(corners.Count > 2)
			{
				newCorner.transform.position = Vector3.Lerp(corners[corners.Count - 3].transform.position, corners[corners.Count - 2].transform.position, 0.5f);
			}
		}

		PVPLevelBuildingCorner CreateCorner()
		{
			// The name uses the count before adding, so the first corner is Corner_0.
			var folder = new GameObject("Corner_" + corners.Count);
			var corner = folder.AddComponent<PVPLevelBuildingCorner>();
			corners.Add(corner);
			corner.transform.parent = transform;

			return corner;
		}

		public void SwapWinding()
		{
			corners.Reverse();
		}

		void OnDrawGizmos()
		{
			if(corners != null)
			{
				for(int i = 0; i < corners.Count; ++i)
				{
					int nextCorner = (i + 1) % corners.Count;

					Gizmos.DrawLine(corners[i].transform.position, corners[nextCorner].transform.position);
					Gizmos.DrawLine(corners[i].transform.position + Vector3.up * height, corners[nextCorner].transform.position + Vector3.up * height);
					Gizmos.DrawLine(corners[i].transform.position, corners[i].transform.position + Vector3.up * height);

					Vector3 centre = Vector3.Lerp(corners[i].transform.position, corners[nextCorner].transform.position, 0.5f);
					// Cross(up, edge) gives a horizontal marker direction. For an edge along +X it
					// yields -Z, so reversing the order flips every marker.
					Vector3 faceDirection = Vector3.Cross(Vector3.up, (corners[nextCorner].transform.position - corners[i].transform.position).normalized);

					Gizmos.DrawLine(centre, centre + faceDirection);
				}
			}
		}
	}
}
