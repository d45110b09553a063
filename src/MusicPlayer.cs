using UnityEngine;

public class MusicPlayer : Singleton<MusicPlayer>
{
	[System.Serializable]
	public class PlaylistItem
	{
		public string id;
		public Playlist playlist;
		public Playlist freePlaylist;
	}

	public bool enableCopyrightedMusic = true;
	public System.Collections.Generic.List<PlaylistItem> playlists = new System.Collections.Generic.List<PlaylistItem>();
	public string currentPlaylistId;
	Playlist currentPlaylist;
	AudioClip lastClip;

	AudioSource audioSource_;
	public AudioSource audioSource { get {
			if (null == audioSource_)
				audioSource_ = GetComponent<AudioSource>();
			return audioSource_;
		} }

	/// <summary>
	/// The source volume is always volume times volumeModifier, so the fade never overwrites the
	/// user-set volume.
	/// </summary>
	private float volume_ = 1.0f;
	public float volume
	{
		get { return volume_; }
		set
		{
			volume_ = value;
			audioSource.volume = volume_ * volumeModifier_;
		}
	}

	private float volumeModifier_ = 1.0f;
	private float volumeModifier
	{
		get { return volumeModifier_; }
		set
		{
			volumeModifier_ = value;
			audioSource.volume = volume_ * volumeModifier_;
		}
	}

	float fadeTime;
	/// <summary>
	/// -1 means fading out and 0 means idle auto-play; any other value leaves playback untouched.
	/// </summary>
	int fadeDirection = 0;


	void Awake()
	{
		// A later duplicate destroys itself, so the first instance survives scene loads.
		if (null != instance && this != instance)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;

		DontDestroyOnLoad(gameObject);

		volume = audioSource.volume;
		// The component starts disabled, so Update, and therefore playback, only run once
		// something enables it.
		enabled = false;
	}

	void PlayRandomMusic()
	{
		if (null == currentPlaylist || (0 == currentPlaylist.count))
			return;

		if (1 == currentPlaylist.count)
			audioSource.clip = currentPlaylist[0];
		else
		{
			// Up to ten draws to avoid repeating lastClip, so a repeat is still possible.
			for (int i = 0; i < 10; ++i)
			{
				audioSource.clip = currentPlaylist[Random.Range(0, currentPlaylist.count)];
				if (audioSource.clip != lastClip)
					break;
			}
		}
		lastClip = audioSource.clip;
		audioSource.Play();

		volumeModifier = 1.0f;
	}

	void Update()
	{
		// Resolves the id lazily when it was set without a playlist, for example through the
		// inspector.
		if (null == currentPlaylist && false == string.IsNullOrEmpty(currentPlaylistId))
			currentPlaylist = GetPlaylist(currentPlaylistId);

		switch (fadeDirection)
		{
		case -1:
			//fade out
			volumeModifier = Mathf.Clamp01(volumeModifier - Time.unscaledDeltaTime * (1.0f / fadeTime));
			// Once the source is stopped, the switch goes back to auto-play and a new clip starts
			// on the next frame.
			if (volumeModifier == 0.0f)
			{
				fadeDirection = 0;
				audioSource.Stop();
			}
			break;
		case 0:
			if (false == audioSource.isPlaying)
				PlayRandomMusic();
			break;
		default:;
			break;
		}
	}

	public void FadeOut(float time)
	{
		fadeTime = time;
		fadeDirection = -1;
		volumeModifier = 1.0f;
	}

	/// <summary>
	/// An unknown id falls back to fallbackId; if both are unknown, the id and playlist are
	/// cleared. The clip that is already playing keeps going.
	/// </summary>
	public void ChangePlaylist(string id, string fallbackId = null)
	{
		var playlistItem = GetPlaylistItem(id);
		if (null != playlistItem)
		{
			currentPlaylistId = id;
			currentPlaylist = GetPlaylist(playlistItem);
		}
		else
		{
			if (null != fallbackId)
				playlistItem = GetPlaylistItem(fallbackId);
			currentPlaylistId = null != playlistItem ? fallbackId : null;
			currentPlaylist = null != playlistItem ? GetPlaylist(playlistItem) : null;
		}
	}

	/// <summary>
	/// Re-resolves the playlist, for example after enableCopyrightedMusic changes. It stops the
	/// current clip if the playlist no longer contains it, so Update picks a new one.
	/// </summary>
	public void UpdatePlaylist()
	{
		currentPlaylist = GetPlaylist(currentPlaylistId);
		if (audioSource.isPlaying)
		{
			if (false == currentPlaylist || false == currentPlaylist.Contains(audioSource.clip))
				audioSource.Stop();
		}
	}

	PlaylistItem GetPlaylistItem(string id)
	{
		return playlists.Find(playlistItem => playlistItem.id == id);
	}

	Playlist GetPlaylist(PlaylistItem item)
	{
		// Unity object truthiness makes an unassigned or destroyed playlist count as false here.
		if (false == enableCopyrightedMusic || false == item.playlist)
			return item.freePlaylist;

		return item.playlist;
	}

	Playlist GetPlaylist(string id)
	{
		var item = GetPlaylistItem(id);
		if (null == item)
			return null;
		return GetPlaylist(item);
	}
}
