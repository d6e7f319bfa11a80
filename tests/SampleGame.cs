/*
 * Builds the sample game in memory through GameWriter: two scenes, five objects, two players, a
 * dialog, a cinematic, sounds and interface images. Events are wired so other tests can use the
 * door, the key, walking and the menus. Build returns a new GameWriter on each call, which tests
 * may change as variants before starting a game. WriteAll writes it, together with the color
 * filter, textures and debug font, under a root folder. SampleGame_IsUpToDate compares a fresh
 * write with the repository's files byte for byte, so Build and WriteAll must give the same bytes
 * on every run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using static GameWriter;

/// <summary>
/// The sample game (example/sample) and Unity's Resources folder, built through GameWriter. Run
/// with WRITE_SAMPLE=1 to rewrite the shipped files; otherwise the test checks they are current.
/// </summary>
public class SampleGame
{
	/// <summary>
	/// The order matters: WriteAll writes indices 0 and 1 through GameWriter.Write and 2 to 5 by
	/// hand, and the check compares all six.
	/// </summary>
	public static readonly string[] FILES = { "example/sample/game.dat", "example/sample/game.gfx", "Resources/Texts/ColorFilter.txt",
		"Resources/Textures/ColorFilter.png", "Resources/Textures/font.png", "Resources/Texts/font.bytes" };
	/// <summary>
	/// These are ASCII 33 to 126, 94 glyphs. WriteAll stores the length both as the byte rect count
	/// and as the glyph byte length.
	/// </summary>
	public const string LATIN = "!\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~";

	/// <summary>
	/// Gives the Latin font its glyph widths. The debug font in WriteAll ignores this and makes
	/// every glyph 8 px.
	/// </summary>
	public static int GlyphWidth(char c) { return "il.,'!:;|".IndexOf(c) >= 0 ? 4 : "mwMW".IndexOf(c) >= 0 ? 10 : 8; }

	private static Ev E(int type, string p1, string p2, params Act[] actions) { return new Ev { m_type = type, m_p1 = p1, m_p2 = p2, m_actions = actions }; }
	/// <summary>
	/// Whole is a back made of one image the size of the whole back.
	/// </summary>
	private static Back Whole(int w, int h) { return new Back { m_width = w, m_height = h, m_parts = { Image(w, h) } }; }

	/// <summary>An object with one animation: dirs directions (data order) of frames frames of w x h, feet at the bottom centre, from one sheet.</summary>
	private static ObjDef Character(string uid, string[] word, string anim, int dirs, int frames, int w, int h, Func<int, byte[]> hit = null)
	{
		// Frame f of direction d is cut at (f * w, d * h). For the hero, with 8 directions of 2
		// frames of 24 x 48, the sheet is 48 x 384 and frame 1 of direction 3 sits at (24, 144).
		// Each box starts at (-w / 2, -h), so the feet are its bottom centre.
		AnimDef a = new AnimDef { m_uid = anim, m_orientations = dirs, m_bornX = w / 2, m_bornY = h, m_width = w, m_height = h, m_front = dirs == 8 ? 0 : 1 };
		for (int d = 0; d < dirs; d++)
			a.m_dirs[d] = Enumerable.Range(0, frames).Select(f => new FrameDef { m_aabb = new[] { -w / 2, -h, w, h }, m_src = new[] { f * w, d * h, w, h }, m_hit = hit?.Invoke(f) }).ToArray();
		// Directions past dirs get empty arrays, so all 8 slots are filled.
		for (int d = dirs; d < 8; d++) a.m_dirs[d] = new FrameDef[0];
		return new ObjDef { m_uid = uid, m_word = word, m_anims = { a }, m_sheets = { Image(frames * w, dirs * h) } };
	}

	/// <summary>
	/// The new-game slot's embedded save (format 26): the game starts in scene1 as player1, who is
	/// obj_hero, with player2 (obj_friend) in the inventory bar, and the open door hidden.
	/// </summary>
	private static byte[] NewGameSave()
	{
		JsonObj root = Json.CreateObj();
		JsonObj game = root.AddObj("game");
		game.AddString("scene", "scene1");
		game.AddString("player", "player1");
		JsonArray itemPlayers = game.AddArray("itemPlayers");
		JsonArray players = root.AddArray("players");
		// Both players go into itemPlayers, and each is tied to its object.
		foreach ((string uid, string obj) in new[] { ("player1", "obj_hero"), ("player2", "obj_friend") })
		{
			itemPlayers.AddString(uid);
			JsonObj player = players.AddObj();
			player.AddString("uid", uid);
			player.AddString("obj", obj);
			player.AddBool("scroll", true);
			player.AddBool("smooth", true);
			player.AddLong("lastX1K", -1);
			player.AddLong("lastY1K", -1);
		}
		// Id 5 is scene1's fifth place, obj_door_open. It is stored with display 0 at its place's
		// 500 x 280 px times 1000.
		JsonObj doorOpen = root.AddArray("scenes").AddObj();
		doorOpen.AddString("uid", "scene1");
		doorOpen = doorOpen.AddArray("objects").AddObj();
		doorOpen.AddLong("id", 5);
		doorOpen.AddLong("display", 0);
		doorOpen.AddLong("x", 500000);
		doorOpen.AddLong("y", 280000);
		MemoryStream stream = new MemoryStream();
		// The JSON follows a header of format 26, the title, a bool, a zero and an empty string.
		G.WriteUInt(stream, 26);
		G.WriteString(stream, "Sample");
		G.WriteBool(stream, false);
		G.WriteUInt(stream, 0);
		G.WriteString(stream, string.Empty);
		root.Serialize(stream, 1);
		return stream.ToArray();
	}

	public static GameWriter Build()
	{
		GameWriter g = new GameWriter { m_dialogEnabled = false, m_title = "Sample", m_defaultLanguage = "english", m_versionScenario = "1", m_width = 640, m_height = 360 };
		g.m_languages.Add(("english", 0));
		g.m_languages.Add(("french", 0));
		string[] names = ("Russian,Russian,Spanish,Spanish,French,French,German,German,Latin,Latin,Cyrillic,Cyrillic,CJK,CJK,Off,Flicker,No choices,"
			+ "Flicker complete,Hong Kong,China,Taiwan,French Canada,Popup,HUD,Dialogue,Hindustani,Hindustani,Bengali,Bengali").Split(',');
		// There are 29 names here, so terms 29 to 36 read "Term 29" to "Term 36".
		for (int i = 0; i < 37; i++) g.m_localization[i] = T(i < names.Length ? names[i] : "Term " + i);
		string[][] options = { T("English", "Français"), T("None", "Aucun"), T("Slow", "Lent"), T("Fast", "Rapide"), T("Manual", "Manuel"),
			T("High", "Haute"), T("Low", "Basse"), T("Use", "Utiliser"), T("with", "avec") };
		// The option labels land at 37 to 45, English then French. MenuTests read "Français",
		// "Manuel" and "Basse" from them after switching the text language.
		options.CopyTo(g.m_localization, 37);
		g.m_menu.AddRange(new[] { T("New game", "Nouvelle partie"), T("Continue", "Continuer"), T("Save", "Sauver"), T("Load", "Charger"), T("Options"), T("Quit", "Quitter") });
		g.m_fontLatin = Font(LATIN, "éçê", 256, 16, 6, GlyphWidth);
		// Takes digits, punctuation and U+0410 to U+044F, the basic Cyrillic capitals and small
		// letters, plus Ё and ё, each 8 px wide.
		g.m_fontCyrillic = Font("0123456789.,!?-:" + string.Concat(Enumerable.Range(0x410, 64).Select(c => (char)c)), "Ёё", 256, 16, 6, c => 8);
		g.m_colors[0] = new byte[] { 255, 255, 255 };
		g.m_colors[2] = new byte[] { 200, 200, 80 };
		g.m_colors[5] = new byte[] { 255, 255, 96 };
		// The only new-game slot carries NewGameSave, so a save for that slot sets the starting
		// state.
		g.m_newgames.Add(new NewGame { m_background = Image(640, 360), m_save = NewGameSave() });
		g.m_boxes.AddRange(new[] { 1, 2 });

		g.m_elements.Add(new EffectDef { m_uid = "x_gray", m_shader = (int)SHADER.GRAYSCALE });
		ObjDef hero = Character("obj_hero", T("Hero", "Héros"), "walk", 8, 2, 24, 48);
		ObjDef friend = Character("obj_friend", T("Friend", "Ami"), "walk", 8, 2, 24, 48);
		friend.m_events.Add(E(1, "obj_friend", "", A(Actions.START_DIALOG, "dlg1", "0")));
		ObjDef key = Character("obj_key", T("key", "clé"), "idle", 1, 1, 16, 16);
		key.m_icon = Image(32, 32);
		// The door is 32 px wide (4 mask bytes a row): closed, its top 8 rows are empty; open, its left half.
		ObjDef door = Character("obj_door", T("door", "porte"), "idle", 1, 2, 32, 64,
			f => Enumerable.Range(0, 256).Select(i => (byte)(f == 0 ? (i < 32 ? 0 : 0xFF) : (i % 4 < 2 ? 0 : 0xFF))).ToArray());
		door.m_subs.Add(("handle", T("handle", "poignée")));
		foreach (FrameDef f in door.m_anims[0].m_dirs[0]) f.m_emitters = new[] { 24, 32, 4, 4 };
		ObjDef doorOpen = Character("obj_door_open", T("open door", "porte ouverte"), "idle", 1, 1, 32, 64);
		g.m_elements.AddRange(new Element[] { hero, friend, key, door, doorOpen });
		g.m_elements.Add(new PlayerDef { m_uid = "player1", m_icon = Image(64, 64) });
		g.m_elements.Add(new PlayerDef { m_uid = "player2", m_icon = Image(64, 64) });
		g.m_elements.Add(new DialogDef
		{
			m_uid = "dlg1",
			m_onClose = new[] { A(Actions.SET_VARIABLE, "talked", "1") },
			m_lines = { new Line { m_index = 1, m_character = "obj_friend", m_text = T("Hello there.", "Bonjour."), m_children = {
				new Line { m_index = 2, m_choice = true, m_text = T("Who are you?", "Qui es-tu ?"), m_children = {
					new Line { m_index = 4, m_character = "obj_friend", m_jump = -1,
						m_text = T("I am your old friend from the house over there.", "Je suis ton vieil ami de la maison d'en face.") } } },
				new Line { m_index = 3, m_choice = true, m_final = true, m_text = T("Bye.", "Au revoir.") } } },
				// Started at 10 only: a never-hidden choice jumps back to the line; an answer is followed
				// by an empty-text choice (chosen unshown), then by the line of a character absent from
				// the scene, after which the dialog has run out.
				new Line { m_index = 10, m_character = "obj_friend", m_text = T("What now?", "Et alors ?"), m_children = {
					new Line { m_index = 11, m_choice = true, m_neverHide = true, m_jump = 10, m_text = T("Again.", "Encore.") },
					new Line { m_index = 12, m_choice = true, m_text = T("Tell me.", "Raconte."), m_children = {
						new Line { m_index = 13, m_character = "obj_friend", m_text = T("Listen.", "Ecoute."), m_children = {
							new Line { m_index = 14, m_choice = true, m_text = T(""), m_children = {
								new Line { m_index = 15, m_character = "narrator", m_text = T("Nothing more was said.", "Rien de plus.") } } } } } } },
					new Line { m_index = 16, m_choice = true, m_final = true, m_text = T("Bye.", "Au revoir.") } } } }
		});
		g.m_elements.Add(new CinematicDef
		{
			m_uid = "cin1", m_ms = 2000, m_texts = T(""), m_audio = T("voice1"),
			m_narration = new[] { new[] { (0, 1000, "Long ago..."), (1000, 2000, "the door was locked.") },
				new[] { (0, 1000, "Il y a longtemps..."), (1000, 2000, "la porte était fermée.") } }
		});

		SceneDef scene1 = new SceneDef { m_uid = "scene1", m_width = 640, m_height = 360, m_back = Whole(640, 360) };
		// Place indices 1 to 5 are the object ids a save refers to, and the closed door is the
		// only collider.
		scene1.m_objects.AddRange(new[] { new Place { m_obj = "obj_hero", m_index = 1, m_x = 120, m_y = 300 }, new Place { m_obj = "obj_friend", m_index = 2, m_x = 260, m_y = 300 },
			new Place { m_obj = "obj_door", m_index = 3, m_x = 500, m_y = 280, m_collider = true }, new Place { m_obj = "obj_key", m_index = 4, m_x = 400, m_y = 320 },
			new Place { m_obj = "obj_door_open", m_index = 5, m_x = 500, m_y = 280 } });
		scene1.m_labels.Add(new Zone { m_uid = "window", m_key = 1, m_x = 320, m_y = 100, m_rX = 40, m_rY = 30, m_word = T("window", "fenêtre") });
		scene1.m_doors.Add(new Zone { m_uid = "exit", m_key = 1, m_x = 600, m_y = 200, m_rX = 30, m_rY = 80, m_word = T("exit", "sortie") });
		// The first event hides the key and queues delay "intro", which StartIn clears. Using the
		// door sets door_open and shows the key, and taking the key gives it and hides it. Key on
		// door removes the key, plays box 2 and swaps the closed door for the open one. The window
		// starts cin1 and the exit leads to scene2.
		scene1.m_events.AddRange(new[] {
			E(12, "scene1", "", A(Actions.HIDE_OBJECT, "", "obj_key"), A(Actions.ADD_DELAY, "intro", "500")),
			E(18, "intro", "", A(Actions.FADE, "200", "100", "200", "")),
			E(19, "", "ENTER", A(Actions.SHAKE, "quake", "1", "300", "4", "0")),
			E(20, "quake", "", A(Actions.BOX_PLAYED, "1")),
			E(1, "obj_door", "", A(Actions.SET_VARIABLE, "door_open", "1"), A(Actions.SHOW_OBJECT, "", "obj_key")),
			E(2, "obj_key", "", A(Actions.GIVE_ITEM, "obj_key"), A(Actions.HIDE_OBJECT, "", "obj_key")),
			E(5, "obj_key", "obj_door", A(Actions.PLAY_SOUND, "sfx_door"), A(Actions.REMOVE_ITEM, "obj_key"), A(Actions.BOX_PLAYED, "2"),
				A(Actions.SET_VARIABLE, "door", "open"), A(Actions.HIDE_OBJECT, "", "obj_door"), A(Actions.SHOW_OBJECT, "", "obj_door_open")),
			E(3, "window", "", A(Actions.START_CINEMATIC, "cin1")),
			E(4, "exit", "", A(Actions.CHANGE_SCENE, "scene2")) });

		SceneDef scene2 = new SceneDef { m_uid = "scene2", m_width = 1280, m_height = 360, m_music = "song1",
			m_back = new Back { m_width = 1280, m_height = 360, m_parts = { Image(640, 360), Image(640, 360, 640, 0) } } };
		// Scene2 is two screens wide, with its back in two 640 px parts placed at x 0 and 640.
		scene2.m_far[0] = new Layer { m_image = Whole(960, 200), m_fx = "x_gray", m_speed = 50 };
		scene2.m_masks[0] = new Layer { m_image = new Back { m_width = 1280, m_height = 360, m_parts = { Image(1280, 120, 0, 240) } } };
		// Walk sheet, direction 0: cells 2..10 and 20..24 of row 18, a bridge from 10 to 20, cell 22 takable.
		List<Cell> cells = Enumerable.Range(2, 9).Concat(Enumerable.Range(20, 5)).Select(x => new Cell { m_uid = "c" + x, m_x = x, m_y = 18, m_takable = x == 22 }).ToList();
		// cells[8] is x = 10, the end of the first run. Its bridge targets cell (20, 18), stored
		// as y * 80 + x for the 80 cells of 16 px across 1280 px.
		cells[8].m_bridges = new[] { 18 * 80 + 20 };
		cells[8].m_bridgeDefault = false;
		// The walk sheet fills slot 0 only.
		scene2.m_objects.Add(new Place { m_obj = "obj_hero", m_index = 1, m_x = 100, m_y = 300, m_sheets = new[] { cells, null, null, null, null, null, null, null } });
		scene2.m_objects.Add(new Place { m_obj = "obj_friend", m_index = 2, m_x = 900, m_y = 300 });
		scene2.m_events.Add(E(12, "scene2", "", A(Actions.SET_VARIABLE, "visited2", "1")));
		scene2.m_events.Add(E(14, "scene2", "", A(Actions.SET_VARIABLE, "frames2", "1")));
		// Each goal state pairs conditions with actions: start's conditions return 1, and end's
		// conditions test goal = 1, which start's actions set.
		scene2.m_goals.Add(new GoalDef { m_uid = "goal1", m_states = {
			("start", new[] { A(Actions.RETURN, "1") }, new[] { A(Actions.SET_VARIABLE, "goal", "1"), A(Actions.GOAL_DELAY, "500") }),
			("end", new[] { A(Actions.TEST_VARIABLE, "goal", "1") }, new[] { A(Actions.SET_VARIABLE, "goal", "2"), A(Actions.PLAY_SOUND, "sfx_door") }) } });
		g.m_elements.AddRange(new[] { scene1, scene2 });

		g.m_goBack = Image(32, 32, 8, 8);
		g.m_close = g.m_closeHover = Image(32, 32, 600, 8);
		g.m_verbs = g.m_verbsXs = g.m_verbsXM = g.m_verbsOff = Image(640, 40, 0, 320);
		g.m_inventory = Image(640, 64, 0, 296);
		g.m_inventoryLeft = Image(16, 64);
		g.m_inventorySeparator = Image(4, 64);
		g.m_inventoryRight = Image(16, 64);
		g.m_leftOn = g.m_leftOff = g.m_rightOn = g.m_rightOff = Image(16, 32);
		g.m_quit = Image(96, 32, 272, 300);
		g.m_quitHover = Image(96, 32, 272, 300);
		g.m_dialogOptions = Image(640, 96, 0, 264);
		// Lengths are in m_ms, and only the song loops.
		g.m_sounds.Add(new SoundDef { m_name = "song1", m_loop = true, m_volume = 80, m_ms = 60000 });
		g.m_sounds.Add(new SoundDef { m_name = "sfx_door", m_ms = 500 });
		g.m_sounds.Add(new SoundDef { m_name = "voice1", m_ms = 2000 });
		return g;
	}

	/// <summary>Writes every file of FILES under root.</summary>
	public static void WriteAll(string root)
	{
		// Folders are made first, since any entry may sit in a directory that does not exist yet.
		foreach (string file in FILES) Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file)));
		Build().Write(Path.Combine(root, FILES[0]), Path.Combine(root, FILES[1]));
		File.WriteAllText(Path.Combine(root, FILES[2]), "Sepia\r\nNight");
		File.WriteAllBytes(Path.Combine(root, FILES[3]), Png(16, 16, true));
		File.WriteAllBytes(Path.Combine(root, FILES[4]), Png(128, 128, true));
		// The debug font (FontType.LoadFromResources): Int texture dim, Byte glyph height, Byte
		// space width, Byte rect count, Int byte length + UTF-8 glyphs, 2 skipped bytes, then 4
		// Ints per rect.
		MemoryStream font = new MemoryStream();
		BinaryWriter w = new BinaryWriter(font);
		w.Write(128); w.Write((byte)16); w.Write((byte)6); w.Write((byte)LATIN.Length);
		w.Write(LATIN.Length); w.Write(Encoding.UTF8.GetBytes(LATIN)); w.Write((short)0);
		// Glyph i sits in column i % 16 and row i / 16 of 8 x 16 cells. 'A', at index 32, is at
		// (0, 32), and the 94 glyphs fill six rows of the 128 px texture.
		for (int i = 0; i < LATIN.Length; i++) { w.Write(i % 16 * 8); w.Write(i / 16 * 16); w.Write(8); w.Write(16); }
		File.WriteAllBytes(Path.Combine(root, FILES[5]), font.ToArray());
	}

	[Fact]
	public void SampleGame_IsUpToDate()
	{
		string repo = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(repo, "README.md"))) repo = Path.GetDirectoryName(repo);
		// With WRITE_SAMPLE=1 the shipped files are overwritten and nothing is compared.
		if (Environment.GetEnvironmentVariable("WRITE_SAMPLE") == "1")
		{
			WriteAll(repo);
			return;
		}
		// Otherwise everything is written to a new temporary folder. That folder is deleted only
		// once every file has matched, since a failed Assert throws before the delete.
		string temp = Directory.CreateTempSubdirectory("sample-").FullName;
		WriteAll(temp);
		foreach (string file in FILES)
			Assert.True(File.ReadAllBytes(Path.Combine(temp, file)).SequenceEqual(File.ReadAllBytes(Path.Combine(repo, file))), file + " is out of date: run the tests with WRITE_SAMPLE=1");
		Directory.Delete(temp, true);
	}
}
