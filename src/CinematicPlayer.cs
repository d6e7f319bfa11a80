using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a cinematic for its duration: its audio in the audio language, its movie text and the
/// narration lines whose time has come in the text language. A click skips it unless the data
/// marks it to be seen to the end.
/// </summary>
public class CinematicPlayer
{
	public Cinematic m_cinematic;
	public float m_time;
	public Sound m_sound;

	public void Init()
	{
		m_cinematic = null;
		m_sound = new Sound(Sound.TYPE.VOICE);
	}

	public void Play(Cinematic cinematic)
	{
		Stop();
		if (cinematic == null)
		{
			return;
		}
		m_cinematic = cinematic;
		m_time = 0f;
		m_sound.m_name = cinematic.m_audioFileNames[G.instance.m_audioLanguage];
		if (m_sound.m_name != string.Empty)
		{
			m_sound.Play(1f);
		}
	}

	public void Stop()
	{
		if (m_cinematic == null)
		{
			return;
		}
		m_sound.Stop();
		m_cinematic = null;
	}

	public void Skip()
	{
		if (m_cinematic != null && !m_cinematic.m_skipComplete)
		{
			Stop();
		}
	}

	public bool IsPlaying()
	{
		return m_cinematic != null;
	}

	public void Update()
	{
		m_time += G.instance.m_deltaTime;
		if (m_time >= m_cinematic.m_timeMovie)
		{
			Stop();
		}
	}

	public List<CinematicText> GetCurrentTexts()
	{
		List<CinematicText> texts = new List<CinematicText>();
		foreach (CinematicText text in m_cinematic.m_textsNarration[G.instance.m_textLanguage])
		{
			if (m_time >= text.m_start && m_time < text.m_end)
			{
				texts.Add(text);
			}
		}
		return texts;
	}

	public void Draw()
	{
		G.ClearScreen();
		FontType font = G.instance.GetFont();
		string movieText = m_cinematic.m_textsMovie[G.instance.m_textLanguage];
		if (movieText != string.Empty)
		{
			font.DrawCentered(movieText, G.instance.m_subtitleTextColorDialog, G.instance.m_rectCamera.width - 32, G.instance.m_rectCamera.height / 3, false);
		}
		foreach (CinematicText text in GetCurrentTexts())
		{
			font.DrawCentered(text.m_text, G.instance.m_subtitleTextColorDialog, G.instance.m_rectCamera.width - 32, 16, true);
		}
	}
}
