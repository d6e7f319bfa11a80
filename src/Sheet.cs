using System.Collections.Generic;

/// <summary>
/// A walk sheet: the cells of one direction of a scene object, with the routers built from them.
/// </summary>
public class Sheet
{
	public SceneCell[] m_cells;
	public Dictionary<int, SceneCell> m_mapCellByIndex;
	public Dictionary<string, SceneCell> m_mapCellByCellName;
	public SceneCell[] m_takableCells;
	public Router m_RouterObstacles;
	public Router m_RouterObstacles2;
}
