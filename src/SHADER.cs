/// <summary>
/// Same order as the shader slots filled by Game.Init.
/// </summary>
public enum SHADER
{
	ALPHA_PRE,
	ALPHA_POST,
	COLOR_FILTER,
	FADE,
	GRAYSCALE,
	OPAQUE,
	TEXT,
	BLEND_SOFT_LIGHT
}
