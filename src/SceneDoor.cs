/// <summary>
/// A door of a scene: a centre (thousandths of a pixel) and radii in pixels, with a word. m_rect is
/// its rectangle on the screen, kept up to date with the scroll.
/// </summary>
public class SceneDoor
{
	public Scene m_scene;
	public string m_uid = string.Empty;
	public int m_index;
	public int m_x16K;
	public int m_y16K;
	public int m_rX;
	public int m_rY;
	public Term m_word;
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
}
