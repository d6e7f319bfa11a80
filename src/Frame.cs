/// <summary>
/// One frame of an animation direction: its rectangle (m_aabb, relative to the object's origin),
/// its hit box, the rectangles of the object's sub-objects, and where its image is in a sprite.
/// </summary>
public class Frame
{
	public int m_index;
	public int m_frameLinkIndex = -1;
	public Rectangle m_aabb;
	public bool m_linked;
	public HitBox m_hitBox;
	public Rectangle[] m_subObjRects;
	public bool m_hasReversedSprite;
	public Sprite m_sprite;
	public Rectangle m_source;
	public bool m_invertedSprite;
}
