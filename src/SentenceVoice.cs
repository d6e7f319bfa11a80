using System.Collections.Generic;

/// <summary>
/// The voice lines of a sentence, one list per language.
/// </summary>
public class SentenceVoice
{
	public List<string>[] m_optionVerbVoices;

	public SentenceVoice()
	{
		m_optionVerbVoices = new List<string>[G.instance.m_languageNames.Length];
		for (int i = 0; i < m_optionVerbVoices.Length; i++)
		{
			m_optionVerbVoices[i] = new List<string>();
		}
	}
}
