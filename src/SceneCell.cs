using System.Collections.Generic;

/// <summary>
/// One cell of a walk sheet, as read from the data.
/// </summary>
public class SceneCell
{
	public SceneObj m_sheet;
	public string m_uid = string.Empty;
	public int m_blocksXIndex;
	public int m_blocksYIndex;
	public bool m_cellTakable;
	public bool m_cellPathable;
	public string m_cellObstacleForColor;
	public float m_opacity;
	public float m_blur;
	public List<int> m_cellBridges;
	public string m_cellEnterDirection;
	public bool[] m_cellDirLocks = new bool[8];
	public string m_commonPathLock;
	public int m_commonPathLockDir;
	public string m_commonPathLockValue;
	public sbyte m_commonPathLockValueFactor;
	public string m_northPathLock;
	public int m_northPathLockDir;
	public string m_northPathLockValue;
	public sbyte m_northPathLockValueFactor;
	public string m_westPathLock;
	public int m_westPathLockDir;
	public string m_westPathLockValue;
	public sbyte m_westPathLockValueFactor;
	public string m_commonOrientationLock;
	public string m_commonOrientationLockOldStyle;
	public int m_commonOrientationLockValue;
	public string m_commonOrientationLockInteractive;
	public sbyte m_commonOrientationLockInteractiveFalseHack;
	public string m_northOrientationLock;
	public string m_northOrientationLockOldStyle;
	public int m_northOrientationLockValue;
	public string m_northOrientationLockInteractive;
	public sbyte m_northOrientationLockInteractiveFalseHack;
}
