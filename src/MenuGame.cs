using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's menus: 1 is the main menu, listing the menu terms; 8 and 9 show the game-over images
/// for their times, then 9 or 1 follows. m_backGround marks a menu opened over no game.
/// </summary>
public class MenuGame : Menu
{
	public int m_index = -1;
	public bool m_backGround;
	public bool m_inShowCursor;
	public Sprite m_background;
	public List<Term> m_terms = new List<Term>();
	public float m_time;

	public void Open(int index, bool backGround, bool inShowCursor, bool unused)
	{
		m_index = index;
		m_backGround = backGround;
		m_inShowCursor = inShowCursor;
		m_time = 0f;
	}

	public void Close()
	{
		m_index = -1;
	}

	public bool IsPlaying()
	{
		return m_index != -1;
	}

	public bool IsBackgroundVisible()
	{
		return m_backGround;
	}

	public override void Update()
	{
		m_time += G.instance.m_deltaTime;
		if (m_index == 8 || m_index == 9)
		{
			int image = m_index - 8;
			if (m_time >= G.instance.m_GameOverTimes[image])
			{
				Open((m_index == 8 && G.instance.m_GameOvers[1] != null) ? 9 : 1, m_backGround, m_inShowCursor, false);
			}
		}
		base.Update();
	}

	/// <summary>
	/// Row i of the main menu, centred; rows follow each other from a third of the camera height.
	/// </summary>
	public Rectangle GetItemRect(int item)
	{
		FontType font = G.instance.GetFont();
		Point size = font.__63(m_terms[item].GetText());
		int height = (int)(font._62 * font.__62()) + 8;
		return new Rectangle(G.instance.m_rectCamera.width / 2 - size.x / 2, G.instance.m_rectCamera.height / 3 + item * height, size.x, height);
	}

	public override void Draw()
	{
		G.ClearScreen();
		if (m_index == 8 || m_index == 9)
		{
			Sprite image = G.instance.m_GameOvers[m_index - 8];
			if (image != null)
			{
				G.m_graphicsDevice.Draw(image.m_material, G.instance.m_rectCamera, 1f);
			}
		}
		else if (m_index == 1)
		{
			if (m_background != null)
			{
				G.m_graphicsDevice.Draw(m_background.m_material, m_background.m_rect, 1f);
			}
			for (int i = 0; i < m_terms.Count; i++)
			{
				Rectangle rect = GetItemRect(i);
				Color color = rect.__305(G.instance.m_mouseX, G.instance.m_mouseY) ? G.instance.m_subtitlePhysicalBorderColorDialog : G.instance.m_subtitleTextColorDialog;
				G.instance.GetFont().__57(m_terms[i].GetText(), rect.x, rect.y, color, false);
			}
		}
		base.Draw();
	}
}
