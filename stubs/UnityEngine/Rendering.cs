// Stand-in for the Unity engine API (not Unity's code), written for this project.
// Textures, materials and meshes; drawing is not performed, only recorded in Graphics.log.

using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public enum FilterMode
	{
		Bilinear
	}

	public enum TextureWrapMode
	{
		Clamp
	}

	public enum TextureFormat
	{
		RGB24
	}

	public class Shader : Object
	{
		internal Shader()
		{
		}

		/// <summary>
		/// Always returns a new Shader carrying the given name, so an unknown name never gives null
		/// here, unlike Unity, where Shader.Find returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public FilterMode filterMode;
		public TextureWrapMode wrapMode;

		protected Texture()
		{
		}
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// format and mipChain are ignored here; Unity builds the texture in the given format, with
		/// or without a mip chain.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
		}

		// Reads only the image size from a PNG header; pixels are never decoded.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24)
			{
				return false;
			}
			// Data that fails this header check, a JPG for one, gives false here, unlike Unity,
			// whose LoadImage also decodes JPG data.
			byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
			for (int i = 0; i < signature.Length; i++)
			{
				if (data[i] != signature[i])
				{
					return false;
				}
			}
			if (data[12] != (byte)'I' || data[13] != (byte)'H' || data[14] != (byte)'D' || data[15] != (byte)'R')
			{
				return false;
			}
			uint w = ReadBigEndian(data, 16);
			uint h = ReadBigEndian(data, 20);
			if (w == 0 || h == 0 || w > int.MaxValue || h > int.MaxValue)
			{
				return false;
			}
			width = (int)w;
			height = (int)h;
			return true;
		}

		private static uint ReadBigEndian(byte[] data, int offset)
		{
			return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		private bool heldTemporary;

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Always creates a new texture here, where Unity may hand back a pooled one that was
		/// released earlier.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height)
		{
			RenderTexture rt = new RenderTexture(width, height, 0);
			rt.heldTemporary = true;
			return rt;
		}

		public static void ReleaseTemporary(RenderTexture rt)
		{
			if (rt == null || !rt.heldTemporary)
			{
				return;
			}
			rt.heldTemporary = false;
			if (active == rt)
			{
				active = null;
			}
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Color color = Color.white;
		public Vector2 mainTextureOffset = new Vector2(0f, 0f);
		public Vector2 mainTextureScale = new Vector2(1f, 1f);

		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public bool SetPass(int pass)
		{
			Graphics.currentMaterial = this;
			return true;
		}

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}

		public void SetTexture(string name, Texture value)
		{
			textures[name] = value;
			if (name == "_MainTex")
			{
				mainTexture = value;
			}
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];

		public void Clear(bool keepVertexLayout = true)
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			triangles = new int[0];
		}

		public void MarkDynamic()
		{
		}
	}

	public static class Graphics
	{
		public static List<string> log = new List<string>();

		// The material most recently passed to Material.SetPass.
		internal static Material currentMaterial;

		public static void ClearLog()
		{
			log.Clear();
		}

		public static void DrawTexture(Rect screenRect, Texture texture, Material mat)
		{
			int w = texture != null ? texture.width : 0;
			int h = texture != null ? texture.height : 0;
			log.Add(string.Format(CultureInfo.InvariantCulture,
				"texture shader={0} tex={1} {2}x{3} color={4} rect={5},{6},{7},{8}",
				ShaderName(mat), TextureName(texture), w, h, MaterialColor(mat),
				ToInt(screenRect.x), ToInt(screenRect.y), ToInt(screenRect.width), ToInt(screenRect.height))
				+ (mat != null && (mat.mainTextureScale.x != 1f || mat.mainTextureScale.y != 1f || mat.mainTextureOffset.x != 0f || mat.mainTextureOffset.y != 0f)
					? string.Format(CultureInfo.InvariantCulture, " uv={0:0.###},{1:0.###},{2:0.###},{3:0.###}", mat.mainTextureOffset.x, mat.mainTextureOffset.y, mat.mainTextureScale.x, mat.mainTextureScale.y)
					: string.Empty));
		}

		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
		{
			Material mat = currentMaterial;
			int quads = mesh != null && mesh.triangles != null ? mesh.triangles.Length / 6 : 0;
			log.Add(string.Format(CultureInfo.InvariantCulture,
				"mesh shader={0} tex={1} color={2} quads={3}",
				ShaderName(mat), TextureName(mat != null ? mat.mainTexture : null), MaterialColor(mat), quads));
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			int w = source != null ? source.width : 0;
			int h = source != null ? source.height : 0;
			log.Add(string.Format(CultureInfo.InvariantCulture,
				"blit shader={0} src={1}x{2}", ShaderName(mat), w, h));
		}

		internal static string TextureName(Texture texture)
		{
			if (texture == null)
			{
				return "-";
			}
			if (!string.IsNullOrEmpty(texture.name))
			{
				return texture.name;
			}
			return texture is RenderTexture ? "rendertexture" : "tex";
		}

		private static string ShaderName(Material mat)
		{
			if (mat == null || mat.shader == null || string.IsNullOrEmpty(mat.shader.name))
			{
				return "-";
			}
			return mat.shader.name;
		}

		private static Color MaterialColor(Material mat)
		{
			return mat != null ? mat.color : Color.white;
		}

		private static int ToInt(float value)
		{
			return (int)MathF.Round(value);
		}
	}

	public static class GL
	{
		public const int LINES = 1;

		private static int mode = -1;
		private static int vertexCount;
		private static Color currentColor = UnityEngine.Color.white;

		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
			Graphics.log.Add("clear");
		}

		public static void Begin(int mode)
		{
			GL.mode = mode;
			vertexCount = 0;
		}

		public static void End()
		{
			if (mode == LINES)
			{
				Graphics.log.Add("lines color=" + currentColor.ToString() + " points=" + vertexCount.ToString(CultureInfo.InvariantCulture));
			}
			mode = -1;
			vertexCount = 0;
		}

		public static void Color(Color c)
		{
			currentColor = c;
		}

		public static void Vertex3(float x, float y, float z)
		{
			if (mode != -1)
			{
				vertexCount++;
			}
		}
	}
}
