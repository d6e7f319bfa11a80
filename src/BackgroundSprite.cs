/// <summary>
/// A scene layer image of m_width x m_height pixels, stored as parts (m_parts) placed by their
/// rectangles.
/// </summary>
public class BackgroundSprite
{
	public int m_width;
	public int m_height;
	public Sprite[] m_parts;
	public bool m_visible;

	public void Load(Asset asset)
	{
		for (int i = 0; i < m_parts.Length; i++)
		{
			m_parts[i].Load(asset);
		}
	}

	public void Unload()
	{
		for (int i = 0; i < m_parts.Length; i++)
		{
			m_parts[i].Unload();
		}
	}

	public void SetVisible(bool visible)
	{
		m_visible = visible;
	}

	public bool IsVisible()
	{
		return m_visible;
	}

	public int GetPartCount()
	{
		return m_parts.Length;
	}
}
