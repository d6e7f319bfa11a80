using UnityEngine;

/// <summary>
/// Draws into the current render target in camera pixels: textured rectangles, background sprites
/// split in parts, meshes, lines and full-screen effect passes. Flush puts the frame on the screen
/// inside the viewport.
/// </summary>
public class GraphicsDevice
{
	public void Draw(Material material, Rectangle rect, float alpha)
	{
		if (material == null)
		{
			return;
		}
		Color color = material.color;
		material.color = new Color(color.r, color.g, color.b, color.a * alpha);
		Graphics.DrawTexture(new Rect(rect.x, rect.y, rect.width, rect.height), material.mainTexture, material);
		material.color = color;
	}

	/// <summary>
	/// Each part's m_rect is its place in the whole image (m_width x m_height); the parts are
	/// scaled with the image into rect. An effect, when loaded, draws the parts with its own
	/// material.
	/// </summary>
	public void Draw(BackgroundSprite sprite, Rectangle rect, Effect effect)
	{
		for (int i = 0; i < sprite.GetPartCount(); i++)
		{
			Sprite part = sprite.m_parts[i];
			Material material = part.m_material;
			if (effect != null && effect.m_material != null && material != null)
			{
				effect.m_material.mainTexture = material.mainTexture;
				effect.m_material.color = material.color;
				material = effect.m_material;
			}
			Rectangle rectPart = new Rectangle(
				rect.x + part.m_rect.x * rect.width / sprite.m_width,
				rect.y + part.m_rect.y * rect.height / sprite.m_height,
				part.m_rect.width * rect.width / sprite.m_width,
				part.m_rect.height * rect.height / sprite.m_height);
			Draw(material, rectPart, 1f);
		}
	}

	public void DrawEffect(RenderTexture source, Effect effect)
	{
		Graphics.Blit(source, RenderTexture.active, effect.m_material);
	}

	public void DrawMesh(Mesh mesh, Material material)
	{
		material.SetPass(0);
		Graphics.DrawMeshNow(mesh, Matrix4x4.identity);
	}

	public void DrawLine(int x1, int y1, int x2, int y2, Color color, int width)
	{
		GL.Begin(GL.LINES);
		GL.Color(color);
		GL.Vertex3(x1, y1, 0f);
		GL.Vertex3(x2, y2, 0f);
		GL.End();
	}

	public void Flush()
	{
		RenderTexture frame = G.SetRenderTarget(null);
		G.m_quadRender.mainTexture = frame;
		Draw(G.m_quadRender, G.m_rectViewport, 1f);
		G.m_quadRender.mainTexture = null;
		G.ReleaseRenderTexture(frame);
	}
}
