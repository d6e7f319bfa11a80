/*
 * Serializes the public model fields into two byte streams: WriteData walks the model in one fixed
 * sequence and emits every value through the primitive writers I, Y, B and S. Store appends each
 * image's PNG to the graphics stream and hands back its offset and size, which Sprite writes into
 * the data stream. m_d, m_g and m_stored are shared by all the private writers and are created
 * anew by each Write call, so those writers only work inside Write. Nothing in the data stream
 * marks field boundaries, so adding, dropping or reordering a write shifts every later value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Writes a game's data file and graphics file in the exact order Game.LoadData reads them (see
/// src/Game.cs, Localization.LoadLocalizationTerms, FontType.Read and the formats in src/Asset.cs).
/// Tests fill in the model, then call Write. Images go to the graphics file as header-only PNGs,
/// appended in the order the data file names them; the same Img object is stored once.
/// Terms (string[]) hold one text per language; a single text is used for every language.
/// </summary>
public class GameWriter
{
	public const int LOCALIZATION_TERMS = 46; // Localization.LoadLocalizationTerms: 37 + LANGUAGES + 8

	/// <summary>
	/// m_rect is the x, y, width and height that Sprite writes after the offset and size; a
	/// non-zero m_pack makes the sheet writer add m_packName.
	/// </summary>
	public class Img { public int m_width, m_height; public int[] m_rect; public int m_pack; public string m_packName = ""; }
	public class Back { public int m_width, m_height; public List<Img> m_parts = new List<Img>(); }
	public class Layer { public Back m_image; public bool m_visible = true; public string m_fx = ""; public int m_speed = 100; }
	public class Act { public int m_code; public string[] m_args; }
	public class Ev { public int m_type; public string m_p1 = "", m_p2 = ""; public Act[] m_actions; }
	public class FontDef { public int m_dim = 256, m_glyphHeight = 16, m_space = 6; public string m_chars = "", m_extra = ""; public List<int[]> m_rects = new List<int[]>(); }
	public class SoundDef { public string m_name; public bool m_loop; public int m_volume = 100, m_ms; }
	public class NewGame { public int m_progress; public Img m_background, m_illustration; public byte[] m_save; }
	public abstract class Element { public string m_uid; }
	public class EffectDef : Element { public int m_shader; public string m_filter = ""; public int m_value = 100; }
	public class PlayerDef : Element { public bool m_scroll = true, m_smooth = true, m_useUnder; public Img m_icon; public List<Ev> m_events = new List<Ev>(); }
	/// <summary>
	/// m_narration holds one array per language, indexed like m_languages.
	/// </summary>
	public class CinematicDef : Element { public int m_ms; public string[] m_texts, m_audio; public (int start, int end, string text)[][] m_narration; public bool m_skipComplete; }
	public class DialogDef : Element { public List<Line> m_lines = new List<Line>(); public int[] m_lockPhrases = new int[0]; public Act[] m_onShow, m_onClose; }
	public class Line
	{
		public int m_index, m_jump, m_onShow, m_onSuccess, m_timerFactor;
		public bool m_choice, m_reactivate, m_triggered, m_autoChoose, m_doNotSay, m_neverHide, m_timer, m_final, m_noSubPlayer, m_noSubDialog, m_cinematicFiles;
		public int[] m_endKeys = new int[0];
		public string m_verb = "", m_phrase = "", m_character = "", m_anim = "";
		public string[] m_text;
		public Act[] m_onNext;
		public string[][] m_voices;
		public List<Line> m_children = new List<Line>();
	}
	public class FrameDef
	{
		public int[] m_aabb, m_src, m_linkedHit, m_emitters; // x, y, w, h; linked hit box: anim, slot, frame
		public byte[] m_hit; // null: every pixel of the aabb is solid
		/// <summary>
		/// With m_link left at -1 the frame table writes m_src (four ints) and m_inverted; any
		/// other value omits both.
		/// </summary>
		public int m_sheet, m_link = -1;
		public bool m_reversed, m_inverted;
	}
	/// <summary>
	/// m_dirs has eight slots, each either null, written as zero frames, or the frames of that
	/// direction.
	/// </summary>
	public class AnimDef { public string m_uid; public int m_orientations = 8, m_bornX, m_bornY, m_width, m_height, m_depth, m_profile, m_front; public FrameDef[][] m_dirs = new FrameDef[8][]; }
	public class ObjDef : Element
	{
		public string m_base = "";
		/// <summary>
		/// A value of -1 in m_delayMinMs or m_fxRate means absent: WriteObj then writes a false
		/// flag and omits the value.
		/// </summary>
		public int m_orientation, m_defaultAnim, m_iconAnim, m_iconTiming, m_size = 100, m_range, m_delayMinMs = -1, m_delayMax, m_fxRate = -1;
		public byte[] m_color;
		public string[] m_word;
		public bool m_esync, m_background;
		public Img m_icon, m_iconFx;
		public List<(string uid, string[] word)> m_subs = new List<(string, string[])>();
		public List<AnimDef> m_anims = new List<AnimDef>();
		public List<Img> m_sheets = new List<Img>();
		public List<Ev> m_events = new List<Ev>();
	}
	public class Spot { public string m_uid = ""; public int m_x16K, m_y16K, m_orientation, m_ms; }
	public class Cell
	{
		public string m_uid, m_color = "", m_enter = "", m_locks = "0000";
		public int m_x, m_y, m_opacity = 100, m_blur;
		public bool m_takable, m_pathable = true, m_bridgeDefault = true;
		public int[] m_bridges = new int[0]; // linear cell indices
	}
	public class Place
	{
		public string m_obj;
		public int m_index, m_x, m_y, m_size = 100, m_range, m_anim;
		public bool m_cg, m_blend, m_collider;
		public List<Spot>[] m_spots; // null, or 8 (null: none in that direction)
		public List<Cell>[] m_sheets; // null, or 8
		public int[] m_attractors = new int[0], m_groups = new int[0]; // pairs: direction or index, percent
	}
	public class Zone { public string m_uid; public int m_key, m_x, m_y, m_rX, m_rY; public string[] m_word; public bool m_jumpSearch, m_jumpAllowed; }
	public class GoalDef { public string m_uid; public List<(string uid, Act[] condition, Act[] action)> m_states = new List<(string, Act[], Act[])>(); }
	public class SceneDef : Element
	{
		public bool m_save = true;
		public string m_postFx = "", m_backFx = "", m_music = "";
		public int m_width, m_height;
		public Back m_back;
		public Layer[] m_far = new Layer[2], m_masks = new Layer[4];
		public List<Place> m_objects = new List<Place>();
		public List<Zone> m_labels = new List<Zone>(), m_doors = new List<Zone>();
		public List<Ev> m_events = new List<Ev>();
		public List<GoalDef> m_goals = new List<GoalDef>();
	}

	public int m_version = 1, m_renderMode, m_agkRam, m_width = 640, m_height = 360, m_ratioMode;
	public string m_title = "", m_defaultLanguage = "", m_versionScenario = "";
	public int[] m_highResVersion; // null, or major, minor, patch
	public bool m_url, m_key0to4, m_gameOverEnabled, m_dpiAware, m_qualityAll, m_agk, m_autoLanguage, m_shuffleChoices, m_useShaderColor, m_forceFrameRateSync,
		m_autoNewgame, m_rectInventoryLeft, m_costumeEnabled, m_dialogEnabled = true, m_dialogEndEnabled = true, m_dialogBackSkip, m_dialogBackEnabled, m_pauseEnabled, m_imperium;
	public List<(string name, int alphabet)> m_languages = new List<(string, int)>();
	public string[][] m_localization = new string[LOCALIZATION_TERMS][];
	public List<string[]> m_menu = new List<string[]>();
	public FontDef m_fontLatin, m_fontCyrillic;
	public List<(string language, FontDef font)> m_fontsCjk = new List<(string, FontDef)>();
	public byte[][] m_colors = new byte[6][]; // dialog text, physical text, player text, player border, player background, dialog border
	public List<NewGame> m_newgames = new List<NewGame>();
	public List<int> m_boxes = new List<int>();
	public List<Element> m_elements = new List<Element>(); // in file order
	public Img[] m_gameOvers = new Img[2];
	public int[] m_gameOverTimes = new int[2];
	public Img m_goBack, m_close, m_closeHover, m_verbs, m_verbsXs, m_verbsXM, m_verbsOff, m_inventory, m_inventoryLeft, m_inventorySeparator,
		m_inventoryRight, m_leftOn, m_leftOff, m_rightOn, m_rightOff, m_quit, m_quitHover, m_dialogOptions;
	public List<SoundDef> m_sounds = new List<SoundDef>();

	private BinaryWriter m_d;
	private MemoryStream m_g;
	/// <summary>
	/// Keyed by object reference, since Img does not override equality: two Img objects of equal
	/// size still get two PNGs, and each Font call stores a fresh Img, so every font gets its own.
	/// </summary>
	private Dictionary<Img, (int offset, int size)> m_stored;

	public static Act A(int code, params string[] args) { return new Act { m_code = code, m_args = args }; }
	public static string[] T(params string[] texts) { return texts; }
	/// <summary>
	/// The rect covers the whole image from the given origin, e.g. Image(32, 16) gives 0, 0, 32,
	/// 16.
	/// </summary>
	public static Img Image(int width, int height, int x = 0, int y = 0) { return new Img { m_width = width, m_height = height, m_rect = new[] { x, y, width, height } }; }

	/// <summary>Glyphs in rows of a dim x dim texture; width(c) gives each glyph's width.</summary>
	public static FontDef Font(string chars, string extra, int dim, int height, int space, Func<char, int> width)
	{
		FontDef font = new FontDef { m_dim = dim, m_glyphHeight = height, m_space = space, m_chars = chars, m_extra = extra };
		int x = 0, y = 0;
		foreach (char c in chars + extra)
		{
			// A glyph that would cross the right edge starts a new row: with dim 256 and widths of
			// 100, glyphs land at x 0 and 100, and the third moves to x 0, y = height.
			if (x + width(c) > dim) { x = 0; y += height; }
			font.m_rects.Add(new[] { x, y, width(c), height });
			x += width(c);
		}
		return font;
	}

	public void Write(string dataPath, string gfxPath)
	{
		MemoryStream data = new MemoryStream();
		m_d = new BinaryWriter(data);
		m_g = new MemoryStream();
		m_stored = new Dictionary<Img, (int, int)>();
		WriteData();
		// Flushing before ToArray ensures nothing still buffered in the BinaryWriter is left out
		// of the data file.
		m_d.Flush();
		File.WriteAllBytes(dataPath, data.ToArray());
		File.WriteAllBytes(gfxPath, m_g.ToArray());
	}

	/// <summary>
	/// BinaryWriter writes the int as four little-endian bytes.
	/// </summary>
	private void I(int v) { m_d.Write(v); }
	/// <summary>
	/// Only the low byte is kept, so values above 255 wrap, e.g. 300 is written as 44.
	/// </summary>
	private void Y(int v) { m_d.Write((byte)v); }
	private void B(bool v) { m_d.Write((byte)(v ? 1 : 0)); }
	/// <summary>
	/// The length prefix counts UTF-8 bytes, not characters: "é" writes 2 and then two bytes; null
	/// is written as the empty string.
	/// </summary>
	private void S(string s) { byte[] b = Encoding.UTF8.GetBytes(s ?? ""); I(b.Length); m_d.Write(b); }
	/// <summary>
	/// One string per language; a short array repeats its last text, e.g. with three languages
	/// T("a", "b") writes a, b, b. With no languages nothing is written.
	/// </summary>
	private void Term(string[] t) { for (int i = 0; i < m_languages.Count; i++) S(t == null || t.Length == 0 ? "" : t[Math.Min(i, t.Length - 1)]); }
	/// <summary>
	/// Writes a presence flag, then the first three bytes, so a non-null color needs at least
	/// three.
	/// </summary>
	private void Color(byte[] c) { B(c != null); if (c != null) m_d.Write(c, 0, 3); }
	/// <summary>
	/// A null list writes count 0; each code and argument count is a single byte.
	/// </summary>
	private void Actions(Act[] list) { I(list == null ? 0 : list.Length); foreach (Act a in list ?? new Act[0]) { Y(a.m_code); Y(a.m_args.Length); foreach (string s in a.m_args) S(s); } }
	private void Events(List<Ev> list) { I(list.Count); foreach (Ev e in list) { Y(e.m_type); S(e.m_p1); S(e.m_p2); Actions(e.m_actions); } }

	private (int offset, int size) Store(Img img)
	{
		if (!m_stored.TryGetValue(img, out (int, int) at))
		{
			byte[] png = Png(img.m_width, img.m_height, false);
			at = ((int)m_g.Length, png.Length);
			m_g.Write(png);
			m_stored.Add(img, at);
		}
		return at;
	}

	/// <summary>
	/// A null image writes only a false flag.
	/// </summary>
	private void Sprite(Img img)
	{
		B(img != null);
		if (img == null) return;
		(int offset, int size) = Store(img);
		I(offset); I(size);
		foreach (int v in img.m_rect) I(v);
	}

	private void SceneSprite(Back back)
	{
		B(back != null);
		if (back == null) return;
		// The part count is a single byte.
		I(back.m_width); I(back.m_height); Y(back.m_parts.Count);
		foreach (Img part in back.m_parts) Sprite(part);
	}

	private void Font(FontDef f)
	{
		(int offset, int size) = Store(new Img { m_width = f.m_dim, m_height = f.m_dim });
		// The second int is always 0 here; glyph height and spacing are single bytes.
		I(offset); I(0); I(size); I(f.m_dim); Y(f.m_glyphHeight); Y(f.m_space); I(f.m_rects.Count); S(f.m_chars);
		// Extra characters go out as a count and one int per character code, unlike m_chars, which
		// is a UTF-8 string; each rect is then four ints.
		I(f.m_extra.Length);
		foreach (char c in f.m_extra) I(c);
		foreach (int[] r in f.m_rects) foreach (int v in r) I(v);
	}

	private void WriteData()
	{
		I(m_version); S("AGE"); S(m_title); B(m_url); I(m_renderMode); B(m_key0to4); B(m_gameOverEnabled);
		// A null m_highResVersion writes major 0 and no minor or patch bytes; otherwise major is
		// an int and minor and patch are bytes.
		I(m_highResVersion == null ? 0 : m_highResVersion[0]);
		if (m_highResVersion != null) { Y(m_highResVersion[1]); Y(m_highResVersion[2]); }
		B(m_dpiAware); B(m_qualityAll);
		// Four flag-and-int pairs; only the second carries m_agk and m_agkRam, and the rest are
		// false and 0.
		for (int i = 0; i < 4; i++) { B(i == 1 && m_agk); I(i == 1 ? m_agkRam : 0); }
		S(m_defaultLanguage); B(m_autoLanguage); Y(m_languages.Count);
		foreach ((string name, int alphabet) in m_languages) { S(name); Y(alphabet); }
		foreach (string[] t in m_localization) Term(t);
		// Per language, every menu entry's text for that language is written (its last text if the
		// entry is shorter), then an empty string ends that language's list; each entry needs at
		// least one text, or the index goes negative.
		for (int l = 0; l < m_languages.Count; l++)
		{
			foreach (string[] t in m_menu) S(t[Math.Min(l, t.Length - 1)]);
			S("");
		}
		I(m_width); I(m_height); Y(m_ratioMode);
		// Both fonts are required, since Font dereferences its argument.
		Font(m_fontLatin); Font(m_fontCyrillic);
		// All six slots are written in order; each is null or holds at least three bytes.
		foreach (byte[] c in m_colors) Color(c);
		B(m_shuffleChoices); B(m_useShaderColor); B(m_forceFrameRateSync); S(m_versionScenario); B(m_autoNewgame); B(m_rectInventoryLeft); B(m_costumeEnabled);
		B(m_dialogEnabled); B(m_dialogEndEnabled); B(m_dialogBackSkip); B(m_dialogBackEnabled); B(m_pauseEnabled);
		Y(m_newgames.Count);
		foreach (NewGame n in m_newgames)
		{
			I(n.m_progress); Sprite(n.m_background); Sprite(n.m_illustration);
			I(n.m_save == null ? 0 : n.m_save.Length);
			if (n.m_save != null) m_d.Write(n.m_save);
		}
		B(false); S("");
		I(m_boxes.Count);
		foreach (int id in m_boxes) I(id);

		// Counts per type come first in this fixed order, then the elements in m_elements order,
		// each led by its uid; the empty string after the loop ends the list.
		foreach (Type type in new[] { typeof(SceneDef), typeof(ObjDef), typeof(DialogDef), typeof(CinematicDef), typeof(PlayerDef), typeof(EffectDef) })
			I(m_elements.FindAll(e => e.GetType() == type).Count);
		foreach (Element e in m_elements)
		{
			S(e.m_uid);
			switch (e)
			{
				case SceneDef s: WriteScene(s); break;
				case ObjDef o: WriteObj(o); break;
				// The lock phrase count is a byte; null show or close actions write zero counts.
				case DialogDef d: I(d.m_lines.Count); d.m_lines.ForEach(WriteLine); Y(d.m_lockPhrases.Length); foreach (int p in d.m_lockPhrases) I(p); Actions(d.m_onShow); Actions(d.m_onClose); break;
				case CinematicDef c: WriteCinematic(c); break;
				case PlayerDef p: B(p.m_scroll); B(p.m_smooth); B(p.m_useUnder); Sprite(p.m_icon); Events(p.m_events); break;
				case EffectDef x: Y(x.m_shader); S(x.m_filter); I(x.m_value); break;
			}
		}
		S("");

		// The CJK fonts form a list ended by an empty language name.
		foreach ((string language, FontDef font) in m_fontsCjk) { S(language); Font(font); }
		S("");
		for (int i = 0; i < 2; i++) { Sprite(m_gameOvers[i]); Y(m_gameOverTimes[i]); }
		// Eighteen UI sprites in this fixed order; unset ones write only a false flag.
		foreach (Img img in new[] { m_goBack, m_close, m_closeHover, m_verbs, m_verbsXs, m_verbsXM, m_verbsOff, m_inventory, m_inventoryLeft, m_inventorySeparator,
			m_inventoryRight, m_leftOn, m_leftOff, m_rightOn, m_rightOff, m_quit, m_quitHover, m_dialogOptions })
			Sprite(img);
		Y(m_imperium ? 1 : 0);
		I(m_sounds.Count);
		// The volume is a single byte.
		foreach (SoundDef s in m_sounds) { S(s.m_name); B(s.m_loop); Y(s.m_volume); I(s.m_ms); }
	}

	private void WriteScene(SceneDef s)
	{
		// The grid size uses integer division by 16, e.g. 640 x 360 gives 40 and 22.
		B(s.m_save); S(s.m_postFx); I(s.m_width); I(s.m_height); I(s.m_width / 16); I(s.m_height / 16);
		SceneSprite(s.m_back); S(s.m_backFx);
		// Six layers, the two far ones and then the four masks; a null layer writes no image,
		// visible true, an empty effect and speed 100.
		foreach (Layer l in s.m_far.Concat(s.m_masks))
		{
			SceneSprite(l?.m_image); B(l == null || l.m_visible); S(l?.m_fx); I(l == null ? 100 : l.m_speed);
		}
		S(s.m_music);
		I(s.m_objects.Count);
		foreach (Place p in s.m_objects)
		{
			S(p.m_obj); I(p.m_index); I(p.m_x); I(p.m_y); I(p.m_size); I(p.m_range); I(p.m_anim); B(p.m_cg); B(p.m_blend); B(p.m_collider);
			B(p.m_spots != null);
			foreach (List<Spot> path in p.m_spots ?? new List<Spot>[0])
			{
				// Each direction writes its spot count; a null direction writes 0 and no spots.
				I(path == null ? 0 : path.Count);
				foreach (Spot o in path ?? new List<Spot>()) { S(o.m_uid); I(o.m_x16K); I(o.m_y16K); I(o.m_orientation); I(o.m_ms); }
			}
			B(p.m_sheets != null);
			foreach (List<Cell> sheet in p.m_sheets ?? new List<Cell>[0])
			{
				// A null sheet writes only its count of 0; otherwise the count is followed by the
				// number of takable cells and then every cell.
				I(sheet == null ? 0 : sheet.Count);
				if (sheet == null) continue;
				I(sheet.FindAll(c => c.m_takable).Count);
				foreach (Cell c in sheet)
				{
					S(c.m_uid); I(c.m_x); I(c.m_y); B(c.m_takable); B(c.m_pathable); S(c.m_color); I(c.m_opacity); I(c.m_blur);
					Y(c.m_bridges.Length);
					// Each bridge index is paired with the cell's single default flag.
					foreach (int b in c.m_bridges) { I(b); B(c.m_bridgeDefault); }
					S(c.m_enter); S(c.m_locks);
					for (int i = 0; i < 3; i++) { S(""); I(0); S(""); Y(0); } // common, north, west path locks: unset
					for (int i = 0; i < 2; i++) { S(""); S(""); I(0); S(""); Y(0); } // common, north orientation locks: unset
				}
			}
			// Pairs are counted as length / 2 in a byte, and then every int is written, so both
			// arrays need an even length.
			Y(p.m_attractors.Length / 2);
			foreach (int v in p.m_attractors) I(v);
			Y(p.m_groups.Length / 2);
			foreach (int v in p.m_groups) I(v);
		}
		// Labels and doors share one format except for the two jump flags; coordinates are scaled
		// by 1000, e.g. an x of 12 is written as 12000.
		foreach (List<Zone> zones in new[] { s.m_labels, s.m_doors })
		{
			I(zones.Count);
			foreach (Zone z in zones)
			{
				S(z.m_uid); I(z.m_key); I(z.m_x * 1000); I(z.m_y * 1000); I(z.m_rX); I(z.m_rY); Term(z.m_word);
				if (zones == s.m_labels) { B(z.m_jumpSearch); B(z.m_jumpAllowed); }
			}
		}
		Events(s.m_events);
		I(s.m_goals.Count);
		foreach (GoalDef g in s.m_goals)
		{
			S(g.m_uid); I(g.m_states.Count);
			foreach ((string uid, Act[] condition, Act[] action) in g.m_states) { S(uid); Actions(condition); Actions(action); }
		}
	}

	private void WriteObj(ObjDef o)
	{
		S(o.m_base); I(o.m_orientation); I(o.m_defaultAnim); I(o.m_iconAnim); I(o.m_iconTiming); Color(o.m_color); Term(o.m_word);
		B(o.m_esync); B(o.m_background); I(o.m_size); I(o.m_range);
		B(o.m_delayMinMs >= 0);
		if (o.m_delayMinMs >= 0) { I(o.m_delayMinMs); Y(o.m_delayMax); }
		B(o.m_fxRate >= 0);
		if (o.m_fxRate >= 0) Y(o.m_fxRate);
		Sprite(o.m_icon); Sprite(o.m_iconFx);
		// The sub count is a byte, and it also sets how many emitter ints every frame gets below.
		Y(o.m_subs.Count);
		foreach ((string uid, string[] word) in o.m_subs) { S(uid); Term(word); }
		// Frames are gathered in write order across all animations and directions; a frame's
		// position in this list is the index the frame table writes.
		List<FrameDef> frames = new List<FrameDef>();
		I(o.m_anims.Count);
		foreach (AnimDef a in o.m_anims)
		{
			S(a.m_uid); Y(a.m_orientations); I(a.m_bornX); I(a.m_bornY); I(a.m_width); I(a.m_height); I(a.m_depth); Y(a.m_profile);
			foreach (FrameDef[] dir in a.m_dirs) // data order: entries 0 and 1 land in slots 1 and 0
			{
				I(dir == null ? 0 : dir.Length);
				foreach (FrameDef f in dir ?? new FrameDef[0])
				{
					foreach (int v in f.m_aabb) I(v);
					// A linked frame writes anim and slot as bytes, the frame as an int, then a 0;
					// any other frame writes a 255 byte and its hit mask, solid when m_hit is
					// null.
					if (f.m_linkedHit != null) { Y(f.m_linkedHit[0]); Y(f.m_linkedHit[1]); I(f.m_linkedHit[2]); I(0); }
					else
					{
						Y(255);
						byte[] hit = f.m_hit ?? Solid(f.m_aabb[2], f.m_aabb[3]);
						I(hit.Length); m_d.Write(hit);
					}
					// Four ints per sub; a non-null m_emitters needs at least subs x 4 entries,
					// and a null one writes zeros.
					for (int i = 0; i < o.m_subs.Count * 4; i++) I(f.m_emitters == null ? 0 : f.m_emitters[i]);
					frames.Add(f);
				}
			}
			Y(a.m_front);
		}
		Y(o.m_sheets.Count);
		foreach (Img sheet in o.m_sheets)
		{
			// The pack name follows only for a non-zero pack.
			Sprite(sheet); Y(sheet.m_pack);
			if (sheet.m_pack != 0) S(sheet.m_packName);
		}
		for (int i = 0; i < frames.Count; i++)
		{
			FrameDef f = frames[i];
			// Each frame's sheet is a byte, followed by its running index i from the gathering
			// above.
			Y(f.m_sheet); I(i); I(f.m_link); B(f.m_reversed);
			if (f.m_link == -1) { foreach (int v in f.m_src) I(v); B(f.m_inverted); }
		}
		Events(o.m_events);
	}

	private void WriteLine(Line l)
	{
		I(l.m_index); B(l.m_choice); B(l.m_reactivate); I(l.m_jump);
		Y(l.m_endKeys.Length);
		foreach (int k in l.m_endKeys) I(k);
		B(l.m_triggered); I(l.m_onShow); I(l.m_onSuccess); B(l.m_autoChoose); S(l.m_verb); B(l.m_doNotSay); B(l.m_neverHide); B(l.m_timer); Y(l.m_timerFactor);
		S(l.m_phrase); B(l.m_final); S(l.m_character); B(l.m_noSubPlayer); S(l.m_anim); B(l.m_noSubDialog); B(l.m_cinematicFiles);
		Term(l.m_text); Actions(l.m_onNext);
		// Voices are written per language; m_voices is null or has an entry for every language,
		// and a null entry writes zero voices.
		for (int i = 0; i < m_languages.Count; i++)
		{
			string[] voices = l.m_voices?[i] ?? new string[0];
			Y(voices.Length);
			foreach (string v in voices) S(v);
		}
		I(l.m_children.Count);
		// Children follow the parent's own fields depth first, each in this same format.
		l.m_children.ForEach(WriteLine);
	}

	private void WriteCinematic(CinematicDef c)
	{
		I(c.m_ms);
		Term(c.m_texts); Term(c.m_audio);
		for (int i = 0; i < m_languages.Count; i++)
		{
			// Each start is written plus one, so a start of 0 goes out as 1, and a zero int after
			// the triples closes each language's list.
			foreach ((int start, int end, string text) in c.m_narration?[i] ?? new (int, int, string)[0]) { I(start + 1); I(end); S(text); }
			I(0);
		}
		B(c.m_skipComplete);
	}

	public static byte[] Solid(int width, int height)
	{
		// One bit per pixel, rounded up to whole bytes: 10 x 3 gives 30 bits, so 4 bytes of 0xFF.
		byte[] mask = new byte[(width * height + 7) / 8];
		Array.Fill(mask, (byte)0xFF);
		return mask;
	}

	/// <summary>
	/// A PNG of the given size: signature, IHDR, then (with pixels) one IDAT of blank 8-bit grey
	/// rows in stored deflate blocks, and IEND; without pixels only the header the stand-in reads.
	/// </summary>
	public static byte[] Png(int width, int height, bool pixels)
	{
		MemoryStream png = new MemoryStream();
		png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
		// IHDR holds width and height big-endian, then bit depth 8, colour type 0 (greyscale) and
		// zero compression, filter and interlace methods.
		Chunk(png, "IHDR", Be(width).Concat(Be(height)).Concat(new byte[] { 8, 0, 0, 0, 0 }).ToArray());
		if (pixels)
		{
			// Each row is one filter byte plus one byte per pixel, all zero: 4 x 2 gives 10 bytes.
			byte[] raw = new byte[(width + 1) * height];
			MemoryStream z = new MemoryStream();
			// A zlib stream header for deflate data.
			z.Write(new byte[] { 0x78, 0x01 });
			// Stored blocks hold at most 65535 bytes, so 70000 bytes become blocks of 65535 and
			// 4465; the at == 0 test still writes one empty block when raw is empty.
			for (int at = 0; at == 0 || at < raw.Length; at += 65535)
			{
				int n = Math.Min(65535, raw.Length - at);
				// Only the last block sets the final bit; the block type bits stay 0, which means
				// stored.
				z.WriteByte((byte)(at + n >= raw.Length ? 1 : 0));
				// LEN little-endian, then NLEN, its ones' complement.
				z.Write(new byte[] { (byte)n, (byte)(n >> 8), (byte)~n, (byte)(~n >> 8) });
				z.Write(raw, at, n);
			}
			// Adler-32 of the uncompressed rows, appended big-endian as zlib requires.
			uint a = 1, b = 0;
			foreach (byte v in raw) { a = (a + v) % 65521; b = (b + a) % 65521; }
			z.Write(Be((int)(b << 16 | a)));
			Chunk(png, "IDAT", z.ToArray());
		}
		Chunk(png, "IEND", new byte[0]);
		return png.ToArray();
	}

	/// <summary>
	/// Most significant byte first.
	/// </summary>
	private static byte[] Be(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

	private static void Chunk(Stream png, string type, byte[] data)
	{
		byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
		uint crc = 0xFFFFFFFF;
		foreach (byte v in body)
		{
			crc ^= v;
			// CRC-32 over type and data with the reflected polynomial, starting from all ones; the
			// mask is all ones only when the low bit is 1, which selects the xor.
			for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
		}
		// The length counts only the data, not the four type bytes; the CRC is stored inverted.
		png.Write(Be(data.Length));
		png.Write(body);
		png.Write(Be((int)~crc));
	}
}
