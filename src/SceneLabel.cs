/// <summary>
/// A named clickable area of a scene: a centre (thousandths of a pixel) and radii in pixels, with
/// a word. m_rect is its rectangle on the screen, kept up to date with the scroll. Labels marked
/// m_jumpToSearchingDirection are picked before objects.
/// </summary>
public class SceneLabel
{
	public Scene m_scene;
	public string m_uid = string.Empty;
	public int m_key;
	public int m_x16K;
	public int m_y16K;
	public int m_rX;
	public int m_rY;
	public Term m_word;
	public bool m_jumpToSearchingDirection;
	public bool m_jumpAllowed;
	public Rectangle m_rect;

	public void Reset()
	{
		m_word.m_sub = 0;
		Update();
	}

	public void Update()
	{
		m_rect = new Rectangle(m_scene.ToViewX(m_x16K / 1000 - m_rX), m_scene.ToViewY(m_y16K / 1000 - m_rY), m_rX * 2, m_rY * 2);
	}

	/// <summary>
	/// A label has nothing drawn of its own: its word is shown by the hover text.
	/// </summary>
	public void Draw()
	{
	}
}
