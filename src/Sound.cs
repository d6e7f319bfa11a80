using UnityEngine;

/// <summary>
/// A sound played through an audio source. A song, voice or hand sound names one of the game's
/// sounds (m_mapSounds), which gives its clip length; its volume is the given volume times the
/// matching option (m_song, m_voice or m_sound, out of 10).
/// </summary>
public class Sound
{
	public enum TYPE
	{
		VOICE,
		MUSIC,
		SFX
	}

	public TYPE m_type;
	public string m_name = string.Empty;
	public bool m_loop;
	public bool m_singleton;
	public float m_baseVolume = 1f;
	public float m_duration;
	public AudioSource m_source;

	public Sound(TYPE type)
	{
		m_type = type;
	}

	public bool IsLooping()
	{
		return m_loop;
	}

	public bool IsPlaying()
	{
		return m_source != null && m_source.isPlaying;
	}

	/// <summary>
	/// Returns false when the game has no sound of this name. A singleton already playing is not
	/// started twice. A hand sound (SFX) joins m_listHandSounds; a song becomes m_songPlaying.
	/// </summary>
	public bool Play(float volume)
	{
		Sound data = G.instance.GetSound(m_name);
		if (data == null)
		{
			return false;
		}
		if (m_singleton && IsPlaying())
		{
			return true;
		}
		if (m_source == null)
		{
			m_source = new GameObject(m_name).AddComponent<AudioSource>();
		}
		m_source.clip = AudioClip.Create(data.m_name, (int)(data.m_duration * 44100), 1, 44100, false);
		m_source.loop = m_loop;
		SetVolume(volume);
		m_source.Play();
		if (m_type == TYPE.SFX && G.instance.m_listHandSounds.IndexOf(this) == -1)
		{
			G.instance.m_listHandSounds.Add(this);
		}
		if (m_type == TYPE.MUSIC)
		{
			// A fade left from the previous song (a scene's music starts without StopSong) ends here.
			G.instance.m_musicFade = 0;
			G.instance.m_songPlaying = this;
		}
		return true;
	}

	public void Stop()
	{
		if (m_source != null)
		{
			m_source.Stop();
		}
		G.instance.m_listHandSounds.Remove(this);
		if (G.instance.m_songPlaying == this)
		{
			G.instance.m_songPlaying = null;
		}
	}

	public float GetVolume()
	{
		return m_baseVolume;
	}

	public void SetVolume(float volume)
	{
		m_baseVolume = volume;
		if (m_source == null)
		{
			return;
		}
		int option = (m_type == TYPE.MUSIC) ? G.instance.m_song : (m_type == TYPE.VOICE) ? G.instance.m_voice : G.instance.m_sound;
		m_source.volume = volume * option / 10f;
	}

	/// <summary>
	/// Returns true when a finished sound stopped and so left m_listHandSounds.
	/// </summary>
	public bool Update()
	{
		if (m_source == null || m_source.isPlaying)
		{
			return false;
		}
		bool listed = G.instance.m_listHandSounds.IndexOf(this) != -1;
		Stop();
		return listed;
	}
}
