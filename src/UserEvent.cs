/// <summary>
/// An event handler read from the data: a type, two parameters matched against the raised event,
/// and the actions to run.
/// </summary>
public class UserEvent
{
	public int m_type;
	public string m_param1 = string.Empty;
	public string m_param2 = string.Empty;
	public Actions m_actions = new Actions();
}
