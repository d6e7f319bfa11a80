/*
 * Exercises the sample game's menu pages by calling MenuGame.OnClick at item centres in the menu's
 * own coordinates, without mouse input. It checks options, new-game slots, save, load, quit, game
 * over, pause, and the viewport each ratio mode picks. Screen, Application and G statics are read
 * when the test instance is built and written back in Dispose. xUnit builds one instance per test,
 * so each test starts from the values left before it.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The menus through MenuGame.OnClick on the sample game. Screen, viewport and input statics are
/// put back after each test.
/// </summary>
public class MenuTests : IDisposable
{
	private readonly int m_width = Screen.width, m_height = Screen.height, m_frameRate = Application.targetFrameRate;
	private readonly bool m_full = Screen.fullScreen;
	private readonly Rectangle m_screenSize = G.m_screenSize, m_viewport = G.m_rectViewport;
	private readonly float m_screenRatio = G.m_screenRatio, m_ratioViewport = G.m_ratioViewport;

	public void Dispose()
	{
		Screen.width = m_width;
		Screen.height = m_height;
		Screen.fullScreen = m_full;
		// Resolutions are cleared, not restored. Escape is released and the frame ended so a held
		// key does not reach the next test.
		Screen.resolutions = null;
		Application.targetFrameRate = m_frameRate;
		G.m_screenSize = m_screenSize;
		G.m_rectViewport = m_viewport;
		G.m_screenRatio = m_screenRatio;
		G.m_ratioViewport = m_ratioViewport;
		Input.SetKey(KeyCode.Escape, false);
		Input.EndFrame();
	}

	private static void Click(Game game, int item)
	{
		// Centres come from GetItemRect, so the clicks follow the menu's layout.
		Point p = game.m_csMenuGame.GetItemRect(item).Center();
		game.m_csMenuGame.OnClick(p.x, p.y);
	}

	private static string SavePath(string name)
	{
		return G.m_pathSaves + name + ".sav";
	}

	[Fact]
	public void Options_EachClickCyclesAppliesAndIsInTheConfigOfANewGame()
	{
		Game game = TestGame.Start();
		MenuGame menu = game.m_csMenuGame;
		game.PlaySong("song1");
		Click(game, MenuGame.ITEM_OPTIONS);
		Assert.Equal(MenuGame.PAGE_OPTIONS, menu.m_page);
		// Each option from audio language to quality is clicked once, so each value is one step
		// past its starting value.
		for (int option = MenuGame.OPTION_AUDIO_LANGUAGE; option <= MenuGame.OPTION_QUALITY; option++)
		{
			Click(game, option);
		}
		Assert.Equal(new[] { 1, 1 }, new[] { game.m_audioLanguage, game.m_textLanguage });
		Assert.Equal(SUBTITLE.MANUAL, game.m_subtitle);
		Assert.Equal(new[] { 9, 9, 9, 5, 3 }, new[] { game.m_sound, game.m_voice, game.m_song, game.m_font, game.m_costumeIconScale });
		Assert.Equal(0.9f, game.m_songPlaying.m_source.volume, 3);
		Assert.Equal(1.3f, game.m_fontLatin.m_scale);
		Assert.Equal(192, game.m_costumeIconWidth);
		Assert.Equal(QUALITY.LOW, game.m_quality);
		Assert.Equal(G.m_frameRateLow, Application.targetFrameRate);
		// Labels: the data's terms in the new text language, numbers after a word otherwise.
		Assert.Equal("Audio: Français", menu.GetItemText(MenuGame.OPTION_AUDIO_LANGUAGE));
		Assert.Equal("Manuel", menu.GetItemText(MenuGame.OPTION_SUBTITLE));
		Assert.Equal("Basse", menu.GetItemText(MenuGame.OPTION_QUALITY));
		Assert.Equal("Sound 9", menu.GetItemText(MenuGame.OPTION_SOUND));
		Assert.Equal("Options", menu.GetTitle());

		// A new Main.Start builds a fresh Game in G.instance. Seeing the same values there shows
		// the options were kept in the config it reads.
		new GameObject("camera").AddComponent<Main>().Start();
		Game again = G.instance;
		Assert.NotSame(game, again);
		Assert.Equal(new[] { 1, 1 }, new[] { again.m_audioLanguage, again.m_textLanguage });
		Assert.Equal(SUBTITLE.MANUAL, again.m_subtitle);
		Assert.Equal(new[] { 9, 9, 9, 5, 3 }, new[] { again.m_sound, again.m_voice, again.m_song, again.m_font, again.m_costumeIconScale });
		Assert.Equal(QUALITY.LOW, again.m_quality);
	}

	[Fact]
	public void Options_ResolutionAndFullScreenSetTheScreen()
	{
		// With 1280 x 720 current, one click moves to 1920 x 1080, and the viewport then covers
		// the whole new screen.
		Screen.resolutions = new[] { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } };
		GameWriter variant = SampleGame.Build();
		variant.m_inventory = null; // the data may leave out the inventory background
		Game game = TestGame.Start(variant);
		Click(game, MenuGame.ITEM_OPTIONS);
		Assert.Equal("Resolution 1280*720", game.m_csMenuGame.GetItemText(MenuGame.OPTION_RESOLUTION));
		Click(game, MenuGame.OPTION_RESOLUTION);
		Assert.Equal(new[] { 1920, 1080 }, new[] { Screen.width, Screen.height });
		Assert.Equal(new Rectangle(0, 0, 1920, 1080), G.m_rectViewport);
		Click(game, MenuGame.OPTION_FULL_SCREEN);
		Assert.True(game.m_fullScreen);
		Assert.True(Screen.fullScreen);
		Assert.Equal("Full screen on", game.m_csMenuGame.GetItemText(MenuGame.OPTION_FULL_SCREEN));
	}

	[Fact]
	public void NewGame_ASlotWithoutASaveStartsFresh_AndNoSlotsStartAtOnce()
	{
		Game game = TestGame.Start();
		Click(game, MenuGame.ITEM_NEWGAME);
		Assert.Equal(MenuGame.PAGE_NEWGAME, game.m_csMenuGame.m_page);
		Click(game, 0);
		Assert.False(game.m_csMenuGame.IsPlaying());
		Assert.Equal(1, game.m_player);
		// The data gives players no object, so the first scene is entered.
		Assert.Equal(game.GetSceneIndex("scene1"), game.m_scene);

		game.ChangeScene("scene2");
		// With no new-game slots counted, the new-game item starts at once in scene1 without a
		// slot page.
		game.m_newgameCount = 0;
		game.OpenMenu(true);
		Click(game, MenuGame.ITEM_NEWGAME);
		Assert.False(game.m_csMenuGame.IsPlaying());
		Assert.Equal(game.GetSceneIndex("scene1"), game.m_scene);
	}

	[Fact]
	public void NewGame_ASlotWithASaveLoadsIt()
	{
		Game game = TestGame.Start();
		game.m_csMenuGame.StartNewGame();
		game.ChangeScene("scene2");
		game.Save(0);
		// Copying slot 0's save as newgame0 makes new-game slot 0 load scene2 instead of starting
		// fresh.
		File.Copy(SavePath("game0"), SavePath("newgame0"), true);
		game.ChangeScene("scene1");
		game.OpenMenu(true);
		Click(game, MenuGame.ITEM_NEWGAME);
		Click(game, 0);
		Assert.False(game.m_csMenuGame.IsPlaying());
		Assert.Equal(game.GetSceneIndex("scene2"), game.m_scene);
		Assert.Equal(0, game.m_optionNewgame);
	}

	[Fact]
	public void Menu_ContinueSaveLoadBackQuitAndEscape()
	{
		Game game = TestGame.Start();
		MenuGame menu = game.m_csMenuGame;
		// Over no game, continue and save do nothing and escape keeps the menu.
		Click(game, MenuGame.ITEM_CONTINUE);
		Click(game, MenuGame.ITEM_SAVE);
		// Over no game, OpenMenu(true) leaves the menu open on its main page.
		game.OpenMenu(true);
		Assert.True(menu.IsPlaying());
		Assert.Equal(MenuGame.PAGE_MAIN, menu.m_page);

		menu.StartNewGame();
		menu.Close();
		// Over a game, OpenMenu(true) toggles the menu: the first call opens it without the
		// background and the second closes it. Continue closes it too.
		game.OpenMenu(true);
		Assert.True(menu.IsPlaying());
		Assert.False(menu.m_backGround);
		game.OpenMenu(true);
		Assert.False(menu.IsPlaying());
		game.OpenMenu(true);
		Click(game, MenuGame.ITEM_CONTINUE);
		Assert.False(menu.IsPlaying());

		game.OpenMenu(true);
		Click(game, MenuGame.ITEM_SAVE);
		Click(game, 1);
		Assert.True(File.Exists(SavePath("game1")));
		Assert.False(menu.IsPlaying());

		game.ChangeScene("scene2");
		game.OpenMenu(true);
		Click(game, MenuGame.ITEM_LOAD);
		// Slot 3 has no save and shows "3. -", so clicking it stays on the load page. Slot 2 holds
		// game1, saved above, and loads scene1.
		Assert.Equal("3. -", menu.GetItemText(2));
		Assert.NotEqual("2. -", menu.GetItemText(1));
		Click(game, 2);
		Assert.Equal(MenuGame.PAGE_LOAD, menu.m_page);
		Click(game, 1);
		Assert.False(menu.IsPlaying());
		Assert.Equal(game.GetSceneIndex("scene1"), game.m_scene);

		game.OpenMenu(true);
		Click(game, MenuGame.ITEM_OPTIONS);
		// The last item of the options page leads back to the main page.
		Click(game, menu.GetItemCount() - 1);
		Assert.Equal(MenuGame.PAGE_MAIN, menu.m_page);
		Click(game, MenuGame.ITEM_QUIT);
		Assert.True(menu.m_quit);
		Assert.False(menu.IsPlaying());
	}

	[Fact]
	public void GameOver_AnyClickMovesOn()
	{
		Game game = TestGame.Start();
		MenuGame menu = game.m_csMenuGame;
		game.m_GameOvers[1] = new Sprite();
		// Trace: opened at index 8 with a sprite in m_GameOvers[1], a click anywhere moves to 9
		// and the next click to 1.
		menu.Open(8, true, false, false);
		menu.OnClick(0, 0);
		Assert.Equal(9, menu.m_index);
		menu.OnClick(0, 0);
		Assert.Equal(1, menu.m_index);
	}

	[Fact]
	public void SetPause_StopsTheFrame()
	{
		Game game = TestGame.Start();
		game.m_csMenuGame.Close();
		game.SetPause(true);
		Assert.False(game.CanOpenMenu());
		// Escape stays held, so the Update after SetPause(false) opens the menu on that same key.
		Input.SetKey(KeyCode.Escape, true);
		game.Update();
		Assert.False(game.m_csMenuGame.IsPlaying());
		game.SetPause(false);
		game.Update();
		Assert.True(game.m_csMenuGame.IsPlaying());
	}

	// Game 640 x 360: a wider screen (1600 x 720) and a taller one (1280 x 1024).
	[Theory]
	[InlineData(RATIOMODE.NONE, 1600, 720, 160, 0, 1280, 720, 640)]
	[InlineData(RATIOMODE.BOTH, 1600, 720, 160, 0, 1280, 720, 640)]
	[InlineData(RATIOMODE.NONE, 1280, 1024, 0, 0, 1280, 1024, 450)]
	[InlineData(RATIOMODE.BOTH, 1280, 1024, 0, 152, 1280, 720, 640)]
	[InlineData(RATIOMODE.BOTTOM, 1280, 1024, 0, 0, 1280, 720, 640)]
	[InlineData(RATIOMODE.TOP, 1280, 1024, 0, 304, 1280, 720, 640)]
	public void UpdateResolution_RatioModeViewports(RATIOMODE mode, int width, int height, int x, int y, int w, int h, int cameraWidth)
	{
		Game game = TestGame.Start();
		game.m_ratioMode = mode;
		game.m_resolution = -1;
		// For a 640 x 360 game on 1600 x 720 the scale is 720 / 360 = 2, giving a 1280 x 720
		// viewport at x = (1600 - 1280) / 2 = 160. On 1280 x 1024, NONE keeps the whole screen and
		// sets the camera width to 360 * 1280 / 1024 = 450. The other modes keep 1280 x 720 at y
		// 152 (centred), 0, or 1024 - 720 = 304.
		Screen.width = width;
		Screen.height = height;
		G.m_screenSize = new Rectangle(0, 0, width, height);
		game.UpdateResolution();
		Assert.Equal(new Rectangle(x, y, w, h), G.m_rectViewport);
		Assert.Equal(new Rectangle(0, 0, cameraWidth, 360), game.m_rectCamera);
	}
}
