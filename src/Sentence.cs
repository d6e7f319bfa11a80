/// <summary>
/// A line of a dialog. Player choices (m_isPlayerChoice) are offered among their siblings; a used
/// choice hides itself unless m_neverHide. m_jumpIndex moves to another sentence after the line
/// (-1: the root), m_isTriggered uses up the line and its choice ancestors, m_finalSentence ends
/// the dialog.
/// </summary>
public class Sentence
{
	public Dialog m_dialog;
	public Sentence m_parent;
	public Sentence[] m_children;
	public int m_index;
	public int m_ownerIndex;
	public bool m_isPlayerChoice;
	public bool m_optionOverrideReactivate;
	public int m_jumpIndex;
	public int[] m_endTimelineKeys;
	public bool m_isTriggered;
	public int m_onShow;
	public int m_onSuccess;
	public bool m_autoChoose;
	public string m_optionVerb = string.Empty;
	public bool m_doNotSay;
	public bool m_neverHide;
	public bool m_timer;
	public int m_timerValueFactor;
	public string m_phrase = string.Empty;
	public bool m_finalSentence;
	public string m_remarkCharacter = string.Empty;
	public bool m_noDialogContextualSubtitlePlayer;
	public string m_remarkAnim = string.Empty;
	public bool m_noDialogContextualSubtitleDialog;
	public bool m_cinematicFileNames;
	public Term m_optionVerbLanguages;
	public Actions m_onNextFunc;
	public SentenceVoice m_voice;
	public bool m_isAvailable = true;
	public bool m_visited;
	public bool m_growUpward;
	public bool m_isNoChoices;

	public int GetNumOfChildrenAvailable()
	{
		int count = 0;
		for (int i = 0; m_children != null && i < m_children.Length; i++)
		{
			if (m_children[i].m_isAvailable)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// The line to go on with after a line without children: the first child of the nearest
	/// ancestor with an available child, or null. From a used choice there MenuDialog.Next offers
	/// its available siblings; getting the same line back means the dialog has run out.
	/// </summary>
	public Sentence GetNextParentWithChildren()
	{
		for (Sentence parent = m_parent; parent != null; parent = parent.m_parent)
		{
			if (parent.GetNumOfChildrenAvailable() > 0)
			{
				return parent.m_children[0];
			}
		}
		return null;
	}

	/// <summary>
	/// The scene object named by the sentence; a sentence naming nobody is the current player's,
	/// and one naming an object absent from the scene is said by the scene's global object (at the
	/// top of the screen).
	/// </summary>
	public SceneObj GetSayer()
	{
		Scene scene = G.instance.GetCurrentScene();
		if (scene == null)
		{
			return null;
		}
		SceneObj sayer = scene.GetObject(m_remarkCharacter);
		return (sayer != null) ? sayer : (m_remarkCharacter == string.Empty) ? G.instance.GetCurrentSceneObj() : scene.m_globalObj;
	}

	public void Hide()
	{
		m_isAvailable = false;
	}
}
