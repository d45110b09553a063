/*
 * Serializable description of a sound: clip variants, volume, pitch and mixer group. Reading clip
 * picks a random variant, and Play passes the whole effect to AudioCore, optionally at a world
 * position.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class SoundEffect
{
	[Range(0.0f, 1.0f)]
	public float volume = 1.0f;

	[Range(0.0f, 4.0f)]
	public float pitch = 1.0f;
	public AudioClip[] clips;
	public AudioMixerGroup group;

	/// <summary>
	/// The getter picks randomly when there is more than one clip. The setter creates a one-element
	/// array when there is none, and otherwise replaces only the first clip.
	/// </summary>
	public AudioClip clip
	{
		get
		{
			if (null == clips || 0 == clips.Length)
				return null;

			if (1 == clips.Length)
				return clips[0];

			return clips[Random.Range(0, clips.Length)];
		}
		set
		{
			if (null == clips || 0 == clips.Length)
				clips = new AudioClip[] { value };
			else
				clips[0] = value;
		}
	}

	public bool hasClip { get { return null != clips && 0 != clips.Length && null != clips[0]; } }

	/// <summary>
	/// Based on the first clip only, divided by pitch, with a non-positive pitch treated as 1. For
	/// example, a 2 s clip at pitch 2 lasts 1 s.
	/// </summary>
	public float length { get { return hasClip ? clips[0].length / (pitch > 0 ? pitch : 1.0f) : 0.0f; } }

	public int count
	{
		get
		{
			if (null == clips)
				return 0;
			return clips.Length;
		}
	}

	public void Play()
	{
		AudioCore.Play(this);
	}

	public void Play(Vector3 position)
	{
		AudioCore.Play(this, position);
	}
}
