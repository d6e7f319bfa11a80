/// <summary>
/// An event handler read from the data: a type, two parameters matched against the raised event,
/// and the actions to run.
/// </summary>
public class UserEvent
{
	public int _56;
	public string _650 = string.Empty;
	public string _651 = string.Empty;
	public Actions _51 = new Actions();
}
