using System.Collections.Generic;

/// <summary>
/// An animation with up to 8 directions; m_frameCount is the longest direction.
/// </summary>
public class Anim
{
	public string m_uid = string.Empty;
	public int m_orientationCount;
	public int m_bornX;
	public int m_bornY;
	public int m_width;
	public int m_height;
	public int m_depth;
	public PROFILE m_profile;
	public int m_frameCount;
	public AnimDir[] m_animDirs;
	public AnimDir m_animDirFront;
	public List<Sprite> m_assetInfo;
}
