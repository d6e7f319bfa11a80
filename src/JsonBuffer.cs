/// <summary>
/// Wraps a char array with a movable read offset; ReadChar peeks relative to that offset and
/// returns '\0' once offset plus index reaches the array length.
/// </summary>
public struct JsonBuffer
{
	public JsonBuffer(int size)
	{
		data = new char[size];
		this.offset = 0;
	}

	public char ReadChar(int index=0)
	{
		if (this.offset + index >= this.data.Length)
		{
			return '\0';
		}
		return this.data[this.offset + index];
	}

	public bool HasReachedEnd()
	{
		return this.offset >= this.data.Length;
	}

	public void Set(int index)
	{
		this.offset = index;
	}

	public int GetOffset()
	{
		return this.offset;
	}

	public void Add(int count)
	{
		this.offset += count;
	}

	public char[] data;

	private int offset;
}
