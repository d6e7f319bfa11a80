using System.Collections.Generic;

/// <summary>
/// A cinematic: its duration, and per language its movie text, audio name and narration lines.
/// </summary>
public class Cinematic
{
	public string m_uid = string.Empty;
	public float m_timeMovie;
	public string[] m_textsMovie;
	public string[] m_audioFileNames;
	public List<CinematicText>[] m_textsNarration;
	public bool m_skipComplete;
}
