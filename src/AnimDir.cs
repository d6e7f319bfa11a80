/// <summary>
/// One direction of an Anim: its orientation and the frames drawn for it.
/// </summary>
public class AnimDir
{
	public int m_orientation;
	public Frame[] m_frames;
}
