using System.Collections.Generic;

/// <summary>
/// Path finding over a walk sheet's grid: m_collider marks walkable cells (row-major, m_width
/// wide), m_bridges links a cell to far cells. m_path holds the current path as x,y cell pairs, and
/// m_includesStart tells that its first cell is the one the walker stands on. Paths take
/// 8-neighbour steps (a diagonal only when both cells beside it are walkable, so it never cuts a
/// corner) and bridges.
/// </summary>
public class Router
{
	public class Bridge
	{
		public List<int> m_list = new List<int>();
	}

	public int m_width;
	public int m_height;
	public bool[] m_collider;
	public Bridge[] m_bridges;
	public List<int> m_path = new List<int>();
	public bool m_includesStart;

	public void Init(int width, int height)
	{
		m_width = width;
		m_height = height;
		m_collider = new bool[width * height];
		m_bridges = new Bridge[width * height];
	}

	/// <summary>
	/// Breadth-first search from the start cell to the goal cell, so the path has the fewest steps.
	/// Fills m_path from start to goal (the start cell first, m_includesStart set); false, with an
	/// empty path, when either cell is off the grid or the goal is blocked or unreachable.
	/// </summary>
	public bool FindPath(int fromX, int fromY, int toX, int toY)
	{
		ClearPath();
		if (!IsInside(fromX, fromY) || !IsInside(toX, toY) || !m_collider[toY * m_width + toX])
		{
			return false;
		}
		int start = fromY * m_width + fromX;
		int goal = toY * m_width + toX;
		int[] from = new int[m_collider.Length];
		for (int i = 0; i < from.Length; i++)
		{
			from[i] = -1;
		}
		from[start] = start;
		Queue<int> queue = new Queue<int>();
		queue.Enqueue(start);
		while (queue.Count > 0 && from[goal] == -1)
		{
			int cell = queue.Dequeue();
			int x = cell % m_width;
			int y = cell / m_width;
			for (int dy = -1; dy <= 1; dy++)
			{
				for (int dx = -1; dx <= 1; dx++)
				{
					if ((dx != 0 || dy != 0) && IsWalkable(x + dx, y + dy) && (dx == 0 || dy == 0 || (IsWalkable(x + dx, y) && IsWalkable(x, y + dy))))
					{
						Visit(from, queue, cell, (y + dy) * m_width + x + dx);
					}
				}
			}
			if (m_bridges[cell] != null)
			{
				foreach (int target in m_bridges[cell].m_list)
				{
					if (target >= 0 && target < m_collider.Length && m_collider[target])
					{
						Visit(from, queue, cell, target);
					}
				}
			}
		}
		if (from[goal] == -1)
		{
			return false;
		}
		for (int cell = goal; ; cell = from[cell])
		{
			m_path.Insert(0, cell / m_width);
			m_path.Insert(0, cell % m_width);
			if (cell == start)
			{
				break;
			}
		}
		m_includesStart = true;
		return true;
	}

	private static void Visit(int[] from, Queue<int> queue, int cell, int next)
	{
		if (from[next] == -1)
		{
			from[next] = cell;
			queue.Enqueue(next);
		}
	}

	private bool IsInside(int x, int y)
	{
		return x >= 0 && y >= 0 && x < m_width && y < m_height;
	}

	private bool IsWalkable(int x, int y)
	{
		return IsInside(x, y) && m_collider[y * m_width + x];
	}

	public void ClearPath()
	{
		m_path.Clear();
		m_includesStart = false;
	}
}
