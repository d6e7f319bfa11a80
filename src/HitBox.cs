/// <summary>
/// A frame's pixel mask, one bit per pixel, most significant bit first, rows as wide as the frame.
/// </summary>
public class HitBox
{
	public byte[] m_mask;
}
