using System;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads the game's data file, graphics file and saves. Little-endian.
/// Primitives: ReadBool, ReadByte: 1 byte; ReadInt8: 1 signed byte; ReadInt: 4 bytes signed;
/// ReadUInt: 4 bytes unsigned, returned as int; ReadString: a UInt byte length then UTF-8;
/// ReadBytes(n): n raw bytes; Seek(offset) seeks; BytesLeft() is the count of bytes left.
/// Compound readers, in the order of their fields:
/// - ReadHeader: UInt format version.
/// - ReadColor(r, g, b): Bool present; if present, Byte r, Byte g, Byte b; else the given colour.
/// - ReadTerm: one String per language of the game.
/// - ReadSprite: Bool present (false gives null); UInt offset and UInt size of its PNG in the
///   graphics file; Int x, y, width, height of its rectangle on the screen.
/// - ReadSceneSprite: Bool present (false gives null); Int width, Int height of the whole image;
///   Byte part count; each part a ReadSprite whose rectangle is its place in the whole image.
/// - ReadHitBox: UInt byte count, then the mask, one bit per pixel, most significant bit first.
/// - ReadSound(type): String name, Bool loop, Byte volume in percent, UInt duration in ms.
/// - ReadActions (and UserEvent's actions): UInt command count; each command is Byte code,
///   Byte argument count, then each argument as a String (Actions lists the codes).
/// - Effect: Byte shader (SHADER), String colour filter name, Int value in percent.
/// - Scenario: UInt box count; each box an Int id.
/// </summary>
public class Asset
{
	public bool m_isSave = false;
	private Stream m_stream;

	public Asset(Stream stream)
	{
		m_stream = stream;
	}

	public void Close()
	{
		if (m_stream != null)
		{
			m_stream.Dispose();
			m_stream = null;
		}
	}

	public void Seek(int offset)
	{
		m_stream.Position = offset;
	}

	public int BytesLeft()
	{
		return (int)(m_stream.Length - m_stream.Position);
	}

	public byte[] ReadBytes(int count)
	{
		byte[] data = new byte[count];
		ReadBytes(data, count);
		return data;
	}

	public void ReadBytes(byte[] data, int count)
	{
		int done = 0;
		while (done < count)
		{
			int read = m_stream.Read(data, done, count - done);
			if (read <= 0)
			{
				throw new EndOfStreamException();
			}
			done += read;
		}
	}

	public bool ReadBool()
	{
		return ReadByte() != 0;
	}

	public int ReadByte()
	{
		int value = m_stream.ReadByte();
		if (value < 0)
		{
			throw new EndOfStreamException();
		}
		return value;
	}

	public int ReadInt8()
	{
		return (sbyte)ReadByte();
	}

	public int ReadInt()
	{
		return BitConverter.ToInt32(ReadBytes(4), 0);
	}

	public int ReadUInt()
	{
		return (int)BitConverter.ToUInt32(ReadBytes(4), 0);
	}

	public string ReadString()
	{
		return Encoding.UTF8.GetString(ReadBytes(ReadUInt()));
	}

	public int ReadHeader()
	{
		return ReadUInt();
	}

	public Color ReadColor(int r, int g, int b)
	{
		if (ReadBool())
		{
			r = ReadByte();
			g = ReadByte();
			b = ReadByte();
		}
		return new Color(r / 255f, g / 255f, b / 255f);
	}

	public Term ReadTerm()
	{
		Term term = new Term();
		for (int i = 0; i < term.m_items.Length; i++)
		{
			term.m_items[i] = ReadString();
		}
		return term;
	}

	public Sprite ReadSprite()
	{
		if (!ReadBool())
		{
			return null;
		}
		Sprite sprite = new Sprite();
		sprite.m_offset = ReadUInt();
		sprite.m_size = ReadUInt();
		sprite.m_rect = new Rectangle(ReadInt(), ReadInt(), ReadInt(), ReadInt());
		return sprite;
	}

	public BackgroundSprite ReadSceneSprite()
	{
		if (!ReadBool())
		{
			return null;
		}
		BackgroundSprite sprite = new BackgroundSprite();
		sprite.m_width = ReadInt();
		sprite.m_height = ReadInt();
		sprite.m_parts = new Sprite[ReadByte()];
		for (int i = 0; i < sprite.m_parts.Length; i++)
		{
			sprite.m_parts[i] = ReadSprite();
		}
		return sprite;
	}

	public HitBox ReadHitBox()
	{
		HitBox hitBox = new HitBox();
		hitBox.m_mask = ReadBytes(ReadUInt());
		return hitBox;
	}

	public Sound ReadSound(Sound.TYPE type)
	{
		Sound sound = new Sound(type);
		sound.m_name = ReadString();
		sound.m_loop = ReadBool();
		sound.m_baseVolume = ReadByte() / 100f;
		sound.m_duration = ReadUInt() / 1000f;
		return sound;
	}

	public Actions ReadActions()
	{
		Actions actions = new Actions();
		actions.Read(this);
		return actions;
	}
}
