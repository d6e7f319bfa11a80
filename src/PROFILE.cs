/// <summary>
/// Profile setting whose only value is NONE.
/// </summary>
public enum PROFILE
{
	NONE
}
