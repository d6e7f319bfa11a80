using System.Collections.Generic;
using UnityEngine;

public class FontType
{

	public Localization.ALPHABET _60;

	public Shader _61;

	public Texture2D _12;

	public Material _11;

	public int m_textureOffset;

	public int m_textureSize;

	public int m_textureDim;

	public int _62;

	public int _63;

	public int _64;

	public int _65;

	public string _66;

	public Rectangle[] _67;

	public Dictionary<char, int> _68 = new Dictionary<char, int>();

	public float _69 = 1f;

	public int _70;

	public Mesh[] _71 = new Mesh[2];

	public Vector3[] _72;

	public Vector2[] _73;

	public int[] _74;

	public void __61(float scale)
	{
		_12 = (Texture2D)Resources.Load("Textures/font", typeof(Texture2D));
		_61 = Shader.Find("AGE/Text");
		_11 = new Material(_61);
		_11.mainTexture = _12;
		int offset = 0;
		TextAsset data = (TextAsset)Resources.Load("Texts/font", typeof(TextAsset));
		m_textureDim = G.ReadIntAt(data.bytes, ref offset);
		_62 = G.ReadByteAt(data.bytes, ref offset);
		_63 = G.ReadByteAt(data.bytes, ref offset);
		_64 = 0;
		_65 = G.ReadByteAt(data.bytes, ref offset);
		_66 = G.ReadStringAt(data.bytes, ref offset);
		// Two bytes after the glyph string are skipped to reach the rectangle table.
		offset += 2;
		for (int i = 0; i < _66.Length; i++) {
			// Add throws on a repeated character, and _68 is never cleared here, so loading twice
			// without __54 in between fails.
			_68.Add(_66[i], i);
		}
		_67 = new Rectangle[_65];
		for (int i = 0; i < _65; i++) {
			_67[i] = default (Rectangle);
			_67[i].x = G.ReadIntAt(data.bytes, ref offset);
			_67[i].y = G.ReadIntAt(data.bytes, ref offset);
			_67[i].width = G.ReadIntAt(data.bytes, ref offset);
			_67[i].height = G.ReadIntAt(data.bytes, ref offset);
		}
		for (int i = 0; i < 2; i++) {
			_71[i] = new Mesh();
			_71[i].MarkDynamic();
		}
		_69 = scale;
	}

	public void __53(Asset asset, float scale, Localization.ALPHABET alphabet)
	{
		_60 = alphabet;
		m_textureOffset = asset.ReadUInt();
		asset.ReadInt();
		m_textureSize = asset.ReadUInt();
		_12 = null;
		_61 = Shader.Find("AGE/Text");
		_11 = new Material(_61);
		m_textureDim = asset.ReadInt();
		_62 = asset.ReadByte();
		_63 = asset.ReadByte();
		// CJK glyphs get an extra gap of half the space width after each glyph; other alphabets
		// get none.
		_64 = (_60 == Localization.ALPHABET.CJK) ? _63 / 2 : 0;
		_65 = asset.ReadInt();
		_66 = asset.ReadString();
		for (int i = 0; i < _66.Length; i++) {
			_68.Add(_66[i], i);
		}
		// Extra characters listed after the glyph string are mapped to indices following it, so
		// _65 must count those rectangles too. A duplicate character makes Add throw.
		for (int count = asset.ReadInt(), i = 0; i < count; i++) {
			_68.Add((char)asset.ReadInt(), _66.Length + i);
		}
		_67 = new Rectangle[_65];
		for (int i = 0; i < _65; i++) {
			_67[i] = default (Rectangle);
			_67[i].x = asset.ReadInt();
			_67[i].y = asset.ReadInt();
			_67[i].width = asset.ReadInt();
			_67[i].height = asset.ReadInt();
		}
		for (int i = 0; i < 2; i++) {
			_71[i] = new Mesh();
			_71[i].MarkDynamic();
		}
		_69 = scale;
	}

	public void __54()
	{
		for (int i = 0; i < 2; i++) {
			G.Destroy(_71[i]);
			_71[i] = null;
		}
		_72 = null;
		_73 = null;
		_74 = null;
		G.Destroy(_11);
		_11 = null;
		G.Destroy(_12);
		_12 = null;
		_61 = null;
		_67 = null;
		_66 = string.Empty;
		_68.Clear();
		_65 = 0;
		_63 = 0;
		_64 = 0;
		_62 = 0;
		m_textureDim = 0;
		m_textureOffset = 0;
		m_textureSize = 0;
	}

	public void __55(Asset assetGraphics)
	{
		// Needs the offset and size read by __53 first.
		assetGraphics.Seek(m_textureOffset);
		byte[] data = assetGraphics.ReadBytes(m_textureSize);
		// The 4x4 size is only a placeholder; LoadImage resizes the texture to the encoded image.
		_12 = new Texture2D(4, 4, TextureFormat.RGB24, false);
		_12.LoadImage(data);
		_12.filterMode = FilterMode.Bilinear;
		_12.wrapMode = TextureWrapMode.Clamp;
		_11.mainTexture = _12;
	}

	public void __56()
	{
		if (_12 == null) {
			return;
		}
		_11.mainTexture = null;
		G.Destroy(_12);
		_12 = null;
	}

	public float __62()
	{
		return _69;
	}

	public Point __63(string text)
	{
		// An empty string measures 0 x 0. Otherwise height is the tallest known glyph, and spaces
		// and unknown characters add the space width and no height.
		if (text.Length == 0) {
			return new Point(0, 0);
		}
		int width = 0;
		int height = 0;
		for (int i = 0; i < text.Length; i++) {
			if (text[i] == ' ' || text[i] == '\u0001') {
				width += _63;
			} else {
				char ch = text[i];
				int index = -1;
				if (!_68.TryGetValue(ch, out index)) {
					width += _63;
				} else {
					width += _67[index].width;
					width += _64;
					if (_67[index].height > height) {
						height = _67[index].height;
					}
				}
			}
		}
		return new Point((int)((float)width * __62()), (int)((float)height * __62()));
	}

	public void __57(string text, int x, int y, Color color, bool drawBack = false)
	{
		string[] lines = new string[] {text};
		Point[] positions = new Point[] {new Point(x, y)};
		__57(color, ref lines, ref positions, drawBack);
	}

	public void __57(Color color, ref string[] lines, ref Point[] positions, bool drawBack = false)
	{
		float aspect = G.m_ratioViewport;
		float screenWidth = (float)G.instance.m_rectCamera.width;
		float screenHeight = (float)G.instance.m_rectCamera.height;
		float glyphHeight = (float)_62 * __62() / screenHeight * 2f;
		float spaceWidth = (float)_63 * __62() / screenWidth * 2f * aspect;
		float glyphSpacing = (float)_64 * __62() / screenWidth * 2f * aspect;
		float spacePixels = (float)_63 * __62();
		int glyphCount = 0;
		for (int i = 0; i < lines.Length; i++) {
			for (int j = 0; j < lines[i].Length; j++) {
				if (lines[i][j] != ' ' && lines[i][j] != '\u0001') {
					glyphCount++;
				}
			}
		}
		// With nothing visible to draw, no mesh is touched, no backing box is drawn and _70 does
		// not flip.
		if (glyphCount == 0) {
			return;
		}
		// The two meshes alternate: each call fills _71[_70] and then flips _70, so the mesh
		// handed to the renderer on the previous call is not cleared and rewritten while it may
		// still be in use.
		_71[_70].Clear(false);
		_72 = new Vector3[glyphCount * 4];
		_73 = new Vector2[glyphCount * 4];
		_74 = new int[glyphCount * 6];
		float maxWidth = 0f;
		int line = 0;
		int glyph = 0;
		for (; line < lines.Length; line++) {
			float pixelX = (float)positions[line].x;
			// Pixels map to clip space in [-1, 1] with x scaled by aspect; for example x = 480 on
			// a 960-wide screen gives 0. y is negated when vertices are written, so screen y grows
			// downward.
			float x = ((float)positions[line].x / screenWidth * 2f - 1f) * aspect;
			float y = (float)positions[line].y / screenHeight * 2f - 1f;
			for (int i = 0; i < lines[line].Length; i++) {
				if (lines[line][i] == ' ' || lines[line][i] == '\u0001') {
					pixelX += spacePixels;
					x += spaceWidth;
				} else {
					int vertex = glyph * 4;
					int triangle = glyph * 6;
					char ch = lines[line][i];
					int index = -1;
					if (!_68.TryGetValue(ch, out index)) {
						pixelX += spacePixels;
						x += spaceWidth;
					} else {
						float glyphWidth = (float)_67[index].width * __62() / screenWidth * 2f;
						glyphWidth *= aspect;
						_72[vertex].z = 0f;
						_72[vertex + 1].z = 0f;
						_72[vertex + 2].z = 0f;
						_72[vertex + 3].z = 0f;
						_72[vertex].x = x;
						_72[vertex].y = -y;
						_72[vertex + 1].x = x + glyphWidth;
						_72[vertex + 1].y = -y;
						_72[vertex + 2].x = x + glyphWidth;
						_72[vertex + 2].y = -(y + glyphHeight);
						_72[vertex + 3].x = x;
						_72[vertex + 3].y = -(y + glyphHeight);
						// UVs are glyph pixel positions divided by m_textureDim, with v flipped
						// because texture v grows upward; x = 64 on a 256 texture gives u = 0.25.
						_73[vertex].x = (float)_67[index].x / (float)m_textureDim;
						_73[vertex].y = 1f - (float)_67[index].y / (float)m_textureDim;
						_73[vertex + 1].x = (float)_67[index].Right() / (float)m_textureDim;
						_73[vertex + 1].y = 1f - (float)_67[index].y / (float)m_textureDim;
						_73[vertex + 2].x = (float)_67[index].Right() / (float)m_textureDim;
						_73[vertex + 2].y = 1f - (float)_67[index].Bottom() / (float)m_textureDim;
						_73[vertex + 3].x = (float)_67[index].x / (float)m_textureDim;
						_73[vertex + 3].y = 1f - (float)_67[index].Bottom() / (float)m_textureDim;
						// Two triangles per glyph, (0,1,2) and (2,3,0), share the quad's four
						// corners.
						_74[triangle] = vertex;
						_74[triangle + 1] = vertex + 1;
						_74[triangle + 2] = vertex + 2;
						_74[triangle + 3] = vertex + 2;
						_74[triangle + 4] = vertex + 3;
						_74[triangle + 5] = vertex;
						// pixelX tracks the line end in screen pixels for the backing box; unlike
						// x, it leaves out the extra _64 spacing.
						pixelX += (float)_67[index].width * __62();
						x += glyphWidth;
						x += glyphSpacing;
						glyph++;
					}
				}
			}
			if (pixelX > maxWidth) {
				maxWidth = pixelX;
			}
		}
		_71[_70].vertices = _72;
		_71[_70].uv = _73;
		_71[_70].triangles = _74;
		if (drawBack) {
			// The box runs from 4 pixels left of and 2 above the first line's position down to the
			// last line's y plus one glyph height; its width is taken from the widest line end
			// found above.
			int left = positions[0].x - 4;
			int top = positions[0].y - 2;
			int bottom = positions[positions.Length - 1].y + (int)((float)_62 * __62());
			Rectangle back = new Rectangle(left, top, (int)maxWidth - left + 4, bottom - top + 2);
			G.m_textBack.color = new Color(0f, 0f, 0f, 0.5f);
			G.m_graphicsDevice.Draw(G.m_textBack, back, 1f);
		}
		_11.color = new Color(color.r, color.g, color.b, 1f);
		if (_71[_70] != null) {
			G.m_graphicsDevice.DrawMesh(_71[_70], _11);
		}
		_70 = 1 - _70;
	}

	public void __64(string text, Color color, int maxRowWidth, int vertMargin, bool isBottom = true)
	{
		List<string> rows = new List<string>();
		List<int> rowIndexes = new List<int>();
		List<Rectangle> rowRects = new List<Rectangle>();
		List<Point> rowPositions = new List<Point>();
		G.WrapText(rows, rowIndexes, rowRects, rowPositions, text, this, maxRowWidth);
		// Row heights are summed first so the last row ends vertMargin above the bottom edge; rows
		// are then drawn downward from there, each centred horizontally.
		if (isBottom) {
			int y = G.instance.m_rectCamera.height - vertMargin;
			for (int i = 0; i < rows.Count; i++) {
				y -= rowRects[i].height;
			}
			for (int i = 0; i < rows.Count; i++) {
				int x = G.instance.m_rectCamera.width / 2 - rowRects[i].width / 2;
				__57(rows[i], x, y, color, G.instance.m_useShaderColor);
				y += rowRects[i].height;
			}
			return;
		}
		int top = vertMargin;
		for (int i = 0; i < rows.Count; i++) {
			int x = G.instance.m_rectCamera.width / 2 - rowRects[i].width / 2;
			__57(rows[i], x, top, color, G.instance.m_useShaderColor);
			top += rowRects[i].height;
		}
	}

}
