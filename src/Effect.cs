using UnityEngine;

/// <summary>
/// A shader effect for scene layers or the whole scene: its shader, the colour filter it uses and
/// a strength. Load makes its material, Unload releases it.
/// </summary>
public class Effect
{
	public string m_uid = string.Empty;
	public SHADER m_shader;
	public string m_filter = string.Empty;
	public float m_value;
	public Material m_material;

	public void Read(Asset asset)
	{
		m_shader = (SHADER)asset.ReadByte();
		m_filter = asset.ReadString();
		m_value = asset.ReadInt() / 100.0f;
	}

	public void Load()
	{
		if (m_material != null)
		{
			return;
		}
		m_material = new Material(G.instance.GetShader(m_shader));
		m_material.SetFloat("_Value", m_value);
		int filter;
		if (G.instance.m_colorFilters.TryGetValue(m_filter, out filter))
		{
			m_material.SetFloat("_Filter", filter);
			m_material.SetTexture("_LUT", G.instance.m_lut);
		}
	}

	public void Unload()
	{
		G.Destroy(m_material);
		m_material = null;
	}
}
