/*
 * Starts the written sample and checks what was loaded: counts, the font, the sound map and the
 * opening menu. It also checks the menu's first render and how the Latin font measures and wraps
 * text.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void Start_LoadsTheDataAndOpensTheMenu()
	{
		Game game = TestGame.Start();
		Assert.Equal("Sample", game.m_title);
		Assert.Equal(new[] { "english", "french" }, game.m_languageNames);
		Assert.Equal(0, game.m_textLanguage);
		Assert.Equal(2, game.m_scenes.Length);
		Assert.Equal(5, game.m_objs.Length);
		Assert.Single(game.m_dialogs);
		Assert.Equal(3, game.m_players.Length); // slot 0 is the placeholder
		Assert.Equal("player2", game.m_players[2].m_uid);
		Assert.Equal(96, game.m_buttonQuit.m_width);
		Assert.Equal(32, game.m_buttonQuit.m_height);
		FontType font = game.m_fontLatin;
		// The expected glyph rect comes from a fresh SampleGame.Build, at 8x16.
		int[] a = SampleGame.Build().m_fontLatin.m_rects[SampleGame.LATIN.IndexOf('A')];
		Assert.Equal(new Rectangle(a[0], a[1], 8, 16), font.m_rects[font.m_charIndex['A']]);
		Assert.Equal(SampleGame.LATIN.Length, font.m_charIndex['é']); // first extra character
		// Sounds in the map are looked up by the upper-case key.
		Assert.Equal("song1", game.m_mapSounds["SONG1"].m_name);
		Assert.Equal(1, game.m_csMenuGame.m_index);
		// Each term holds one item per language; item 1 is French.
		Assert.Equal("Nouvelle partie", game.m_csMenuGame.m_terms[0].m_items[1]);

		Graphics.ClearLog();
		game.Render();
		// The quit button is centred: (640-96)/2 = 272.
		Assert.Contains(Graphics.log, line => line.StartsWith("texture shader=AGE/AlphaPre tex=gfx") && line.EndsWith("rect=272,300,96,32"));
		// "New game" has 8 characters, and without the space that makes 7 quads.
		Assert.Contains(Graphics.log, line => line.StartsWith("mesh shader=AGE/Text") && line.EndsWith("quads=7")); // "New game"
	}

	[Fact]
	public void LatinFont_MeasuresAndWrapsText()
	{
		FontType font = TestGame.Start().m_fontLatin;
		Assert.Equal(new Point(0, 0), font.GetTextSize(""));
		int width = 0;
		foreach (char c in "Milk")
		{
			width += SampleGame.GlyphWidth(c);
		}
		// The expected size is the sum of the glyph widths, and the 16-pixel height, each times
		// the font scale.
		Assert.Equal(new Point((int)(width * font.GetScale()), (int)(16 * font.GetScale())), font.GetTextSize("Milk"));

		string text = "The old door of the house was locked, and the key was lost long ago.";
		List<string> rows = new List<string>();
		List<int> starts = new List<int>();
		G.WrapText(rows, starts, new List<Rectangle>(), new List<Point>(), text, font, 160);
		Assert.True(rows.Count > 2);
		// Joining the rows with single spaces gives back the text exactly, so wrapping drops only
		// the spaces at breaks.
		Assert.Equal(text, string.Join(" ", rows));
		for (int i = 0; i < rows.Count; i++)
		{
			Assert.True(font.GetTextSize(rows[i]).x <= 160, rows[i]);
			// Each start is that row's character offset into the text.
			Assert.StartsWith(rows[i], text.Substring(starts[i]));
		}
	}
}
