using UnityEngine;

/// <summary>
/// An object of the game: its words, icon sprites, sub-objects, animations and events. Objects
/// with a base name share the base's sprites, animations and sub-objects (see ReadElements).
/// </summary>
public class Obj
{
	public string m_uid = string.Empty;
	public string m_baseName = string.Empty;
	public Obj m_inheritedObj;
	public int m_defaultOrientation;
	public int m_defaultAnimId;
	public int m_costumeIconAnim;
	public int m_costumeIconAnimTiming;
	public bool m_debug;
	public Color m_color;
	public Term m_word;
	public bool m_esyncDel;
	public bool m_backGround;
	public bool m_skipHitBox;
	public int m_sizeFactor;
	public int m_grpActRange;
	public bool m_delayManagement;
	public float m_delayMin;
	public float m_delayMax;
	public bool m_effectsManagement;
	public float m_delayFX;
	public Sprite m_sprite;
	public Sprite m_spriteEffect;
	public SubObj[] m_subObjs;
	public Anim[] m_anims;
	public Sprite[] m_animAssets;
	public UserEvent[] m_usersEvents;
	public bool m_hideFlag;

	public Anim GetAnim(string uid)
	{
		for (int i = 0; i < m_anims.Length; i++)
		{
			if (m_anims[i] != null && G.Compare(m_anims[i].m_uid, uid) == 0)
			{
				return m_anims[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The player that this object embodies, if any.
	/// </summary>
	public Player GetPlayer()
	{
		for (int i = 1; i < G.instance.m_players.Length; i++)
		{
			if (G.instance.m_players[i].m_obj == this)
			{
				return G.instance.m_players[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Same matching rules as Player.CallEvent: exact pair, swapped pair for type 5 with twice, then
	/// (param1, "*") and ("*", "*") when nothing matched and alreadyFound is false.
	/// </summary>
	public bool CallEvent(int type, string param1, string param2, bool alreadyFound, bool twice)
	{
		bool found = Run(type, param1, param2);
		if (twice && type == 5)
		{
			found |= Run(type, param2, param1);
		}
		if (!found && !alreadyFound)
		{
			found = Run(type, param1, "*") || Run(type, "*", "*");
		}
		return found;
	}

	private bool Run(int type, string param1, string param2)
	{
		bool found = false;
		for (int i = 0; i < m_usersEvents.Length; i++)
		{
			if (m_usersEvents[i].m_type == type && G.Compare(m_usersEvents[i].m_param1, param1) == 0 && G.Compare(m_usersEvents[i].m_param2, param2) == 0)
			{
				found = true;
				m_usersEvents[i].m_actions.Execute();
			}
		}
		return found;
	}

	public void Reset()
	{
		m_hideFlag = false;
	}

	public void Save(JsonObj json)
	{
		json.AddString("uid", m_uid);
		json.AddBool("hide", m_hideFlag);
	}

	public void LoadBinary(Asset asset)
	{
		m_hideFlag = asset.ReadBool();
	}

	public void LoadJson(JsonObj json)
	{
		m_hideFlag = json.GetBool("hide");
	}
}
