/*
 * Loads an adventure game's data from packed assets into scenes, objects, dialogs, cinematics,
 * players and effects, then runs, draws, saves and restores that state. Init fills the resolution
 * list and shader table. Load reads the color filter list and calls LoadData, which parses the
 * data and graphics assets into arrays with case-insensitive uid maps, then calls Reset and
 * UpdateResolution; both walk m_scenes, so they need LoadData first. Update advances sounds, input
 * and one of the game menu, the cinematic player or the scenario, dialog and scene, while Draw
 * renders the frame and steps the fade, shake, take-animation and music fade timers. Save writes a
 * JSON slot behind a short binary header, LoadSave reads it or an older binary layout, and options
 * persist separately through SaveConfig and LoadConfig.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class Game
{
	/// <summary>
	/// Resolution choices as "width*height" strings; UpdateResolution splits them on '*' and parses
	/// both halves, so the format must stay exactly that. m_resolution indexes this list, with -1
	/// meaning no entry matched the screen size.
	/// </summary>
	public List<string> m_resolutions = new List<string>();
	public Shader[] m_shaders;
	public RenderTexture m_renderTexture;
	public InputManager m_input;
	public bool m_displayMouse = true;
	public bool m_displaySubtitles = true;
	public int m_mouseX;
	public int m_mouseY;
	public int m_InventoryX;
	public int m_InventoryY;

	public Sprite m_backgroundVerbs;
	public Sprite m_backgroundVerbsXs;
	public Sprite m_backgroundVerbsXM;
	public Sprite m_backgroundVerbsOff;
	public Sprite m_backgroundInventory;
	public Sprite m_backgroundInventoryLeft;
	public Sprite m_backgroundInventorySeparator;
	public Sprite m_backgroundInventoryRight;
	public Sprite m_buttonInventoryLeftOn;
	public Sprite m_buttonInventoryLeftOff;
	public Sprite m_buttonInventoryRightOn;
	public Sprite m_buttonInventoryRightOff;
	public Sprite m_buttonQuit;
	public Sprite m_buttonQuitHover;
	public Sprite m_backgroundDialogOptions;
	/// <summary>
	/// Two game over images, each with a display time, read and loaded in LoadData; which of them
	/// is non-null also decides the menu page LoadData opens when m_gameOverEnabled is false.
	/// </summary>
	public Sprite[] m_GameOvers = new Sprite[2];
	public float[] m_GameOverTimes = new float[2];
	public Sprite m_buttonGoBack;
	public Sprite m_buttonCloseHover;
	public Sprite m_buttonClose;
	/// <summary>
	/// Read as a byte in LoadData; UpdateResolution treats NONE as a camera that takes the screen's
	/// shape, and BOTH, BOTTOM or TOP as a fixed game rectangle with bars placed accordingly.
	/// </summary>
	public RATIOMODE m_ratioMode;
	public bool m_DPIAware;
	public Rectangle m_rectGame;
	public string m_title;
	public bool m_urlEnabled;
	public int m_renderMode;
	public float m_ratioGame;
	public Rectangle m_rectCamera;
	public float m_ratioCamera;
	public int m_costumeIconWidth;
	public int m_costumeIconHeight;
	/// <summary>
	/// Inventory bar slots rebuilt by UpdateInventory; Draw skips a slot of width 0, uses the last
	/// slot as the exit button and the one before it as the right end cap.
	/// </summary>
	public Rectangle[] m_rectInventory;
	/// <summary>
	/// Number of plain slots between the left and right scroll arrows, clamped to at least 0; the
	/// right arrow sits at index m_rectInventoryLeftMax + 1 and the icons of other players start
	/// one slot after it.
	/// </summary>
	public int m_rectInventoryLeftMax;

	/// <summary>
	/// Players shown as icons in the inventory bar, resolved from uids by UpdateInventory; an
	/// unknown uid leaves a null entry, and Save writes null entries back as empty strings.
	/// </summary>
	public Player[] m_itemPlayers = new Player[0];
	public int m_rectInventoryLeftFirst;
	public int m_rectInventoryRightFirst;
	public Color m_subtitleTextColorDialog = new Color(1f, 1f, 1f);
	public Color m_subtitlePhysicalTextColorDefault;
	public Color m_subtitlePhysicalTextColorPlayer;
	public Color m_subtitlePhysicalBorderColorPlayer;
	public Color m_subtitlePhysicalBackgroundColorPlayer;
	public Color m_subtitlePhysicalBorderColorDialog;
	public Texture2D m_lut;
	/// <summary>
	/// Maps a filter name to an index: "Grayscale" is 0 and line i of Texts/ColorFilter gets i + 1,
	/// so a two-line file gives its names 1 and 2.
	/// </summary>
	public Dictionary<string, int> m_colorFilters = null;
	public float m_fontScale;
	public bool m_highRes;
	public bool m_key0to4ClickOptions;
	public bool m_gameOverEnabled;
	/// <summary>
	/// Taken from the second of four flag and number pairs in LoadData. It stays set only when
	/// m_agkRAM is 0 or less or at least the device memory, and together with m_qualityAll false it
	/// forces low quality.
	/// </summary>
	public bool m_agk;
	public int m_agkRAM;
	public string[] m_languageNames = null;
	public Localization.ALPHABET[] m_languageAlphabets = null;
	public FontType m_fontLatin = null;
	public FontType m_fontCyrillic = null;
	/// <summary>
	/// One font per language index, filled only for languages named in the CJK font section of the
	/// data; other entries stay null, and GetFont returns that null for a CJK language without its
	/// own font.
	/// </summary>
	public FontType[] m_fontIndividual = null;
	public bool m_shuffleChoices;

	public bool m_useShaderColor;
	public bool m_forceFrameRateSync;
	public string m_versionScenario;
	public bool m_autoNewgame;
	public bool m_rectInventoryLeft;
	public bool m_costumeEnabled;
	public bool m_dialogEnabled;
	public bool m_dialogEndEnabled;
	public bool m_dialogBackEnabled;

	public bool m_dialogBackSkip;
	public bool m_qualityAll;
	public bool m_pauseEnabled;
	public int m_newgameCount;

	public int[] m_newgameProgresses = null;
	public Sprite[] m_newgameBackgroundImages = null;
	public Sprite[] m_newgameIllustrationImages = null;
	public bool m_autoSave;
	public Scenario m_scenario;
	public Scene[] m_scenes = null;
	public Dictionary<string, Scene> m_mapScenes = null;
	public Obj[] m_objs = null;
	public Dictionary<string, Obj> m_mapObjs = null;
	public Dialog[] m_dialogs = null;
	public Dictionary<string, Dialog> m_mapDialogs = null;
	public Cinematic[] m_cinematics = null;
	public Dictionary<string, Cinematic> m_mapCinematics = null;
	/// <summary>
	/// Slot 0 holds the dump player created by ReadElements; players read from data start at index
	/// 1, which is why GetPlayerIndex begins its search at 1.
	/// </summary>
	public Player[] m_players;
	public Dictionary<string, Player> m_mapPlayers;
	public Effect[] m_effects;
	public Dictionary<string, Effect> m_mapEffects;
	/// <summary>
	/// Keyed ignoring case, so two sound names differing only in case collide; LoadData adds with
	/// Dictionary.Add, which throws on such a repeat.
	/// </summary>
	public Dictionary<string, Sound> m_mapSounds = new Dictionary<string, Sound>(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// Created empty in LoadData, emptied by Reset after each variable is reset, and refilled by
	/// the save loaders; names are compared ignoring case.
	/// </summary>
	public Dictionary<string, Variable> m_mapVariables = null;
	/// <summary>
	/// Collects, across all dialogs, every sentence whose m_onSuccess read as non-zero;
	/// ReadSentence appends to it, so LoadData creates it before ReadElements runs.
	/// </summary>
	public List<Sentence> m_listSentenceWithOnSuccess;
	public MenuGame m_csMenuGame = new MenuGame();
	public MenuDialog m_csMenuDialog = new MenuDialog();
	public CinematicPlayer m_csCinematicPlayer = new CinematicPlayer();
	/// <summary>
	/// Option values written by SaveConfig and overwritten by LoadConfig; m_font is the index
	/// UpdateFontScale maps to a scale and m_costumeIconScale the one UpdateCostumeSize maps to an
	/// icon size.
	/// </summary>
	public int m_optionNewgame = 0;
	public int m_initialLanguage;
	public int m_textLanguage;
	public int m_audioLanguage;
	public SUBTITLE m_subtitle = SUBTITLE.FAST;
	public int m_sound = 8;
	public int m_voice = 8;
	public int m_song = 8;
	public int m_font = 4;
	public int m_costumeIconScale = 2;
	public QUALITY m_quality = QUALITY.HIGH;
	/// <summary>
	/// -1 until Init finds the current screen size in m_resolutions; UpdateResolution applies a
	/// list entry only on standalone builds and only when this is not -1.
	/// </summary>
	public int m_resolution = -1;
	public bool m_fullScreen = false;
	public bool m_pause = false;
	public bool m_sceneLocked = false;
	/// <summary>
	/// Indices into m_scenes, m_scenes and m_players, each -1 for none; Save stores them as uids
	/// and LoadJson looks the uids up again, so the JSON save does not depend on array positions.
	/// </summary>
	public int m_scene = -1;
	public int m_oldScene = -1;
	public int m_player = -1;
	public Obj m_selectedItem;
	public bool m_gameRenderingEnabled;
	public bool m_inventoryHidden;
	public bool m_locked = false;
	public bool m_inventoryLocked = false;
	public bool m_forceInventoryLocked = false;
	public bool m_lockedByAnimEvent = false;
	public int m_inventoryBackX;
	public int m_inventoryBackY;
	/// <summary>
	/// Pending take animations; Draw advances them and removes each one when its flight ends or its
	/// object sprite has no texture.
	/// </summary>
	public List<Taker> m_listTakers = new List<Taker>();
	/// <summary>
	/// Fade step driven by Draw: 0 idle, 1 darken over m_fadeInDuration, 2 a single frame at full
	/// black that performs the scene change, 3 hold black for m_fadeOutDuration, 4 uncover over
	/// m_fadeMidwayDelay and return to 0. IsInteractive and CanOpenMenu both return false while it
	/// is non-zero.
	/// </summary>
	public int m_fade = 0;
	public float m_fadeInDuration;
	public float m_fadeOutDuration;
	public float m_fadeMidwayDelay;
	public float m_fadeTime;
	/// <summary>
	/// Arguments for fade step 2: with m_doReturnAppear set, Draw calls ChangeScene with this uid
	/// and the next two flags and may restore the player's stored position; without it, Draw only
	/// raises event 19 on the current scene.
	/// </summary>
	public string m_doReturnSceneUid = string.Empty;
	public bool m_doReturnAppear = false;
	public bool m_doReturnCinematics = true;
	public bool m_doReturnEvents = false;
	public bool m_doReturnKeepXY = false;
	/// <summary>
	/// 0 for no shake, 1 to jitter the view vertically, any other value horizontally; Draw stops it
	/// and raises event 20 with m_shakeUid once m_shakeTime reaches m_shakeDuration.
	/// </summary>
	public int m_shake = 0;
	public string m_shakeUid = string.Empty;
	public float m_shakeDuration;
	public float m_shakePower1;
	public float m_shakePower2;
	public float m_shakeTime;
	/// <summary>
	/// -1 means no fading verb text; Draw sets it to 0 on mobile when hover text appears, then
	/// counts it up while the remembered text fades.
	/// </summary>
	public float m_verbTextTime = -1.0f;
	public string m_verbText = string.Empty;
	public Color m_verbTextColor;
	/// <summary>
	/// 0 for none, 1 to fade the playing song to 0 and then stop it, 2 to fade to m_musicFadeTo and
	/// keep playing; StopSong and SetSongVolume set it and Draw steps it.
	/// </summary>
	public int m_musicFade = 0;
	public float m_musicFadeTime;
	public float m_musicFadeDuration;
	public float m_musicFadeFrom;
	public float m_musicFadeTo;
	public Sound m_music;
	public Sound m_songBase;
	public List<Sound> m_listHandSounds = new List<Sound>();
	public Sound m_voiceSound;
	public Sound m_songIntro;
	public Sound m_songPlaying;
	public Sound m_songSting;
	public bool m_inventoryOpen = false;
	/// <summary>
	/// Set by OnUse, OnTake and OnUseWith only for the length of their dispatch, so the event
	/// handlers they call can read it, then set back to null.
	/// </summary>
	public SubObj m_subObj = null;
	public string m_logToFileText = string.Empty;
	/// <summary>
	/// ReadPlayer sets this as soon as any player reads m_useUnderObject as true; ReadScene checks
	/// it while building each sheet, so only scenes read after such a player get the second router.
	/// </summary>
	public bool m_router2 = false;
	/// <summary>
	/// Game clock summed from the capped m_deltaTime in Update and read by the take animation, the
	/// selected-item pulse and the mouse timing in Draw; the sum happens before the pause check, so
	/// it keeps running while paused.
	/// </summary>
	public float m_timeManual = 0.0f;
	public float m_deltaTime = 0.0f;

	public void Init()
	{
		// Reset first so that a standalone screen size missing from Screen.resolutions leaves -1,
		// which makes UpdateResolution keep the current screen size instead of applying a list
		// entry.
		m_resolution = -1;
		m_fullScreen = G.m_fullScreen;
		m_resolutions.Clear();
		// Mobile builds get a single entry for the device screen, already selected and fullscreen,
		// so there is nothing to switch between.
		if (G.IsMobile())
		{
			// MOBILE
			m_resolutions.Add(G.m_screenWidth + "*" + G.m_screenHeight);

			m_resolution = 0;
			m_fullScreen = true;
		}
		else
		{
			// STANDALONE
			Resolution[] resolutions = Screen.resolutions;
			// Screen.resolutions can list one size once per refresh rate, so each "width*height"
			// text is added only once; 1920x1080 at 60 and 144 Hz gives a single entry. Only that
			// first occurrence can become the selected index.
			for (int resScreenIndex = 0; resScreenIndex < resolutions.Length; resScreenIndex++)
			{
				string resolutionText = resolutions[resScreenIndex].width + "*" + resolutions[resScreenIndex].height;
				if (m_resolutions.IndexOf(resolutionText) == -1)
				{
					m_resolutions.Add(resolutionText);
					if (resolutions[resScreenIndex].width == G.m_screenWidth &&
						resolutions[resScreenIndex].height == G.m_screenHeight)
					{
						m_resolution = m_resolutions.Count - 1;
					}
				}
			}
		}
		m_timeManual = 0;
		m_deltaTime = 0;

		m_csCinematicPlayer.Init();

		m_input = new InputManager();
		m_voiceSound = new Sound(Sound.TYPE.VOICE);
		m_music = new Sound(Sound.TYPE.MUSIC);
		m_music.m_loop = true;
		m_songBase = new Sound(Sound.TYPE.MUSIC);
		m_songBase.m_loop = true;

		// Eight slots indexed by SHADER values, so GetShader returns whatever slot its argument
		// casts to; a shader Shader.Find cannot locate leaves its slot null.
		m_shaders = new Shader[8];
		m_shaders[(int)SHADER.ALPHA_PRE] = Shader.Find("AGE/AlphaPre");
		m_shaders[(int)SHADER.ALPHA_POST] = Shader.Find("AGE/AlphaPost");
		m_shaders[(int)SHADER.COLOR_FILTER] = Shader.Find("AGE/ColorFilter");
		m_shaders[(int)SHADER.FADE] = Shader.Find("AGE/Fade");
		m_shaders[(int)SHADER.GRAYSCALE] = Shader.Find("AGE/Grayscale");
		m_shaders[(int)SHADER.OPAQUE] = Shader.Find("AGE/Opaque");
		m_shaders[(int)SHADER.TEXT] = Shader.Find("AGE/Text");
		m_shaders[(int)SHADER.BLEND_SOFT_LIGHT] = Shader.Find("AGE/BlendSoftLight");
	}

	public void Load()
	{
		m_lut = (Texture2D)Resources.Load("Textures/ColorFilter", typeof(Texture2D));
		TextAsset textAsset = (TextAsset)Resources.Load("Texts/ColorFilter", typeof(TextAsset));
		// Lines are split only on "\r\n", so a file with bare "\n" endings becomes one long name.
		// Each line goes to Dictionary.Add, which throws on a repeated name, including a second
		// empty line.
		string[] array = textAsset.text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
		m_colorFilters = new Dictionary<string, int>();
		m_colorFilters.Add("Grayscale", 0);
		for (int i = 0; i < array.Length; i++)
		{
			m_colorFilters.Add(array[i], i + 1);
		}

		// LoadData fills m_scenes, m_objs and the other arrays that Reset and UpdateResolution
		// iterate, so it runs first; UpdateResolution(true) then sizes the viewport without
		// calling Screen.SetResolution.
		LoadData();
		Reset();

		m_renderTexture = G.CreateRenderTexture();
		UpdateResolution(true);
	}

	public void Unload()
	{
		G.Destroy(m_lut);
		m_lut = null;
	}

	public Shader GetShader(SHADER type)
	{
		return m_shaders[(int)type];
	}

	public int GetLanguageIndex(string name)
	{
		// Returns -1 for an empty name or one that no language matches through G.Compare; LoadData
		// relies on that -1 to end its CJK font section.
		if (name == string.Empty)
		{
			return -1;
		}

		for (int languageIndex = 0; languageIndex < m_languageNames.Length; languageIndex++)
		{
			if (G.Compare(m_languageNames[languageIndex], name) == 0)
			{
				return languageIndex;
			}
		}

		return -1;
	}

	public string GetTextLanguageName()
	{
		return m_languageNames[m_textLanguage];
	}

	public string GetTextLanguageLabel()
	{
		// Indexes through G.instance rather than this object's m_textLanguage, and the label comes
		// from the items of Localization.LANGUAGES, not from m_languageNames.
		return Localization.LANGUAGES.m_items[G.instance.m_textLanguage];
	}

	public string GetAudioLanguageName()
	{
		// The audio language name is taken from m_audioLanguage, not m_initialLanguage; the
		// config file saves and restores this same field.
		return m_languageNames[m_audioLanguage];
	}
	public string GetAudioLanguageLabel()
	{
		return Localization.LANGUAGES.m_items[G.instance.m_audioLanguage];
	}

	public string GetSubtitleLabel()
	{
		switch (m_subtitle)
		{
			case SUBTITLE.NONE:
				return Localization.OPT_SUBTITLE_NONE.GetText();

			case SUBTITLE.SLOW:
				return Localization.OPT_SUBTITLE_SLOW.GetText();

			case SUBTITLE.FAST:
				return Localization.OPT_SUBTITLE_FAST.GetText();

			case SUBTITLE.MANUAL:
				return Localization.OPT_SUBTITLE_MANUAL.GetText();
		}
		// Any SUBTITLE value not listed gives an empty label.
		return string.Empty;
	}

	public string GetQualityLabel()
	{
		switch (m_quality)
		{
			case QUALITY.HIGH:
				return Localization.OPT_QUALITY_HIGH.GetText();
			case QUALITY.LOW:
				return Localization.OPT_QUALITY_LOW.GetText();
		}
		return string.Empty;
	}

	public bool IsHighQuality()
	{
		return (m_quality == QUALITY.HIGH);
	}

	/// <summary>
	/// Assumes m_textLanguage is a valid index into the table read from data.
	/// </summary>
	public Localization.ALPHABET GetAlphabet()
	{
		return m_languageAlphabets[m_textLanguage];
	}

	/// <summary>
	/// Picks by the alphabet of the current text language: Latin and Cyrillic each share one font
	/// across languages, while a CJK language uses its own m_fontIndividual entry. Any other
	/// alphabet value falls back to the Latin font.
	/// </summary>
	public FontType GetFont()
	{
		switch (GetAlphabet())
		{
			case Localization.ALPHABET.LATIN:
				return m_fontLatin;
			case Localization.ALPHABET.CYRILLIC:
				return m_fontCyrillic;
			case Localization.ALPHABET.CJK:
				return m_fontIndividual[m_textLanguage];
		}
		return m_fontLatin;
	}

	/// <summary>
	/// Maps m_font 0 to 9 onto 0.8 to 1.7 in steps of 0.1, so the default 4 gives 1.2; 3 and every
	/// value outside 0 to 9, such as 12 or -1, take the default branch and give 1.1. The scale is
	/// then copied into every font object that exists, and m_fontIndividual must already be
	/// allocated, which LoadData does before calling this.
	/// </summary>
	public void UpdateFontScale()
	{
		switch (m_font)
		{
			case 0: m_fontScale = 0.8f; break;
			case 1: m_fontScale = 0.9f; break;
			case 2: m_fontScale = 1.0f; break;
			default: m_fontScale = 1.1f; break;
			case 4: m_fontScale = 1.2f; break;
			case 5: m_fontScale = 1.3f; break;
			case 6: m_fontScale = 1.4f; break;
			case 7: m_fontScale = 1.5f; break;
			case 8: m_fontScale = 1.6f; break;
			case 9: m_fontScale = 1.7f; break;
		}

		if (m_fontLatin != null) m_fontLatin.m_scale = m_fontScale;
		if (m_fontCyrillic != null) m_fontCyrillic.m_scale = m_fontScale;
		for (int fi = 0; fi < m_fontIndividual.Length; fi++)
		{
			if (m_fontIndividual[fi] != null) m_fontIndividual[fi].m_scale = m_fontScale;
		}
	}

	/// <summary>
	/// Unloads every font, then loads only the one the current language's alphabet needs, so after
	/// a language switch the others stay unloaded. With no argument it opens the graphics asset
	/// itself and closes it at the end; an asset passed in is left open for the caller, as LoadData
	/// closes its own afterwards.
	/// </summary>
	public void ReloadFonts(Asset assetGraphics = null)
	{
		bool noArg = false;
		if (assetGraphics == null)
		{
			noArg = true;
			assetGraphics = G.OpenAsset(G.m_appFileNameGraphics);
		}

		if (m_fontLatin != null) m_fontLatin.Unload();
		if (m_fontCyrillic != null) m_fontCyrillic.Unload();
		for (int fi = 0; fi < m_fontIndividual.Length; fi++)
		{
			if (m_fontIndividual[fi] != null) m_fontIndividual[fi].Unload();
		}

		switch (GetAlphabet())
		{
			case Localization.ALPHABET.LATIN:
				if (m_fontLatin != null) m_fontLatin.Load(assetGraphics);
				break;
			case Localization.ALPHABET.CYRILLIC:
				if (m_fontCyrillic != null) m_fontCyrillic.Load(assetGraphics);
				break;
			case Localization.ALPHABET.CJK:
				if (m_fontIndividual[m_textLanguage] != null) m_fontIndividual[m_textLanguage].Load(assetGraphics);
				break;
		}

		if (noArg)
		{
			assetGraphics.Close();
		}
	}

	/// <summary>
	/// Maps m_costumeIconScale to square icons of 96 + 32 × scale for 0 to 5, so the default 2
	/// gives 160 by 160; 1 and any value outside 0 to 5 take the default branch and give 128.
	/// UpdateInventory bakes these sizes into m_rectInventory, so it has to run again before a
	/// change shows in the bar.
	/// </summary>
	public void UpdateCostumeSize()
	{
		switch (m_costumeIconScale)
		{
			case 0:
				m_costumeIconWidth = 96;
				m_costumeIconHeight = 96;
				break;

			default:
				m_costumeIconWidth = 128;
				m_costumeIconHeight = 128;
				break;

			case 2:
				m_costumeIconWidth = 160;
				m_costumeIconHeight = 160;
				break;

			case 3:
				m_costumeIconWidth = 192;
				m_costumeIconHeight = 192;
				break;

			case 4:
				m_costumeIconWidth = 224;
				m_costumeIconHeight = 224;
				break;

			case 5:
				m_costumeIconWidth = 256;
				m_costumeIconHeight = 256;
				break;
		}
	}

	/// <summary>
	/// Derives the screen size, the viewport inside it and the camera rectangle in game pixels,
	/// then rebuilds the inventory layout and reinitializes every scene, both of which use the
	/// m_rectCamera computed here.
	/// </summary>
	public void UpdateResolution(bool atStart = false)
	{
		m_csMenuGame.m_inShowCursor = false;

		int resX = G.m_screenSize.width;
		int resY = G.m_screenSize.height;
		// On standalone builds with a selected entry, the text is parsed, so "1280*720" gives 1280
		// and 720; the window is resized only when atStart is false, so the call from Load keeps
		// the size the window already has.
		if (G.IsStandalone() && m_resolution != -1)
		{
			string[] array = m_resolutions[m_resolution].Split(new char[] { '*' });
			resX = int.Parse(array[0]);
			resY = int.Parse(array[1]);
			if (!atStart)
			{
				Screen.SetResolution(resX, resY, m_fullScreen);
			}
		}

		G.m_screenSize = new Rectangle(0, 0, resX, resY);
		G.m_screenRatio = (float)resX / (float)resY;

		// Manage ratio: Viewport_Bounds, Game_Bounds
		if (m_ratioMode == RATIOMODE.NONE)
		{
			G.m_rectViewport = G.m_screenSize;
			G.m_ratioViewport = G.m_screenRatio;

			m_rectCamera.width = (int)(m_rectGame.height * G.m_screenRatio);
			m_rectCamera.height = m_rectGame.height;

			m_ratioCamera = (float)m_rectCamera.width / (float)m_rectCamera.height;
			if (m_ratioCamera > m_ratioGame)
			{
				m_rectCamera.width = m_rectGame.width;
				m_ratioCamera = m_ratioGame;

				G.m_rectViewport.width = (int)(G.m_rectViewport.height * m_ratioCamera);

				G.m_rectViewport.x = (G.m_screenSize.width - G.m_rectViewport.width) / 2;
				G.m_ratioViewport = m_ratioCamera;
			}
		}
		else
		{
			// In the other modes the camera always equals the game rectangle and the viewport
			// keeps the game ratio, with bars where the screen differs.
			m_ratioCamera = m_ratioGame;
			m_rectCamera.width = m_rectGame.width;
			m_rectCamera.height = m_rectGame.height;
			G.m_ratioViewport = m_ratioGame;

			// A screen no wider in ratio than the game gets bars above or below: 1280x1024 (1.25)
			// with a 1.6 game gives a 1280x800 viewport at y 112 for BOTH, 0 for BOTTOM and 224
			// for TOP; any other mode leaves y as it was.
			if (G.m_screenRatio <= m_ratioGame)
			{
				G.m_rectViewport.x = 0;
				G.m_rectViewport.width = G.m_screenSize.width;
				G.m_rectViewport.height = (int)(G.m_rectViewport.width / G.m_ratioViewport);

				switch (m_ratioMode)
				{
					case RATIOMODE.BOTH:
						G.m_rectViewport.y = (G.m_screenSize.height - G.m_rectViewport.height) / 2;
						break;
					case RATIOMODE.BOTTOM:
						G.m_rectViewport.y = 0;
						break;
					case RATIOMODE.TOP:
						G.m_rectViewport.y = G.m_screenSize.height - G.m_rectViewport.height;
						break;
				}
			}
			else
			{
				// A wider screen gets side bars. The width is rounded up to an even number, so
				// with an even screen width both bars are equal: 1920 wide with a computed 1727
				// becomes 1728, leaving 96 pixels on each side instead of 96 and 97.
				G.m_rectViewport.y = 0;
				G.m_rectViewport.height = G.m_screenSize.height;
				G.m_rectViewport.width = (int)(G.m_rectViewport.height * G.m_ratioViewport);
				G.m_rectViewport.width += G.m_rectViewport.width % 2;
				G.m_rectViewport.x = (G.m_screenSize.width - G.m_rectViewport.width) / 2;
			}
		}

		// Null keeps the current inventory players and only recomputes the slot rectangles for the
		// new camera size.
		UpdateInventory(null);

		// Runs on every call, including the one from Load, so m_scenes must already be filled.
		for (int si = 0; si < m_scenes.Length; si++)
		{
			m_scenes[si].Initialize();
		}
	}


	/// <summary>
	/// Reloads interface sprites, player icons and, for the current scene only, its background,
	/// masks, far backgrounds and each placed object's sprites; players and objects reload only
	/// what NeedsLoading reports. If the graphics asset cannot be opened nothing is reloaded. The
	/// verb backgrounds and the hover quit button follow the same conditions LoadData used.
	/// </summary>
	public void ReloadGraphics()
	{
		Asset asset = G.OpenAsset(G.m_appFileNameGraphics);
		if (asset == null)
		{
			return;
		}

		m_buttonClose.Load(asset);
		m_buttonCloseHover.Load(asset);
		if (G.IsStandalone())
		{
			m_backgroundVerbs.Load(asset);
			m_backgroundVerbsXs.Load(asset);
			m_backgroundVerbsXM.Load(asset);
			m_backgroundVerbsOff.Load(asset);
		}
		if (m_backgroundInventory != null)
		{
			m_backgroundInventory.Load(asset);
		}
		m_backgroundInventoryLeft.Load(asset);
		m_backgroundInventorySeparator.Load(asset);
		m_backgroundInventoryRight.Load(asset);
		m_buttonInventoryLeftOn.Load(asset);
		m_buttonInventoryLeftOff.Load(asset);
		m_buttonInventoryRightOn.Load(asset);
		m_buttonInventoryRightOff.Load(asset);
		m_buttonQuit.Load(asset);
		if (m_dialogEndEnabled)
		{
			m_buttonQuitHover.Load(asset);
		}

		if (m_backgroundDialogOptions != null)
		{
			m_backgroundDialogOptions.Load(asset);
		}

		for (int playerIndex = 0; playerIndex < m_players.Length; playerIndex++)
		{
			Player player = m_players[playerIndex];
			if (player != null && player.m_icon != null && player.m_icon.NeedsLoading())
			{
				player.m_icon.Load(asset);
			}
		}

		Scene scene = GetCurrentScene();
		if (scene != null)
		{
			scene.m_back.Load(asset);

			// The bounds 4 and 2 match the fixed counts of masks and far backgrounds that
			// ReadScene reads.
			for (int layerIndex = 0; layerIndex < 4; layerIndex++)
			{
				if (scene.m_masks[layerIndex] != null)
				{
					scene.m_masks[layerIndex].Load(asset);
				}
			}

			for (int layerIndex = 0; layerIndex < 2; layerIndex++)
			{
				if (scene.m_farBacks[layerIndex] != null)
				{
					scene.m_farBacks[layerIndex].Load(asset);
				}
			}

			for (int objIndex = 0; objIndex < scene.m_objects.Length; objIndex++)
			{
				Obj obj = scene.m_objects[objIndex].m_obj;
				// A placement whose uid resolved to no Obj when the scene was read has a null
				// m_obj and is skipped here.
				if (obj == null)
				{
					continue;
				}
				if (obj.m_sprite != null && obj.m_sprite.NeedsLoading())
				{
					obj.m_sprite.Load(asset);
				}
				if (obj.m_spriteEffect != null && obj.m_spriteEffect.NeedsLoading())
				{
					obj.m_spriteEffect.Load(asset);
				}
				for (int animIndex = 0; animIndex < obj.m_animAssets.Length; animIndex++)
				{
					Sprite assetInfo = obj.m_animAssets[animIndex];
					if (assetInfo != null && assetInfo.NeedsLoading())
					{
						assetInfo.Load(asset);
					}
				}
			}
		}

		asset.Close();
	}

	/// <summary>
	/// Parses the data asset in one forward pass, loading interface sprites from the graphics asset
	/// as they are read; every value sits where the previous reads leave the stream, so the order
	/// of reads cannot change. Returns false with nothing parsed when either asset fails to open,
	/// closing the first one if only the second fails.
	/// </summary>
	public bool LoadData()
	{
		Asset asset = G.OpenAsset(G.m_appFileNameLight);
		if (asset == null)
		{
			return false;
		}

		Asset graphicsAsset = G.OpenAsset(G.m_appFileNameGraphics);
		if (graphicsAsset == null)
		{
			asset.Close();
			return false;
		}

		// The header and the string after it are read only to move past them.
		asset.ReadHeader();
		asset.ReadString();

		m_title = asset.ReadString();
		m_urlEnabled = asset.ReadBool();
		m_renderMode = asset.ReadUInt();

		m_key0to4ClickOptions = (asset.ReadByte() != 0);
		m_gameOverEnabled = (asset.ReadByte() != 0);

		// m_highRes ends true only when the data carries a version (major not 0) strictly newer
		// than G.m_version, compared by major, then minor, then build. Data 2.1.0 against 2.0.5
		// stays true since minor 0 < 1; data 2.0.5 against 2.0.5 becomes false because the build
		// is not greater. With major 0 no minor or build byte follows.
		m_highRes = false;
		int major = asset.ReadInt();
		if (major != 0)
		{
			m_highRes = true;

			int minor = asset.ReadByte();
			int build = asset.ReadByte();

			if (G.m_version[0] > major)
			{
				m_highRes = false;
			}
			else if (G.m_version[0] == major)
			{
				if (G.m_version[1] > minor)
				{
					m_highRes = false;
				}
				else if (G.m_version[1] == minor)
				{
					if (G.m_version[2] >= build)
					{
						m_highRes = false;
					}
				}
			}
		}

		m_DPIAware = asset.ReadBool();
		m_qualityAll = asset.ReadBool();

		// Four flag and number pairs are read to keep the stream in step, but only pair 1 is used.
		// SystemInfo.systemMemorySize is in megabytes, so a stored 2048 on a device reporting 8192
		// clears m_agk, while 0 or a value at or above the device memory keeps it.
		bool[] binaryQualityAllAgk = new bool[4];
		int[] intQualityAllAgk = new int[4];
		for (int i = 0; i < 4; i++)
		{
			binaryQualityAllAgk[i] = asset.ReadBool();
			intQualityAllAgk[i] = asset.ReadInt();
		}
		m_agk = binaryQualityAllAgk[1];
		m_agkRAM = intQualityAllAgk[1];
		if (m_agk && m_agkRAM > 0 && m_agkRAM < SystemInfo.systemMemorySize)
		{
			m_agk = false;
		}

		string defaultLanguageName = asset.ReadString();
		bool autoLanguage = asset.ReadBool();

		// The language count is one byte, so at most 255 languages; alphabets and per-language
		// fonts are sized to match. A name equal to the default sets the initial, text and audio
		// indices together; with no match they keep their previous values, 0 for a new Game.
		m_languageNames = new string[asset.ReadByte()];
		m_languageAlphabets = new Localization.ALPHABET[m_languageNames.Length];
		m_fontIndividual = new FontType[m_languageNames.Length];
		for (int i = 0; i < m_languageNames.Length; i++)
		{
			m_languageNames[i] = asset.ReadString();
			m_languageAlphabets[i] = (Localization.ALPHABET)asset.ReadByte();

			if (m_languageNames[i] == defaultLanguageName)
			{
				m_initialLanguage = i;
				m_textLanguage = i;
				m_audioLanguage = i;
			}
		}

		// An exact match with G.GetSystemLanguage() replaces the default choice; no match leaves
		// the default in place.
		if (autoLanguage)
		{
			string nameLanguage = G.GetSystemLanguage();
			for (int i = 0; i < m_languageNames.Length; i++)
			{
				if (m_languageNames[i] == nameLanguage)
				{
					m_initialLanguage = i;
					m_textLanguage = i;
					m_audioLanguage = i;
					break;
				}
			}
		}

		Localization.LoadLocalizationTerms(asset);

		// Low quality and the low frame rate are applied before LoadConfig, and since m_qualityAll
		// is false here, a saved "quality" entry still overrides them.
		if (m_agk && !m_qualityAll)
		{
			m_quality = QUALITY.LOW;
			Application.targetFrameRate = G.m_frameRateLow;
		}

		// Must follow the language list, because LoadConfig turns saved language names back into
		// indices.
		LoadConfig();

		// Menu texts come as one list per language, each ended by an empty string; entry i goes
		// into m_terms[i] under that language, adding a Term whenever a language has more entries
		// than any earlier one. With 3 entries in language 0 and 4 in language 1, terms 0 to 2 get
		// both texts and term 3 only the second.
		for (int languageIndex = 0; languageIndex < m_languageNames.Length; languageIndex++)
		{
			int iItem = 0;
			while (true)
			{
				string term = asset.ReadString();
				if (term == string.Empty)
				{
					break;
				}

				Term menuTerm;
				if (iItem < m_csMenuGame.m_terms.Count)
				{
					menuTerm = m_csMenuGame.m_terms[iItem];
				}
				else
				{
					menuTerm = new Term();
					m_csMenuGame.m_terms.Add(menuTerm);
				}
				menuTerm.m_items[languageIndex] = term;
				iItem++;
			}
		}

		// Two ints give the game size, so 320 and 200 give m_ratioGame 1.6; the camera starts as a
		// copy until UpdateResolution adapts it.
		m_rectGame = new Rectangle(0, 0, asset.ReadInt(), asset.ReadInt());
		m_ratioGame = (float)m_rectGame.width / (float)m_rectGame.height;
		m_rectCamera = m_rectGame;
		m_ratioCamera = m_ratioGame;

		// Must follow LoadConfig so the saved font and icon options are used, and must come before
		// the fonts are read, which receive m_fontScale.
		UpdateFontScale(); // Update font scale
		UpdateCostumeSize(); // Update costume size

		m_ratioMode = (RATIOMODE)asset.ReadByte();

		m_fontLatin = new FontType();
		m_fontLatin.Read(asset, m_fontScale, Localization.ALPHABET.LATIN);
		m_fontCyrillic = new FontType();
		m_fontCyrillic.Read(asset, m_fontScale, Localization.ALPHABET.CYRILLIC);

		m_subtitleTextColorDialog = asset.ReadColor(255, 255, 255);
		m_subtitlePhysicalTextColorDefault = asset.ReadColor(87, 230, 87);
		m_subtitlePhysicalTextColorPlayer = asset.ReadColor(87, 230, 87);
		m_subtitlePhysicalBorderColorPlayer = asset.ReadColor(255, 255, 255);
		m_subtitlePhysicalBackgroundColorPlayer = asset.ReadColor(87, 230, 87);
		m_subtitlePhysicalBorderColorDialog = asset.ReadColor(255, 255, 96);

		m_shuffleChoices = asset.ReadBool();
		m_useShaderColor = asset.ReadBool();
		m_forceFrameRateSync = asset.ReadBool();
		m_versionScenario = asset.ReadString();
		m_autoNewgame = asset.ReadBool();
		m_rectInventoryLeft = asset.ReadBool();
		m_costumeEnabled = asset.ReadBool();
		m_dialogEnabled = asset.ReadBool();
		m_dialogEndEnabled = asset.ReadBool();
		m_dialogBackSkip = asset.ReadBool();
		m_dialogBackEnabled = asset.ReadBool();
		m_pauseEnabled = asset.ReadBool();

		// Each new game slot has a progress value, two images and an optional embedded save. When
		// the save has bytes they go to "newgame" + i + ".sav" in the save folder, the file
		// LoadSave(i, true) opens; a size of 0 writes nothing and sets that slot's progress to 0.
		m_newgameCount = asset.ReadByte();
		m_newgameProgresses = new int[m_newgameCount];
		m_newgameBackgroundImages = new Sprite[m_newgameCount];
		m_newgameIllustrationImages = new Sprite[m_newgameCount];
		for (int i = 0; i < m_newgameCount; i++)
		{
			m_newgameProgresses[i] = asset.ReadUInt();
			m_newgameBackgroundImages[i] = asset.ReadSprite();
			m_newgameIllustrationImages[i] = asset.ReadSprite();

			int size = asset.ReadUInt();
			if (size > 0)
			{
				string filePath = G.m_pathSaves + "newgame" + i + ".sav";
				byte[] byteArray = asset.ReadBytes(size);
				Stream streamNewgame = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
				if (streamNewgame != null)
				{
					// FileMode.OpenOrCreate keeps an existing file's bytes, so the length is cut
					// to 0 first; otherwise a shorter embedded save would leave an older tail
					// behind it.
					streamNewgame.SetLength(0);
					streamNewgame.Write(byteArray, 0, size);
					streamNewgame.Dispose(); streamNewgame = null;
				}
			}
			else
			{
				m_newgameProgresses[i] = 0;
			}
		}

		// A bool and a string read only to keep the stream position.
		asset.ReadBool();
		asset.ReadString();

		// ReadSentence appends to the sentence list and the save loaders fill the variable map, so
		// both exist before the scenario and the elements are read.
		m_listSentenceWithOnSuccess = new List<Sentence>();
		m_mapVariables = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
		m_scenario = new Scenario();
		m_scenario.Read(asset);

		ReadElements(asset);

		// CJK fonts are listed by language name until a name that matches no language, normally an
		// empty one, ends the section; each matching name reads a font into that language's slot.
		while (true)
		{
			int fontLanguageIndex = GetLanguageIndex(asset.ReadString());
			if (fontLanguageIndex == -1)
			{
				break;
			}

			m_fontIndividual[fontLanguageIndex] = new FontType();
			m_fontIndividual[fontLanguageIndex].Read(asset, m_fontScale, Localization.ALPHABET.CJK);
		}

		for (int i = 0; i < m_GameOvers.Length; i++)
		{
			m_GameOvers[i] = asset.ReadSprite();
			m_GameOverTimes[i] = asset.ReadByte();
			if (m_GameOvers[i] != null) m_GameOvers[i].Load(graphicsAsset);
		}
		m_buttonGoBack = asset.ReadSprite();
		m_buttonClose = asset.ReadSprite();
		m_buttonClose.Load(graphicsAsset);
		m_buttonCloseHover = asset.ReadSprite();
		m_buttonCloseHover.Load(graphicsAsset);

		m_backgroundVerbs = asset.ReadSprite();
		m_backgroundVerbsXs = asset.ReadSprite();
		m_backgroundVerbsXM = asset.ReadSprite();
		m_backgroundVerbsOff = asset.ReadSprite();
		// The four verb backgrounds are read on every platform to keep the stream in step, but
		// loaded only on standalone builds; ReloadGraphics applies the same rule.
		if (G.IsStandalone())
		{
			m_backgroundVerbs.Load(graphicsAsset);
			m_backgroundVerbsXs.Load(graphicsAsset);
			m_backgroundVerbsXM.Load(graphicsAsset);
			m_backgroundVerbsOff.Load(graphicsAsset);
		}

		m_backgroundInventory = asset.ReadSprite();
		if (m_backgroundInventory != null)
		{
			m_backgroundInventory.Load(graphicsAsset);
		}

		m_backgroundInventoryLeft = asset.ReadSprite();
		m_backgroundInventoryLeft.Load(graphicsAsset);
		m_backgroundInventorySeparator = asset.ReadSprite();
		m_backgroundInventorySeparator.Load(graphicsAsset);
		m_backgroundInventoryRight = asset.ReadSprite();
		m_backgroundInventoryRight.Load(graphicsAsset);
		m_buttonInventoryLeftOn = asset.ReadSprite();
		m_buttonInventoryLeftOn.Load(graphicsAsset);
		m_buttonInventoryLeftOff = asset.ReadSprite();
		m_buttonInventoryLeftOff.Load(graphicsAsset);
		m_buttonInventoryRightOn = asset.ReadSprite();
		m_buttonInventoryRightOn.Load(graphicsAsset);
		m_buttonInventoryRightOff = asset.ReadSprite();
		m_buttonInventoryRightOff.Load(graphicsAsset);
		m_buttonQuit = asset.ReadSprite();
		m_buttonQuit.Load(graphicsAsset);

		// Read always but loaded only when m_dialogEndEnabled, the only case in which Draw uses
		// it.
		m_buttonQuitHover = asset.ReadSprite();
		if (m_dialogEndEnabled)
		{
			m_buttonQuitHover.Load(graphicsAsset);
		}

		m_backgroundDialogOptions = asset.ReadSprite();
		if (m_backgroundDialogOptions != null)
			m_backgroundDialogOptions.Load(graphicsAsset);

		// ReadPlayer only reads each icon; the icons are loaded here, while the graphics asset is
		// open, skipping players without one.
		for (int playerIndex = 0; playerIndex < m_players.Length; playerIndex++)
		{
			if (m_players[playerIndex] != null && m_players[playerIndex].m_icon != null)
			{
				m_players[playerIndex].m_icon.Load(graphicsAsset);
			}
		}

		m_csMenuGame.m_background = m_buttonQuit;

		// A byte of exactly 1 marks every looping sound as a singleton; any other value leaves
		// m_singleton as the read set it. A sound named like an earlier one apart from case makes
		// Add throw.
		bool imperium = asset.ReadByte() == 1;
		int soundCount = asset.ReadInt();
		for (int soundIndex = 0; soundIndex < soundCount; soundIndex++)
		{
			Sound sound = asset.ReadSound(Sound.TYPE.SFX);
			m_mapSounds.Add(sound.m_name, sound);
			if (imperium)
				sound.m_singleton = sound.IsLooping();
		}

		if (G.m_splashScreen != null)
		{
			G.m_splashScreen.Unload();
			G.m_splashScreen = null;
		}

		// Must run while graphicsAsset is still open, since the fonts are loaded from it.
		ReloadFonts(graphicsAsset);

		asset.Close(); asset = null;
		graphicsAsset.Close(); graphicsAsset = null;

		// With game over disabled, the game menu opens immediately with its second argument true:
		// page 8 when the first game over image exists, else page 9 when the second does, else
		// page 1.
		if (!m_gameOverEnabled)
		{
			if (m_GameOvers[0] != null)
			{
				m_csMenuGame.Open(8, true, false, false);
			}
			else if (m_GameOvers[1] != null)
			{
				m_csMenuGame.Open(9, true, false, false);
			}
			else
			{
				m_csMenuGame.Open(1, true, false, false);
			}
		}

		return true;
	}

	/// <summary>
	/// An event record is a type byte, two string parameters and an action list, in that order;
	/// scenes, objects and players all read their events through here.
	/// </summary>
	public UserEvent ReadUserEvent(Asset asset)
	{
		UserEvent userEvent = new UserEvent();
		userEvent.m_type = asset.ReadByte();
		userEvent.m_param1 = asset.ReadString();
		userEvent.m_param2 = asset.ReadString();
		userEvent.m_actions.Read(asset);
		return userEvent;
	}
	/// <summary>
	/// Counts come first in a fixed order: scenes, objects, dialogs, cinematics, players, effects.
	/// The player array gets one extra slot for the dump player at index 0, so data players fill
	/// indices 1 onward.
	/// </summary>
	public void ReadElements(Asset asset)
	{
		m_scenes = new Scene[asset.ReadInt()];
		m_mapScenes = new Dictionary<string, Scene>(m_scenes.Length, StringComparer.OrdinalIgnoreCase);
		m_objs = new Obj[asset.ReadInt()];
		m_mapObjs = new Dictionary<string, Obj>(m_objs.Length, StringComparer.OrdinalIgnoreCase);
		m_dialogs = new Dialog[asset.ReadInt()];
		m_mapDialogs = new Dictionary<string, Dialog>(m_dialogs.Length, StringComparer.OrdinalIgnoreCase);
		m_cinematics = new Cinematic[asset.ReadInt()];
		m_mapCinematics = new Dictionary<string, Cinematic>(m_cinematics.Length, StringComparer.OrdinalIgnoreCase);
		m_players = new Player[asset.ReadInt() + 1];
		m_mapPlayers = new Dictionary<string, Player>(m_players.Length, StringComparer.OrdinalIgnoreCase);
		m_effects = new Effect[asset.ReadInt()];
		m_mapEffects = new Dictionary<string, Effect>(m_effects.Length, StringComparer.OrdinalIgnoreCase);

		m_players[0] = new Player();
		m_players[0].m_dump = true;

		int sceneCounter = 0;
		int objCounter = 0;
		int dialogCounter = 0;
		int cinematicCounter = 0;
		int playerCounter = 1;
		int effectCounter = 0;

		string elementUid;
		// Records follow until an empty uid. The first letter of the uid, in either case, picks
		// the reader: S, O, D, C, P or X; a uid starting with any other letter reads nothing
		// further.
		while ((elementUid = asset.ReadString()) != string.Empty)
		{
			char firstChar = elementUid[0];
			switch (firstChar)
			{
				case 'S':
				case 's':
					// ReadScene resolves objects and effects through m_mapObjs and m_mapEffects,
					// which fill as records are read, so those records must come earlier in the
					// stream than any scene using them.
					m_scenes[sceneCounter] = ReadScene(asset, elementUid);
					m_mapScenes.Add(elementUid, m_scenes[sceneCounter]);
					sceneCounter++;
					break;

				case 'O':
				case 'o':
					m_objs[objCounter] = ReadObj(asset, elementUid);
					m_mapObjs.Add(elementUid, m_objs[objCounter]);
					objCounter++;
					break;

				case 'D':
				case 'd':
					m_dialogs[dialogCounter] = ReadDialog(asset, elementUid);
					m_mapDialogs.Add(elementUid, m_dialogs[dialogCounter]);
					dialogCounter++;
					break;

				case 'C':
				case 'c':
					m_cinematics[cinematicCounter] = ReadCinematic(asset, elementUid);
					m_mapCinematics.Add(elementUid, m_cinematics[cinematicCounter]);
					cinematicCounter++;
					break;

				case 'P':
				case 'p':
					m_players[playerCounter] = ReadPlayer(asset, elementUid);
					m_mapPlayers.Add(elementUid, m_players[playerCounter]);
					playerCounter++;
					break;

				case 'X':
				case 'x':
					m_effects[effectCounter] = ReadEffect(asset, elementUid);
					m_mapEffects.Add(elementUid, m_effects[effectCounter]);
					effectCounter++;
					break;
			}
		}

		// Runs after every record is read, so a base object can appear anywhere in the stream. An
		// object whose base name resolves takes the base's sprite, effect sprite, asset array,
		// animation array and sub-object array as the same instances, so changes through one
		// object show in the other; an unknown base name leaves the object's own data.
		for (int objIndex = 0; objIndex < m_objs.Length; objIndex++)
		{
			Obj obj = m_objs[objIndex];
			if (obj.m_baseName == string.Empty)
			{
				continue;
			}

			// Force inheritance
			obj.m_inheritedObj = GetObj(obj.m_baseName);
			if (obj.m_inheritedObj == null)
			{
				continue;
			}

			obj.m_sprite = obj.m_inheritedObj.m_sprite;
			obj.m_spriteEffect = obj.m_inheritedObj.m_spriteEffect;
			obj.m_animAssets = obj.m_inheritedObj.m_animAssets;
			obj.m_anims = obj.m_inheritedObj.m_anims;
			obj.m_subObjs = obj.m_inheritedObj.m_subObjs;
		}
	}

	/// <summary>
	/// Reads one scene: header, background layers, placed objects with their paths, cell sheets and
	/// force data, then labels, doors, events and goals.
	/// </summary>
	public Scene ReadScene(Asset asset, string uid)
	{
		Scene scene = new Scene();
		scene.m_uid = uid;
		// The stored flag is inverted; GetSceneIndexFromSave and GetSaveIndexFromScene skip scenes
		// where m_noSave ends up true.
		scene.m_noSave = !asset.ReadBool();
		scene.m_postFx = GetEffect(asset.ReadString());
		scene.m_width = asset.ReadInt();
		scene.m_height = asset.ReadInt();
		scene.m_gridWidth = asset.ReadInt();
		scene.m_gridHeight = asset.ReadInt();

		scene.m_back = asset.ReadSceneSprite();
		scene.m_backVisible = true;
		scene.m_backFx = GetEffect(asset.ReadString());

		// Two far background layers and then four masks; speeds are stored in hundredths, so 50
		// becomes 0.5.
		for (int farIndex = 0; farIndex < 2; farIndex++)
		{
			scene.m_farBacks[farIndex] = asset.ReadSceneSprite();
			scene.m_farVisibles[farIndex] = asset.ReadBool();
			scene.m_farFxs[farIndex] = GetEffect(asset.ReadString());
			scene.m_farSpeeds[farIndex] = asset.ReadInt() / 100.0f;
		}

		for (int maskIndex = 0; maskIndex < 4; maskIndex++)
		{
			scene.m_masks[maskIndex] = asset.ReadSceneSprite();
			scene.m_maskVisibles[maskIndex] = asset.ReadBool();
			scene.m_maskFxs[maskIndex] = GetEffect(asset.ReadString());
			scene.m_maskSpeeds[maskIndex] = asset.ReadInt() / 100.0f;
		}

		scene.m_music = asset.ReadString();

		scene.m_globalObj = new SceneObj();
		scene.m_globalObj.m_scene = scene;
		scene.m_globalObj.m_obj = null;

		// Three lookups per scene, by object uid, by Obj and by index; placing the same object or
		// index twice in one scene makes Add throw.
		scene.m_objects = new SceneObj[asset.ReadInt()];
		scene.m_objectsByUid = new Dictionary<string, SceneObj>(scene.m_objects.Length);
		scene.m_objectsByObj = new Dictionary<Obj, SceneObj>(scene.m_objects.Length);
		scene.m_objectsById = new Dictionary<int, SceneObj>(scene.m_objects.Length);

		scene.m_sortedObjects = new SceneObj[scene.m_objects.Length];
		int overlayCount = 0;
		int underMaskCount = 0;
		for (int sceneObjIndex = 0; sceneObjIndex < scene.m_objects.Length; sceneObjIndex++)
		{
			SceneObj sceneObj = new SceneObj();
			scene.m_objects[sceneObjIndex] = sceneObj;
			sceneObj.m_scene = scene;
			sceneObj.m_obj = GetObj(asset.ReadString());
			sceneObj.m_index = asset.ReadInt();
			sceneObj.m_startX = asset.ReadInt();
			sceneObj.m_startY = asset.ReadInt();
			sceneObj.m_sizeFactor = asset.ReadInt();
			// A stored size factor or range of 0 takes the object's own value; this and the map
			// inserts below dereference m_obj, so the uid must resolve to an Obj.
			if (sceneObj.m_sizeFactor == 0)
			{
				sceneObj.m_sizeFactor = sceneObj.m_obj.m_sizeFactor;
			}
			sceneObj.m_grpActRange = asset.ReadInt();
			if (sceneObj.m_grpActRange == 0)
			{
				sceneObj.m_grpActRange = sceneObj.m_obj.m_grpActRange;
			}
			sceneObj.m_startAnim = asset.ReadInt();
			sceneObj.m_isCG = asset.ReadBool();
			// A true flag means POS blending; objects not NORMAL are counted for
			// m_underMaskObjects and objects with a collider for m_overlayObjects, both filled
			// after the loop.
			sceneObj.m_blendingMode = asset.ReadBool() ? BLENDMODE.POS : BLENDMODE.NORMAL;
			if (sceneObj.m_blendingMode != BLENDMODE.NORMAL)
			{
				underMaskCount++;
			}
			sceneObj.m_colliderEnabled = asset.ReadBool();
			if (sceneObj.m_colliderEnabled)
			{
				overlayCount++;
			}

			scene.m_objectsByUid.Add(sceneObj.m_obj.m_uid, sceneObj);
			scene.m_objectsByObj.Add(sceneObj.m_obj, sceneObj);
			scene.m_objectsById.Add(sceneObj.m_index, sceneObj);

			// Actions
			bool spotEnabled = asset.ReadBool();
			// Eight directions of spots; a count of 0 leaves that direction null. Each spot has a
			// uid, x, y, an orientation and a duration in milliseconds, so 1500 becomes 1.5
			// seconds.
			if (spotEnabled)
			{
				sceneObj.m_spotsInAction = new SpotPath[8];
				for (int dirIndex = 0; dirIndex < 8; dirIndex++)
				{
					int spotPathCount = asset.ReadInt();
					if (spotPathCount == 0)
					{
						sceneObj.m_spotsInAction[dirIndex] = null;
						continue;
					}

					sceneObj.m_spotsInAction[dirIndex] = new SpotPath();
					SpotPath spotPath = sceneObj.m_spotsInAction[dirIndex];
					spotPath.m_spots = new Spot[spotPathCount];
					spotPath.m_index = 0;
					for (int spotIndex = 0; spotIndex < spotPath.m_spots.Length; spotIndex++)
					{
						spotPath.m_spots[spotIndex] = new Spot();
						spotPath.m_spots[spotIndex].m_uid = asset.ReadString();
						spotPath.m_spots[spotIndex].m_x16K = asset.ReadInt();
						spotPath.m_spots[spotIndex].m_y16K = asset.ReadInt();
						spotPath.m_spots[spotIndex].m_orientation = asset.ReadInt();
						spotPath.m_spots[spotIndex].m_duration = asset.ReadInt() / 1000.0f;
					}
				}
			}

			// Map
			bool sheetEnabled = asset.ReadBool();
			// Eight directions of walk cells; a count of 0 leaves that direction null. Each sheet
			// gets a router sized to the scene grid and, when m_router2 is already set, a second
			// router filled the same way.
			if (sheetEnabled)
			{
				sceneObj.m_listSheets = new Sheet[8];
				for (int dirIndex = 0; dirIndex < 8; dirIndex++)
				{
					int cellCount = asset.ReadInt();
					if (cellCount == 0)
					{
						sceneObj.m_listSheets[dirIndex] = null;
						continue;
					}

					sceneObj.m_listSheets[dirIndex] = new Sheet();

					Sheet sheetInAction = sceneObj.m_listSheets[dirIndex];

					sheetInAction.m_cells = new SceneCell[cellCount];
					sheetInAction.m_mapCellByIndex = new Dictionary<int, SceneCell>();
					sheetInAction.m_mapCellByCellName = new Dictionary<string, SceneCell>(StringComparer.OrdinalIgnoreCase);
					sheetInAction.m_takableCells = new SceneCell[asset.ReadInt()];
					sheetInAction.m_RouterObstacles = new Router();
					sheetInAction.m_RouterObstacles.Init(scene.m_gridWidth, scene.m_gridHeight);
					if (m_router2)
					{
						sheetInAction.m_RouterObstacles2 = new Router();
						sheetInAction.m_RouterObstacles2.Init(scene.m_gridWidth, scene.m_gridHeight);
					}

					int takableCount = 0;

					List<int> listBridgeNumbers = new List<int>();
					List<int> listBridgeIndices = new List<int>();

					for (int cellIndex = 0; cellIndex < sheetInAction.m_cells.Length; cellIndex++)
					{
						SceneCell cell = new SceneCell();
						sheetInAction.m_cells[cellIndex] = cell;

						cell.m_sheet = sceneObj;
						cell.m_uid = asset.ReadString();
						cell.m_blocksXIndex = asset.ReadInt();
						cell.m_blocksYIndex = asset.ReadInt();

						// The flat index is row × grid width + column, so on a grid 40 wide cell
						// (3, 2) has index 83. Only the first cell with a given index, and the
						// first with a given name, go into the lookups.
						int index = cell.m_blocksYIndex * scene.m_gridWidth + cell.m_blocksXIndex;
						if (!sheetInAction.m_mapCellByIndex.ContainsKey(index))
						{
							sheetInAction.m_mapCellByIndex.Add(index, cell);
						}

						if (!sheetInAction.m_mapCellByCellName.ContainsKey(cell.m_uid))
						{
							sheetInAction.m_mapCellByCellName.Add(cell.m_uid, cell);
						}

						cell.m_cellTakable = asset.ReadByte() != 0;
						cell.m_cellPathable = asset.ReadByte() != 0;

						cell.m_cellObstacleForColor = asset.ReadString();
						cell.m_opacity = asset.ReadInt() / 100.0f;
						cell.m_blur = asset.ReadInt() / 100.0f;

						// Every bridge number is kept on the cell; one not marked as default is
						// also queued with this cell's index for the pass after the loop.
						int bridgeCount = asset.ReadByte();
						if (bridgeCount > 0)
						{
							cell.m_cellBridges = new List<int>();
							for (int bridgeIndex = 0; bridgeIndex < bridgeCount; bridgeIndex++)
							{
								int bridgeNumber = asset.ReadInt();
								bool bridgeDefault = asset.ReadBool();

								cell.m_cellBridges.Add(bridgeNumber);
								if (!bridgeDefault)
								{
									listBridgeNumbers.Add(bridgeNumber);
									listBridgeIndices.Add(index);
								}
							}
						}

						cell.m_cellEnterDirection = asset.ReadString();

						// The lock string needs at least four characters; '1' at positions 0 to 3
						// locks the matching direction.
						string cellLocks = asset.ReadString();
						cell.m_cellDirLocks[0] = cellLocks[0] == '1';
						cell.m_cellDirLocks[1] = cellLocks[1] == '1';
						cell.m_cellDirLocks[2] = cellLocks[2] == '1';
						cell.m_cellDirLocks[3] = cellLocks[3] == '1';
						cell.m_cellDirLocks[4] = true; // Unused
						cell.m_cellDirLocks[5] = true; // Unused
						cell.m_cellDirLocks[6] = true; // Unused
						cell.m_cellDirLocks[7] = true; // Unused

						cell.m_commonPathLock = asset.ReadString();
						cell.m_commonPathLockDir = asset.ReadUInt();
						cell.m_commonPathLockValue = asset.ReadString();
						cell.m_commonPathLockValueFactor = (sbyte)asset.ReadInt8();

						cell.m_northPathLock = asset.ReadString();
						cell.m_northPathLockDir = asset.ReadUInt();
						cell.m_northPathLockValue = asset.ReadString();
						cell.m_northPathLockValueFactor = (sbyte)asset.ReadInt8();

						cell.m_westPathLock = asset.ReadString();
						cell.m_westPathLockDir = asset.ReadUInt();
						cell.m_westPathLockValue = asset.ReadString();
						cell.m_westPathLockValueFactor = (sbyte)asset.ReadInt8();

						cell.m_commonOrientationLock = asset.ReadString();
						cell.m_commonOrientationLockOldStyle = asset.ReadString();
						cell.m_commonOrientationLockValue = asset.ReadUInt();
						cell.m_commonOrientationLockInteractive = asset.ReadString();
						cell.m_commonOrientationLockInteractiveFalseHack = (sbyte)asset.ReadInt8();

						cell.m_northOrientationLock = asset.ReadString();
						cell.m_northOrientationLockOldStyle = asset.ReadString();
						cell.m_northOrientationLockValue = asset.ReadUInt();
						cell.m_northOrientationLockInteractive = asset.ReadString();
						cell.m_northOrientationLockInteractiveFalseHack = (sbyte)asset.ReadInt8();

						// Set router obstacles
						if (index >= 0 && index < sheetInAction.m_RouterObstacles.m_collider.Length)
						{
							// Common map
							sheetInAction.m_RouterObstacles.m_collider[index] = cell.m_cellPathable;
							// A cell whose index lies outside the router grid still enters the
							// lookups but sets no collider or bridge. Storing a new Bridge here
							// replaces any bridge already at this index.
							if (cell.m_cellBridges != null)
							{
								Router.Bridge bridge = new Router.Bridge();
								sheetInAction.m_RouterObstacles.m_bridges[index] = bridge;
								for (int dIndex = 0; dIndex < cell.m_cellBridges.Count; dIndex++)
								{
									bridge.m_list.Add(cell.m_cellBridges[dIndex]);
								}
							}
						}

						// Debug map
						if (sheetInAction.m_RouterObstacles2 != null && index >= 0 && index < sheetInAction.m_RouterObstacles2.m_collider.Length)
						{
							sheetInAction.m_RouterObstacles2.m_collider[index] = cell.m_cellPathable;
							if (cell.m_cellBridges != null)
							{
								Router.Bridge bridge = new Router.Bridge();
								sheetInAction.m_RouterObstacles2.m_bridges[index] = bridge;
								for (int dIndex = 0; dIndex < cell.m_cellBridges.Count; dIndex++)
								{
									bridge.m_list.Add(cell.m_cellBridges[dIndex]);
								}
							}
						}

						// Set Takable
						if (cell.m_cellTakable)
						{
							// The takable array is sized by a count read before the cells, and
							// takable cells fill it in the order they appear.
							sheetInAction.m_takableCells[takableCount] = cell;
							takableCount++;
						}
					}

					// Queued bridge numbers are used as cell indices: the bridge at that index
					// gets the source cell's index appended, created if empty. Cell 83 with a
					// non-default bridge 120 leaves m_bridges[83] listing 120 and adds 83 to
					// m_bridges[120], so the link exists from both ends.
					for (int i = 0; i < listBridgeNumbers.Count; i++)
					{
						if (sheetInAction.m_RouterObstacles.m_bridges[listBridgeNumbers[i]] == null)
						{
							sheetInAction.m_RouterObstacles.m_bridges[listBridgeNumbers[i]] = new Router.Bridge();
						}
						sheetInAction.m_RouterObstacles.m_bridges[listBridgeNumbers[i]].m_list.Add(listBridgeIndices[i]);

						if (sheetInAction.m_RouterObstacles2 != null)
						{
							if (sheetInAction.m_RouterObstacles2.m_bridges[listBridgeNumbers[i]] == null)
							{
								sheetInAction.m_RouterObstacles2.m_bridges[listBridgeNumbers[i]] = new Router.Bridge();
							}
							sheetInAction.m_RouterObstacles2.m_bridges[listBridgeNumbers[i]].m_list.Add(listBridgeIndices[i]);
						}
					}
				}
			}

			// Attractors
			int attractorCount = asset.ReadByte();
			// Attractor directions with levels in hundredths (75 becomes 0.75), then grouping
			// indices and values in the same form; both counts are single bytes.
			sceneObj.m_forceDirections = new int[attractorCount];
			sceneObj.m_forceLevels = new float[attractorCount];
			for (int attractorIndex = 0; attractorIndex < attractorCount; attractorIndex++)
			{
				sceneObj.m_forceDirections[attractorIndex] = asset.ReadInt();
				sceneObj.m_forceLevels[attractorIndex] = asset.ReadInt() / 100.0f;
			}
			int groupingCount = asset.ReadByte();
			sceneObj.m_groupsIndices = new int[groupingCount];
			sceneObj.m_groupsValues = new float[groupingCount];
			for (int groupingIndex = 0; groupingIndex < groupingCount; groupingIndex++)
			{
				sceneObj.m_groupsIndices[groupingIndex] = asset.ReadInt();
				sceneObj.m_groupsValues[groupingIndex] = asset.ReadInt() / 100.0f;
			}
		}

		// Fills the subsets in scene order so they keep the drawing order of m_objects.
		scene.m_underMaskObjects = new SceneObj[underMaskCount];
		int underMaskIndex = 0;
		for (int iSceneObj = 0; iSceneObj < scene.m_objects.Length; iSceneObj++)
		{
			if (scene.m_objects[iSceneObj].m_blendingMode != BLENDMODE.NORMAL)
			{
				scene.m_underMaskObjects[underMaskIndex] = scene.m_objects[iSceneObj];
				underMaskIndex++;
			}
		}

		scene.m_overlayObjects = new SceneObj[overlayCount];
		int overlayIndex = 0;
		for (int iSceneObj = 0; iSceneObj < scene.m_objects.Length; iSceneObj++)
		{
			if (scene.m_objects[iSceneObj].m_colliderEnabled)
			{
				scene.m_overlayObjects[overlayIndex] = scene.m_objects[iSceneObj];
				overlayIndex++;
			}
		}

		// Labels
		scene.m_labels = new SceneLabel[asset.ReadInt()];
		scene.m_labelsByName = new Dictionary<string, SceneLabel>(scene.m_labels.Length);
		scene.m_labelsById = new Dictionary<int, SceneLabel>(scene.m_labels.Length);

		for (int sceneLabelIndex = 0; sceneLabelIndex < scene.m_labels.Length; sceneLabelIndex++)
		{
			scene.m_labels[sceneLabelIndex] = new SceneLabel();
			scene.m_labels[sceneLabelIndex].m_scene = scene;
			scene.m_labels[sceneLabelIndex].m_uid = asset.ReadString();
			scene.m_labels[sceneLabelIndex].m_key = asset.ReadInt();
			scene.m_labels[sceneLabelIndex].m_x16K = asset.ReadInt();
			scene.m_labels[sceneLabelIndex].m_y16K = asset.ReadInt();
			scene.m_labels[sceneLabelIndex].m_rX = asset.ReadInt();
			scene.m_labels[sceneLabelIndex].m_rY = asset.ReadInt();

			scene.m_labels[sceneLabelIndex].m_word = asset.ReadTerm();
			scene.m_labels[sceneLabelIndex].m_jumpToSearchingDirection = asset.ReadByte() == 1;
			scene.m_labels[sceneLabelIndex].m_jumpAllowed = asset.ReadByte() == 1;

			scene.m_labelsByName.Add(scene.m_labels[sceneLabelIndex].m_uid, scene.m_labels[sceneLabelIndex]);
			scene.m_labelsById.Add(scene.m_labels[sceneLabelIndex].m_key, scene.m_labels[sceneLabelIndex]);
		}

		// Doors
		scene.m_doors = new SceneDoor[asset.ReadInt()];
		scene.m_doorsByName = new Dictionary<string, SceneDoor>(scene.m_doors.Length);
		scene.m_doorsById = new Dictionary<int, SceneDoor>(scene.m_doors.Length);
		for (int sceneDoorIndex = 0; sceneDoorIndex < scene.m_doors.Length; sceneDoorIndex++)
		{
			scene.m_doors[sceneDoorIndex] = new SceneDoor();
			scene.m_doors[sceneDoorIndex].m_scene = scene;
			scene.m_doors[sceneDoorIndex].m_uid = asset.ReadString();
			scene.m_doors[sceneDoorIndex].m_index = asset.ReadInt();
			scene.m_doors[sceneDoorIndex].m_x16K = asset.ReadInt();
			scene.m_doors[sceneDoorIndex].m_y16K = asset.ReadInt();
			scene.m_doors[sceneDoorIndex].m_rX = asset.ReadInt();
			scene.m_doors[sceneDoorIndex].m_rY = asset.ReadInt();
			scene.m_doors[sceneDoorIndex].m_word = asset.ReadTerm();

			scene.m_doorsByName.Add(scene.m_doors[sceneDoorIndex].m_uid, scene.m_doors[sceneDoorIndex]);
			scene.m_doorsById.Add(scene.m_doors[sceneDoorIndex].m_index, scene.m_doors[sceneDoorIndex]);
		}

		// Events
		scene.m_userEvents = new UserEvent[asset.ReadInt()];
		for (int eventIndex = 0; eventIndex < scene.m_userEvents.Length; eventIndex++)
		{
			scene.m_userEvents[eventIndex] = ReadUserEvent(asset);
			// Any event of type 14 among the scene's events sets m_beforeExit; nothing here clears
			// it.
			if (scene.m_userEvents[eventIndex].m_type == 14)
			{
				scene.m_beforeExit = true;
			}
		}

		// Goals
		scene.m_goals = new Goal[asset.ReadInt()];
		scene.m_goalsByName = new Dictionary<string, Goal>(scene.m_goals.Length);
		for (int goalIndex = 0; goalIndex < scene.m_goals.Length; goalIndex++)
		{
			Goal goal = new Goal();
			scene.m_goals[goalIndex] = goal;

			goal.m_uid = asset.ReadString();
			// Each goal state reads a condition and an action list, and both point back to the
			// goal that owns them.
			goal.m_states = new GoalState[asset.ReadInt()];
			for (int stateIndex = 0; stateIndex < goal.m_states.Length; stateIndex++)
			{
				GoalState state = new GoalState();
				goal.m_states[stateIndex] = state;

				state.m_uid = asset.ReadString();
				state.m_condition = asset.ReadActions();
				state.m_condition.m_goal = goal;
				state.m_action = asset.ReadActions();
				state.m_action.m_goal = goal;
			}

			scene.m_goalsByName.Add(goal.m_uid, goal);
		}

		return scene;
	}

	/// <summary>
	/// Reads an object definition: header values, sprites, sub-objects, animations with per-frame
	/// boxes, sprite assets, per-frame sprite records and events. Frames are also gathered into a
	/// flat list in the order read, and the sprite records refer to frames by their position in
	/// that list.
	/// </summary>
	public Obj ReadObj(Asset asset, string uid)
	{
		Obj obj = new Obj();
		obj.m_uid = uid;
		obj.m_baseName = asset.ReadString();
		obj.m_defaultOrientation = asset.ReadInt();
		obj.m_defaultAnimId = asset.ReadInt();
		obj.m_costumeIconAnim = asset.ReadInt();
		obj.m_costumeIconAnimTiming = asset.ReadInt();
		obj.m_debug = false;

		obj.m_color = asset.ReadColor(255, 255, 255);
		obj.m_word = asset.ReadTerm();
		obj.m_esyncDel = asset.ReadBool();
		obj.m_backGround = asset.ReadBool();

		obj.m_sizeFactor = asset.ReadInt();
		obj.m_grpActRange = asset.ReadInt();

		obj.m_delayManagement = asset.ReadBool();
		if (obj.m_delayManagement)
		{
			// The minimum delay is stored in milliseconds, so 250 becomes 0.25 s, while the
			// maximum byte is kept as read.
			obj.m_delayMin = asset.ReadInt() / 1000.0f;
			obj.m_delayMax = asset.ReadByte();
		}

		obj.m_effectsManagement = asset.ReadBool();
		if (obj.m_effectsManagement)
		{
			// Stored as a rate: a byte of 4 gives 0.25, and a byte of 0 gives positive infinity,
			// since float division by zero does not throw.
			obj.m_delayFX = 1.0f / asset.ReadByte();
		}

		obj.m_sprite = asset.ReadSprite();
		obj.m_spriteEffect = asset.ReadSprite();

		obj.m_subObjs = new SubObj[asset.ReadByte()];
		for (int subObjIndex = 0; subObjIndex < obj.m_subObjs.Length; subObjIndex++)
		{
			obj.m_subObjs[subObjIndex] = new SubObj();
			obj.m_subObjs[subObjIndex].m_obj = obj;
			obj.m_subObjs[subObjIndex].m_uid = asset.ReadString();
			obj.m_subObjs[subObjIndex].m_word = asset.ReadTerm();
		}

		List<Frame> listLinkedFrames = new List<Frame>();
		obj.m_anims = new Anim[asset.ReadInt()];
		for (int animIndex = 0; animIndex < obj.m_anims.Length; animIndex++)
		{
			obj.m_anims[animIndex] = new Anim();
			obj.m_anims[animIndex].m_uid = asset.ReadString();
			obj.m_anims[animIndex].m_orientationCount = asset.ReadByte();
			obj.m_anims[animIndex].m_bornX = asset.ReadInt();
			obj.m_anims[animIndex].m_bornY = asset.ReadInt();
			obj.m_anims[animIndex].m_width = asset.ReadInt();
			obj.m_anims[animIndex].m_height = asset.ReadInt();
			obj.m_anims[animIndex].m_depth = asset.ReadInt();
			obj.m_anims[animIndex].m_profile = (PROFILE)asset.ReadByte();

			obj.m_anims[animIndex].m_frameCount = 0;
			obj.m_anims[animIndex].m_animDirs = new AnimDir[8];
			for (int orientationIndex = 0; orientationIndex < 8; orientationIndex++)
			{
				// Orientation indices 0 and 1 are swapped in the data
				int orientationIndexReal = (orientationIndex == 0) ? 1 : (orientationIndex == 1) ? 0 : orientationIndex;
				obj.m_anims[animIndex].m_animDirs[orientationIndexReal] = new AnimDir();
				obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_orientation = orientationIndexReal;

				int frameCount = asset.ReadInt();
				// m_frameCount ends as the largest count over the eight directions, so counts of
				// 6, 8 and 4 give 8.
				if (frameCount > obj.m_anims[animIndex].m_frameCount)
				{
					obj.m_anims[animIndex].m_frameCount = frameCount;
				}
				obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_frames = new Frame[frameCount];
				for (int frameIndex = 0; frameIndex < frameCount; frameIndex++)
				{
					obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_frames[frameIndex] = new Frame();
					obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_frames[frameIndex].m_index = frameIndex;
					obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_frames[frameIndex].m_frameLinkIndex = -1;

					obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_frames[frameIndex].m_aabb.x = asset.ReadInt();
					obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_frames[frameIndex].m_aabb.y = asset.ReadInt();
					obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_frames[frameIndex].m_aabb.width = asset.ReadInt();
					obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_frames[frameIndex].m_aabb.height = asset.ReadInt();

					int linkedDir = -1;
					int linkedFrame = -1;
					// A byte of 255 means the frame carries its own hit box. Any other value names
					// an animation, direction and frame whose hit box is shared, and the unsigned
					// int after it is read only to skip it; that frame must already exist, so it
					// belongs to an earlier animation or an already-read part of this one.
					int linkedAnim = asset.ReadByte();
					if (linkedAnim != 255)
					{
						linkedDir = asset.ReadByte(); // Sprite Anim Dir
						linkedFrame = asset.ReadInt(); // Sprite Index
					}

					if (linkedAnim == 255)
					{
						obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_frames[frameIndex].m_linked = false;
						obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_frames[frameIndex].m_hitBox = asset.ReadHitBox();
					}
					else
					{
						obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_frames[frameIndex].m_linked = true;
						obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_frames[frameIndex].m_hitBox = obj.m_anims[linkedAnim].m_animDirs[linkedDir].m_frames[linkedFrame].m_hitBox;
						asset.ReadUInt();
					}

					// For each Emitter
					int subObjCount = obj.m_subObjs.Length;
					obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_frames[frameIndex].m_subObjRects = new Rectangle[subObjCount];
					for (int subObjIndex = 0; subObjIndex < subObjCount; subObjIndex++)
					{
						Rectangle rect = default(Rectangle);
						rect.x = asset.ReadInt();
						rect.y = asset.ReadInt();
						rect.width = asset.ReadInt();
						rect.height = asset.ReadInt();
						obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_frames[frameIndex].m_subObjRects[subObjIndex] = rect;
					}

					listLinkedFrames.Add(obj.m_anims[animIndex].m_animDirs[orientationIndexReal].m_frames[frameIndex]);
				}
			}
			// The byte indexes m_animDirs as built above, with the 0 and 1 swap already applied.
			obj.m_anims[animIndex].m_animDirFront = obj.m_anims[animIndex].m_animDirs[asset.ReadByte()];
		}

		// For SCN the sprite gets a pack index string; for FLY an animation name is read and the
		// sprite is appended to that animation's asset list, created on first use, when the name
		// resolves. Other groups read nothing more; every sprite here must be non-null, since
		// m_packGroup is set on it.
		obj.m_animAssets = new Sprite[asset.ReadByte()];
		for (int animIndex = 0; animIndex < obj.m_animAssets.Length; animIndex++)
		{
			Sprite assetInfo = asset.ReadSprite();
			obj.m_animAssets[animIndex] = assetInfo;
			assetInfo.m_packGroup = (PACKGROUP)asset.ReadByte();
			if (assetInfo.m_packGroup == PACKGROUP.SCN)
			{
				assetInfo.m_packIndex = asset.ReadString();
			}
			else if (assetInfo.m_packGroup == PACKGROUP.FLY)
			{
				string animName = asset.ReadString();
				Anim parentAnim = obj.GetAnim(animName);
				if (parentAnim != null)
				{
					if (parentAnim.m_assetInfo == null)
					{
						parentAnim.m_assetInfo = new List<Sprite>();
					}
					parentAnim.m_assetInfo.Add(assetInfo);
				}
			}
		}

		// One record per collected frame. Each names its target by flat frame index, not by the
		// loop counter, then either gives its own source rectangle and flip flag (link -1) or the
		// flat index of a frame to copy them from.
		for (int linkedFrameIndex = 0; linkedFrameIndex < listLinkedFrames.Count; linkedFrameIndex++)
		{
			int assetIndex = asset.ReadByte();
			int frameIndex = asset.ReadInt();
			int frameLink = asset.ReadInt();
			listLinkedFrames[frameIndex].m_hasReversedSprite = asset.ReadBool();
			listLinkedFrames[frameIndex].m_sprite = obj.m_animAssets[assetIndex];

			if (frameLink == -1)
			{
				listLinkedFrames[frameIndex].m_source.x = asset.ReadInt();
				listLinkedFrames[frameIndex].m_source.y = asset.ReadInt();
				listLinkedFrames[frameIndex].m_source.width = asset.ReadInt();
				listLinkedFrames[frameIndex].m_source.height = asset.ReadInt();
				listLinkedFrames[frameIndex].m_invertedSprite = asset.ReadBool();
			}
			else
			{
				listLinkedFrames[frameIndex].m_frameLinkIndex = frameLink;
			}
		}

		// Re-link
		for (int linkedFrameIndex = 0; linkedFrameIndex < listLinkedFrames.Count; linkedFrameIndex++)
		{
			// Copies only after all records are read, so a link may point forward. Each link is
			// followed one step using the target's values at that moment, so a chain gives its
			// final values only when the target comes earlier in the list.
			if (listLinkedFrames[linkedFrameIndex].m_frameLinkIndex != -1)
			{
				int frameIndex = listLinkedFrames[linkedFrameIndex].m_frameLinkIndex;
				listLinkedFrames[linkedFrameIndex].m_sprite = listLinkedFrames[frameIndex].m_sprite;
				listLinkedFrames[linkedFrameIndex].m_source = listLinkedFrames[frameIndex].m_source;
				listLinkedFrames[linkedFrameIndex].m_invertedSprite = listLinkedFrames[frameIndex].m_invertedSprite;
			}
		}

		// Attached events
		obj.m_usersEvents = new UserEvent[asset.ReadInt()];
		for (int eventIndex = 0; eventIndex < obj.m_usersEvents.Length; eventIndex++)
		{
			obj.m_usersEvents[eventIndex] = ReadUserEvent(asset);
		}
		return obj;
	}

	/// <summary>
	/// The root sentence is created rather than read and registered under its default index; its
	/// children come straight from the stream. The lock phrases are sentence indices that
	/// StartDialog picks from when the root has no available children.
	/// </summary>
	public Dialog ReadDialog(Asset asset, string uid)
	{
		Dialog dialog = new Dialog();
		dialog.m_uid = uid;

		dialog.m_firstSentence = new Sentence();
		dialog.m_mapRootSentences.Add(dialog.m_firstSentence.m_index, dialog.m_firstSentence);
		dialog.m_firstSentence.m_dialog = dialog;

		int sentenceCount = asset.ReadInt();
		if (sentenceCount > 0)
		{
			dialog.m_firstSentence.m_children = new Sentence[sentenceCount];
			ReadChildSentences(asset, dialog.m_firstSentence);
		}

		dialog.m_lockPhrases = new int[asset.ReadByte()];
		for (int phraseIndex = 0; phraseIndex < dialog.m_lockPhrases.Length; phraseIndex++)
		{
			dialog.m_lockPhrases[phraseIndex] = asset.ReadInt();
		}

		dialog.m_onShow = asset.ReadActions();
		dialog.m_onClose = asset.ReadActions();
		return dialog;
	}

	/// <summary>
	/// Every sentence at any depth is registered in its dialog's map by index, so two sentences of
	/// one dialog with the same index make Add throw. Children follow their parent's fields, so the
	/// stream stores the tree depth first.
	/// </summary>
	public void ReadSentence(Asset asset, Sentence sentence)
	{
		sentence.m_index = asset.ReadInt();
		sentence.m_dialog.m_mapRootSentences.Add(sentence.m_index, sentence);

		sentence.m_isPlayerChoice = asset.ReadBool();
		sentence.m_optionOverrideReactivate = asset.ReadBool();
		sentence.m_jumpIndex = asset.ReadInt();

		int sentenceRequirementCount = asset.ReadByte();
		if (sentenceRequirementCount != 0)
		{
			sentence.m_endTimelineKeys = new int[sentenceRequirementCount];
			for (int phraseRequirementIndex = 0; phraseRequirementIndex < sentenceRequirementCount; phraseRequirementIndex++)
			{
				sentence.m_endTimelineKeys[phraseRequirementIndex] = asset.ReadInt();
			}
		}

		sentence.m_isTriggered = asset.ReadBool();

		sentence.m_onShow = asset.ReadUInt();
		sentence.m_onSuccess = asset.ReadUInt();
		if (sentence.m_onSuccess != 0)
		{
			m_listSentenceWithOnSuccess.Add(sentence);
		}
		sentence.m_autoChoose = asset.ReadBool();
		sentence.m_optionVerb = asset.ReadString();
		sentence.m_doNotSay = asset.ReadBool();
		sentence.m_neverHide = asset.ReadBool();
		sentence.m_timer = asset.ReadBool();
		sentence.m_timerValueFactor = asset.ReadInt8();
		sentence.m_phrase = asset.ReadString();

		sentence.m_finalSentence = asset.ReadBool();
		sentence.m_remarkCharacter = asset.ReadString();
		sentence.m_noDialogContextualSubtitlePlayer = asset.ReadBool();
		sentence.m_remarkAnim = asset.ReadString();
		sentence.m_noDialogContextualSubtitleDialog = asset.ReadBool();
		sentence.m_cinematicFileNames = asset.ReadBool();

		sentence.m_optionVerbLanguages = asset.ReadTerm();

		if (!sentence.m_isPlayerChoice)
		{
			for (int languageIndex = 0; languageIndex < sentence.m_optionVerbLanguages.m_items.Length; languageIndex++)
			{
				if (sentence.m_optionVerbLanguages.m_items[languageIndex] == string.Empty)
					sentence.m_optionVerbLanguages.m_items[languageIndex] += '\u0001';
			}
		}

		sentence.m_onNextFunc = asset.ReadActions();

		sentence.m_voice = new SentenceVoice();
		// Voice names come per language as a count byte followed by that many strings, added to
		// the list SentenceVoice holds for that language.
		for (int languageIndex = 0; languageIndex < m_languageNames.Length; languageIndex++)
		{
			int letterCount = asset.ReadByte();
			for (int letterIndex = 0; letterIndex < letterCount; letterIndex++)
			{
				sentence.m_voice.m_optionVerbVoices[languageIndex].Add(asset.ReadString());
			}
		}

		int childrenCount = asset.ReadInt();
		if (childrenCount > 0)
		{
			sentence.m_children = new Sentence[childrenCount];
			ReadChildSentences(asset, sentence);
		}
	}

	/// <summary>
	/// With m_shuffleChoices, the children are shuffled as they are read: enabled options are placed
	/// first in random order, disabled ones after them in file order. If any enabled option has an
	/// empty verb in the initial language, the options keep their file order.
	/// </summary>
	public void ReadChildSentences(Asset asset, Sentence parent)
	{
		if (m_shuffleChoices)
		{
			// parent.m_children must already be sized by the caller; m_ownerIndex keeps each
			// child's position in the stream even after shuffling.
			bool keepOrder = false;
			List<Sentence> playerChoices = new List<Sentence>();
			List<Sentence> otherChildren = new List<Sentence>();
			for (int childIndex = 0; childIndex < parent.m_children.Length; childIndex++)
			{
				Sentence child = new Sentence();
				child.m_ownerIndex = childIndex;
				child.m_dialog = parent.m_dialog;
				child.m_parent = parent;
				ReadSentence(asset, child);

				if (child.m_isPlayerChoice)
				{
					playerChoices.Add(child);
					if ((!keepOrder) && child.m_optionVerbLanguages.m_items[m_initialLanguage] == string.Empty)
					{
						keepOrder = true;
					}
				}
				else
				{
					otherChildren.Add(child);
				}
			}

			int count = playerChoices.Count;
			int childNewIndex = 0;
			// Without keepOrder each pass takes the index G.Random returns for the remaining
			// choices and removes that choice, so choices A and C can come out as C, A; with
			// keepOrder the index is just the position and nothing is removed. Children A, B, C
			// where only B is not a choice end as the two choices followed by B.
			while (childNewIndex < count)
			{
				int r = 
					(keepOrder) ? 
					childNewIndex : 
					G.Random(playerChoices.Count);
				parent.m_children[childNewIndex++] = playerChoices[r]; 
				if (!keepOrder)
				{
					playerChoices.RemoveAt(r);
				}
			}
			for (int iForce = 0; iForce < otherChildren.Count; iForce++)
			{
				parent.m_children[childNewIndex++] = otherChildren[iForce];
			}
		}
		else
		{
			for (int childIndex = 0; childIndex < parent.m_children.Length; childIndex++)
			{
				parent.m_children[childIndex] = new Sentence();
				parent.m_children[childIndex].m_ownerIndex = childIndex;
				parent.m_children[childIndex].m_dialog = parent.m_dialog;
				parent.m_children[childIndex].m_parent = parent;
				ReadSentence(asset, parent.m_children[childIndex]);
			}
		}
	}

	public Cinematic ReadCinematic(Asset asset, string uid)
	{
		Cinematic cinematic = new Cinematic();
		cinematic.m_uid = uid;

		// Times are in milliseconds, so 2500 becomes 2.5 seconds; texts and audio names are one
		// per language.
		cinematic.m_timeMovie = asset.ReadInt() / 1000.0f;

		cinematic.m_textsMovie = new string[m_languageNames.Length];
		for (int textIndex = 0; textIndex < m_languageNames.Length; textIndex++)
		{
			cinematic.m_textsMovie[textIndex] = asset.ReadString();
		}

		cinematic.m_audioFileNames = new string[m_languageNames.Length];
		for (int textIndex = 0; textIndex < m_languageNames.Length; textIndex++)
		{
			cinematic.m_audioFileNames[textIndex] = asset.ReadString();
		}

		cinematic.m_textsNarration = new List<CinematicText>[m_languageNames.Length];
		for (int textIndex = 0; textIndex < m_languageNames.Length; textIndex++)
		{
			cinematic.m_textsNarration[textIndex] = new List<CinematicText>();
			while (true)
			{
				// Each narration start is stored plus one so that 0 can end the list: 1501 means a
				// start at 1.5 s, while an end value of 3000 means 3 s as read.
				int textTimeStartPlusOne = asset.ReadUInt();
				if (textTimeStartPlusOne == 0)
				{
					break;
				}
				CinematicText ct = new CinematicText();
				ct.m_index = cinematic.m_textsNarration[textIndex].Count;
				ct.m_start = (textTimeStartPlusOne - 1) / 1000.0f;
				ct.m_end = asset.ReadUInt() / 1000.0f;
				ct.m_text = asset.ReadString();
				cinematic.m_textsNarration[textIndex].Add(ct);
			}
		}

		cinematic.m_skipComplete = asset.ReadBool();
		return cinematic;
	}

	public Player ReadPlayer(Asset asset, string uid)
	{
		Player player = new Player();
		player.m_uid = uid;
		player.m_defaultScrolling = asset.ReadBool();
		player.m_defaultSmooth = asset.ReadBool();
		player.m_useUnderObject = asset.ReadBool();
		// A single player with this flag turns m_router2 on for every scene sheet read afterwards;
		// the two meshes below are marked dynamic through Mesh.MarkDynamic.
		if (player.m_useUnderObject)
		{
			m_router2 = true;
		}
		player.m_icon = asset.ReadSprite();

		player.m_usersEvents = new UserEvent[asset.ReadInt()];
		for (int eventIndex = 0; eventIndex < player.m_usersEvents.Length; eventIndex++)
		{
			player.m_usersEvents[eventIndex] = ReadUserEvent(asset);
		}

		if (player.m_useUnderObject)
		{
			for (int meshIndex = 0; meshIndex < 2; meshIndex++)
			{
				player.m_meshes[meshIndex] = new Mesh();
				player.m_meshes[meshIndex].MarkDynamic();
			}
		}

		return player;
	}

	public Effect ReadEffect(Asset asset, string uid)
	{
		Effect effect = new Effect();
		effect.m_uid = uid;
		effect.Read(asset);
		return effect;
	}

	/// <summary>
	/// Returns every loaded element to its starting state without re-reading data: stops cinematic
	/// and audio, resets scenes, objects, dialogs, players and scenario, unloads effects, clears
	/// variables and inventory players, and clears the session flags. LoadSave calls it before
	/// reading any file.
	/// </summary>
	public void Reset()
	{
		// Cinematic player
		m_csCinematicPlayer.Stop();

		// Song intro
		StopSongIntro();

		// Music
		StopSong(0.0f);

		// Sounds
		StopHandSounds();

		// Scene
		for (int sceneIndex = 0; sceneIndex < m_scenes.Length; sceneIndex++)
		{
			m_scenes[sceneIndex].Reset();
		}

		for (int objIndex = 0; objIndex < m_objs.Length; objIndex++)
		{
			m_objs[objIndex].Reset();
		}

		// Dialog
		for (int dialogIndex = 0; dialogIndex < m_dialogs.Length; dialogIndex++)
		{
			m_dialogs[dialogIndex].Reset();
		}

		for (int playerIndex = 0; playerIndex < m_players.Length; playerIndex++)
		{
			m_players[playerIndex].Reset();
		}

		for (int effectIndex = 0; effectIndex < m_effects.Length; effectIndex++)
		{
			m_effects[effectIndex].Unload();
		}

		// Variables are reset through a snapshot array, and only then is the map emptied.
		KeyValuePair<string, Variable>[] listVariables = new List<KeyValuePair<string, Variable>>(m_mapVariables).ToArray();
		for (int varIndex = 0; varIndex < listVariables.Length; varIndex++)
		{
			listVariables[varIndex].Value.Reset();
		}
		listVariables = null;
		m_mapVariables.Clear();

		m_csMenuDialog.Exit();

		// After the scenario, an empty array replaces the inventory players; null would have kept
		// them.
		m_scenario.Reset();

		// Items
		UpdateInventory(new string[0]);

		// Reset variables
		m_pause = false;
		m_sceneLocked = false;
		m_scene = -1;
		m_oldScene = -1;
		m_player = -1;
		m_selectedItem = null;
		// The inventory starts hidden exactly when costumes are enabled.
		m_inventoryHidden = m_costumeEnabled;
		m_gameRenderingEnabled = true;
		m_locked = false;
		m_inventoryLocked = false;
		m_forceInventoryLocked = false;
		m_lockedByAnimEvent = false;

		m_listTakers.Clear();
		m_fade = 0;

		m_shake = 0;
		m_verbTextTime = -1.0f;
		m_inventoryOpen = false;

		m_subObj = null;
	}

	/// <summary>
	/// Builds a JSON tree of variables, game indices as uids, players, objects, scenes, dialogs,
	/// scenario and the playing song, then writes it to "game" + index + ".sav" after a binary
	/// header of format 26, title, URL flag, render mode and the local time as text. LoadSave
	/// refuses the file if the URL flag or render mode differ from the loaded data.
	/// </summary>
	public bool Save(int index)
	{
		JsonObj jsonRoot = Json.CreateObj();

		JsonArray jsonVariables = jsonRoot.AddArray("variables");
		KeyValuePair<string, Variable>[] listVariables = new List<KeyValuePair<string, Variable>>(m_mapVariables).ToArray();
		for (int iVariable = 0; iVariable < listVariables.Length; iVariable++)
		{
			JsonObj jsonVariable = jsonVariables.AddObj();
			jsonVariable.SetString("name", listVariables[iVariable].Value.m_name);
			jsonVariable.SetString("value", listVariables[iVariable].Value.m_value);
		}
		listVariables = null;

		JsonObj jsonGame = jsonRoot.AddObj("game");
		jsonGame.SetString("scene", m_scene == -1 ? string.Empty : m_scenes[m_scene].m_uid);
		jsonGame.SetString("oldScene", m_oldScene == -1 ? string.Empty : m_scenes[m_oldScene].m_uid);
		jsonGame.SetString("player", m_player == -1 ? string.Empty : m_players[m_player].m_uid);
		JsonArray jsonItemPlayers = jsonGame.AddArray("itemPlayers");
		for (int iItemPlayer = 0; iItemPlayer < m_itemPlayers.Length; iItemPlayer++)
		{
			jsonItemPlayers.AddString(m_itemPlayers[iItemPlayer] == null ? string.Empty : m_itemPlayers[iItemPlayer].m_uid);
		}
		jsonGame.SetBool("locked", m_locked);
		jsonGame.SetBool("inventoryLocked", m_forceInventoryLocked);
		jsonGame.SetBool("lockedByAnimEvent", m_lockedByAnimEvent);

		JsonArray jsonPlayers = jsonRoot.AddArray("players");
		for (int iPlayer = 0; iPlayer < m_players.Length; iPlayer++)
		{
			JsonObj jsonPlayer = jsonPlayers.AddObj();
			m_players[iPlayer].Save(jsonPlayer);
		}

		JsonArray jsonObjs = jsonRoot.AddArray("objects");
		for (int iObj = 0; iObj < m_objs.Length; iObj++)
		{
			JsonObj jsonObj = jsonObjs.AddObj();
			m_objs[iObj].Save(jsonObj);
		}

		JsonArray jsonScenes = jsonRoot.AddArray("scenes");
		for (int iScene = 0; iScene < m_scenes.Length; iScene++)
		{
			JsonObj jsonScene = jsonScenes.AddObj();
			m_scenes[iScene].Save(jsonScene);
		}

		JsonArray jsonDialogs = jsonRoot.AddArray("dialogs");
		for (int iDialog = 0; iDialog < m_dialogs.Length; iDialog++)
		{
			JsonObj jsonDialog = jsonDialogs.AddObj();
			m_dialogs[iDialog].Save(jsonDialog);
		}

		JsonObj jsonScenario = jsonRoot.AddObj("scenario");
		m_scenario.Save(jsonScenario);

		JsonObj jsonSong = jsonRoot.AddObj("song");
		if (m_songPlaying == null)
		{
			jsonSong.SetString("name", string.Empty);
			jsonSong.SetLong("volume", 0);
		}
		else
		{
			jsonSong.SetString("name", m_songPlaying.m_name);
			// The volume is stored as a whole percentage, so 0.755 becomes 75 and loads back as
			// 0.75.
			jsonSong.SetLong("volume", (int)(m_songPlaying.m_baseVolume * 100));
		}

		string filePath = G.m_pathSaves + "game" + index + ".sav";
		Stream streamSave = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
		if (streamSave == null)
		{
			return false;
		}

		// As with the new game files, the length is cut to 0 so an older, longer save leaves no
		// tail.
		streamSave.SetLength(0);
		G.WriteUInt(streamSave, 26); // 25: Binary - 26: JSON
		G.WriteString(streamSave, m_title);
		G.WriteBool(streamSave, m_urlEnabled);
		G.WriteUInt(streamSave, m_renderMode);
		string date = DateTime.Now.ToString();
		G.WriteString(streamSave, date);

		jsonRoot.Serialize(streamSave, 1);
		streamSave.Dispose();
		return true;
	}

	/// <summary>
	/// The game is reset before any check, so a missing, unreadable or refused file still leaves it
	/// reset. A format below 25, or a URL flag or render mode different from the loaded data, is
	/// refused; 25 reads the binary layout, 26 the JSON one, and any other number is refused. After
	/// loading, the saved scene is opened and event 16 is raised on it.
	/// </summary>
	public bool LoadSave(int index, bool isNewgame = false)
	{
		Reset();

		string rootName = (isNewgame ? "newgame" : "game");
		string filePath = G.m_pathSaves + rootName + index + ".sav";
		if (!G.FileExists(filePath))
		{
			return false;
		}

		Asset asset = G.OpenAsset(filePath);
		if (asset == null)
		{
			return false;
		}

		asset.m_isSave = true;

		int gameType = asset.ReadUInt();
		if (gameType < 25)
		{
			asset.Close();
			return false;
		}

		// The title and, further on, the time string are read only to skip them, so a save from
		// another title loads when the other two values match.
		asset.ReadString();
		if ((asset.ReadBool() != m_urlEnabled) || (asset.ReadUInt() != m_renderMode))
		{
			asset.Close();
			return false;
		}

		asset.ReadString();
		switch (gameType)
		{
			case 25: // Binary
				LoadBinary(asset);
				break;

			case 26: // JSON
				LoadJson(asset);
				break;

			default: // Error
				asset.Close();
				return false;
		}

		asset.Close();
		EnterLoadedScene();

		Scene scene = GetCurrentScene();
		if (scene != null)
		{
			scene.RaiseUserEvent(16, scene.m_uid, string.Empty, false, false, null);
		}
		return true;
	}

	/// <summary>
	/// Reads in the fixed order of the current arrays, so it fits only data with the same number
	/// and order of players, objects, scenes and dialogs. Scenes are stored by position among
	/// saveable scenes, the player as a raw index, and three saved flags are read and dropped.
	/// </summary>
	public void LoadBinary(Asset asset)
	{
		// internal variables
		int iCount = asset.ReadUInt();
		for (int i = 0; i < iCount; i++)
		{
			Variable variable = new Variable();
			variable.m_name = asset.ReadString();
			variable.m_value = asset.ReadString();
			m_mapVariables.Add(variable.m_name, variable);
		}

		m_scene = GetSceneIndexFromSave(asset.ReadUInt());
		m_oldScene = GetSceneIndexFromSave(asset.ReadUInt());
		m_player = asset.ReadUInt();
		string[] itemPlayers = new string[asset.ReadUInt()];
		for (int p = 0; p < itemPlayers.Length; p++)
		{
			itemPlayers[p] = asset.ReadString();
		}
		asset.ReadBool();
		asset.ReadBool();
		asset.ReadBool();

		for (int iPlayer = 0; iPlayer < m_players.Length; iPlayer++)
		{
			m_players[iPlayer].LoadBinary(asset);
		}

		for (int iObj = 0; iObj < m_objs.Length; iObj++)
		{
			m_objs[iObj].LoadBinary(asset);
		}

		for (int iScene = 0; iScene < m_scenes.Length; iScene++)
		{
			m_scenes[iScene].Load(asset);
		}

		for (int iDialog = 0; iDialog < m_dialogs.Length; iDialog++)
		{
			m_dialogs[iDialog].LoadBinary(asset);
		}

		m_scenario.LoadBinary(asset);

		UpdateInventory(itemPlayers);

		string songName = asset.ReadString();
		// The volume byte is a percentage, so 80 becomes 0.8.
		float songVolume = asset.ReadByte() / 100.0f;
		if (songName != string.Empty)
		{
			PlaySong(songName, songVolume);
		}
	}

	/// <summary>
	/// Every section is optional and entries are matched by uid, so missing, extra or reordered
	/// entries are tolerated and unknown uids are skipped. A parse failure returns with the game as
	/// Reset left it, and LoadSave then still returns true with no scene open.
	/// </summary>
	public void LoadJson(Asset asset)
	{
		JsonValue jsonData = Json.Parse(Json.ToBuffer(asset));
		if (jsonData == null)
		{
			return;
		}
		JsonObj jsonRoot = jsonData.AsObj();
		if (jsonRoot == null)
		{
			return;
		}

		JsonArray jsonVars = jsonRoot.GetArray("variables", false);
		if (jsonVars != null)
		{
			for (int iVariable = 0; iVariable < jsonVars.Count(); iVariable++)
			{
				JsonObj jsonVariable = jsonVars.GetObj(iVariable);
				if (jsonVariable != null)
				{
					Variable variable = new Variable();
					variable.m_name = jsonVariable.GetString("name");
					variable.m_value = jsonVariable.GetString("value");
					// A name repeated in the file, even with different case, makes Add throw.
					m_mapVariables.Add(variable.m_name, variable);
				}
			}
		}

		// Stays null when the "game" section or its item list is missing, so the call below keeps
		// the empty list Reset left.
		string[] itemPlayers = null;
		JsonObj jsonGame = jsonRoot.GetObj("game", false);
		if (jsonGame != null)
		{
			m_scene = GetSceneIndex(jsonGame.GetString("scene"));
			m_oldScene = GetSceneIndex(jsonGame.GetString("oldScene"));
			m_player = GetPlayerIndex(jsonGame.GetString("player"));
			JsonArray jsonItemPlayer = jsonGame.GetArray("itemPlayers", false);
			if (jsonItemPlayer != null)
			{
				itemPlayers = new string[jsonItemPlayer.Count()];
				for (int iItemPlayer = 0; iItemPlayer < jsonItemPlayer.Count(); iItemPlayer++)
				{
					itemPlayers[iItemPlayer] = jsonItemPlayer.GetString(iItemPlayer);
				}
			}
		}

		// Players
		JsonArray jsonPlayers = jsonRoot.GetArray("players", false);
		if (jsonPlayers != null)
		{
			for (int iPlayer = 0; iPlayer < jsonPlayers.Count(); iPlayer++)
			{
				JsonObj jsonPlayer = jsonPlayers.GetObj(iPlayer);
				string uidObj = jsonPlayer == null ? string.Empty : jsonPlayer.GetString("uid");
				Player player = GetPlayer(uidObj);
				if (player != null)
				{
					player.LoadJson(jsonPlayer);
				}
			}
		}

		// Objects
		JsonArray jsonObjs = jsonRoot.GetArray("objects", false);
		if (jsonObjs != null)
		{
			for (int iObjectObjs = 0; iObjectObjs < jsonObjs.Count(); iObjectObjs++)
			{
				JsonObj jsonObj = jsonObjs.GetObj(iObjectObjs);
				string uidObj = jsonObj == null ? string.Empty : jsonObj.GetString("uid");
				Obj obj = GetObj(uidObj);
				if (obj != null)
				{
					obj.LoadJson(jsonObj);
				}
			}
		}

		// Scene
		JsonArray jsonScenes = jsonRoot.GetArray("scenes", false);
		if (jsonScenes != null)
		{
			for (int iScene = 0; iScene < jsonScenes.Count(); iScene++)
			{
				JsonObj jsonScene = jsonScenes.GetObj(iScene);
				string sceneUid = jsonScene == null ? string.Empty : jsonScene.GetString("uid");
				Scene scene = GetScene(sceneUid);
				if (scene != null)
				{
					scene.LoadJson(jsonScene);
				}
			}
		}

		// Dialogs
		JsonArray jsonDialogs = jsonRoot.GetArray("dialogs", false);
		if (jsonDialogs != null)
		{
			for (int iDialog = 0; iDialog < jsonDialogs.Count(); iDialog++)
			{
				JsonObj jsonDialog = jsonDialogs.GetObj(iDialog);
				string uidDialog = jsonDialog == null ? string.Empty : jsonDialog.GetString("uid");
				Dialog dialog = GetDialog(uidDialog);
				if (dialog != null)
				{
					dialog.LoadJson(jsonDialog);
				}
			}
		}

		JsonObj jsonScenario = jsonRoot.GetObj("scenario", false);
		if (jsonScenario != null)
		{
			m_scenario.LoadJson(jsonScenario);
		}

		UpdateInventory(itemPlayers);

		JsonObj jsonSong = jsonRoot.GetObj("song", false);
		if (jsonSong != null)
		{
			string songName = jsonSong.GetString("name");
			float songVolume = jsonSong.GetInt("volume") / 100.0f;
			if (songName != string.Empty)
			{
				PlaySong(songName, songVolume);
			}
		}
	}

	/// <summary>
	/// Writes version 1 followed by key and value string pairs, numbers as decimal text; languages
	/// are saved by name, so they still resolve after the language order changes.
	/// </summary>
	public void SaveConfig()
	{
		if (G.m_pathConfig == string.Empty)
		{
			return;
		}

		Stream stream = new FileStream(G.m_pathConfig, FileMode.OpenOrCreate, FileAccess.Write);
		if ( stream == null)
		{
			return;
		}

		stream.SetLength(0);
		G.WriteUInt(stream, 1);

		G.WriteString(stream, "audioLanguage");
		G.WriteString(stream, m_languageNames[m_audioLanguage]);
		G.WriteString(stream, "textLanguage");
		G.WriteString(stream, m_languageNames[m_textLanguage]);
		G.WriteString(stream, "subtitle");
		G.WriteString(stream, ((int)m_subtitle).ToString());
		G.WriteString(stream, "sound");
		G.WriteString(stream, m_sound.ToString());
		G.WriteString(stream, "voice");
		G.WriteString(stream, m_voice.ToString());
		G.WriteString(stream, "song");
		G.WriteString(stream, m_song.ToString());
		G.WriteString(stream, "font");
		G.WriteString(stream, m_font.ToString());
		G.WriteString(stream, "icon");
		G.WriteString(stream, m_costumeIconScale.ToString());
		G.WriteString(stream, "quality");
		G.WriteString(stream, ((int)m_quality).ToString());
		G.WriteString(stream, "newgame");
		G.WriteString(stream, m_optionNewgame.ToString());
		stream.Dispose(); stream = null;
	}

	/// <summary>
	/// Reads pairs until the end of the stream and ignores unknown keys; a version other than 1
	/// drops the whole file. A language name no longer present falls back to index 0, and a value
	/// that is not a valid integer makes Int32.Parse throw.
	/// </summary>
	public void LoadConfig()
	{
		if ((G.m_pathConfig == string.Empty) || (!G.FileExists(G.m_pathConfig)))
		{
			return;
		}

		Stream stream = new FileStream(G.m_pathConfig, FileMode.Open, FileAccess.Read);
		if (stream == null)
		{
			return;
		}

		uint version = G.ReadUInt(stream);
		if (version != 1)
		{
			stream.Dispose(); stream = null;
			return;
		}

		while (stream.Position < stream.Length)
		{
			string configKey = G.ReadString(stream);
			string configValue = G.ReadString(stream);

			switch (configKey)
			{
				case "audioLanguage":
					m_audioLanguage = 0;
					for (int languageIndex = 0; languageIndex < m_languageNames.Length; languageIndex++)
					{
						if (G.Compare(m_languageNames[languageIndex], configValue) == 0)
						{
							m_audioLanguage = languageIndex;
							break;
						}
					}
					break;

				case "textLanguage":
					m_textLanguage = 0;
					for (int languageIndex = 0; languageIndex < m_languageNames.Length; languageIndex++)
					{
						if (G.Compare(m_languageNames[languageIndex], configValue) == 0)
						{
							m_textLanguage = languageIndex;
							break;
						}
					}
					break;

				case "subtitle":
					m_subtitle = (SUBTITLE)Int32.Parse(configValue);
					break;

				case "sound":
					m_sound = Int32.Parse(configValue);
					break;

				case "voice":
					m_voice = Int32.Parse(configValue);
					break;

				case "song":
					m_song = Int32.Parse(configValue);
					break;

				case "font":
					m_font = Int32.Parse(configValue);
					break;

				case "icon":
					m_costumeIconScale = Int32.Parse(configValue);
					break;

				// With m_qualityAll the saved value is ignored and quality is high; the frame rate
				// then follows whichever quality results.
				case "quality":
					if (m_qualityAll)
					{
						m_quality = QUALITY.HIGH;
					}
					else
					{
						m_quality = (QUALITY)Int32.Parse(configValue);
					}
					Application.targetFrameRate = (m_quality == QUALITY.HIGH) ? G.m_frameRateHigh : G.m_frameRateLow;
					break;

				case "newgame":
					m_optionNewgame = Int32.Parse(configValue);
					break;
			}
		}
		stream.Dispose(); stream = null;
	}

	public void LogAndroid(string msg)
	{
	}

	/// <summary>
	/// Appends one line per call with each field in braces: local timestamp, input position, scene
	/// uid with width and height ("{,0,0}" with no scene), then the message. Nothing is written
	/// when no log path is set.
	/// </summary>
	public void LogToFile(string msg)
	{
		if (G.m_pathLog == string.Empty)
		{
			return;
		}

		Stream stream = new FileStream(G.m_pathLog, FileMode.Append, FileAccess.Write);
		if (stream != null)
		{
			string logLine = DateTime.Now.ToString("{yyyy-MM-dd} {HH:mm:ss.fff} ");
			logLine += "{" + G.instance.m_input.m_x + "," + G.instance.m_input.m_y + "} ";
			Scene scene = GetCurrentScene();
			if (scene == null)
			{
				logLine += "{,0,0} ";
			}
			else
			{
				logLine += "{" + scene.m_uid + "," + scene.m_width + "," + scene.m_height + "} ";
			}
			logLine += "{";
			logLine += msg;
			logLine += "}";

			G.WriteLine(stream, logLine);
			stream.Dispose(); stream = null;
		}
	}

	/// <summary>
	/// Does nothing during a cinematic. Escape with the menu up closes page 1 unless its background
	/// flag is set, and from any other page returns to page 1 keeping that flag; otherwise the
	/// selection and inventory are cleared and page 1 opens. The cursor argument is true when the
	/// game is not interactive or the inventory is forcibly locked.
	/// </summary>
	public void OpenMenu(bool escapeKey)
	{
		if (m_csCinematicPlayer.IsPlaying())
		{
			return;
		}

		bool inShowCursor = (!IsInteractive()) || (m_forceInventoryLocked);
		if (escapeKey && m_csMenuGame.IsPlaying())
		{
			if (m_csMenuGame.m_index == 1)
			{
				if (!m_csMenuGame.m_backGround)
				{
					m_csMenuGame.Close();
				}
			}
			else
			{
				m_csMenuGame.Open(1, m_csMenuGame.m_backGround, inShowCursor, false);
			}
		}
		else
		{
			m_selectedItem = null;
			m_inventoryOpen = false;
			m_csMenuGame.Open(1, false, inShowCursor, false);
		}
	}

	/// <summary>
	/// True only when nothing blocks input: no pause, cinematic, menu, dialog, lock, fade or shake,
	/// and the current player has a scene object whose scene lacks m_boundsTriggered. That object
	/// must also not be in m_mode 1 without m_trigger or with m_delay other than -1, not under a
	/// GOAL lock, and any m_toUse must match m_godUse or m_xmlUse.
	/// </summary>
	public bool IsInteractive()
	{
		if (m_pause)
		{
			return false;
		}

		if (m_csCinematicPlayer.IsPlaying())
		{
			return false;
		}

		if (G.instance.m_csMenuGame.IsPlaying())		 
		{
			return false;
		}

		if (G.instance.m_csMenuDialog.IsOpen())
		{
			return false;
		}

		if (IsLocked())
		{
			return false;
		}

		if (m_fade != 0 || m_shake != 0)
		{
			return false;
		}

		SceneObj sceneObj = GetCurrentSceneObj();
		if (sceneObj == null)
		{
			return false;
		}
		if (sceneObj.m_scene.m_boundsTriggered)
		{
			return false;
		}
		if (sceneObj.m_mode == 1)
		{
			if (!sceneObj.m_trigger || sceneObj.m_delay != -1)
			{
				return false;
			}
		}

		if (sceneObj.m_lock != null && sceneObj.m_lock.m_type == Delay.GOAL)
		{
			return false;
		}
		if (sceneObj.m_toUse != null)
		{
			string useName = sceneObj.m_toUse.m_uid;
			if (useName != sceneObj.m_godUse & useName != sceneObj.m_xmlUse)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Same first checks as IsInteractive, except that only m_locked counts, not the animation
	/// lock, and no player or scene is needed, so the menu can open with no current scene.
	/// </summary>
	public bool CanOpenMenu()
	{
		if (m_pause)
		{
			return false;
		}

		if (m_csCinematicPlayer.IsPlaying())
		{
			return false;
		}

		if (G.instance.m_csMenuGame.IsPlaying())
		{
			return false;
		}

		if (G.instance.m_csMenuDialog.IsOpen())
		{
			return false;
		}

		if (m_locked)
		{
			return false;
		}

		if (m_fade != 0 || m_shake != 0)
		{
			return false;
		}

		return true;
	}

	public bool IsLocked()
	{
		return m_locked || m_lockedByAnimEvent;
	}

	public bool IsSongPlaying()
	{
		return (m_songPlaying != null);
	}

	/// <summary>
	/// A positive duration only starts fade mode 1, which Draw steps and which stops the song at
	/// the end; zero or less stops it now and cancels any fade in progress. With no song nothing
	/// happens.
	/// </summary>
	public void StopSong(float fadeDuration = 0.0f)
	{
		if (m_songPlaying == null)
		{
			return;
		}

		if (fadeDuration > 0.0f)
		{
			m_musicFade = 1;
			m_musicFadeTime = 0;
			m_musicFadeDuration = fadeDuration;
			m_musicFadeFrom = m_songPlaying.GetVolume(); m_musicFadeTo = 0.0f;
		}
		else
		{
			m_musicFade = 0;
			m_songPlaying.Stop();
		}
	}

	/// <summary>
	/// A positive duration starts fade mode 2 from the current volume; otherwise the volume is set
	/// at once.
	/// </summary>
	public void SetSongVolume(float volume, float fadeDuration)
	{
		if (m_songPlaying == null)
		{
			return;
		}

		if (fadeDuration > 0.0f)
		{
			m_musicFade = 2;
			m_musicFadeTime = 0;
			m_musicFadeDuration = fadeDuration;
			m_musicFadeFrom = m_songPlaying.GetVolume(); m_musicFadeTo = volume;
		}
		else
		{
			m_songPlaying.SetVolume(volume);
		}
	}

	/// <summary>
	/// Any playing song is stopped at once, not faded, before the name goes into the shared
	/// m_music; an empty name or a failed Play returns false.
	/// </summary>
	public bool PlaySong(string name, float volume = 1.0f)
	{
		StopSong();

		if (name != string.Empty)
		{
			m_music.m_name = name;
			if (m_music.Play(volume))
			{
				return true;
			}
		}
		return false;
	}
	public void StopSongIntro()
	{
		if (m_songIntro != null) m_songIntro.Stop();
	}

	/// <summary>
	/// A voice stops the song intro first and reuses the single m_voiceSound, so each call replaces
	/// the previous voice's name.
	/// </summary>
	public bool PlayVoice(string name)
	{
		StopSongIntro();

		if (name != string.Empty)
		{
			m_voiceSound.m_name = name;
			if (m_voiceSound.Play(1.0f))
			{
				return true;
			}
		}
		return false;
	}

	public void StopHandSounds()
	{
		// Stopping a sound removes it from the list
		while (m_listHandSounds.Count > 0)
		{
			m_listHandSounds[m_listHandSounds.Count - 1].Stop();
		}
	}

	public Sound GetSound(string name)
	{
		if (name == string.Empty)
		{
			return null;
		}

		Sound ret;
		if (!m_mapSounds.TryGetValue(name, out ret))
		{
			return null;
		}
		return ret;
	}

	/// <summary>
	/// Save indices count only scenes with m_noSave false. With scenes A, B (no save) and C, save
	/// index 1 maps to scene 2; an index past the saveable count gives -1.
	/// </summary>
	public int GetSceneIndexFromSave(int iSaveScene)
	{
		int saveIndex = 0;
		for (int sceneIndex = 0; sceneIndex < m_scenes.Length; sceneIndex++)
		{
			if (m_scenes[sceneIndex].m_noSave) continue;
			if (saveIndex == iSaveScene)
			{
				return sceneIndex;
			}
			saveIndex++;
		}
		return -1;
	}
	/// <summary>
	/// Inverse of GetSceneIndexFromSave: in the same example scene 2 gives 1, while scene 1 and any
	/// index out of range give -1.
	/// </summary>
	public int GetSaveIndexFromScene(int iGameScene)
	{
		int saveIndex = 0;
		for (int sceneIndex = 0; sceneIndex < m_scenes.Length; sceneIndex++)
		{
			if (m_scenes[sceneIndex].m_noSave) continue;
			if (sceneIndex == iGameScene)
			{
				return saveIndex;
			}
			saveIndex++;
		}
		return -1;
	}
	public Scene GetScene(string uid)
	{
		if (uid == string.Empty)
		{
			return null;
		}
		Scene ret;
		if (!m_mapScenes.TryGetValue(uid, out ret))
		{
			return null;
		}
		return ret;
	}
	/// <summary>
	/// A linear search through G.Compare rather than the case-insensitive map GetScene uses; -1 for
	/// an empty or unknown uid.
	/// </summary>
	public int GetSceneIndex(string uid)
	{
		if (uid == string.Empty)
		{
			return -1;
		}
		for (int sceneIndex = 0; sceneIndex < m_scenes.Length; sceneIndex++)
		{
			if (G.Compare(m_scenes[sceneIndex].m_uid, uid) == 0)
			{
				return sceneIndex;
			}
		}
		return -1;
	}
	public Obj GetObj(string uid)
	{
		if (uid == string.Empty)
		{
			return null;
		}
		Obj ret;
		if (!m_mapObjs.TryGetValue(uid, out ret))
		{
			return null;
		}
		return ret;
	}
	public Dialog GetDialog(string uid)
	{
		if (uid == string.Empty)
		{
			return null;
		}
		Dialog ret;
		if (!m_mapDialogs.TryGetValue(uid, out ret))
		{
			return null;
		}
		return ret;
	}
	public Player GetPlayer(string uid)
	{
		if (uid == string.Empty)
		{
			return null;
		}
		Player ret;
		if (!m_mapPlayers.TryGetValue(uid, out ret))
		{
			return null;
		}
		return ret;
	}

	public int GetPlayerIndex(string uid)
	{
		if (uid == string.Empty)
		{
			return -1;
		}
		// Starts at 1, so the dump player in slot 0 is never found by uid.
		for (int playerIndex = 1; playerIndex < m_players.Length; playerIndex++)
		{
			if (G.Compare(m_players[playerIndex].m_uid, uid) == 0)
			{
				return playerIndex;
			}
		}
		return -1;
	}
	public Cinematic GetCinematic(string uid)
	{
		if (uid == string.Empty)
		{
			return null;
		}
		Cinematic ret;
		if (!m_mapCinematics.TryGetValue(uid, out ret))
		{
			return null;
		}
		return ret;
	}
	public Effect GetEffect(string uid)
	{
		if (uid == string.Empty)
		{
			return null;
		}
		Effect ret;
		if (!m_mapEffects.TryGetValue(uid, out ret))
		{
			return null;
		}
		return ret;
	}

	public Variable GetVariable(string name)
	{
		if (name == string.Empty)
		{
			return null;
		}
		Variable ret;
		if (!m_mapVariables.TryGetValue(name, out ret))
		{
			return null;
		}
		return ret;
	}

	public Player GetDumpPlayer()
	{
		return m_players[0]; // dump
	}
	public Scene GetCurrentScene()
	{
		return 
			(m_scene == -1) ? 
			null : 
			m_scenes[m_scene];
	}
	public Player GetCurrentPlayer()
	{
		return
			(m_player == -1) ?
			null :
			m_players[m_player];
	}
	public SceneObj GetCurrentSceneObj()
	{
		Player player = (m_player == -1) ? null : m_players[m_player];
		return (player != null) ? player.m_SceneObj : null;
	}

	/// <summary>
	/// Null unless some player switched m_router2 on and the current player has a scene object;
	/// otherwise the player supplies the router.
	/// </summary>
	public Router GetRouter()
	{
		if (!G.instance.m_router2)
		{
			return null;
		}
		Player player = G.instance.GetCurrentPlayer();
		if ((player == null) || (player.m_SceneObj == null))
		{
			return null;
		}

		return player.GetRouter();
	}
	/// <summary>
	/// Opens the scene a load restored without raising the events ChangeScene raises, reattaches
	/// the current player to its object there, makes that object visible and runs OnAppear on every
	/// placed object.
	/// </summary>
	public void EnterLoadedScene()
	{
		if (m_scene == -1)
		{
			return;
		}
		m_scenes[m_scene].Open();

		// Assign corresponding SceneObj to Player
		Player player = GetCurrentPlayer();
		if (player != null)
		{
			player.m_SceneObj = m_scenes[m_scene].GetObject(player.m_obj);
		}

		if (player != null && player.m_SceneObj != null)
		{
			SetObjVisible(m_scenes[m_scene].m_uid, player.m_SceneObj.m_obj.m_uid, true);
		}

		for (int sceneObjIndex = 0; sceneObjIndex < m_scenes[m_scene].m_objects.Length; sceneObjIndex++)
		{
			m_scenes[m_scene].m_objects[sceneObjIndex].OnAppear();
		}
	}

	/// <summary>
	/// The old scene raises event 15 when callEnterExitEvents is set and is closed with the new
	/// scene as argument, then the indices move and the new scene opens; an unknown uid leaves no
	/// current scene and detaches the player. The player's object is then shown, objects run
	/// OnAppear, events 12 and 13 follow their flags, and OnAppear runs again before objects are
	/// sorted.
	/// </summary>
	public void ChangeScene(string uid, bool callEnterExitEvents = true, bool callSwitchEvent = false)
	{
		int iNewScene = GetSceneIndex(uid);
		Scene newScene = (iNewScene == -1) ? null : m_scenes[iNewScene];
		if (m_scene != -1)
		{
			if (callEnterExitEvents)
			{
				m_scenes[m_scene].RaiseUserEvent(15, m_scenes[m_scene].m_uid, string.Empty, false, false, null);
			}
			m_scenes[m_scene].Close(newScene);
		}

		m_oldScene = m_scene;
		m_scene = iNewScene;

		if (m_scene != -1)
		{
			m_scenes[m_scene].Open();
		}

		Player player = GetCurrentPlayer();
		if (player != null)
		{
			if (m_scene == -1)
			{
				player.m_SceneObj = null;
			}
			else
			{
				player.m_SceneObj = m_scenes[m_scene].GetObject(player.m_obj);
			}
		}

		if (m_scene != -1 && player != null && player.m_SceneObj != null)
		{
			SetObjVisible(m_scenes[m_scene].m_uid, player.m_SceneObj.m_obj.m_uid, true);
		}

		if (m_scene != -1)
		{
			for (int sceneObjIndex = 0; sceneObjIndex < m_scenes[m_scene].m_objects.Length; sceneObjIndex++)
			{
				m_scenes[m_scene].m_objects[sceneObjIndex].OnAppear();
			}
		}

		if (m_scene != -1)
		{
			if (callEnterExitEvents)
			{
				m_scenes[m_scene].RaiseUserEvent(12, m_scenes[m_scene].m_uid, string.Empty, false, false, null);
			}
			if (callSwitchEvent)
			{
				m_scenes[m_scene].RaiseUserEvent(13, m_scenes[m_scene].m_uid, string.Empty, false, false, null);
			}
		}

		if (m_scene != -1)
		{
			for (int sceneObjIndex = 0; sceneObjIndex < m_scenes[m_scene].m_objects.Length; sceneObjIndex++)
			{
				m_scenes[m_scene].m_objects[sceneObjIndex].OnAppear();
			}

			m_scenes[m_scene].SortObjects();
		}

	}

	/// <summary>
	/// Unknown uids are ignored. The new player's object is looked up in its last scene, or in the
	/// current scene when it has none. The outgoing player needs a scene object, since its position
	/// is stored along with the current scene before it is unloaded.
	/// </summary>
	public void ChangePlayer(string uid)
	{
		int newIndex = GetPlayerIndex(uid);
		if (newIndex == -1)
		{
			return;
		}

		// The current scene is used when the new player has no last scene
		Scene fromScene = GetCurrentScene();
		Scene toScene = m_players[newIndex].m_lastScene;
		Obj playerObj = m_players[newIndex].m_obj;
		SceneObj newSceneObj = null;
		if (toScene != null)
		{
			newSceneObj = toScene.GetObject(playerObj);
		}
		else if (fromScene != null)
		{
			newSceneObj = fromScene.GetObject(playerObj);
		}

		if (m_player != -1)
		{
			m_players[m_player].Unload();
			m_players[m_player].m_lastScene = fromScene;
			// The x and y coordinates are stored as they are; fade step 2 in Draw writes them back
			// and divides by 16000 to get the cell.
			m_players[m_player].m_lastX1K = m_players[m_player].m_SceneObj.m_x16K;
			m_players[m_player].m_lastY1K = m_players[m_player].m_SceneObj.m_y16K;
			m_players[m_player].m_SceneObj = null;
		}
		m_player = newIndex;
		m_inventoryOpen = false;
		m_players[m_player].Load();
		m_players[m_player].m_SceneObj = newSceneObj;
		OnPlayerSelect(m_players[m_player]);

		// When the new player's object is in another scene, a fade moves there: ChangeScene with
		// enter and exit events off and the switch event on, restoring the stored position.
		// Durations are 0.3 s to black, no hold and 0.15 s to uncover.
		if (newSceneObj != null && (newSceneObj.m_scene != fromScene))
		{
			m_doReturnAppear = true;
			m_doReturnCinematics = false;
			m_doReturnEvents = true;
			m_doReturnKeepXY = true;
			m_doReturnSceneUid = newSceneObj.m_scene.m_uid;
			m_fadeInDuration = 0.3f;
			m_fadeOutDuration = 0;
			m_fadeMidwayDelay = m_fadeInDuration / 2;
			m_fadeTime = 0;
			m_fade = 1;
		}

		UpdateInventory(null);
	}

	/// <summary>
	/// Lays out slots across the camera width in icon steps. With a 1280-wide camera, 128-pixel
	/// icons and three item players including the current one: 10 slots, m_rectInventoryLeftMax =
	/// 10 - 2 - 4 = 4, margin (1280 - 9 × 128) / 2 = 64. Slot 0 is the left arrow at x 64, slots 1
	/// to 4 follow, slot 5 is the right arrow, slots 6 and 7 the other players, slot 8 the end cap
	/// and slot 9 the exit button at y 10; the rest sit 10 pixels above the bottom.
	/// </summary>
	public void UpdateInventory(string[] players)
	{
		// Null keeps the current list; any array, even an empty one, replaces it, with unknown
		// uids becoming null entries.
		if (players != null)
		{
			m_itemPlayers = new Player[players.Length];
			for (int p = 0; p < m_itemPlayers.Length; p++)
			{
				m_itemPlayers[p] = GetPlayer(players[p]);
			}
		}

		Player currentPlayer = null;
		for (int playerIndex = 0; playerIndex < m_itemPlayers.Length; playerIndex++)
		{
			if (m_itemPlayers[playerIndex] == GetCurrentPlayer())
			{
				currentPlayer = GetCurrentPlayer();
				break;
			}
		}

		// The current player gets no icon slot of its own when listed, so one fewer slot is
		// reserved.
		int loadSize = m_itemPlayers.Length;
		if (loadSize > 0)
		{
			if (currentPlayer != null) // Current player is in list
			{
				loadSize--;
			}
		}

		int maxIcons = m_rectCamera.width - m_costumeIconWidth;
		int sizeY = m_rectCamera.height;

		int maxIconsHorz = (maxIcons / m_costumeIconWidth) + 1;
		int realIcons = maxIconsHorz - 1;
		m_rectInventoryLeftMax = maxIconsHorz - loadSize - 4;
		if (m_rectInventoryLeftMax < 0)
		{
			m_rectInventoryLeftMax = 0;
		}

		int left = (m_rectCamera.width - (realIcons * m_costumeIconWidth)) / 2;
		int down = 10;

		m_rectInventoryLeftFirst = 0;
		m_rectInventoryRightFirst = m_rectInventoryLeftMax + 1;
		// The array is rebuilt on every call, so slots the loops below skip keep width 0 and Draw
		// leaves them out.
		m_rectInventory = new Rectangle[maxIconsHorz];
		for (int i = 0; i < m_rectInventory.Length; i++)
		{
			m_rectInventory[i].y = sizeY - m_costumeIconHeight - down;
			m_rectInventory[i].height = m_costumeIconHeight;
		}

		m_rectInventory[0].x = left;
		m_rectInventory[0].width = m_costumeIconWidth;
		for (int i = 0; i < m_rectInventoryLeftMax; i++)
		{
			m_rectInventory[i + 1].x = m_rectInventory[i].Right();
			m_rectInventory[i + 1].width = m_costumeIconWidth;
		}
		if (m_rectInventoryLeftMax + 1 < maxIconsHorz)
		{
			m_rectInventory[m_rectInventoryLeftMax + 1].x = m_rectInventory[m_rectInventoryLeftMax].Right();
			m_rectInventory[m_rectInventoryLeftMax + 1].width = m_costumeIconWidth;
		}

		// Players beyond the free slots are left out of the layout; GetInventoryPlayer walks the
		// list the same way, so the two loops must stay in step.
		for (int playerInventoryIndex = m_rectInventoryLeftMax + 1 + 1, iOther = 0; iOther < m_itemPlayers.Length; iOther++)
		{
			if (m_itemPlayers[iOther] == currentPlayer)
			{
				// Already set
				continue;
			}

			if (playerInventoryIndex >= maxIconsHorz)
			{
				break;
			}

			m_rectInventory[playerInventoryIndex].x = m_rectInventory[playerInventoryIndex - 1].Right();
			m_rectInventory[playerInventoryIndex].width = m_costumeIconWidth;
			playerInventoryIndex++;
		}

		if (maxIconsHorz - 3 >= 0)
		{
			m_rectInventory[maxIconsHorz - 2].x = m_rectInventory[maxIconsHorz - 3].Right();
			m_rectInventory[maxIconsHorz - 2].width = m_costumeIconWidth;
		}

		// Inventory exit button
		if (m_rectInventoryLeft)
		{
			// The exit button goes 10 pixels in from the top-left corner when m_rectInventoryLeft
			// is set, otherwise from the top-right; its center becomes the point take animations
			// fly to.
			m_rectInventory[maxIconsHorz - 1].x = 10;
		}
		else
		{
			m_rectInventory[maxIconsHorz - 1].x = m_rectCamera.width - m_costumeIconWidth - 10;
		}
		m_rectInventory[maxIconsHorz - 1].width = m_costumeIconWidth;
		m_rectInventory[maxIconsHorz - 1].y = 10;
		m_inventoryBackX = m_rectInventory[maxIconsHorz - 1].Center().x;
		m_inventoryBackY = m_rectInventory[maxIconsHorz - 1].Center().y;
	}

	/// <summary>
	/// Hides the object everywhere first: in each scene its first placement gets m_iDisplay 0.
	/// Showing then sets 1 only in the named scene, or the current one for an empty uid, and only
	/// when the object is not flagged hidden and any owning player is active; that player is told
	/// through OnObjShown. Hiding the selected item also clears the selection.
	/// </summary>
	public void SetObjVisible(string uidScene, string uidObj, bool visible)
	{
		Obj obj = GetObj(uidObj);
		if (obj == null)
		{
			return;
		}

		if ((!visible) && (m_selectedItem == obj))
		{
			m_selectedItem = null;
		}

		int iScene;
		int iObj;

		// Initialize invisible
		for (iScene = 0; iScene < m_scenes.Length; iScene++)
		{
			for (iObj = 0; iObj < m_scenes[iScene].m_objects.Length; iObj++)
			{
				if (m_scenes[iScene].m_objects[iObj].m_obj == obj)
				{
					m_scenes[iScene].m_objects[iObj].m_iDisplay = 0;
					break;
				}
			}
		}

		// Visible ? add it
		if (!visible)
		{
			return;
		}

		if ((obj.m_hideFlag))
		{
			return;
		}

		if (obj.GetPlayer() != null && (!obj.GetPlayer().IsActive()))
		{
			return;
		}

		Scene scene = (uidScene == string.Empty) ? GetCurrentScene() : GetScene(uidScene);
		if (scene != null)
		{
			SceneObj sceneObj = scene.GetObject(uidObj);
			if (sceneObj != null)
			{
				sceneObj.m_iDisplay = 1;

				if (obj.GetPlayer() != null)
				{
					obj.GetPlayer().OnObjShown(obj);
				}
			}
		}
	}

	public SceneObj GetSceneObj(string uidScene, string uidObj)
	{
		if (uidObj == string.Empty)
		{
			return null;
		}

		// An empty scene uid means the current scene; null when that scene or the object is not
		// found.
		Scene scene = (uidScene == string.Empty) ? GetCurrentScene() : GetScene(uidScene);
		if (scene == null)
		{
			return null;
		}

		return scene.GetObject(uidObj);
	}

	/// <summary>
	/// Any open dialog is quit first and an unknown dialog stops there. An unknown sentence id
	/// falls back to the root, and a root with no available children jumps to a lock phrase chosen
	/// by G.Random. The start counter grows, the dialog's show actions run, and Next presents the
	/// sentence.
	/// </summary>
	public void StartDialog(string uid, int idSentence)
	{
		StopDialog();

		Dialog dialog = GetDialog(uid);
		if (dialog == null)
		{
			return;
		}

		m_csMenuDialog.m_sentence = dialog.GetSentence(idSentence);
		if (m_csMenuDialog.m_sentence == null)
		{
			m_csMenuDialog.m_sentence = dialog.m_firstSentence;
		}

		if (m_csMenuDialog.m_sentence == dialog.m_firstSentence
			&& dialog.m_firstSentence.GetNumOfChildrenAvailable() == 0
			&& dialog.m_lockPhrases.Length > 0)
		{
			// Random jump
			int iReplayJump = dialog.m_lockPhrases[G.Random(dialog.m_lockPhrases.Length)];
			m_csMenuDialog.m_sentence = dialog.GetSentence(iReplayJump);
		}

		m_csMenuDialog.m_startCount++;
		m_csMenuDialog.m_dialog = dialog;
		m_csMenuDialog.m_dialog.m_onShow.Execute();
		m_csMenuDialog.Next(m_csMenuDialog.m_sentence, true, true);
	}

	public void StopDialog()
	{
		m_selectedItem = null;
		m_inventoryOpen = false;
		m_csMenuDialog.Quit();
	}

	public bool IsDialogPlaying()
	{
		return m_csMenuDialog.IsOpen();
	}

	public bool IsBoxPlayed(int id)
	{
		Box scBox = m_scenario.GetBox(id);
		if (scBox == null)
		{
			return false;
		}

		return scBox.m_played;
	}

	/// <summary>
	/// A take animation starts from the center of the current player's rectangle; with no scene or
	/// no player object nothing is queued.
	/// </summary>
	public void AddTaker(Obj obj)
	{
		Taker op = new Taker();
		op.m_obj = obj;
		Scene scene = GetCurrentScene();
		SceneObj currentSceneObj = GetCurrentSceneObj();
		if (scene != null && currentSceneObj != null)
		{
			Point pos = currentSceneObj.m_rectPosition.Center();
			op.m_xView = pos.x;
			op.m_yView = pos.y;
			m_listTakers.Add(op);
		}
	}
	/// <summary>
	/// Mirrors the slot walk in UpdateInventory: skipping the current player when listed, other
	/// players are tested against slots from m_rectInventoryLeftMax + 2 onward. Null when the
	/// inventory is closed or the point lies outside the camera.
	/// </summary>
	public Player GetInventoryPlayer(int xView, int yView)
	{
		if (!m_inventoryOpen)
		{
			return null;
		}

		if (!G.instance.m_rectCamera.Contains(xView, yView))
		{
			return null;
		}

		Player currentPlayer = GetCurrentPlayer();
		Player arrowPlayer = null;
		for (int inventoryIndex = 0; inventoryIndex < m_itemPlayers.Length; inventoryIndex++)
		{
			if (m_itemPlayers[inventoryIndex] == currentPlayer)
			{
				arrowPlayer = currentPlayer;
				break;
			}
		}

		int inventoryItemIndex = m_rectInventoryLeftMax + 1 + 1;
		for (int inventoryIndex = 0; inventoryIndex < m_itemPlayers.Length && inventoryItemIndex < m_rectInventory.Length; inventoryIndex++)
		{
			if (m_itemPlayers[inventoryIndex] == arrowPlayer)
			{
				continue;
			}

			Rectangle rect = m_rectInventory[inventoryItemIndex];
			if (rect.Contains(xView, yView))
			{
				return m_itemPlayers[inventoryIndex];
			}
			inventoryItemIndex++;
		}
		return null;
	}

	/// <summary>
	/// Event 1 goes to the current scene, then to every object definition, then to the current
	/// player.
	/// </summary>
	public void OnUse(Obj obj, SubObj subObj) // Use
	{
		Scene scene = GetCurrentScene();
		Player player = GetCurrentPlayer();

		m_subObj = subObj;
		if (scene != null)
		{
			scene.RaiseUserEvent(1, obj.m_uid, string.Empty, false, false, null);
		}

		for (int sceneObjIndex = 0; sceneObjIndex < m_objs.Length; sceneObjIndex++)
		{
			m_objs[sceneObjIndex].CallEvent(1, obj.m_uid, string.Empty, false, false);
		}

		if (player != null)
		{
			player.CallEvent(1, obj.m_uid, string.Empty, false, false);
		}

		m_subObj = null;
	}

	/// <summary>
	/// Same route as OnUse with event 2.
	/// </summary>
	public void OnTake(Obj obj, SubObj subObj) // Take
	{
		Scene scene = GetCurrentScene();
		Player player = GetCurrentPlayer();

		m_subObj = subObj;
		if (scene != null)
		{
			scene.RaiseUserEvent(2, obj.m_uid, string.Empty, false, false, null);
		}

		for (int sceneObjIndex = 0; sceneObjIndex < m_objs.Length; sceneObjIndex++)
		{
			m_objs[sceneObjIndex].CallEvent(2, obj.m_uid, string.Empty, false, false);
		}

		if (player != null)
		{
			player.CallEvent(2, obj.m_uid, string.Empty, false, false);
		}

		m_subObj = null;
	}

	/// <summary>
	/// The scene gets event 5 first; if it reports handling, objects and player are skipped.
	/// Otherwise every object is called with the current flag, so later objects see that an earlier
	/// one handled it, and the player is called only when none did.
	/// </summary>
	public void OnUseWith(Obj objA, Obj objB, SubObj subObj, bool twice)
	{
		Scene scene = GetCurrentScene();
		Player player = GetCurrentPlayer();

		m_subObj = subObj;
		bool use = false;
		if (scene != null)
		{
			// Scene
			if (scene.RaiseUserEvent(5, objA.m_uid, objB.m_uid, use, twice, null))
			{
				use = true;
			}
		}

		if (!use)
		{
			// Object
			for (int sceneObjIndex = 0; sceneObjIndex < m_objs.Length; sceneObjIndex++)
			{
				if (m_objs[sceneObjIndex].CallEvent(5, objA.m_uid, objB.m_uid, use, twice))
				{
					use = true;
				}
			}
		}

		if (!use && player != null)
		{
			// Player
			if (player.CallEvent(5, objA.m_uid, objB.m_uid, use, twice))
			{
				use = true;
			}
		}

		m_subObj = null;
	}

	/// <summary>
	/// Event 21 carries the selected player's uid to the scene, every object, the current player
	/// and finally the selected player. ChangePlayer calls this after m_player has moved, so there
	/// the current player is the selected one and receives the call twice.
	/// </summary>
	public void OnPlayerSelect(Player player)
	{
		Scene scene = GetCurrentScene();
		Player playerCurrent = GetCurrentPlayer();

		if (scene != null)
		{
			scene.RaiseUserEvent(21, player.m_uid, string.Empty, false, false, null);
		}

		for (int sceneObjIndex = 0; sceneObjIndex < m_objs.Length; sceneObjIndex++)
		{
			m_objs[sceneObjIndex].CallEvent(21, player.m_uid, string.Empty, false, false);
		}

		if (playerCurrent != null)
		{
			playerCurrent.CallEvent(21, player.m_uid, string.Empty, false, false);
		}

		player.CallEvent(21, player.m_uid, string.Empty, false, false);
	}

	/// <summary>
	/// Event 23 with the given name follows the same route: scene, every object, then the current
	/// player.
	/// </summary>
	public void OnMetagame(string name) // Metagame
	{
		Scene scene = GetCurrentScene();
		if (scene != null)
		{
			scene.RaiseUserEvent(23, name, string.Empty, false, false, null);
		}

		for (int sceneObjIndex = 0; sceneObjIndex < m_objs.Length; sceneObjIndex++)
		{
			m_objs[sceneObjIndex].CallEvent(23, name, string.Empty, false, false);
		}

		Player player = GetCurrentPlayer();
		if (player != null)
		{
			player.CallEvent(23, name, string.Empty, false, false);
		}
	}

	/// <summary>
	/// Frame time is capped at 0.025 s, so below 40 frames per second the game runs slower rather
	/// than jumping: at 20 frames per second each 0.05 s frame advances 0.025. P or Space toggles
	/// pause except during a cinematic, and while paused nothing after that check runs.
	/// </summary>
	public void Update()
	{
		m_deltaTime = Time.deltaTime;
		if (m_deltaTime > 0.025f)
		{
			m_deltaTime = 0.025f;
		}
		m_timeManual += m_deltaTime;

		if (!m_csCinematicPlayer.IsPlaying())
		{
			if (Input.GetKeyDown(KeyCode.P)
				|| Input.GetKeyDown(KeyCode.Space))
			{
				m_pause = !m_pause;
			}
		}
		if (m_pause)
		{
			return;
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OpenMenu(true);
		}

		if (m_songPlaying != null) m_songPlaying.Update();
		if (m_songSting != null) m_songSting.Update();
		if (m_songIntro != null) m_songIntro.Update();
		// An Update result of true is taken to mean the sound left the list, so the index steps
		// back to avoid skipping the next one.
		for (int ls = 0; ls < m_listHandSounds.Count; ls++)
		{
			if (m_listHandSounds[ls].Update())
			{
				ls--;
			}
		}

		m_input.Update();

		// Only one branch runs per frame: the menu, else the cinematic, else scenario, dialog menu
		// and current scene together.
		if (m_csMenuGame.IsPlaying())
		{
			m_csMenuGame.Update();
		}
		else if (m_csCinematicPlayer.IsPlaying())
		{
			m_csCinematicPlayer.Update();
		}
		else
		{
			m_scenario.Update();
			m_csMenuDialog.Update();
			if (m_scene != -1)
			{
				m_scenes[m_scene].Update();
			}
		}
	}

	/// <summary>
	/// Draws only when Camera.main exists; the debug text in m_logToFileText is drawn at 10, 10
	/// before the device flush.
	/// </summary>
	public void Render()
	{
		if (Camera.main != null)
		{
			G.SetRenderTarget(G.GetRenderTexture());

			Draw();

			if (m_logToFileText.Length > 0)
				G.GetDebugFont().DrawText(m_logToFileText, 10, 10, Color.white, false);

			G.m_graphicsDevice.Flush();
		}
	}

	/// <summary>
	/// Draws the menu or cinematic alone when one is active and returns. Otherwise it draws the
	/// scene, inventory or dialog buttons, cursor, take animations, hover text, dialog menu and
	/// verb bar, and steps the fade, shake and music fade, which therefore advance only on frames
	/// that reach this path.
	/// </summary>
	public void Draw()
	{
		if (m_csMenuGame.IsPlaying())
		{
			// Game's Menu
			m_csMenuGame.Draw();
			if (m_csMenuGame.IsBackgroundVisible() && m_backgroundVerbs.m_material != null)
			{
				G.m_graphicsDevice.Draw(m_backgroundVerbs.m_material, m_backgroundVerbs.m_rect, 1.0f);
			}
			return;
		}

		if (m_csCinematicPlayer.IsPlaying())
		{
			// Cinematic
			m_csCinematicPlayer.Draw();
			return;
		}

		// Scene and objects
		Scene scene = GetCurrentScene();
		if (scene == null)
		{
			G.ClearScreen();
		}
		else
		{
			scene.Draw(); // Scene's background
			scene.DrawInfos(); // scene's emitters
		}

		bool isInventoryDisplayed = IsInteractive();
		Player playerCurrent = GetCurrentPlayer();

		if (m_inventoryOpen)
		{
			if (m_backgroundInventory != null)
			{
				// Fill inventory bar with the background image
				int ratio = Math.Max(1, m_backgroundInventory.m_width / m_backgroundInventory.m_height);
				int width = m_costumeIconWidth * ratio;
				int x = 0;

				while (x < m_rectCamera.width)
				{
					Rectangle rectFill = new Rectangle(x, m_rectCamera.height - m_costumeIconHeight - 10, width, m_costumeIconHeight);
					G.m_graphicsDevice.Draw(m_backgroundInventory.m_material, rectFill, 1.0f);
					x += width;
				}
			}

			// The arrows light up when the current player's inventory has more items than plain
			// slots: left once scrolled past 0, right while items from the scroll point exceed the
			// slots. With 7 items and 4 slots, scroll 2 lights both; scroll 3 leaves 4, so the
			// right arrow is off.
			bool hasMoreItems = (playerCurrent != null && playerCurrent.m_inventory.Count > m_rectInventoryLeftMax);
			bool canScrollLeft = false;
			bool canScrollRight = false;
			if (hasMoreItems)
			{
				int leftMaxCurrent = playerCurrent.m_inventoryScroll;
				if (leftMaxCurrent > 0)
				{
					canScrollLeft = true;
				}
				if (playerCurrent.m_inventory.Count - leftMaxCurrent > m_rectInventoryLeftMax)
				{
					canScrollRight = true;
				}
			}
			int arrowsPassed = 0;
			// Sprite per slot: left arrow at the first slot, right arrow at
			// m_rectInventoryRightFirst, quit at the last, right end cap at the one before,
			// separator once both arrows are passed, left background otherwise.
			for (int inventoryIndex = 0; inventoryIndex < m_rectInventory.Length; inventoryIndex++)
			{
				if (m_rectInventory[inventoryIndex].width != 0)
				{
					Sprite spriteArrow;
					if (inventoryIndex == m_rectInventoryLeftFirst)
					{
						spriteArrow = canScrollLeft ? m_buttonInventoryLeftOn : m_buttonInventoryLeftOff;
						arrowsPassed++;
					}
					else if (inventoryIndex == m_rectInventoryRightFirst)
					{
						spriteArrow = canScrollRight ? m_buttonInventoryRightOn : m_buttonInventoryRightOff;
						arrowsPassed++;
					}
					else if (inventoryIndex == m_rectInventory.Length - 1)
					{
						// Exit
						spriteArrow = m_buttonQuit;
					}
					else if (inventoryIndex == m_rectInventory.Length - 2)
					{
						spriteArrow = m_backgroundInventoryRight;
					}
					else if (arrowsPassed == 2)
					{
						spriteArrow = m_backgroundInventorySeparator;
					}
					else
					{
						spriteArrow = m_backgroundInventoryLeft;
					}
					G.m_graphicsDevice.Draw(spriteArrow.m_material, m_rectInventory[inventoryIndex], 1.0f);
				}
			}
		}
		else if (m_csMenuDialog.IsOpen())
		{
			// During a dialog only the hover quit button shows, and only with dialog end enabled,
			// player choices active and no sentence timer.
			if (m_dialogEndEnabled && m_csMenuDialog.m_isPlayerChoicesActive && (!m_csMenuDialog.m_sentence.m_timer) && m_rectInventory[m_rectInventory.Length - 1].width > 0)
			{
				G.m_graphicsDevice.Draw(m_buttonQuitHover.m_material, m_rectInventory[m_rectInventory.Length - 1], 1.0f);
			}
		}
		else if (!m_forceInventoryLocked && m_rectInventory[m_rectInventory.Length - 1].width > 0)
		{
			// Outside dialogs the exit button shows whenever the inventory is hidden, or when the
			// game is interactive, the input flags mouse movement and more than 0.5 s of
			// m_timeManual has passed since m_input.m_timeMouseMove.
			if (m_inventoryHidden)
			{
				G.m_graphicsDevice.Draw(m_buttonQuit.m_material, m_rectInventory[m_rectInventory.Length - 1], 1.0f);
			}
			else if ((isInventoryDisplayed) && (m_input.m_wasMouseMoving) && (m_timeManual - m_input.m_timeMouseMove > 0.5f))
			{
				G.m_graphicsDevice.Draw(m_buttonQuit.m_material, m_rectInventory[m_rectInventory.Length - 1], 1.0f);
			}
		}

		if (playerCurrent != null)
		{
			playerCurrent.Draw(); // Cursor
		}

		// m_time 0 means waiting to start, negative marks a wait started at minus that time,
		// positive is the flight start. The first taker starts 0.5 s after its wait begins; each
		// later one starts once the previous has started and more than its index × 0.5 s has
		// passed since.
		for (int takerIndex = 0; takerIndex < m_listTakers.Count; takerIndex++)
		{
			bool remove = false;
			Taker op = m_listTakers[takerIndex];

			if (op.m_obj.m_sprite.m_texture2D == null)
			{
				// Not loaded
				remove = true;
			}
			else if (op.m_time > 0)
			{
				// The flight lasts 2 s: seek is the elapsed fraction passed through G.Clamp and
				// G.Ease, moving the icon toward the exit button center. Size is twice the icon
				// times 0.5 + 0.75 × sin(π × seek), so 0.5 at the ends and 1.25 midway, and
				// opacity is 1 - seek.
				float duration = 2.0f; // sec
				float seek = G.Clamp((m_timeManual - op.m_time) / duration);
				seek = G.Ease(seek, 0.0f, 1.0f, true, true);
				float multiple = 0.5f + (Mathf.Sin(seek * Mathf.PI) * 0.75f);
				int xView = op.m_xView + (int)((m_inventoryBackX - op.m_xView) * seek);
				int yView = op.m_yView + (int)((m_inventoryBackY - op.m_yView) * seek);
				int width = (int)(G.instance.m_costumeIconWidth * 2 * multiple);
				int height = (int)(G.instance.m_costumeIconHeight * 2 * multiple);

				Rectangle op_rect = new Rectangle(
					xView - (width / 2),
					yView - (height / 2),
					width,
					height);
				G.m_graphicsDevice.Draw(op.m_obj.m_sprite.m_material, op_rect, 1 - seek);
				if (seek == 1.0f)
				{
					remove = true;
				}
			}
			else if (takerIndex == 0)
			{
				if (op.m_time == 0)
				{ // Init time
					op.m_time = -m_timeManual;
				}
				else if (m_timeManual - -op.m_time > 0.5f)
				{
					op.m_time = m_timeManual;
				}
			}
			else if (m_listTakers[takerIndex - 1].m_time > 0 && m_timeManual - m_listTakers[takerIndex - 1].m_time > (takerIndex * 0.5f))
			{ // Play turn for taker anim
				op.m_time = m_timeManual;
			}
			if (remove)
			{
				m_listTakers.RemoveAt(takerIndex);
				takerIndex--;
			}
		}

		// Actions Bar
		string txtAction = string.Empty; // Verb
		SceneLabel overTextLabel = null; // Label
		Obj overTextObj = null; // Object
		SubObj overTextSubObj = null;
		Player overTextPlayer = null; // Player
		SceneDoor overTextDoor = null; // Door

		// Hover lookup runs only when not locked, in priority order: labels searched with true,
		// objects in the scene, the current player's inventory, labels searched with false,
		// inventory players, then doors. Lookups that need the scene are skipped while a dialog is
		// open.
		if (!IsLocked())
		{
			// SceneLabels
			if (scene != null && !m_csMenuDialog.IsOpen())
			{
				overTextLabel = scene.GetLabelAt(m_mouseX, m_mouseY, true);
				if (overTextLabel != null)
				{
					txtAction = overTextLabel.m_word.GetText();
				}
			}

			// SceneObjects
			if (overTextLabel == null)
			{
				if (scene != null && !m_csMenuDialog.IsOpen())
				{
					SceneObj overSceneObj = scene.GetObjectAt(m_mouseX, m_mouseY, m_selectedItem == null);
					if (overSceneObj != null)
					{
						overTextObj = overSceneObj.m_obj;
						overTextSubObj = scene.GetSubObjectAt(overSceneObj, m_mouseX, m_mouseY);
					}
				}

				// Player
				if (overTextObj == null && playerCurrent != null)
				{
					overTextObj = playerCurrent.PickInventoryObj(m_InventoryX, m_InventoryY);
				}

				if (overTextObj != null)
				{
					// A sub-object's word is used when it has non-empty text; otherwise the
					// object's own word.
					if (overTextSubObj == null || overTextSubObj.m_word.GetText() == string.Empty)
					{
						txtAction = overTextObj.m_word.GetText();
					}
					else
					{
						txtAction = overTextSubObj.m_word.GetText();
					}
				}
			}

			// SceneLabels
			if (overTextLabel == null && overTextObj == null)
			{
				if (scene != null && !m_csMenuDialog.IsOpen())
				{
					overTextLabel = scene.GetLabelAt(m_mouseX, m_mouseY, false);
					if (overTextLabel != null)
					{
						txtAction = overTextLabel.m_word.GetText();
					}
				}
			}

			// Inventory players
			if (overTextLabel == null && overTextObj == null)
			{
				if (scene != null && !m_csMenuDialog.IsOpen())
				{
					overTextPlayer = GetInventoryPlayer(m_InventoryX, m_InventoryY);
					if (overTextPlayer != null && overTextPlayer.m_obj != null)
					{
						txtAction = overTextPlayer.m_obj.m_word.GetText();
					}
				}
			}

			// SceneDoors
			if (overTextObj == null && overTextLabel == null && overTextPlayer == null)
			{
				if (scene != null && !m_csMenuDialog.IsOpen())
				{
					overTextDoor = scene.GetDoorAt(m_mouseX, m_mouseY);
					if (overTextDoor != null)
					{
						txtAction = overTextDoor.m_word.GetText();
					}
				}
			}
		}

		m_csMenuDialog.Draw();

		// Background verb
		Rectangle rectActions;
		Material backActions = null;

		// With nothing selected, the verb bar is the off image when the game is neither
		// interactive nor in a dialog, the plain one without hover text, and one of two variants
		// depending on whether the hover target is a door.
		if (m_selectedItem == null)
		{
			rectActions = m_backgroundVerbs.m_rect;

			if (!isInventoryDisplayed && (!m_csMenuDialog.IsOpen()))
			{
				backActions = m_backgroundVerbsOff.m_material;
			}
			else
			{
				if (txtAction == string.Empty)
				{
					backActions = m_backgroundVerbs.m_material;
				}
				else
				{
					if (overTextDoor == null)
					{
						backActions = m_backgroundVerbsXs.m_material;
					}
					else
					{
						backActions = m_backgroundVerbsXM.m_material;
					}
				}
			}
		}
		else
		{
			bool isSubtitlePhysical = false;
			overTextDoor = null;

			// With an item selected, the text combines PHYSIC, the item's word, PHYSIC_PRE and the
			// hover target's word; without a target, the last part is left off.
			if ((overTextObj != null) && (overTextObj != m_selectedItem))
			{
				isSubtitlePhysical = true;
				txtAction = Localization.PHYSIC.GetText() + " « " + m_selectedItem.m_word.GetText() + " » " + Localization.PHYSIC_PRE.GetText() + " « " + txtAction + " »";
			}
			else if (overTextLabel != null)
			{
				isSubtitlePhysical = true;
				txtAction = Localization.PHYSIC.GetText() + " « " + m_selectedItem.m_word.GetText() + " » " + Localization.PHYSIC_PRE.GetText() + " « " + txtAction + " »";
			}
			else if (overTextPlayer != null)
			{
				isSubtitlePhysical = true;
				txtAction = Localization.PHYSIC.GetText() + " « " + m_selectedItem.m_word.GetText() + " » " + Localization.PHYSIC_PRE.GetText() + " « " + txtAction + " »";
			}
			else
			{
				txtAction = Localization.PHYSIC.GetText() + " « " + m_selectedItem.m_word.GetText() + " » " + Localization.PHYSIC_PRE.GetText();
			}

			if (isSubtitlePhysical)
			{
				if (m_selectedItem.m_spriteEffect == null)
				{
					backActions = m_selectedItem.m_sprite.m_material;
					rectActions = m_selectedItem.m_sprite.m_rect;
					rectActions.x += rectActions.width / 2;
					rectActions.y += rectActions.height / 2;
					// sinP swings between 0.95 and 1.05, so a 100-pixel sprite pulses between 95
					// and 105 pixels, shrunk around its center.
					float sinP = 1.0f - Mathf.Sin(m_timeManual * 5) * 0.05f;
					int width = (int)(rectActions.width * sinP);
					int height = (int)(rectActions.height * sinP);

					rectActions.x -= width / 2;
					rectActions.y -= height / 2;
					rectActions.width = width;
					rectActions.height = height;
				}
				else
				{
					backActions = m_selectedItem.m_spriteEffect.m_material;
					rectActions = m_selectedItem.m_spriteEffect.m_rect;
				}
			}
			else
			{
				backActions = m_selectedItem.m_sprite.m_material;
				rectActions = m_selectedItem.m_sprite.m_rect;
			}
		}

		// On mobile the bar moves up by half its height.
		if (G.IsMobile())
		{
			rectActions.y -= (rectActions.height / 2);
		}

		// With m_dialogEnabled false, hover text is drawn centered: dialog text color, or the
		// player physical color when the target is a door. Losing interactivity clears the
		// remembered text; on mobile new text is remembered and keeps showing until the computed
		// opacity reaches 0.
		if (!m_dialogEnabled)
		{
			float opacity = 1.0f;
			bool displayText = false;
			Color color = overTextDoor == null ? m_subtitleTextColorDialog : m_subtitlePhysicalTextColorPlayer;
			if (!isInventoryDisplayed)
			{
				m_verbTextTime = -1;
			}
			else if (txtAction != string.Empty)
			{
				displayText = true;
				if (G.IsMobile())
				{
					m_verbTextTime = 0;
					m_verbText = txtAction;
					m_verbTextColor = color;
				}
			}
			else if (m_verbTextTime != -1)
			{
				displayText = true;
				txtAction = m_verbText;
				color = m_verbTextColor;
				m_verbTextTime += m_deltaTime;
				opacity = G.Lerp(G.Clamp(m_verbTextTime / 0.4f), 1, 0);
				if (opacity == 0)
				{
					m_verbTextTime = -1;
				}
			}

			if (displayText)
			{
				FontType fontCurrent = GetFont();

				if (G.IsMobile())
				{
					fontCurrent.DrawCentered(txtAction, color, m_rectCamera.width, 16, false);
				}
				else
				{
					// On standalone the text moves down by the icon height while the inventory is
					// open.
					int titleX = m_inventoryOpen ? (m_costumeIconHeight + 16) : 16;
					fontCurrent.DrawCentered(txtAction, color, m_rectCamera.width, titleX, true);
				}
			}
		}

		// FADE IN - FADE OUT
		switch (m_fade)
		{
			// Step 1 darkens toward black over m_fadeInDuration, passing the elapsed fraction
			// through G.Ease, and moves on once the clamped time reaches the duration.
			case 1:
				float phaseDuration = m_fadeInDuration;
				m_fadeTime += m_deltaTime;
				if (m_fadeTime >= phaseDuration)
				{
					m_fadeTime = phaseDuration;
				}
				G.m_blackMaterial.color = new Color(0, 0, 0, G.Ease(m_fadeTime / phaseDuration, 0.0f, 1.0f, true, true));
				G.m_graphicsDevice.Draw(G.m_blackMaterial, m_rectCamera, 1.0f);
				if (m_fadeTime == phaseDuration)
				{
					m_fade++;
					m_fadeTime = 0;
				}
				break;

			// Step 2 runs for a single frame at full black and performs the deferred scene change
			// or raises event 19 with "ENTER".
			case 2:
				if (m_doReturnAppear)
				{
					ChangeScene(m_doReturnSceneUid,
						m_doReturnCinematics,
						m_doReturnEvents);
					if (m_doReturnKeepXY && playerCurrent != null && playerCurrent.m_SceneObj != null)
					{
						if (playerCurrent.m_lastX1K != -1)
						{
							playerCurrent.m_SceneObj.m_x16K = playerCurrent.m_lastX1K;
							// The cell comes from the coordinate: 48000 / 16000 gives cell 3.
							playerCurrent.m_SceneObj.m_cellX = playerCurrent.m_SceneObj.m_x16K / 16000;
						}
						if (playerCurrent.m_lastY1K != -1)
						{
							playerCurrent.m_SceneObj.m_y16K = playerCurrent.m_lastY1K;
							playerCurrent.m_SceneObj.m_cellY = playerCurrent.m_SceneObj.m_y16K / 16000;
						}
					}
				}
				else
				{
					if (scene != null)
					{
						scene.RaiseUserEvent(19, m_doReturnSceneUid, "ENTER", false, false, null);
					}
				}
				G.m_blackMaterial.color = new Color(0, 0, 0, 1.0f);
				G.m_graphicsDevice.Draw(G.m_blackMaterial, m_rectCamera, 1.0f);
				m_fade++;
				m_fadeTime = 0;
				break;

			// Step 3 holds full black for m_fadeOutDuration; a duration of 0 clamps the time to 0
			// on the first frame, so the step passes at once.
			case 3:
				phaseDuration = m_fadeOutDuration;
				m_fadeTime += m_deltaTime;
				if (m_fadeTime >= phaseDuration)
				{
					m_fadeTime = phaseDuration;
				}
				G.m_blackMaterial.color = new Color(0, 0, 0, 1.0f);
				G.m_graphicsDevice.Draw(G.m_blackMaterial, m_rectCamera, 1.0f);
				if (m_fadeTime == phaseDuration)
				{
					m_fade++;
					m_fadeTime = 0;
				}
				break;

			// Step 4 uncovers over m_fadeMidwayDelay and then ends the fade, raising event 19 with
			// "EXIT" when no scene change was requested.
			case 4:
				phaseDuration = m_fadeMidwayDelay;
				m_fadeTime += m_deltaTime;
				if (m_fadeTime >= phaseDuration)
				{
					m_fade = 0;
					if (scene != null && (!m_doReturnAppear))
					{
						scene.RaiseUserEvent(19, m_doReturnSceneUid, "EXIT", false, false, null);
					}
				}
				else
				{
					G.m_blackMaterial.color = new Color(0, 0, 0, 1 - G.Ease(m_fadeTime / phaseDuration, 0.0f, 1.0f, true, true));
					G.m_graphicsDevice.Draw(G.m_blackMaterial, m_rectCamera, 1.0f);
				}
				break;
		}

		// SHAKE
		if (m_shake != 0)
		{
			// The shake amount is G.Lerp of the two powers at the elapsed fraction, times
			// m_deltaTime; the frame drawn so far is captured and redrawn at a random offset
			// within that amount, vertically for mode 1 and horizontally otherwise.
			m_shakeTime += m_deltaTime;
			float alphaTimeShake = G.Clamp(m_shakeTime / m_shakeDuration);
			float shakeAmount = G.Lerp(alphaTimeShake, m_shakePower1, m_shakePower2) * m_deltaTime;

			// Update full viewport
			Rectangle viewRect = G.instance.m_rectCamera;
			if (m_shake == 1)
			{
				viewRect.y += (int)G.Random(-shakeAmount, shakeAmount);
			}
			else
			{
				viewRect.x += (int)G.Random(-shakeAmount, shakeAmount);
			}

			// Copy game to texture
			RenderTexture rtShaker = G.SetRenderTarget(G.GetRenderTexture());

			// Capture game view
			G.ClearScreen();

			// Display game to new viewport                
			G.m_quadRender.mainTexture = rtShaker;
			G.m_graphicsDevice.Draw(G.m_quadRender, viewRect, 1.0f);
			G.m_quadRender.mainTexture = null;

			G.ReleaseRenderTexture(rtShaker);

			// At the end the shake stops and event 20 is raised on the current scene, which must
			// exist.
			if (alphaTimeShake == 1.0f)
			{
				m_shake = 0;
				scene.RaiseUserEvent(20, m_shakeUid, string.Empty, false, false, null);
			}
		}

		// MUSIC FADE
		if (m_musicFade != 0)
		{
			if (m_songPlaying == null)
			{
				m_musicFade = 0;
			}
			else
			{
				m_musicFadeTime += m_deltaTime;
				if (m_musicFadeTime >= m_musicFadeDuration)
				{
					m_musicFadeTime = m_musicFadeDuration;
				}
				// The volume moves linearly: from 0.8 to 0 over 2 s it is 0.6 after 0.5 s. Mode 1
				// stops the song when the time reaches the duration, and mode 2 just ends the
				// fade.
				float percent = m_musicFadeTime / m_musicFadeDuration;
				float volumeCurrent = m_musicFadeFrom + (m_musicFadeTo - m_musicFadeFrom) * percent;
				m_songPlaying.SetVolume(volumeCurrent);
				if (m_musicFadeTime == m_musicFadeDuration)
				{
					if (m_musicFade == 1)
					{
						m_musicFade = 0;
						m_songPlaying.Stop();
					}
					else
					{
						m_musicFade = 0;
					}
				}
			}
		}

		// The verb bar or selected item is drawn last, over the fade and shake, when the mouse is
		// shown and game rendering is enabled.
		if (m_displayMouse && m_gameRenderingEnabled && backActions != null)
		{
			G.m_graphicsDevice.Draw(backActions, rectActions, 1);
		}
	}

	public void SetPause(bool pause)
	{
		// Update, IsInteractive and CanOpenMenu read m_pause: while set, a frame skips everything
		// after the pause key check.
		m_pause = pause;
	}
}
