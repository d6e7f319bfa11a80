using System.Collections.Generic;

/// <summary>
/// Path finding over a walk sheet's grid: m_collider marks walkable cells (row-major, m_width
/// wide), m_bridges links a cell to far cells. _435 holds the current path as x,y cell pairs, and
/// _443 tells that its first cell is the one the walker stands on.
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
	public List<int> _435 = new List<int>();
	public bool _443;

	public void Init(int width, int height)
	{
		m_width = width;
		m_height = height;
		m_collider = new bool[width * height];
		m_bridges = new Bridge[width * height];
	}

	public void __307()
	{
		_435.Clear();
		_443 = false;
	}
}
