/// <summary>
/// A scenario box, looked up by m_id; the BOX_PLAYED action sets m_played to true.
/// </summary>
public class Box
{
	public int m_id;
	public bool m_played;
}
