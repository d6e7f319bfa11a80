/// <summary>
/// NONE fills the screen height and widens the camera; the others keep the game's ratio and put
/// the spare height on both sides, below or above.
/// </summary>
public enum RATIOMODE
{
	NONE,
	BOTH,
	BOTTOM,
	TOP
}
