/*
 * A map prefab carrying a display name, the game mode it is listed under, and its biome and street
 * materials; it reports the level as loaded when it starts.
 */
using UnityEngine;

namespace Selnoto.PVP
{
	public class PVPMap : MonoBehaviour
	{
		public string menuFriendlyName;
		public PVPGame.PVPGameMode gameMode;

		public LevelBiome biome;
		public Material streetMaterial;
		public Material sideWalkMaterial;
		public Material sideWalkEdgeMaterial;

	    void Start()
	    {
		    LoadingScreen.OnLevelLoaded();
	    }

		void Update()
		{

		}

		public override string ToString()
		{
			return menuFriendlyName;
		}
	}
}
