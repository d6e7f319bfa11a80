/// <summary>
/// Blend mode choices; NORMAL comes first, so it is the default value 0.
/// </summary>
public enum BLENDMODE
{
	NORMAL,
	POS
}
