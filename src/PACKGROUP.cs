/// <summary>
/// SCN sprites carry a pack name; FLY sprites are attached to an animation of their object.
/// </summary>
public enum PACKGROUP
{
	NONE,
	SCN,
	FLY
}
