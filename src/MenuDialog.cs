/*
 * Runs an open dialogue; the menu counts as open exactly while m_dialog is non-null. Next walks
 * the sentence tree, finds the speaker, and either has it say a line or switches to showing the
 * player's choices. Update advances automatically once the speaker stops saying; while choices are
 * shown, it tracks the hovered choice and scrolls text too wide for the screen.
 * CreatePlayerChoiceRectangles stacks the choices upward from the bottom of the camera rectangle,
 * OnClick maps a click to a choice and feeds it to Next, and Draw paints a black backdrop and the
 * choice text. Quit clears this state and notifies the dialog's close callback and the active
 * scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MenuDialog : Menu
{
	/// <summary>
	/// Only the choice under the mouse can scroll, and only when it is wider than the camera width
	/// minus the 20 px margin. Example: camera width 320 and choice width 400 allow a scroll of at
	/// most 400 − 300 = 100 px.
	/// </summary>
	public override void Update()
	{
		if (this.IsOpen())
		{
			if (this.m_isPlayerChoicesActive)
			{
				int hoverIndex = -1;
				for (int i = 0; i < this.m_listChoiceRect.Count; i++)
				{
					if (this.m_listChoiceRect[i].m_rectangle.Contains(G.instance.m_mouseX, G.instance.m_mouseY))
					{
						hoverIndex = i;
						break;
					}
				}
				int hoverWidth = 0;
				if (hoverIndex != -1)
				{
					hoverWidth = this.m_listChoiceRect[hoverIndex].m_size.x;
				}
				// Moving to another choice restarts its scroll from 0; with nothing hovered,
				// hoverWidth stays 0, so m_scrollIndex becomes -1.
				if (hoverIndex != this.m_scrollIndex)
				{
					this.m_scrollOffset = 0f;
					this.m_scrollIndex = ((hoverWidth <= G.instance.m_rectCamera.width - TEXT_OFFSET_X) ? -1 : hoverIndex);
				}
				if (this.m_scrollIndex != -1)
				{
					// The speed scales with glyph height relative to camera height and is
					// multiplied by delta time, so the scroll rate does not depend on frame rate.
					float scrollSpeed = G.instance.GetFont().m_scale * G.instance.GetFont().m_glyphHeight / G.instance.m_rectCamera.height * 2000f;
					this.m_scrollOffset += G.instance.m_deltaTime * scrollSpeed;
					float maxScroll = hoverWidth - (G.instance.m_rectCamera.width - TEXT_OFFSET_X);
					if (this.m_scrollOffset > maxScroll)
					{
						this.m_scrollOffset = maxScroll;
					}
				}
			}
			else if (this.m_sayer != null && !this.m_sayer.IsSaying())
			{
				// The speaker has finished, so Next with no target lets the current sentence
				// choose what follows.
				this.Next(null, false, false);
				this.m_scrollIndex = -1;
			}
		}
		base.Update();
	}

	/// <summary>
	/// Also zeroes m_startCount, which Next compares before and after an onNext callback.
	/// </summary>
	public void Exit()
	{
		this.Quit();
		this.m_startCount = 0;
	}

	/// <summary>
	/// Does nothing when already closed. onClose runs before m_dialog is cleared, so IsOpen is
	/// still true inside that callback.
	/// </summary>
	public void Quit()
	{
		if (!this.IsOpen())
		{
			return;
		}
		if (this.m_sayer != null)
		{
			this.m_sayer.Quit();
		}
		this.m_dialog.m_onClose.Execute();
		this.m_dialog = null;
		this.m_sayer = null;
		this.m_sentence = null;
		this.m_isPlayerChoicesActive = false;
		this.m_isNoChoices = false;
		this.m_scrollIndex = -1;
		this.m_scrollOffset = 0f;
		this.m_lastAdvanceTime = 0f;
		this.m_sayerId = 0;
		Scene activeScene = G.instance.GetCurrentScene();
		if (activeScene != null)
		{
			activeScene.OnDialogueClose();
		}
	}

	public bool IsOpen()
	{
		return this.m_dialog != null;
	}

	/// <summary>
	/// sentence is an explicit target, or null to follow the tree. byUser makes the resolved
	/// sentence speak at once without showing choices. init skips the handling that finishes the
	/// current sentence.
	/// </summary>
	public void Next(Sentence sentence, bool byUser, bool init)
	{
		if (!this.IsOpen())
		{
			return;
		}
		// OnClick ignores clicks within 0.5 s of this timestamp.
		this.m_lastAdvanceTime = G.instance.m_timeManual;
		if (!init)
		{
			this.m_sentence.m_visited = true;
			if (this.m_sentence.m_endTimelineKeys != null)
			{
				for (int i = 0; i < this.m_sentence.m_endTimelineKeys.Length; i++)
				{
					this.m_sentence.m_dialog.EvaluateAt(this.m_sentence.m_endTimelineKeys[i]);
				}
			}
		}
		if (!init && this.m_sentence.m_onNextFunc != null)
		{
			// The callback may close the dialogue or change m_startCount; either way this call
			// stops, so it does not overwrite the newer state.
			int startCount = this.m_startCount;
			this.m_sentence.m_onNextFunc.Execute();
			if (!this.IsOpen() || startCount != this.m_startCount)
			{
				return;
			}
		}
		if (!init && this.m_sentence.m_isTriggered)
		{
			// A triggered sentence marks itself and each player-choice ancestor unavailable, and
			// unavailable children get no choice rectangle.
			for (Sentence node = this.m_sentence; node != null; node = node.m_parent)
			{
				if (node.m_isPlayerChoice)
				{
					node.m_isAvailable = false;
				}
			}
		}
		if (!init && this.m_sentence.m_finalSentence)
		{
			this.Quit();
			return;
		}
		// A jump index overrides the passed target: -1 restarts at the first sentence, and any
		// other nonzero value looks a sentence up by index.
		if (!init && this.m_sentence.m_jumpIndex != 0)
		{
			if (this.m_sentence.m_jumpIndex == -1)
			{
				sentence = this.m_dialog.m_firstSentence;
			}
			else
			{
				sentence = this.m_dialog.GetSentence(this.m_sentence.m_jumpIndex);
			}
		}
		// A triggered sentence without a jump returns to the first sentence and forces byUser, so
		// that sentence is spoken directly.
		if (!init && this.m_sentence.m_isTriggered && this.m_sentence.m_jumpIndex == 0)
		{
			sentence = this.m_dialog.m_firstSentence;
			byUser = true;
		}
		// Kept so a dead end can be detected later: no requested target and a search that lands
		// back on the same sentence makes the dialogue quit.
		Sentence prevSentence = this.m_sentence;
		Sentence requestedTarget = sentence;
		// With no target the first child is used, or else the next ancestor that has children; a
		// player choice whose parent has no available children is skipped the same way.
		if (sentence == null && this.m_sentence.m_children != null)
		{
			sentence = this.m_sentence.m_children[0];
		}
		if (sentence == null)
		{
			sentence = this.m_sentence.GetNextParentWithChildren();
		}
		else if (sentence.m_isPlayerChoice && sentence.m_parent.GetNumOfChildrenAvailable() == 0)
		{
			sentence = sentence.GetNextParentWithChildren();
		}
		if (sentence == null)
		{
			this.Quit();
			return;
		}
		this.m_sentence = sentence;
		this.m_isNoChoices = ((this.m_sentence != null) ? this.m_sentence.m_isNoChoices : false);
		this.m_sayer = this.m_sentence.GetSayer();
		if (this.m_sayer == null)
		{
			this.Quit();
			return;
		}
		if (byUser)
		{
			// A chosen choice is hidden unless marked neverHide. A doNotSay sentence is not spoken
			// and recursion moves straight past it.
			if (this.m_sentence.m_isPlayerChoice && !this.m_sentence.m_neverHide)
			{
				this.m_sentence.Hide();
			}
			this.m_isPlayerChoicesActive = false;
			if (!this.m_sentence.m_doNotSay)
			{
				// Say returns the id kept for the next call; OnClick sets it to the picked choice
				// index just before calling Next, so Say receives that index.
				this.m_sayerId = this.m_sayer.Say(this.m_sentence, this.m_sayerId);
				return;
			}
			this.Next(null, false, false);
			return;
		}
		else
		{
			// On an unavailable choice, siblings are scanned in order. An available choice stops
			// the scan. An unavailable choice with empty text moves to the child after it, and the
			// dialogue quits if it was the last. The first available non-choice sibling becomes
			// current unless it is final.
			if (this.m_sentence.m_isPlayerChoice && !this.m_sentence.m_isAvailable && this.m_sentence.m_parent != null)
			{
				for (int j = 0; j < this.m_sentence.m_parent.m_children.Length; j++)
				{
					Sentence siblingSentence = this.m_sentence.m_parent.m_children[j];
					if (siblingSentence.m_isPlayerChoice)
					{
						if (siblingSentence.m_isAvailable)
						{
							break;
						}
						if (siblingSentence.m_optionVerbLanguages.GetText().Length == 0)
						{
							if (j + 1 == this.m_sentence.m_parent.m_children.Length)
							{
								this.Quit();
								return;
							}
							this.m_sentence = this.m_sentence.m_parent.m_children[j + 1];
							this.m_sayer = this.m_sentence.GetSayer();
							if (this.m_sayer == null)
							{
								this.Quit();
								return;
							}
						}
					}
					else if (siblingSentence.m_isAvailable)
					{
						if (siblingSentence.m_finalSentence)
						{
							this.Quit();
							return;
						}
						this.m_sentence = siblingSentence;
						this.m_sayer = this.m_sentence.GetSayer();
						if (this.m_sayer == null)
						{
							this.Quit();
							return;
						}
						break;
					}
				}
			}
			if (!this.m_sentence.m_isPlayerChoice)
			{
				if (requestedTarget == null && this.m_sentence == prevSentence)
				{
					this.Quit();
					return;
				}
				// A sentence with no parent is re-entered as byUser, so it is spoken without its
				// siblings being checked.
				if (this.m_sentence.m_parent == null)
				{
					this.Next(this.m_sentence, true, false);
					return;
				}
				this.m_isPlayerChoicesActive = false;
				this.m_sayerId = this.m_sayer.Say(this.m_sentence, this.m_sayerId);
				return;
			}
			else
			{
				// A choice with empty option text is spoken as if picked. Otherwise m_sentence
				// moves up to the parent, so ChoiceRectangle.m_parentId indexes its children.
				if (this.m_sentence.m_optionVerbLanguages.GetText().Length == 0)
				{
					this.Next(this.m_sentence, true, false);
					return;
				}
				this.m_isPlayerChoicesActive = true;
				this.m_sentence = this.m_sentence.m_parent;
				this.CreatePlayerChoiceRectangles();
				return;
			}
		}
	}

	/// <summary>
	/// Reverse iteration plus insertion at index 0 leaves the list ordered top to bottom in child
	/// order. Each row sits directly on the previous one's top. Example: camera bottom 240 and rows
	/// 16 px high give y = 204, then 188.
	/// </summary>
	public void CreatePlayerChoiceRectangles()
	{
		this.m_listChoiceRect = new List<ChoiceRectangle>();
		if (!this.m_isPlayerChoicesActive)
		{
			return;
		}
		int rowBottom = G.instance.m_rectCamera.Bottom() - TEXT_OFFSET_Y;
		for (int i = this.m_sentence.m_children.Length - 1; i >= 0; i--)
		{
			if (this.m_sentence.m_children[i].m_isAvailable && this.m_sentence.m_children[i].m_isPlayerChoice)
			{
				bool growUpward = this.m_sentence.m_children[i].m_growUpward;
				string[] choices = this.m_sentence.m_children[i].m_optionVerbLanguages.GetChoices();
				for (int j = choices.Length - 1; j >= 0; j--)
				{
					if (growUpward)
					{
						// For a growUpward child, j is replaced with G.Random(choices.Length) and
						// the loop breaks after one rectangle, so only one of its choices appears.
						j = G.Random(choices.Length);
					}
					ChoiceRectangle choiceRectangle = new ChoiceRectangle();
					choiceRectangle.m_parentId = i;
					choiceRectangle.m_id = j;
					choiceRectangle.m_text = choices[j];
					choiceRectangle.m_size = G.instance.GetFont().GetTextSize(choiceRectangle.m_text);
					choiceRectangle.m_rectangle.width = choiceRectangle.m_size.x;
					choiceRectangle.m_rectangle.height = choiceRectangle.m_size.y;
					choiceRectangle.m_rectangle.x = TEXT_OFFSET_X;
					choiceRectangle.m_rectangle.y = rowBottom - choiceRectangle.m_rectangle.height;
					this.m_listChoiceRect.Insert(0, choiceRectangle);
					rowBottom = choiceRectangle.m_rectangle.y;
					if (growUpward)
					{
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Clicks within 0.5 s of the last advance are ignored. A hit passes the choice index and its
	/// child to Next as a user pick; without choices, a click calls the sayer's Quit.
	/// </summary>
	public void OnClick(int x, int y)
	{
		float clickDelay = 0.5f;
		if (this.IsOpen() && G.instance.m_timeManual - this.m_lastAdvanceTime > clickDelay)
		{
			if (this.m_isPlayerChoicesActive)
			{
				bool clickMissed = true;
				for (int i = 0; i < this.m_listChoiceRect.Count; i++)
				{
					if (this.m_listChoiceRect[i].m_rectangle.Contains(x, y))
					{
						clickMissed = false;
						this.m_sayerId = this.m_listChoiceRect[i].m_id;
						this.Next(this.m_sentence.m_children[this.m_listChoiceRect[i].m_parentId], true, false);
						this.m_scrollIndex = -1;
						break;
					}
				}
				// Missed clicks are ignored in no-choices mode, and quit when the list is empty.
				// With the dialog end button enabled, only a click on it (the last inventory
				// slot) quits; otherwise any missed click quits.
				if (clickMissed)
				{
					if (this.m_isNoChoices)
					{
						return;
					}
					if (this.m_listChoiceRect.Count == 0)
					{
						this.Quit();
						return;
					}
					if (G.instance.m_dialogEndEnabled)
					{
						if (G.instance.m_rectInventory[G.instance.m_rectInventory.Length - 1].Contains(x, y))
						{
							this.Quit();
							return;
						}
					}
					else
					{
						this.Quit();
						return;
					}
				}
			}
			else if (this.m_sayer != null)
			{
				this.m_sayer.Quit();
				this.m_scrollIndex = -1;
			}
		}
	}

	/// <summary>
	/// The backdrop spans from 8 px above the topmost choice to the camera bottom, or the whole
	/// height when there are none. Choices whose child became unavailable are skipped, and the
	/// hovered choice uses the border color.
	/// </summary>
	public override void Draw()
	{
		if (this.IsOpen() && this.m_isPlayerChoicesActive)
		{
			int backTop = (this.m_listChoiceRect.Count == 0) ? 0 : (this.m_listChoiceRect[0].m_rectangle.y - 8);
			G.m_graphicsDevice.Draw(G.m_blackMaterial, new Rectangle(0, backTop, G.instance.m_rectCamera.width, G.instance.m_rectCamera.height - backTop), 1f);
			for (int i = 0; i < this.m_listChoiceRect.Count; i++)
			{
				if (this.m_sentence.m_children[this.m_listChoiceRect[i].m_parentId].m_isAvailable && this.m_sentence.m_children[this.m_listChoiceRect[i].m_parentId].m_isPlayerChoice)
				{
					Color colWrite = this.m_listChoiceRect[i].m_rectangle.Contains(G.instance.m_mouseX, G.instance.m_mouseY) ? G.instance.m_subtitlePhysicalBorderColorDialog : G.instance.m_subtitleTextColorDialog;
					int scrollX = (i == this.m_scrollIndex) ? ((int)this.m_scrollOffset) : 0;
					G.instance.GetFont().DrawText(this.m_listChoiceRect[i].m_text, this.m_listChoiceRect[i].m_rectangle.x - scrollX, this.m_listChoiceRect[i].m_rectangle.y, colWrite, false);
				}
			}
		}
		base.Draw();
	}

	/// <summary>
	/// Left margin for choice text, also subtracted from the camera width when deciding whether a
	/// choice must scroll.
	/// </summary>
	private const int TEXT_OFFSET_X = 20;

	private const int TEXT_OFFSET_Y = 20;

	/// <summary>
	/// Next compares this before and after an onNext callback to tell whether a new dialogue run
	/// replaced the current one.
	/// </summary>
	public int m_startCount;

	public Dialog m_dialog;

	public SceneObj m_sayer;

	public Sentence m_sentence;

	public bool m_isPlayerChoicesActive;

	public bool m_isNoChoices;

	/// <summary>
	/// Index into m_listChoiceRect of the choice being scrolled, or -1 for none.
	/// </summary>
	public int m_scrollIndex;

	public float m_scrollOffset;

	public float m_lastAdvanceTime;

	public int m_sayerId;

	/// <summary>
	/// Choice rectangles ordered top to bottom; m_parentId indexes m_sentence's children and m_id
	/// indexes that child's choices.
	/// </summary>
	public List<ChoiceRectangle> m_listChoiceRect;
}
