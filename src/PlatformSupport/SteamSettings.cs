/*
 * Empty serializable holder for Steam settings, kept as a PlatformManager field.
 */
using UnityEngine;

namespace PlatformSupport
{
	[System.Serializable]
	public class SteamSettings
	{
	}
}
