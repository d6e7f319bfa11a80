/// <summary>
/// A narration line that CinematicPlayer shows while m_start &lt;= play time &lt; m_end.
/// </summary>
public class CinematicText
{
	public int m_index;
	public float m_start;
	public float m_end;
	public string m_text = string.Empty;
}
