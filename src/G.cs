/*
 * Callers reach the running game only through instance, so it must be assigned before anything
 * that uses it runs. The screen fields take Screen's values once, when the class is first touched,
 * and keep them until something assigns them. Render helpers come in pairs: GetRenderTexture with
 * ReleaseRenderTexture, and SetRenderTarget, whose return value is passed back later to restore
 * the target. The stream writers and the byte and stream readers use the layout Asset reads, a
 * four-byte length before UTF-8 text. WrapText measures each candidate row with the font and
 * returns rows through the four lists the caller passes in.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static state shared by every part of the runtime: the one Game, file paths, screen and viewport
/// rectangles, the graphics device with its shared materials and render targets, and small math,
/// file and stream helpers.
/// </summary>
public static class G
{
	public static Game instance;

	public static string m_appFileNameLight = string.Empty;
	public static string m_appFileNameGraphics = string.Empty;
	public static string m_pathSaves = string.Empty;
	public static string m_pathConfig = string.Empty;
	public static string m_pathLog = string.Empty;

	public static int[] m_version = new int[] { 1, 0, 0 };
	public static int m_frameRateLow = 30;
	public static int m_frameRateHigh = 60;
	public static bool m_fullScreen = Screen.fullScreen;
	public static int m_screenWidth = Screen.width;
	public static int m_screenHeight = Screen.height;
	public static Rectangle m_screenSize = new Rectangle(0, 0, Screen.width, Screen.height);
	public static float m_screenRatio = (float)Screen.width / (float)Screen.height;
	/// <summary>
	/// Static initialisers run top to bottom, so m_screenSize has to stay above this line; moved
	/// below it, the viewport would read it before it is set.
	/// </summary>
	public static Rectangle m_rectViewport = m_screenSize;
	public static float m_ratioViewport = m_screenRatio;
	public static Sprite m_splashScreen = null;

	public static GraphicsDevice m_graphicsDevice = new GraphicsDevice();
	public static Material m_blackMaterial = new Material(Shader.Find("AGE/AlphaPre")) { color = new Color(0f, 0f, 0f) };
	public static Material m_quadRender = new Material(Shader.Find("AGE/Opaque"));
	public static Material m_textBack = new Material(Shader.Find("AGE/AlphaPre"));

	private static System.Random m_random = new System.Random();
	private static FontType m_debugFont = null;

	public static bool IsMobile()
	{
		return Application.isMobilePlatform;
	}

	public static bool IsStandalone()
	{
		return !IsMobile();
	}

	public static string GetSystemLanguage()
	{
		// The parent culture drops the region, so a French (France) UI gives "french".
		return System.Globalization.CultureInfo.CurrentUICulture.Parent.EnglishName.ToLower();
	}

	public static FontType GetDebugFont()
	{
		// Built on the first call and then reused for every later call.
		if (m_debugFont == null)
		{
			m_debugFont = new FontType();
			m_debugFont.LoadFromResources(1f);
		}
		return m_debugFont;
	}

	// Render targets

	public static RenderTexture CreateRenderTexture()
	{
		// A new texture at the screen size, not taken from the temporary pool, so
		// ReleaseRenderTexture is not its release path.
		return new RenderTexture(m_screenSize.width, m_screenSize.height, 0);
	}

	public static RenderTexture GetRenderTexture()
	{
		// Sized to the camera rectangle and taken from Unity's temporary pool; each one must go
		// back through ReleaseRenderTexture.
		return RenderTexture.GetTemporary(instance.m_rectCamera.width, instance.m_rectCamera.height);
	}

	/// <summary>
	/// Returns the previous target, which holds what was drawn so far.
	/// </summary>
	public static RenderTexture SetRenderTarget(RenderTexture target)
	{
		RenderTexture previous = RenderTexture.active;
		RenderTexture.active = target;
		return previous;
	}

	public static void ReleaseRenderTexture(RenderTexture target)
	{
		if (target != null)
		{
			RenderTexture.ReleaseTemporary(target);
		}
	}

	public static void ClearScreen()
	{
		GL.Clear(true, true, new Color(0f, 0f, 0f, 1f));
	}

	public static void Destroy(UnityEngine.Object obj)
	{
		if (obj != null)
		{
			UnityEngine.Object.Destroy(obj);
		}
	}

	// Math

	public static float Clamp(float value)
	{
		// A NaN input fails both tests and comes back as NaN.
		return (value < 0f) ? 0f : (value > 1f) ? 1f : value;
	}

	public static float Lerp(float t, float from, float to)
	{
		return from + (to - from) * t;
	}

	public static int LerpInt(float t, int from, int to)
	{
		// The cast truncates toward zero: t 0.5 from 0 to 3 gives 1, and from 3 to 0 gives 2.
		return from + (int)((to - from) * t);
	}

	/// <summary>
	/// Eases t (0..1) from a to b: quadratic in, out, or smoothstep when both are set.
	/// </summary>
	public static float Ease(float t, float from, float to, bool easeIn, bool easeOut)
	{
		t = Clamp(t);
		if (easeIn && easeOut)
		{
			// Smoothstep, flat at both ends: t 0.25 becomes 0.15625.
			t = t * t * (3f - 2f * t);
		}
		else if (easeIn)
		{
			t = t * t;
		}
		else if (easeOut)
		{
			// Fast start: t 0.5 becomes 0.75.
			t = 1f - (1f - t) * (1f - t);
		}
		return from + (to - from) * t;
	}

	public static int Compare(string a, string b)
	{
		// Ordinal and case-blind, so "Door" and "door" compare as 0; Actions uses this for
		// variable values and goal uids.
		return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
	}

	public static int Random(int count)
	{
		// Returns 0 to count - 1; a count of 0 gives 0.
		return m_random.Next(count);
	}

	public static float Random(float min, float max)
	{
		return min + (float)m_random.NextDouble() * (max - min);
	}

	// Files and streams (little-endian, strings as a UInt byte length then UTF-8)

	public static bool FileExists(string path)
	{
		return File.Exists(path);
	}

	public static Asset OpenAsset(string path)
	{
		// A missing file gives null instead of an exception, so callers must check the result.
		if (!File.Exists(path))
		{
			return null;
		}
		return new Asset(new FileStream(path, FileMode.Open, FileAccess.Read));
	}

	public static void WriteUInt(Stream stream, int value)
	{
		// A negative int keeps its bit pattern, so ReadUInt reads it back as a large unsigned
		// value.
		stream.Write(BitConverter.GetBytes(value), 0, 4);
	}

	public static void WriteBool(Stream stream, bool value)
	{
		stream.WriteByte((byte)(value ? 1 : 0));
	}

	public static void WriteString(Stream stream, string value)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(value);
		WriteUInt(stream, bytes.Length);
		stream.Write(bytes, 0, bytes.Length);
	}

	public static void WriteLine(Stream stream, string line)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
		stream.Write(bytes, 0, bytes.Length);
	}

	public static uint ReadUInt(Stream stream)
	{
		byte[] bytes = new byte[4];
		// ReadExactly throws EndOfStreamException when fewer than four bytes remain.
		stream.ReadExactly(bytes, 0, 4);
		return BitConverter.ToUInt32(bytes, 0);
	}

	public static string ReadString(Stream stream)
	{
		byte[] bytes = new byte[ReadUInt(stream)];
		stream.ReadExactly(bytes, 0, bytes.Length);
		return Encoding.UTF8.GetString(bytes);
	}

	public static int ReadByte(byte[] data, ref int offset)
	{
		return data[offset++];
	}

	public static int ReadInt(byte[] data, ref int offset)
	{
		int value = BitConverter.ToInt32(data, offset);
		offset += 4;
		return value;
	}

	public static string ReadString(byte[] data, ref int offset)
	{
		// This reads the length as a signed Int, while the stream version reads a UInt.
		int length = ReadInt(data, ref offset);
		string value = Encoding.UTF8.GetString(data, offset, length);
		offset += length;
		return value;
	}

	/// <summary>
	/// Word wrap: splits text on spaces into rows no wider than maxWidth (a single longer word gets
	/// a row of its own), filling rows, the index of each row's first character, its size and its
	/// position below the previous row.
	/// </summary>
	public static void WrapText(List<string> rows, List<int> rowIndexes, List<Rectangle> rowRects, List<Point> rowPositions, string text, FontType font, int maxWidth)
	{
		string[] words = text.Split(' ');
		string row = null;
		int rowStart = 0;
		int wordStart = 0;
		int y = 0;
		// The extra pass with i equal to the word count makes candidate null, which flushes the
		// last row.
		for (int i = 0; i <= words.Length; i++)
		{
			string candidate = (i == words.Length) ? null : (row == null) ? words[i] : row + " " + words[i];
			// A row is only closed when it is non-empty, so a first word wider than maxWidth still
			// becomes a row of its own.
			if (row != null && (candidate == null || font.GetTextSize(candidate).x > maxWidth))
			{
				Point size = font.GetTextSize(row);
				rows.Add(row);
				rowIndexes.Add(rowStart);
				rowRects.Add(new Rectangle(0, y, size.x, size.y));
				rowPositions.Add(new Point(0, y));
				y += size.y;
				row = (candidate == null) ? null : words[i];
				// This runs before wordStart moves past words[i], so the new row starts at that
				// word: for "ab cd" with "cd" pushed down, rowStart becomes 3.
				rowStart = wordStart;
			}
			else
			{
				row = candidate;
			}
			if (i < words.Length)
			{
				// The + 1 counts the space that Split removed.
				wordStart += words[i].Length + 1;
			}
		}
	}
}
