/// <summary>
/// A scene's goal: a list of states run in order while the goal is running. _299 is the id of the
/// current run (-1 stopped), so a delay queued by an earlier run is recognised as stale. A state's
/// actions run when its condition returns non-zero; a state that queues a goal delay (or a camera
/// travel) pauses the goal, which resumes at the next state (__200 / __201).
/// </summary>
public class Goal
{
	private static int m_runCount = 0;

	public string m_uid = string.Empty;
	public GoalState[] m_states;
	public int _299 = -1;
	public int m_state = -1;
	public bool m_waiting;

	/// <summary>
	/// Runs the states from the given one until one makes the goal wait, or the last ends it.
	/// </summary>
	public void __200(int state)
	{
		int run = _299;
		for (m_state = state; m_state < m_states.Length && _299 == run; m_state++)
		{
			if (m_states[m_state].m_condition.__389() == 0)
			{
				continue;
			}
			m_waiting = false;
			m_states[m_state].m_action.__389();
			if (m_waiting)
			{
				return;
			}
		}
		if (_299 == run)
		{
			__56();
		}
	}

	public void __201()
	{
		__200(m_state + 1);
	}

	/// <summary>
	/// Goals start when their scene opens and stop when it closes.
	/// </summary>
	public void __55()
	{
		_299 = ++m_runCount;
		__200(0);
	}

	public void __56()
	{
		_299 = -1;
		m_state = -1;
		m_waiting = false;
	}
}
