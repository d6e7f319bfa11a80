using UnityEngine;

/// <summary>
/// Turns the mouse and keys into game input: maps the mouse from the screen (y up) into the
/// camera through the viewport, and tells when the mouse last moved.
/// </summary>
public class InputManager
{
	public int m_x;
	public int m_y;
	public bool m_wasMouseMoving;
	public float m_timeMouseMove;

	public void Update()
	{
		Game game = G.instance;
		Vector3 mouse = Input.mousePosition;
		int x = (int)((mouse.x - G.m_rectViewport.x) * game.m_rectCamera.width / G.m_rectViewport.width);
		int y = (int)((G.m_screenSize.height - mouse.y - G.m_rectViewport.y) * game.m_rectCamera.height / G.m_rectViewport.height);
		if (x != m_x || y != m_y)
		{
			m_wasMouseMoving = true;
			m_timeMouseMove = game.m_timeManual;
		}
		m_x = x;
		m_y = y;
		game.m_mouseX = x;
		game.m_mouseY = y;
		game.m_InventoryX = x;
		game.m_InventoryY = y;
	}
}
