using System.Collections.Generic;

/// <summary>
/// The game's scenario: boxes (steps of the story) that actions mark as played.
/// </summary>
public class Scenario
{
	public List<Box> m_boxes = new List<Box>();

	public void Read(Asset asset)
	{
		int count = asset.ReadUInt();
		for (int i = 0; i < count; i++)
		{
			Box box = new Box();
			box.m_id = asset.ReadInt();
			m_boxes.Add(box);
		}
	}

	public Box GetBox(int id)
	{
		for (int i = 0; i < m_boxes.Count; i++)
		{
			if (m_boxes[i].m_id == id)
			{
				return m_boxes[i];
			}
		}
		return null;
	}

	public void Reset()
	{
		for (int i = 0; i < m_boxes.Count; i++)
		{
			m_boxes[i].m_played = false;
		}
	}

	public void Save(JsonObj json)
	{
		JsonArray played = json.AddArray("played");
		for (int i = 0; i < m_boxes.Count; i++)
		{
			if (m_boxes[i].m_played)
			{
				played.AddLong(m_boxes[i].m_id);
			}
		}
	}

	public void LoadBinary(Asset asset)
	{
		int count = asset.ReadUInt();
		for (int i = 0; i < count; i++)
		{
			Box box = GetBox(asset.ReadInt());
			if (box != null)
			{
				box.m_played = true;
			}
		}
	}

	public void LoadJson(JsonObj json)
	{
		JsonArray played = json.GetArray("played", false);
		for (int i = 0; played != null && i < played.Count(); i++)
		{
			Box box = GetBox(played.GetInt(i));
			if (box != null)
			{
				box.m_played = true;
			}
		}
	}

	/// <summary>
	/// Boxes change only through actions; nothing runs on its own each frame.
	/// </summary>
	public void Update()
	{
	}
}
