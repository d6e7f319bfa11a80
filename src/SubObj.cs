/// <summary>
/// A named part of an object with its own word; its rectangle in each frame is the frame's
/// m_subObjRects entry of the same index.
/// </summary>
public class SubObj
{
	public Obj m_obj;
	public string m_uid = string.Empty;
	public Term m_word;
}
