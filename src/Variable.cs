/// <summary>
/// A named game variable; its value is text, and event results are written into it.
/// </summary>
public class Variable
{
	public string m_name = string.Empty;
	public string m_value = string.Empty;

	public void Reset()
	{
		m_value = string.Empty;
	}
}
