using UnityEngine;

/// <summary>
/// An image of the graphics file (PNG at m_offset, m_size bytes) with its rectangle on the screen.
/// Load makes its texture and a material drawing it; Unload releases them.
/// </summary>
public class Sprite
{
	public int m_offset;
	public int m_size;
	public Rectangle m_rect;
	public int m_width;
	public int m_height;
	public Texture2D m_texture2D;
	public Material m_material;
	public PACKGROUP m_packGroup;
	public string m_packIndex = string.Empty;

	public bool NeedsLoading()
	{
		return m_texture2D == null;
	}

	public void Load(Asset asset)
	{
		Unload();
		asset.Seek(m_offset);
		m_texture2D = new Texture2D(4, 4);
		m_texture2D.name = "gfx" + m_offset;
		m_texture2D.LoadImage(asset.ReadBytes(m_size));
		m_width = m_texture2D.width;
		m_height = m_texture2D.height;
		m_material = new Material(G.instance.GetShader(SHADER.ALPHA_PRE));
		m_material.mainTexture = m_texture2D;
	}

	public void Unload()
	{
		if (m_texture2D == null)
		{
			return;
		}
		G.Destroy(m_material);
		G.Destroy(m_texture2D);
		m_material = null;
		m_texture2D = null;
	}
}
