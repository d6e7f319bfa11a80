/// <summary>
/// A take animation: the object's icon flies from the player to the inventory button. m_time is 0
/// before it starts, negative while it waits, and its start time once it flies.
/// </summary>
public class Taker
{
	public Obj m_obj;
	public int m_xView;
	public int m_yView;
	public float m_time;
}
