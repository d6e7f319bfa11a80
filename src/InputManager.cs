using UnityEngine;

/// <summary>
/// Turns the mouse and keys into game input: maps the mouse from the screen (y up) into the
/// camera through the viewport, tells when the mouse last moved, and routes clicks: the menu, a
/// cinematic, a dialog, then (when the game is interactive) the inventory bar and the scene. A use
/// of a scene object waits in m_useObj until the player's walker stops next to it.
/// </summary>
public class InputManager
{
	public int m_x;
	public int m_y;
	public bool m_wasMouseMoving;
	public float m_timeMouseMove;
	public SceneObj m_useWalker;
	public SceneObj m_useObj;
	public SubObj m_useSubObj;
	public Obj m_useWith;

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
		// The scene takes the point unzoomed, in view coordinates; menus and dialogs keep the camera point.
		Scene scene = game.GetCurrentScene();
		if (scene != null && !game.m_csMenuGame.IsPlaying() && !game.m_csMenuDialog.IsOpen())
		{
			game.m_mouseX = scene.ToViewX(scene.FromZoomX(x));
			game.m_mouseY = scene.ToViewY(scene.FromZoomY(y));
		}

		if (Input.GetMouseButtonDown(0))
		{
			OnLeftClick(game, x, y);
		}
		else if (Input.GetMouseButtonDown(1) && game.IsInteractive())
		{
			SceneObj sceneObj = (scene == null) ? null : scene.GetObjectAt(game.m_mouseX, game.m_mouseY, true);
			if (sceneObj != null)
			{
				game.OnTake(sceneObj.m_obj, scene.GetSubObjectAt(sceneObj, game.m_mouseX, game.m_mouseY));
			}
		}
		UpdateUse(game);
	}

	private void OnLeftClick(Game game, int x, int y)
	{
		if (game.m_csMenuGame.IsPlaying())
		{
			game.m_csMenuGame.OnClick(x, y);
		}
		else if (game.m_csCinematicPlayer.IsPlaying())
		{
			game.m_csCinematicPlayer.Skip();
		}
		else if (game.m_csMenuDialog.IsOpen())
		{
			game.m_csMenuDialog.OnClick(x, y);
		}
		else if (game.IsInteractive() && !OnInventoryClick(game, x, y))
		{
			OnSceneClick(game, game.m_mouseX, game.m_mouseY);
		}
	}

	/// <summary>
	/// The exit button shows or hides the bar (it does not open while the data locks the
	/// inventory); while shown, the arrows scroll, an item is picked (again: dropped) as the object
	/// to use, and a player icon changes player. True when the click was on the bar.
	/// </summary>
	private bool OnInventoryClick(Game game, int x, int y)
	{
		Rectangle[] rects = game.m_rectInventory;
		if (rects == null || rects.Length == 0)
		{
			return false;
		}
		if (rects[rects.Length - 1].Contains(x, y))
		{
			game.m_inventoryOpen = !game.m_inventoryOpen && !game.m_forceInventoryLocked;
			return true;
		}
		Player player = game.GetCurrentPlayer();
		if (!game.m_inventoryOpen || player == null)
		{
			return false;
		}
		if (rects[game.m_rectInventoryLeftFirst].Contains(x, y) || rects[game.m_rectInventoryRightFirst].Contains(x, y))
		{
			player.m_inventoryScroll += rects[game.m_rectInventoryLeftFirst].Contains(x, y) ? -1 : 1;
			player.ClampInventoryScroll();
			return true;
		}
		Obj item = player.PickInventoryObj(x, y);
		if (item != null)
		{
			game.m_selectedItem = (item == game.m_selectedItem) ? null : item;
			return true;
		}
		Player other = game.GetInventoryPlayer(x, y);
		if (other != null)
		{
			game.ChangePlayer(other.m_uid);
		}
		// The rest of the shown bar takes the click too, so the player does not walk under it.
		for (int i = 0; i < rects.Length; i++)
		{
			if (rects[i].Contains(x, y))
			{
				return true;
			}
		}
		return other != null;
	}

	/// <summary>
	/// Same priority as the hover text: first-pick labels, objects, other labels, doors, then the
	/// room, where the player walks to the point clicked. A click on an object walks there and
	/// keeps the use (with the selected item, if any) for the arrival.
	/// </summary>
	private void OnSceneClick(Game game, int x, int y)
	{
		Scene scene = game.GetCurrentScene();
		SceneObj walker = game.GetCurrentSceneObj();
		if (scene == null)
		{
			return;
		}
		m_useObj = null;
		SceneLabel label = scene.GetLabelAt(x, y, true);
		SceneObj sceneObj = (label == null) ? scene.GetObjectAt(x, y, game.m_selectedItem == null) : null;
		if (label == null && sceneObj == null)
		{
			label = scene.GetLabelAt(x, y, false);
		}
		SceneDoor door = (label == null && sceneObj == null) ? scene.GetDoorAt(x, y) : null;
		if (label != null)
		{
			Obj selected = game.m_selectedItem;
			game.m_selectedItem = null;
			if (selected == null)
			{
				scene.OnLabel(label);
			}
			else
			{
				scene.OnUseObjectOnLabel(selected, label);
			}
		}
		else if (sceneObj != null)
		{
			m_useWalker = walker;
			m_useObj = sceneObj;
			m_useSubObj = scene.GetSubObjectAt(sceneObj, x, y);
			m_useWith = game.m_selectedItem;
			walker.WalkTo(sceneObj.m_x16K, sceneObj.m_y16K);
		}
		else if (door != null)
		{
			scene.OnDoor(door);
		}
		else
		{
			int xDoc = scene.ToDocX(x);
			int yDoc = scene.ToDocY(y);
			scene.OnRoomClick(xDoc, yDoc);
			walker.WalkTo(xDoc * 1000, yDoc * 1000);
		}
	}

	/// <summary>
	/// Runs the pending use once the walker has stopped and the game takes input again; drops it
	/// when the player no longer walks with that object (another player, another scene).
	/// </summary>
	private void UpdateUse(Game game)
	{
		if (m_useObj == null)
		{
			return;
		}
		if (m_useWalker != game.GetCurrentSceneObj() || m_useObj.m_scene != game.GetCurrentScene())
		{
			m_useObj = null;
		}
		else if (!m_useWalker.m_walking && game.IsInteractive())
		{
			SceneObj sceneObj = m_useObj;
			m_useObj = null;
			if (m_useWith == null)
			{
				game.OnUse(sceneObj.m_obj, m_useSubObj);
			}
			else
			{
				game.m_selectedItem = null;
				game.OnUseWith(m_useWith, sceneObj.m_obj, m_useSubObj, true);
			}
		}
	}
}
