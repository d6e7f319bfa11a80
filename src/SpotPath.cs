public class SpotPath
{
	public Spot[] m_spots;
	public int m_index;
}
