/// <summary>
/// Quality option that the options menu toggles: HIGH sets the high target frame rate, LOW the low
/// one.
/// </summary>
public enum QUALITY
{
	HIGH,
	LOW
}
