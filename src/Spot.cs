public class Spot
{
	public string m_uid = string.Empty;
	public int m_x16K;
	public int m_y16K;
	public int m_orientation;
	public float m_duration;
}
