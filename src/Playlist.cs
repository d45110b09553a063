/*
 * ScriptableObject asset that wraps an array of clips, giving a count, an indexer, enumeration and
 * a membership test used by MusicPlayer.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(menuName = "Asset/Playlist")]
public class Playlist : ScriptableObject, IEnumerable
{
	public AudioClip[] songs;

	public int count { get { return songs.Length; } }

	public AudioClip this[int index] { get { return songs[index]; } }

	public IEnumerator GetEnumerator()
	{
		return songs.GetEnumerator();
	}

	/// <summary>
	/// Linear scan that compares clips with Unity object equality.
	/// </summary>
	public bool Contains(AudioClip song)
	{
		foreach (var item in songs)
		{
			if (item == song)
				return true;
		}
		return false;
	}
}
