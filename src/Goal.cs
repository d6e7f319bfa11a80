/// <summary>
/// A scene's goal: a list of states run in order while the goal is running. m_runId is the id of
/// the current run (-1 stopped), so a delay queued by an earlier run is recognised as stale. A
/// state's actions run when its condition returns non-zero; a state that queues a goal delay (or a
/// camera travel) pauses the goal, which resumes at the next state (RunFrom / Resume).
/// </summary>
public class Goal
{
	private static int m_runCount = 0;

	public string m_uid = string.Empty;
	public GoalState[] m_states;
	public int m_runId = -1;
	public int m_state = -1;
	public bool m_waiting;

	/// <summary>
	/// Runs the states from the given one until one makes the goal wait, or the last ends it.
	/// </summary>
	public void RunFrom(int state)
	{
		int run = m_runId;
		for (m_state = state; m_state < m_states.Length && m_runId == run; m_state++)
		{
			if (m_states[m_state].m_condition.Execute() == 0)
			{
				continue;
			}
			m_waiting = false;
			m_states[m_state].m_action.Execute();
			if (m_waiting)
			{
				return;
			}
		}
		if (m_runId == run)
		{
			Stop();
		}
	}

	public void Resume()
	{
		RunFrom(m_state + 1);
	}

	/// <summary>
	/// Goals start when their scene opens and stop when it closes.
	/// </summary>
	public void Start()
	{
		m_runId = ++m_runCount;
		RunFrom(0);
	}

	public void Stop()
	{
		m_runId = -1;
		m_state = -1;
		m_waiting = false;
	}
}
