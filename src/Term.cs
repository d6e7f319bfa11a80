/// <summary>
/// One text per language. A text may hold alternatives separated by '|': GetChoices returns them
/// all, and GetText the one selected by m_sub in the text language.
/// </summary>
public class Term
{
	public string[] m_items = new string[G.instance.m_languageNames.Length];
	public int m_sub = 0;

	public string[] GetChoices()
	{
		return m_items[G.instance.m_textLanguage].Split('|');
	}

	public string GetText()
	{
		string[] choices = GetChoices();
		return choices[(m_sub >= 0 && m_sub < choices.Length) ? m_sub : 0];
	}
}
