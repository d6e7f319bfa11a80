/*
 * Holds one bitmap font: an atlas texture plus a pixel rectangle per character, found through
 * m_charIndex. LoadFromResources fills everything, texture included, from bundled resources. Read
 * takes metrics from an Asset stream but only records where the image lies, so Load must follow to
 * attach it, and Unload can drop it again. GetTextSize measures with the same advances DrawText
 * uses to place quads, and DrawCentered positions wrapped rows before drawing each. Release tears
 * it all down so the object can be filled again.
 */
using System.Collections.Generic;
using UnityEngine;

public class FontType
{

	public Localization.ALPHABET m_alphabet;

	public Shader m_shader;

	public Texture2D m_texture;

	public Material m_textMaterial;

	/// <summary>
	/// Byte position and length of the encoded atlas image inside the graphics asset; set only by
	/// Read and consumed by Load.
	/// </summary>
	public int m_textureOffset;

	public int m_textureSize;

	/// <summary>
	/// Side length of the atlas in pixels; UVs divide both rectangle x and y by it, so the atlas is
	/// treated as square.
	/// </summary>
	public int m_textureDim;

	public int m_glyphHeight;

	public int m_spaceWidth;

	/// <summary>
	/// Extra advance after every drawn glyph, in unscaled pixels; nonzero only for CJK fonts set up
	/// by Read.
	/// </summary>
	public int m_glyphSpacing;

	public int m_rectCount;

	public string m_chars;

	public Rectangle[] m_rects;

	/// <summary>
	/// Maps a character to its index in m_rects; characters absent from it advance like a space
	/// when measuring and drawing.
	/// </summary>
	public Dictionary<char, int> m_charIndex = new Dictionary<char, int>();

	public float m_scale = 1f;

	/// <summary>
	/// Chooses which of the two meshes the next DrawText fills; toggles between 0 and 1.
	/// </summary>
	public int m_meshIndex;

	public Mesh[] m_meshes = new Mesh[2];

	/// <summary>
	/// Geometry buffers, reallocated on every draw that has glyphs: four vertices and UVs and six
	/// triangle indices per counted glyph.
	/// </summary>
	public Vector3[] m_vertices;

	public Vector2[] m_uvs;

	public int[] m_triangles;

	/// <summary>
	/// Here the atlas texture is loaded directly, so Load is not needed afterwards, and glyph
	/// spacing is always zero.
	/// </summary>
	public void LoadFromResources(float scale)
	{
		m_texture = (Texture2D)Resources.Load("Textures/font", typeof(Texture2D));
		m_shader = Shader.Find("AGE/Text");
		m_textMaterial = new Material(m_shader);
		m_textMaterial.mainTexture = m_texture;
		int offset = 0;
		TextAsset data = (TextAsset)Resources.Load("Texts/font", typeof(TextAsset));
		m_textureDim = G.ReadInt(data.bytes, ref offset);
		m_glyphHeight = G.ReadByte(data.bytes, ref offset);
		m_spaceWidth = G.ReadByte(data.bytes, ref offset);
		m_glyphSpacing = 0;
		m_rectCount = G.ReadByte(data.bytes, ref offset);
		m_chars = G.ReadString(data.bytes, ref offset);
		offset += 2;
		for (int i = 0; i < m_chars.Length; i++) {
			// Add throws on a repeated character, and m_charIndex is never cleared here, so loading
			// twice without Release in between fails.
			m_charIndex.Add(m_chars[i], i);
		}
		m_rects = new Rectangle[m_rectCount];
		// Each rectangle takes four consecutive reads in x, y, width, height order, and rectangle
		// i is the glyph for m_chars[i].
		for (int i = 0; i < m_rectCount; i++) {
			m_rects[i] = default (Rectangle);
			m_rects[i].x = G.ReadInt(data.bytes, ref offset);
			m_rects[i].y = G.ReadInt(data.bytes, ref offset);
			m_rects[i].width = G.ReadInt(data.bytes, ref offset);
			m_rects[i].height = G.ReadInt(data.bytes, ref offset);
		}
		// Both meshes are created up front and marked dynamic because DrawText rewrites one of
		// them on every call that has glyphs.
		for (int i = 0; i < 2; i++) {
			m_meshes[i] = new Mesh();
			m_meshes[i].MarkDynamic();
		}
		m_scale = scale;
	}

	public void Read(Asset asset, float scale, Localization.ALPHABET alphabet)
	{
		m_alphabet = alphabet;
		m_textureOffset = asset.ReadUInt();
		// The value between the texture offset and size is read only to advance the stream.
		asset.ReadInt();
		m_textureSize = asset.ReadUInt();
		m_texture = null;
		m_shader = Shader.Find("AGE/Text");
		m_textMaterial = new Material(m_shader);
		m_textureDim = asset.ReadInt();
		m_glyphHeight = asset.ReadByte();
		m_spaceWidth = asset.ReadByte();
		// CJK glyphs get half a space of extra advance: with m_spaceWidth 8 each glyph is followed
		// by 4 unscaled pixels, and integer division turns 7 into 3.
		m_glyphSpacing = (m_alphabet == Localization.ALPHABET.CJK) ? m_spaceWidth / 2 : 0;
		m_rectCount = asset.ReadInt();
		m_chars = asset.ReadString();
		for (int i = 0; i < m_chars.Length; i++) {
			m_charIndex.Add(m_chars[i], i);
		}
		// Extra characters listed after the glyph string are mapped to indices following it, so
		// m_rectCount must count those rectangles too. A duplicate character makes Add throw.
		for (int count = asset.ReadInt(), i = 0; i < count; i++) {
			m_charIndex.Add((char)asset.ReadInt(), m_chars.Length + i);
		}
		m_rects = new Rectangle[m_rectCount];
		for (int i = 0; i < m_rectCount; i++) {
			m_rects[i] = default (Rectangle);
			m_rects[i].x = asset.ReadInt();
			m_rects[i].y = asset.ReadInt();
			m_rects[i].width = asset.ReadInt();
			m_rects[i].height = asset.ReadInt();
		}
		for (int i = 0; i < 2; i++) {
			m_meshes[i] = new Mesh();
			m_meshes[i].MarkDynamic();
		}
		m_scale = scale;
	}

	/// <summary>
	/// Only the glyph table and size fields are reset; m_scale, m_alphabet and m_meshIndex keep
	/// their values.
	/// </summary>
	public void Release()
	{
		for (int i = 0; i < 2; i++) {
			G.Destroy(m_meshes[i]);
			m_meshes[i] = null;
		}
		m_vertices = null;
		m_uvs = null;
		m_triangles = null;
		G.Destroy(m_textMaterial);
		m_textMaterial = null;
		G.Destroy(m_texture);
		m_texture = null;
		m_shader = null;
		m_rects = null;
		m_chars = string.Empty;
		m_charIndex.Clear();
		m_rectCount = 0;
		m_spaceWidth = 0;
		m_glyphSpacing = 0;
		m_glyphHeight = 0;
		m_textureDim = 0;
		m_textureOffset = 0;
		m_textureSize = 0;
	}

	public void Load(Asset assetGraphics)
	{
		// Needs the offset and size read by Read first.
		assetGraphics.Seek(m_textureOffset);
		byte[] data = assetGraphics.ReadBytes(m_textureSize);
		// The 4x4 size is a placeholder, since LoadImage resizes the texture to the decoded image.
		m_texture = new Texture2D(4, 4, TextureFormat.RGB24, false);
		m_texture.LoadImage(data);
		m_texture.filterMode = FilterMode.Bilinear;
		// Clamping keeps glyphs lying on the atlas edge from sampling pixels from the opposite
		// edge under bilinear filtering.
		m_texture.wrapMode = TextureWrapMode.Clamp;
		m_textMaterial.mainTexture = m_texture;
	}

	/// <summary>
	/// Drops only the texture, keeping metrics and material so Load can restore it; with no texture
	/// loaded it does nothing.
	/// </summary>
	public void Unload()
	{
		if (m_texture == null) {
			return;
		}
		m_textMaterial.mainTexture = null;
		G.Destroy(m_texture);
		m_texture = null;
	}

	public float GetScale()
	{
		return m_scale;
	}

	public Point GetTextSize(string text)
	{
		if (text.Length == 0) {
			return new Point(0, 0);
		}
		int width = 0;
		int height = 0;
		for (int i = 0; i < text.Length; i++) {
			if (text[i] == ' ' || text[i] == '\u0001') {
				width += m_spaceWidth;
			} else {
				char ch = text[i];
				int index = -1;
				if (!m_charIndex.TryGetValue(ch, out index)) {
					width += m_spaceWidth;
				} else {
					width += m_rects[index].width;
					width += m_glyphSpacing;
					if (m_rects[index].height > height) {
						height = m_rects[index].height;
					}
				}
			}
		}
		return new Point((int)(width * GetScale()), (int)(height * GetScale()));
	}

	public void DrawText(string text, int x, int y, Color color, bool drawBack = false)
	{
		// The single line goes into one-element arrays so the multi-line overload does the work.
		string[] lines = new string[] {text};
		Point[] positions = new Point[] {new Point(x, y)};
		DrawText(color, ref lines, ref positions, drawBack);
	}

	/// <summary>
	/// positions[k] is the top-left pixel of lines[k], so positions needs at least as many entries
	/// as lines; all lines end up in one mesh.
	/// </summary>
	public void DrawText(Color color, ref string[] lines, ref Point[] positions, bool drawBack = false)
	{
		float aspect = G.m_ratioViewport;
		float screenWidth = G.instance.m_rectCamera.width;
		float screenHeight = G.instance.m_rectCamera.height;
		// Pixel sizes become device units: 16 pixels at scale 1 on a 480-high screen span 16 / 480
		// * 2 = 0.067; horizontal sizes also take the viewport ratio, matching the x mapping
		// below.
		float glyphHeight = m_glyphHeight * GetScale() / screenHeight * 2f;
		float spaceWidth = m_spaceWidth * GetScale() / screenWidth * 2f * aspect;
		float glyphSpacing = m_glyphSpacing * GetScale() / screenWidth * 2f * aspect;
		float spacePixels = m_spaceWidth * GetScale();
		// The count includes characters missing from m_charIndex, which get no quad; their slots
		// at the end of the arrays stay zero, so those triangles all index vertex 0 and cover no
		// area.
		int glyphCount = 0;
		for (int i = 0; i < lines.Length; i++) {
			for (int j = 0; j < lines[i].Length; j++) {
				if (lines[i][j] != ' ' && lines[i][j] != '\u0001') {
					glyphCount++;
				}
			}
		}
		// With nothing visible to draw, no mesh is touched, no backing box is drawn and
		// m_meshIndex does not flip.
		if (glyphCount == 0) {
			return;
		}
		// The two meshes alternate: each call fills m_meshes[m_meshIndex] and then flips
		// m_meshIndex, so the mesh handed to the renderer on the previous call is not cleared and
		// rewritten while it may still be in use.
		m_meshes[m_meshIndex].Clear(false);
		m_vertices = new Vector3[glyphCount * 4];
		m_uvs = new Vector2[glyphCount * 4];
		m_triangles = new int[glyphCount * 6];
		float maxWidth = 0f;
		int line = 0;
		int glyph = 0;
		for (; line < lines.Length; line++) {
			float pixelX = positions[line].x;
			// Pixel x maps to -1..1 before the aspect factor and pixel y to -1..1, and y is
			// negated on each vertex so the screen top is positive. Example: x = 160 on a 640-wide
			// screen gives 160 / 640 * 2 - 1 = -0.5.
			float x = (positions[line].x / screenWidth * 2f - 1f) * aspect;
			float y = positions[line].y / screenHeight * 2f - 1f;
			for (int i = 0; i < lines[line].Length; i++) {
				if (lines[line][i] == ' ' || lines[line][i] == '\u0001') {
					pixelX += spacePixels;
					x += spaceWidth;
				} else {
					int vertex = glyph * 4;
					int triangle = glyph * 6;
					char ch = lines[line][i];
					int index = -1;
					if (!m_charIndex.TryGetValue(ch, out index)) {
						pixelX += spacePixels;
						x += spaceWidth;
					} else {
						float glyphWidth = m_rects[index].width * GetScale() / screenWidth * 2f;
						glyphWidth *= aspect;
						m_vertices[vertex].z = 0f;
						m_vertices[vertex + 1].z = 0f;
						m_vertices[vertex + 2].z = 0f;
						m_vertices[vertex + 3].z = 0f;
						// Vertices run top-left, top-right, bottom-right, bottom-left; the UV v of
						// each is 1 - y / dim, so rectangle y counted from the atlas top maps to
						// texture coordinates counted from the bottom.
						m_vertices[vertex].x = x;
						m_vertices[vertex].y = -y;
						m_vertices[vertex + 1].x = x + glyphWidth;
						m_vertices[vertex + 1].y = -y;
						m_vertices[vertex + 2].x = x + glyphWidth;
						m_vertices[vertex + 2].y = -(y + glyphHeight);
						m_vertices[vertex + 3].x = x;
						m_vertices[vertex + 3].y = -(y + glyphHeight);
						m_uvs[vertex].x = m_rects[index].x / (float)m_textureDim;
						m_uvs[vertex].y = 1f - m_rects[index].y / (float)m_textureDim;
						m_uvs[vertex + 1].x = m_rects[index].Right() / (float)m_textureDim;
						m_uvs[vertex + 1].y = 1f - m_rects[index].y / (float)m_textureDim;
						m_uvs[vertex + 2].x = m_rects[index].Right() / (float)m_textureDim;
						m_uvs[vertex + 2].y = 1f - m_rects[index].Bottom() / (float)m_textureDim;
						m_uvs[vertex + 3].x = m_rects[index].x / (float)m_textureDim;
						m_uvs[vertex + 3].y = 1f - m_rects[index].Bottom() / (float)m_textureDim;
						// Triangles (0,1,2) and (2,3,0) of the quad cover it.
						m_triangles[triangle] = vertex;
						m_triangles[triangle + 1] = vertex + 1;
						m_triangles[triangle + 2] = vertex + 2;
						m_triangles[triangle + 3] = vertex + 2;
						m_triangles[triangle + 4] = vertex + 3;
						m_triangles[triangle + 5] = vertex;
						// pixelX tracks the line end in screen pixels for the backing box; unlike
						// x, it leaves out the extra m_glyphSpacing.
						pixelX += m_rects[index].width * GetScale();
						x += glyphWidth;
						x += glyphSpacing;
						glyph++;
					}
				}
			}
			// maxWidth holds the largest line-end pixel x, an absolute position, which is why the
			// backing box subtracts left from it.
			if (pixelX > maxWidth) {
				maxWidth = pixelX;
			}
		}
		m_meshes[m_meshIndex].vertices = m_vertices;
		m_meshes[m_meshIndex].uv = m_uvs;
		m_meshes[m_meshIndex].triangles = m_triangles;
		// The box spans from 4 pixels left of and 2 above the first line's position to 4 pixels
		// past the widest line end, and to 2 pixels below one glyph height under the last line's
		// top.
		if (drawBack) {
			int left = positions[0].x - 4;
			int top = positions[0].y - 2;
			int bottom = positions[positions.Length - 1].y + (int)(m_glyphHeight * GetScale());
			Rectangle back = new Rectangle(left, top, (int)maxWidth - left + 4, bottom - top + 2);
			G.m_textBack.color = new Color(0f, 0f, 0f, 0.5f);
			G.m_graphicsDevice.Draw(G.m_textBack, back, 1f);
		}
		// Only the RGB of color is used; alpha is forced to 1.
		m_textMaterial.color = new Color(color.r, color.g, color.b, 1f);
		if (m_meshes[m_meshIndex] != null) {
			G.m_graphicsDevice.DrawMesh(m_meshes[m_meshIndex], m_textMaterial);
		}
		m_meshIndex = 1 - m_meshIndex;
	}

	/// <summary>
	/// Rows and their rectangles come from G.WrapText with maxRowWidth. With isBottom the block's
	/// total height is subtracted from the camera height minus vertMargin, so the last row ends
	/// vertMargin above the bottom: height 480, margin 20 and two rows of 24 start at 412.
	/// Otherwise rows stack downward from vertMargin.
	/// </summary>
	public void DrawCentered(string text, Color color, int maxRowWidth, int vertMargin, bool isBottom = true)
	{
		List<string> rows = new List<string>();
		List<int> rowIndexes = new List<int>();
		List<Rectangle> rowRects = new List<Rectangle>();
		List<Point> rowPositions = new List<Point>();
		G.WrapText(rows, rowIndexes, rowRects, rowPositions, text, this, maxRowWidth);
		if (isBottom) {
			int y = G.instance.m_rectCamera.height - vertMargin;
			for (int i = 0; i < rows.Count; i++) {
				y -= rowRects[i].height;
			}
			for (int i = 0; i < rows.Count; i++) {
				// Centring uses integer halves: a row 101 wide on a 640-wide camera gets x = 320 -
				// 50 = 270.
				int x = G.instance.m_rectCamera.width / 2 - rowRects[i].width / 2;
				DrawText(rows[i], x, y, color, G.instance.m_useShaderColor);
				y += rowRects[i].height;
			}
			return;
		}
		int top = vertMargin;
		for (int i = 0; i < rows.Count; i++) {
			int x = G.instance.m_rectCamera.width / 2 - rowRects[i].width / 2;
			DrawText(rows[i], x, top, color, G.instance.m_useShaderColor);
			top += rowRects[i].height;
		}
	}

}
