/*
 * Holds one dialogue choice's text, measured size and clickable rectangle.
 */
using UnityEngine;

public class ChoiceRectangle
{
	public int m_parentId;

	public int m_id;

	public string m_text;

	public Point m_size;

	public Rectangle m_rectangle = new Rectangle(0, 0, 0, 0);
}
