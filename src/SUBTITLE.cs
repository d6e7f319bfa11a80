public enum SUBTITLE
{
	NONE,
	SLOW,
	FAST,
	MANUAL
}
