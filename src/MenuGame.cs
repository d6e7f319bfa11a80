using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's menus: 1 is the main menu, listing the menu terms; 8 and 9 show the game-over images
/// for their times (or until a click), then 9 or 1 follows. m_backGround marks a menu opened over
/// no game. Menu 1 has pages: the main page (the menu terms: new game, continue, save, load,
/// options, quit), the new-game slots, the save slots, the load slots and the options. Every page
/// but the main one ends with a back item. OnClick is the only entry for clicks.
/// </summary>
public class MenuGame : Menu
{
	public const int PAGE_MAIN = 0;
	public const int PAGE_NEWGAME = 1;
	public const int PAGE_SAVE = 2;
	public const int PAGE_LOAD = 3;
	public const int PAGE_OPTIONS = 4;

	// Items of the main page, in the order of the data's menu terms.
	public const int ITEM_NEWGAME = 0;
	public const int ITEM_CONTINUE = 1;
	public const int ITEM_SAVE = 2;
	public const int ITEM_LOAD = 3;
	public const int ITEM_OPTIONS = 4;
	public const int ITEM_QUIT = 5;

	// Items of the options page; the back item follows the last one.
	public const int OPTION_AUDIO_LANGUAGE = 0;
	public const int OPTION_TEXT_LANGUAGE = 1;
	public const int OPTION_SUBTITLE = 2;
	public const int OPTION_SOUND = 3;
	public const int OPTION_VOICE = 4;
	public const int OPTION_SONG = 5;
	public const int OPTION_FONT = 6;
	public const int OPTION_ICON = 7;
	public const int OPTION_QUALITY = 8;
	public const int OPTION_RESOLUTION = 9;
	public const int OPTION_FULL_SCREEN = 10;
	public const int OPTION_COUNT = 11;

	/// <summary>
	/// Number of save slots on the save and load pages (files game0.sav to game2.sav).
	/// </summary>
	public const int SAVE_SLOTS = 3;

	public int m_index = -1;
	public bool m_backGround;
	public bool m_inShowCursor;
	public Sprite m_background;
	public List<Term> m_terms = new List<Term>();
	public float m_time;
	public int m_page = PAGE_MAIN;
	/// <summary>
	/// Set by Quit for the host, which ends the application (Application.Quit is not called here).
	/// </summary>
	public bool m_quit;
	// One label per save slot, read from the files' headers when the save or load page opens.
	private List<string> m_slotLabels = new List<string>();

	public void Open(int index, bool backGround, bool inShowCursor, bool unused)
	{
		m_index = index;
		m_backGround = backGround;
		m_inShowCursor = inShowCursor;
		m_time = 0f;
		m_page = PAGE_MAIN;
	}

	public void Close()
	{
		m_index = -1;
		m_page = PAGE_MAIN;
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
				NextGameOver();
			}
		}
		base.Update();
	}

	/// <summary>
	/// After game-over image 8 comes 9 when the data has it, then the main menu.
	/// </summary>
	private void NextGameOver()
	{
		Open((m_index == 8 && G.instance.m_GameOvers[1] != null) ? 9 : 1, m_backGround, m_inShowCursor, false);
	}

	/// <summary>
	/// A left click at x, y in camera pixels.
	/// </summary>
	public void OnClick(int x, int y)
	{
		if (m_index == 8 || m_index == 9)
		{
			NextGameOver();
			return;
		}
		if (m_index != 1)
		{
			return;
		}
		int item = GetItemAt(x, y);
		if (item == -1)
		{
			return;
		}
		if (m_page != PAGE_MAIN && item == GetItemCount() - 1)
		{
			OpenPage(PAGE_MAIN);
			return;
		}
		switch (m_page)
		{
			case PAGE_MAIN:
				OnMainItem(item);
				break;
			case PAGE_NEWGAME:
				OnNewgameSlot(item);
				break;
			case PAGE_SAVE:
				G.instance.Save(item);
				Close();
				break;
			case PAGE_LOAD:
				OnLoadSlot(item);
				break;
			case PAGE_OPTIONS:
				OnOption(item);
				break;
		}
	}

	public void OpenPage(int page)
	{
		m_page = page;
		if (page == PAGE_SAVE || page == PAGE_LOAD)
		{
			ReadSlotLabels();
		}
		LoadImages();
	}

	private void OnMainItem(int item)
	{
		Game game = G.instance;
		switch (item)
		{
			case ITEM_NEWGAME:
				if (game.m_newgameCount > 0)
				{
					OpenPage(PAGE_NEWGAME);
				}
				else
				{
					StartNewGame();
					Close();
				}
				break;
			case ITEM_CONTINUE:
				if (game.m_scene != -1)
				{
					Close();
				}
				break;
			case ITEM_SAVE:
				// Saving needs a running game.
				if (game.m_scene != -1)
				{
					OpenPage(PAGE_SAVE);
				}
				break;
			case ITEM_LOAD:
				OpenPage(PAGE_LOAD);
				break;
			case ITEM_OPTIONS:
				OpenPage(PAGE_OPTIONS);
				break;
			case ITEM_QUIT:
				G.instance.m_csMenuGame.Close();
				m_quit = true;
				break;
		}
	}

	/// <summary>
	/// A slot with a save file (written by LoadData from the data) loads it; a slot without one
	/// starts a fresh game. The chosen slot is kept as the "newgame" option.
	/// </summary>
	private void OnNewgameSlot(int slot)
	{
		Game game = G.instance;
		game.m_optionNewgame = slot;
		game.SaveConfig();
		bool loaded = G.FileExists(G.m_pathSaves + "newgame" + slot + ".sav") && game.LoadSave(slot, true);
		if (!loaded)
		{
			StartNewGame();
		}
		Close();
	}

	/// <summary>
	/// An empty slot does nothing, so the running game is kept (LoadSave resets first). A file
	/// that fails to load leaves no game, so the menu stays, as opened over no game.
	/// </summary>
	private void OnLoadSlot(int slot)
	{
		Game game = G.instance;
		if (!G.FileExists(G.m_pathSaves + "game" + slot + ".sav"))
		{
			return;
		}
		if (game.LoadSave(slot))
		{
			Close();
		}
		else
		{
			Open(1, true, m_inShowCursor, false);
		}
	}

	/// <summary>
	/// A fresh start: everything is reset, the first player becomes current and the game enters
	/// the first scene holding that player's object (the first scene when none does).
	/// </summary>
	public void StartNewGame()
	{
		Game game = G.instance;
		game.Reset();
		if (game.m_players.Length < 2 || game.m_players[1] == null)
		{
			return;
		}
		Player player = game.m_players[1];
		game.ChangePlayer(player.m_uid);
		Scene start = null;
		for (int i = 0; i < game.m_scenes.Length && start == null; i++)
		{
			if (player.m_obj != null && game.m_scenes[i].GetObject(player.m_obj) != null)
			{
				start = game.m_scenes[i];
			}
		}
		if (start == null && game.m_scenes.Length > 0)
		{
			start = game.m_scenes[0];
		}
		if (start != null)
		{
			game.ChangeScene(start.m_uid);
		}
	}

	/// <summary>
	/// Cycles the option to its next value, applies it and saves the config.
	/// </summary>
	public void OnOption(int option)
	{
		Game game = G.instance;
		int languages = game.m_languageNames.Length;
		switch (option)
		{
			case OPTION_AUDIO_LANGUAGE:
				game.m_audioLanguage = (game.m_audioLanguage + 1) % languages;
				break;
			case OPTION_TEXT_LANGUAGE:
				game.m_textLanguage = (game.m_textLanguage + 1) % languages;
				game.ReloadFonts();
				break;
			case OPTION_SUBTITLE:
				game.m_subtitle = (SUBTITLE)(((int)game.m_subtitle + 1) % 4);
				break;
			case OPTION_SOUND:
				game.m_sound = (game.m_sound + 1) % 11;
				ApplyVolumes();
				break;
			case OPTION_VOICE:
				game.m_voice = (game.m_voice + 1) % 11;
				ApplyVolumes();
				break;
			case OPTION_SONG:
				game.m_song = (game.m_song + 1) % 11;
				ApplyVolumes();
				break;
			case OPTION_FONT:
				game.m_font = (game.m_font + 1) % 10;
				game.UpdateFontScale();
				game.ReloadFonts();
				break;
			case OPTION_ICON:
				game.m_costumeIconScale = (game.m_costumeIconScale + 1) % 6;
				game.UpdateCostumeSize();
				game.UpdateInventory(null);
				break;
			case OPTION_QUALITY:
				// With all-quality set, LoadConfig keeps HIGH, so the option stays HIGH.
				if (!game.m_qualityAll)
				{
					game.m_quality = (game.m_quality == QUALITY.HIGH) ? QUALITY.LOW : QUALITY.HIGH;
				}
				Application.targetFrameRate = (game.m_quality == QUALITY.HIGH) ? G.m_frameRateHigh : G.m_frameRateLow;
				break;
			case OPTION_RESOLUTION:
				if (game.m_resolutions.Count == 0)
				{
					return;
				}
				game.m_resolution = (game.m_resolution + 1) % game.m_resolutions.Count;
				game.UpdateResolution();
				game.ReloadGraphics();
				break;
			case OPTION_FULL_SCREEN:
				game.m_fullScreen = !game.m_fullScreen;
				game.UpdateResolution();
				game.ReloadGraphics();
				break;
			default:
				return;
		}
		game.SaveConfig();
	}

	/// <summary>
	/// Playing sounds take the new volume options at once.
	/// </summary>
	private void ApplyVolumes()
	{
		Game game = G.instance;
		List<Sound> sounds = new List<Sound>(game.m_listHandSounds);
		sounds.Add(game.m_songPlaying);
		sounds.Add(game.m_voiceSound);
		for (int i = 0; i < sounds.Count; i++)
		{
			if (sounds[i] != null)
			{
				sounds[i].SetVolume(sounds[i].GetVolume());
			}
		}
	}

	/// <summary>
	/// A slot's label is its number and the date from its file's header, or "-" when empty.
	/// </summary>
	private void ReadSlotLabels()
	{
		m_slotLabels.Clear();
		for (int i = 0; i < SAVE_SLOTS; i++)
		{
			string label = "-";
			Asset asset = G.OpenAsset(G.m_pathSaves + "game" + i + ".sav");
			if (asset != null)
			{
				if (asset.ReadUInt() >= 25)
				{
					asset.ReadString();
					asset.ReadBool();
					asset.ReadUInt();
					label = asset.ReadString();
				}
				asset.Close();
			}
			m_slotLabels.Add((i + 1) + ". " + label);
		}
	}

	/// <summary>
	/// LoadData reads the go-back button and the slot images without loading them; they are
	/// loaded on first show.
	/// </summary>
	private void LoadImages()
	{
		Game game = G.instance;
		List<Sprite> sprites = new List<Sprite>();
		sprites.Add(game.m_buttonGoBack);
		for (int i = 0; i < game.m_newgameCount; i++)
		{
			sprites.Add(game.m_newgameBackgroundImages[i]);
			sprites.Add(game.m_newgameIllustrationImages[i]);
		}
		Asset asset = null;
		for (int i = 0; i < sprites.Count; i++)
		{
			if (sprites[i] != null && sprites[i].NeedsLoading())
			{
				if (asset == null)
				{
					asset = G.OpenAsset(G.m_appFileNameGraphics);
					if (asset == null)
					{
						return;
					}
				}
				sprites[i].Load(asset);
			}
		}
		if (asset != null)
		{
			asset.Close();
		}
	}

	/// <summary>
	/// Items of the current page; on every page but the main one the last item is back.
	/// </summary>
	public int GetItemCount()
	{
		switch (m_page)
		{
			case PAGE_NEWGAME:
				return G.instance.m_newgameCount + 1;
			case PAGE_SAVE:
			case PAGE_LOAD:
				return SAVE_SLOTS + 1;
			case PAGE_OPTIONS:
				return OPTION_COUNT + 1;
		}
		return m_terms.Count;
	}

	public string GetItemText(int item)
	{
		Game game = G.instance;
		if (m_page == PAGE_MAIN)
		{
			return m_terms[item].GetText();
		}
		if (item == GetItemCount() - 1)
		{
			return "Back";
		}
		switch (m_page)
		{
			case PAGE_NEWGAME:
				return (item + 1) + ". " + game.m_newgameProgresses[item] + "%";
			case PAGE_SAVE:
			case PAGE_LOAD:
				return (item < m_slotLabels.Count) ? m_slotLabels[item] : (item + 1) + ". -";
		}
		switch (item)
		{
			case OPTION_AUDIO_LANGUAGE:
				return "Audio: " + game.GetAudioLanguageLabel();
			case OPTION_TEXT_LANGUAGE:
				return "Text: " + game.GetTextLanguageLabel();
			case OPTION_SUBTITLE:
				return game.GetSubtitleLabel();
			case OPTION_SOUND:
				return "Sound " + game.m_sound;
			case OPTION_VOICE:
				return "Voice " + game.m_voice;
			case OPTION_SONG:
				return "Music " + game.m_song;
			case OPTION_FONT:
				return "Font size " + game.m_font;
			case OPTION_ICON:
				return "Icon size " + game.m_costumeIconScale;
			case OPTION_QUALITY:
				return game.GetQualityLabel();
			case OPTION_RESOLUTION:
				return "Resolution " + ((game.m_resolution >= 0 && game.m_resolution < game.m_resolutions.Count) ? game.m_resolutions[game.m_resolution] : "-");
			case OPTION_FULL_SCREEN:
				return "Full screen " + (game.m_fullScreen ? "on" : "off");
		}
		return string.Empty;
	}

	/// <summary>
	/// The page's title, the menu term that opened it; none on the main page.
	/// </summary>
	public string GetTitle()
	{
		int term = -1;
		switch (m_page)
		{
			case PAGE_NEWGAME: term = ITEM_NEWGAME; break;
			case PAGE_SAVE: term = ITEM_SAVE; break;
			case PAGE_LOAD: term = ITEM_LOAD; break;
			case PAGE_OPTIONS: term = ITEM_OPTIONS; break;
		}
		return (term >= 0 && term < m_terms.Count) ? m_terms[term].GetText() : string.Empty;
	}

	/// <summary>
	/// A glyph's height plus 8; on other pages than the main one the gap shrinks so that the title
	/// and every item fit in the camera height.
	/// </summary>
	private int GetRowHeight()
	{
		FontType font = G.instance.GetFont();
		int glyph = (int)(font.m_glyphHeight * font.GetScale());
		if (m_page == PAGE_MAIN)
		{
			return glyph + 8;
		}
		return Math.Max(glyph, Math.Min(glyph + 8, G.instance.m_rectCamera.height / (GetItemCount() + 1)));
	}

	/// <summary>
	/// Row of a text, centred. The main page's rows start at a third of the camera height; other
	/// pages centre their title row and items vertically.
	/// </summary>
	private Rectangle GetRowRect(string text, int row)
	{
		Rectangle camera = G.instance.m_rectCamera;
		Point size = G.instance.GetFont().GetTextSize(text);
		int height = GetRowHeight();
		int top = camera.height / 3;
		if (m_page != PAGE_MAIN)
		{
			top = Math.Max(0, (camera.height - (GetItemCount() + 1) * height) / 2) + height;
		}
		return new Rectangle(camera.width / 2 - size.x / 2, top + row * height, size.x, height);
	}

	private static bool HasRect(Sprite image)
	{
		return image != null && image.m_rect.width > 0 && image.m_rect.height > 0;
	}

	/// <summary>
	/// A new-game slot with an image, and the back item when the data has a go-back button, take
	/// the image's rectangle from the data; any other item is a row of text.
	/// </summary>
	public Rectangle GetItemRect(int item)
	{
		if (m_page != PAGE_MAIN && item == GetItemCount() - 1 && HasRect(G.instance.m_buttonGoBack))
		{
			return G.instance.m_buttonGoBack.m_rect;
		}
		if (m_page == PAGE_NEWGAME && item < G.instance.m_newgameCount)
		{
			Sprite image = G.instance.m_newgameBackgroundImages[item];
			if (!HasRect(image))
			{
				image = G.instance.m_newgameIllustrationImages[item];
			}
			if (HasRect(image))
			{
				return image.m_rect;
			}
		}
		return GetRowRect(GetItemText(item), item);
	}

	/// <summary>
	/// The item drawn last wins, so the back item stays reachable over a full-screen slot image.
	/// </summary>
	public int GetItemAt(int x, int y)
	{
		for (int i = GetItemCount() - 1; i >= 0; i--)
		{
			if (GetItemRect(i).Contains(x, y))
			{
				return i;
			}
		}
		return -1;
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
			Game game = G.instance;
			FontType font = game.GetFont();
			int hover = GetItemAt(game.m_mouseX, game.m_mouseY);
			if (m_background != null)
			{
				G.m_graphicsDevice.Draw(m_background.m_material, m_background.m_rect, 1f);
			}
			// Slot images first, so the texts stay readable over them.
			for (int i = 0; m_page == PAGE_NEWGAME && i < game.m_newgameCount; i++)
			{
				DrawImage(game.m_newgameBackgroundImages[i]);
				DrawImage(game.m_newgameIllustrationImages[i]);
			}
			if (m_page != PAGE_MAIN)
			{
				string title = GetTitle();
				Rectangle rectTitle = GetRowRect(title, -1);
				font.DrawText(title, rectTitle.x, rectTitle.y, game.m_subtitleTextColorDialog, false);
			}
			for (int i = 0; i < GetItemCount(); i++)
			{
				if (m_page != PAGE_MAIN && i == GetItemCount() - 1 && HasRect(game.m_buttonGoBack))
				{
					DrawImage(game.m_buttonGoBack);
					continue;
				}
				Rectangle rect = GetItemRect(i);
				string text = GetItemText(i);
				if (m_page == PAGE_NEWGAME && i < game.m_newgameCount)
				{
					// A slot's number and progress are centred in its image.
					Point size = font.GetTextSize(text);
					rect.x += rect.width / 2 - size.x / 2;
					rect.y += rect.height / 2 - size.y / 2;
				}
				Color color = (i == hover) ? game.m_subtitlePhysicalBorderColorDialog : game.m_subtitleTextColorDialog;
				font.DrawText(text, rect.x, rect.y, color, false);
			}
		}
		base.Draw();
	}

	private void DrawImage(Sprite image)
	{
		if (image != null && image.m_material != null)
		{
			G.m_graphicsDevice.Draw(image.m_material, image.m_rect, 1f);
		}
	}
}
