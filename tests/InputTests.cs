/*
 * Drives the sample game from SampleGame through whole frames and checks walking, the inventory
 * bar, flying take icons, and whether a click goes to the menu, the dialog or the scene. StartIn
 * gives every test the same interactive start in a scene, and Step runs one frame of 1/60 s. Click
 * turns camera pixels into the screen position the host would report and holds a button down for
 * one Step. RunUntil stops after 600 frames, so the asserts after it report a walk or event that
 * never ends.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Walking (Router, SceneObj) and the click routing of InputManager, through frames of the sample
/// game with mouse input set as the host sets it.
/// </summary>
public class InputTests
{
	/// <summary>A new game in the scene, the hero as the current player's object, nothing blocking input, 96 px icons.</summary>
	private static Game StartIn(string uidScene, GameWriter variant = null)
	{
		Game game = TestGame.Start(variant);
		game.m_csMenuGame.StartNewGame();
		game.m_csMenuGame.Close();
		game.ChangeScene(uidScene);
		Player player = game.GetCurrentPlayer();
		// The hero is set both as the player's object and as its scene object, so
		// GetCurrentSceneObj returns the hero.
		player.m_obj = game.GetObj("obj_hero");
		player.m_SceneObj = game.GetCurrentScene().GetObject(player.m_obj);
		// This drops timed events queued on entry, such as scene1's intro delay, which would start
		// a fade. With shake and fade also at zero, nothing blocks input, and the IsInteractive
		// assert checks this.
		game.GetCurrentScene().m_delays.Clear();
		game.m_shake = 0;
		game.m_fade = 0;
		// Icon scale 0 gives the 96 px size. UpdateCostumeSize and UpdateInventory must follow it
		// so the bar's rectangles are rebuilt, here with no player list.
		game.m_costumeIconScale = 0;
		game.UpdateCostumeSize();
		game.UpdateInventory(null);
		Assert.True(game.IsInteractive());
		return game;
	}

	private static void Step(Game game)
	{
		// A fixed step keeps walks and timers the same on every run. EndFrame comes after Update
		// so this frame's input is closed before the next frame.
		Time.deltaTime = 1f / 60f;
		game.Update();
		Input.EndFrame();
	}

	private static void RunUntil(Game game, System.Func<bool> done)
	{
		for (int frame = 0; frame < 600 && !done(); frame++)
		{
			Step(game);
		}
	}

	/// <summary>Presses and releases a button for one frame at camera pixel x, y.</summary>
	private static void Click(Game game, int x, int y, int button = 0)
	{
		// The 0.5 aims at the pixel's centre. The position is scaled by viewport size over camera
		// size, and y is flipped because mouse y counts up from the screen bottom. With a 1280 x
		// 720 viewport at (0, 0) and a 640 x 360 camera, pixel (10, 10) becomes (21, 699).
		Input.mousePosition = new Vector3(G.m_rectViewport.x + (x + 0.5f) * G.m_rectViewport.width / game.m_rectCamera.width,
			G.m_screenSize.height - G.m_rectViewport.y - (y + 0.5f) * G.m_rectViewport.height / game.m_rectCamera.height, 0f);
		Input.SetMouseButton(button, true);
		Step(game);
		Input.SetMouseButton(button, false);
	}

	private static void Click(Game game, Rectangle rect)
	{
		Point p = rect.Center();
		Click(game, p.x, p.y);
	}

	private static List<(int, int)> Cells(Router router)
	{
		List<(int, int)> cells = new List<(int, int)>();
		// m_path holds flat x, y pairs, so cell k is at indices 2k and 2k + 1.
		for (int i = 0; i < router.m_path.Count; i += 2)
		{
			cells.Add((router.m_path[i], router.m_path[i + 1]));
		}
		return cells;
	}

	[Fact]
	public void Router_GoesAroundAnObstacle()
	{
		// 5 x 3, a wall at x = 2 on rows 0 and 1: the way is through (2, 2), without cutting corners.
		Router router = new Router();
		router.Init(5, 3);
		// Cells are row-major with index y * 5 + x, so 2 and 7 are (2, 0) and (2, 1). True marks a
		// cell the walker may enter.
		for (int i = 0; i < 15; i++)
		{
			router.m_collider[i] = i != 2 && i != 7;
		}
		Assert.True(router.FindPath(0, 0, 4, 0));
		Assert.True(router.m_includesStart);
		List<(int, int)> cells = Cells(router);
		Assert.Equal((0, 0), cells[0]);
		Assert.Equal((4, 0), cells[cells.Count - 1]);
		// One such 7-cell route is (0,0) (1,1) (1,2) (2,2) (3,2) (4,1) (4,0). Cutting past the
		// wall's corners would give (0,0) (1,1) (2,2) (3,1) (4,0).
		Assert.Contains((2, 2), cells);
		Assert.Equal(7, cells.Count); // cutting the wall's corners would take 5
	}

	[Fact]
	public void Walker_FollowsTheRouterAcrossTheBridge()
	{
		Game game = StartIn("scene2");
		SceneObj hero = game.GetCurrentSceneObj();
		// Positions are in thousandths of a pixel with 16 px cells. So 22 * 16000 + 4000 is 4 px
		// into cell 22, the takable cell beyond the bridge in SampleGame's walk sheet.
		Assert.True(hero.WalkTo(22 * 16000 + 4000, 18 * 16000 + 9000));
		bool crossed = false;
		for (int frame = 0; frame < 600 && hero.m_walking; frame++)
		{
			Step(game);
			// Between the bridge's ends the walk stays on the cells' centre line.
			crossed |= hero.m_cellX > 10 && hero.m_cellX < 20 && hero.m_y16K == 18 * 16000 + 8000;
		}
		Assert.False(hero.m_walking);
		Assert.True(crossed);
		Assert.Equal(22 * 16000 + 4000, hero.m_x16K);
		Assert.Equal(18 * 16000 + 9000, hero.m_y16K);
		// Cell 15 lies in the bridge's gap, which has no cell, so WalkTo refuses it.
		Assert.False(hero.WalkTo(15 * 16000, 18 * 16000));
		Assert.False(hero.m_walking);
	}

	[Fact]
	public void UnderFlag_TheHerosPathIsDrawnWhileHeWalks()
	{
		GameWriter variant = SampleGame.Build();
		((GameWriter.PlayerDef)variant.m_elements.Find(e => e.m_uid == "player1")).m_useUnder = true;
		Game game = StartIn("scene2", variant);
		SceneObj hero = game.GetCurrentSceneObj();
		Assert.True(hero.WalkTo(22 * 16000 + 4000, 18 * 16000 + 9000));
		TestGame.Frames(game, 1);
		Assert.Contains(Graphics.log, l => l.StartsWith("lines"));
		Assert.Contains(Graphics.log, l => l.StartsWith("mesh shader=AGE/AlphaPre"));
		RunUntil(game, () => !hero.m_walking);
		TestGame.Frames(game, 1);
		Assert.DoesNotContain(Graphics.log, l => l.StartsWith("lines") || l.StartsWith("mesh shader=AGE/AlphaPre"));
	}

	[Fact]
	public void Inventory_ExitButtonShowsTheBar_ArrowsScrollAndClamp()
	{
		GameWriter variant = SampleGame.Build();
		variant.m_inventory = GameWriter.Image(64, 128, 0, 296); // taller than wide
		Game game = StartIn("scene1", variant);
		Player player = game.GetCurrentPlayer();
		// Two items more than m_rectInventoryLeftMax let the bar scroll from 0 to 2. The third
		// right click is held at 2 and the third left click at 0.
		for (int i = 0; i < game.m_rectInventoryLeftMax + 2; i++)
		{
			player.m_inventory.Add(new Obj { m_uid = "item" + i });
		}
		// The last rectangle of m_rectInventory is the exit button, which opens the bar.
		Click(game, game.m_rectInventory[game.m_rectInventory.Length - 1]);
		Assert.True(game.m_inventoryOpen);
		TestGame.Frames(game, 1);
		Assert.Contains(Graphics.log, l => l.Contains("64x128") && l.Contains("rect=96,254,96,96"));
		for (int i = 0; i < 3; i++)
		{
			Click(game, game.m_rectInventory[game.m_rectInventoryRightFirst]);
		}
		Assert.Equal(2, player.m_inventoryScroll);
		Click(game, game.m_rectInventory[game.m_rectInventoryLeftFirst]);
		Assert.Equal(1, player.m_inventoryScroll);
		Click(game, game.m_rectInventory[game.m_rectInventoryLeftFirst]);
		Click(game, game.m_rectInventory[game.m_rectInventoryLeftFirst]);
		Assert.Equal(0, player.m_inventoryScroll);
	}

	[Fact]
	public void Inventory_PicksAnItemDropsItAndAPlayerIconChangesPlayer()
	{
		Game game = StartIn("scene1");
		Obj key = game.GetObj("obj_key");
		game.GetCurrentPlayer().AddItem(key);
		game.UpdateInventory(new[] { "player1", "player2" });
		game.m_inventoryOpen = true;
		// Slot 1 holds the key: a first click selects it and a second click drops it. Slot
		// m_rectInventoryLeftMax + 2 is player2's icon, and m_player counts from 1.
		Click(game, game.m_rectInventory[1]);
		Assert.Same(key, game.m_selectedItem);
		Click(game, game.m_rectInventory[1]);
		Assert.Null(game.m_selectedItem);
		Click(game, game.m_rectInventory[game.m_rectInventoryLeftMax + 2]);
		Assert.Equal(2, game.m_player);
	}

	[Fact]
	public void Inventory_LargeIconsLeaveTheOtherPlayerNoSlot_TheBarStillOpensAndCloses()
	{
		Game game = StartIn("scene1");
		// At icon scale 4 player2 gets no slot, so the click at (20, 300) below hits nothing.
		game.m_costumeIconScale = 4;
		game.UpdateCostumeSize();
		game.UpdateInventory(new[] { "player1", "player2" });
		Rectangle exit = game.m_rectInventory[game.m_rectInventory.Length - 1];
		Click(game, exit);
		Assert.True(game.m_inventoryOpen);
		TestGame.Frames(game, 1);
		Click(game, 20, 300); // off the bar's slots
		Assert.Equal(1, game.m_player);
		Click(game, exit);
		Assert.False(game.m_inventoryOpen);
	}

	[Fact]
	public void Take_TheIconFliesFromTheHerosCentreOnScreen()
	{
		Game game = StartIn("scene1");
		// scene1 hides the key on entry. Button 1 at (400, 312) lands on the 16 x 16 key, whose
		// feet are at (400, 320).
		game.SetObjVisible("", "obj_key", true);
		Step(game);
		Click(game, 400, 312, 1);
		Point hero = game.GetCurrentSceneObj().m_rectPosition.Center();
		Assert.Equal((hero.x, hero.y), (game.m_listTakers[0].m_xView, game.m_listTakers[0].m_yView));
	}

	[Fact]
	public void Take_ItemsGivenTogetherFlyInTheOrderGiven()
	{
		Game game = StartIn("scene1");
		Actions give = new Actions();
		for (int i = 0; i < 3; i++)
		{
			give.m_commands.Add(new Actions.Command { m_code = Actions.GIVE_ITEM, m_args = new[] { "obj_key" } });
		}
		// The three gives run in one Execute, and 120 frames are 2 s of game time.
		give.Execute();
		List<Taker> takers = new List<Taker>(game.m_listTakers);
		TestGame.Frames(game, 120);
		Assert.True(takers[0].m_time > 0);
		Assert.Equal(0.5f, takers[1].m_time - takers[0].m_time, 1);
		Assert.True(takers[2].m_time > takers[1].m_time);
	}

	[Fact]
	public void SceneClick_WalksToTheObjectThenUsesIt_OrUsesTheSelectedItemOnIt()
	{
		Game game = StartIn("scene1");
		SceneObj hero = game.GetCurrentSceneObj();
		// The door's use only fires once the hero reaches the door's 500 px, which is x 500000.
		Click(game, 500, 260); // the door: its use sets door_open
		Assert.True(hero.m_walking);
		Assert.Null(game.GetVariable("door_open"));
		RunUntil(game, () => game.GetVariable("door_open") != null);
		Assert.Equal("1", game.GetVariable("door_open").m_value);
		Assert.Equal(500000, hero.m_x16K);

		game = StartIn("scene1");
		Obj key = game.GetObj("obj_key");
		game.GetCurrentPlayer().AddItem(key);
		// A selected key turns the click into key-with-door, which also clears the selection.
		game.m_selectedItem = key;
		Click(game, 500, 260); // key with door plays box 2 and takes the key
		RunUntil(game, () => game.IsBoxPlayed(2));
		Assert.True(game.IsBoxPlayed(2));
		Assert.Null(game.m_selectedItem);
		Assert.False(game.GetCurrentPlayer().HasItem(key));
	}

	[Fact]
	public void Click_GoesToTheMenuBeforeTheScene()
	{
		Game game = StartIn("scene1");
		game.OpenMenu(false);
		Rectangle options = game.m_csMenuGame.GetItemRect(MenuGame.ITEM_OPTIONS);
		Click(game, options);
		Assert.Equal(MenuGame.PAGE_OPTIONS, game.m_csMenuGame.m_page);
		Assert.False(game.GetCurrentSceneObj().m_walking);
	}

	[Fact]
	public void Click_GoesToTheDialogBeforeTheScene()
	{
		Game game = StartIn("scene1");
		game.StartDialog("dlg1", 1);
		SceneObj friend = game.GetCurrentScene().GetObject(game.GetObj("obj_friend"));
		Assert.NotEqual(string.Empty, friend.m_sayText);
		// The manual clock moves on by a second before the click.
		game.m_timeManual += 1f;
		Click(game, 260, 290); // on the friend: the click ends its line instead of walking there
		Assert.Equal(string.Empty, friend.m_sayText);
		Assert.False(game.GetCurrentSceneObj().m_walking);
	}
}
