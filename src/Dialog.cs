using System.Collections.Generic;

/// <summary>
/// A dialog: a tree of sentences under m_firstSentence, found by index through m_mapRootSentences.
/// Its state is which sentences are still available and which were said.
/// </summary>
public class Dialog
{
	public string m_uid = string.Empty;
	public Sentence m_firstSentence;
	public Dictionary<int, Sentence> m_mapRootSentences = new Dictionary<int, Sentence>();
	public int[] m_lockPhrases;
	public Actions m_onShow;
	public Actions m_onClose;

	public Sentence GetSentence(int index)
	{
		Sentence sentence;
		if (!m_mapRootSentences.TryGetValue(index, out sentence))
		{
			return null;
		}
		return sentence;
	}

	/// <summary>
	/// A sentence key reached at the end of a line makes that sentence available again.
	/// </summary>
	public void EvaluateAt(int index)
	{
		Sentence sentence = GetSentence(index);
		if (sentence != null)
		{
			sentence.m_isAvailable = true;
		}
	}

	public void Reset()
	{
		foreach (Sentence sentence in m_mapRootSentences.Values)
		{
			sentence.m_isAvailable = true;
			sentence.m_visited = false;
		}
	}

	public void Save(JsonObj json)
	{
		json.AddString("uid", m_uid);
		JsonArray sentences = json.AddArray("sentences");
		foreach (Sentence sentence in m_mapRootSentences.Values)
		{
			JsonObj jsonSentence = sentences.AddObj();
			jsonSentence.AddLong("index", sentence.m_index);
			jsonSentence.AddBool("available", sentence.m_isAvailable);
			jsonSentence.AddBool("visited", sentence.m_visited);
		}
	}

	public void LoadBinary(Asset asset)
	{
		int count = asset.ReadUInt();
		for (int i = 0; i < count; i++)
		{
			Sentence sentence = GetSentence(asset.ReadInt());
			bool available = asset.ReadBool();
			bool visited = asset.ReadBool();
			if (sentence != null)
			{
				sentence.m_isAvailable = available;
				sentence.m_visited = visited;
			}
		}
	}

	public void LoadJson(JsonObj json)
	{
		JsonArray sentences = json.GetArray("sentences", false);
		for (int i = 0; sentences != null && i < sentences.Count(); i++)
		{
			JsonObj jsonSentence = sentences.GetObj(i);
			Sentence sentence = (jsonSentence == null) ? null : GetSentence(jsonSentence.GetInt("index"));
			if (sentence != null)
			{
				sentence.m_isAvailable = jsonSentence.GetBool("available");
				sentence.m_visited = jsonSentence.GetBool("visited");
			}
		}
	}
}
