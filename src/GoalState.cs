/// <summary>
/// One state of a goal: its actions run when its condition returns non-zero.
/// </summary>
public class GoalState
{
	public string m_uid = string.Empty;
	public Actions m_condition;
	public Actions m_action;
}
