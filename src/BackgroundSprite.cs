/// <summary>
/// A scene layer image of _16 x _17 pixels, stored as parts (_399) placed by their rectangles.
/// </summary>
public class BackgroundSprite
{
	public int _16;
	public int _17;
	public Sprite[] _399;
	public bool m_visible;

	public void Load(Asset asset)
	{
		for (int i = 0; i < _399.Length; i++)
		{
			_399[i].Load(asset);
		}
	}

	public void __56()
	{
		for (int i = 0; i < _399.Length; i++)
		{
			_399[i].__56();
		}
	}

	public void __548(bool visible)
	{
		m_visible = visible;
	}

	public bool __549()
	{
		return m_visible;
	}

	public int __38()
	{
		return _399.Length;
	}
}
