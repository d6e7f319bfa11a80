using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The sample's dialog played by frames, with clicks through InputManager: from the root (a line, a
/// choice answered before a jump to the root, a quitting choice) and from line 10 (a never-hidden
/// choice, an empty-text choice, a sayer absent from the scene, running out); the subtitle time per
/// option.
/// </summary>
public class DialogTests
{
	private static void Frame(Game game)
	{
		TestGame.Frames(game, 1);
	}

	private static void Click(Game game, Point p)
	{
		Input.mousePosition = new Vector3(G.m_rectViewport.x + (p.x + 0.5f) * G.m_rectViewport.width / game.m_rectCamera.width,
			G.m_screenSize.height - G.m_rectViewport.y - (p.y + 0.5f) * G.m_rectViewport.height / game.m_rectCamera.height, 0f);
		Input.SetMouseButton(0, true);
		Frame(game);
		Input.SetMouseButton(0, false);
	}

	/// <summary>What the dialog shows: "sayer: line" (the global object is "top"), "[choice|...]", "closed", or "" between lines.</summary>
	private static string Shown(Game game)
	{
		MenuDialog dialog = game.m_csMenuDialog;
		if (!dialog.IsOpen())
			return "closed";
		if (dialog.m_isPlayerChoicesActive)
			return "[" + string.Join("|", dialog.m_listChoiceRect.Select(r => r.m_text)) + "]";
		SceneObj sayer = dialog.m_sayer;
		return (sayer.m_sayText == string.Empty) ? string.Empty : ((sayer.m_obj == null) ? "top" : sayer.m_obj.m_uid) + ": " + sayer.m_sayText;
	}

	private string m_last;

	/// <summary>Each step is the next thing shown, or "> text" to click that choice half a second after it shows.</summary>
	private void Play(Game game, params string[] steps)
	{
		foreach (string step in steps)
		{
			if (step.StartsWith("> "))
			{
				for (int i = 0; i < 30; i++)
					Frame(game);
				Click(game, game.m_csMenuDialog.m_listChoiceRect.First(r => r.m_text == step.Substring(2)).m_rectangle.Center());
				continue;
			}
			bool moved = false;
			for (int i = 0; i < 1000 && !(moved && Shown(game) != string.Empty); i++)
			{
				Frame(game);
				moved |= Shown(game) != m_last;
			}
			m_last = Shown(game);
			Assert.Equal(step, m_last);
		}
	}

	[Fact]
	public void FromRoot_AnswerThenJumpToRoot_UsedChoiceGone_QuitRunsCloseActions_ThenRunsOut()
	{
		Game game = TestGame.NewGame();
		game.StartDialog("dlg1", 0);
		Play(game, "obj_friend: Hello there.");
		Assert.Contains(Graphics.log, l => l.StartsWith("mesh shader=AGE/Text") && l.EndsWith("quads=11"));
		Play(game, "[Who are you?|Bye.]");
		Assert.Equal(2, Graphics.log.Count(l => l.StartsWith("mesh shader=AGE/Text")));
		Play(game, "> Who are you?", "obj_hero: Who are you?", "obj_friend: I am your old friend from the house over there.",
			"obj_friend: Hello there.", "[Bye.]", "> Bye.", "obj_hero: Bye.", "closed");
		Assert.Equal("1", game.GetVariable("talked").m_value);
		game.StartDialog("dlg1", 0);
		Play(game, "obj_friend: Hello there.", "closed");
	}

	[Fact]
	public void FromLine10_NeverHiddenChoiceStays_EmptyTextChoiceIsChosen_AbsentSayerIsTheGlobalObject()
	{
		Game game = TestGame.NewGame();
		game.StartDialog("dlg1", 10);
		Play(game, "obj_friend: What now?", "[Again.|Tell me.|Bye.]", "> Again.", "obj_hero: Again.", "obj_friend: What now?",
			"[Again.|Tell me.|Bye.]", "> Tell me.", "obj_hero: Tell me.", "obj_friend: Listen.", "top: Nothing more was said.", "closed");
		game.StartDialog("dlg1", 10);
		Play(game, "obj_friend: What now?", "[Again.|Bye.]", "> Bye.", "obj_hero: Bye.", "closed");
	}

	[Fact]
	public void SubtitleTime_PerOption_ManualLastsUntilClicked_NoneDrawsNoText()
	{
		Game game = TestGame.NewGame();
		SceneObj friend = game.GetCurrentScene().GetObject("obj_friend");
		foreach ((SUBTITLE option, float time) in new[] { (SUBTITLE.SLOW, 4.4f), (SUBTITLE.NONE, 2f), (SUBTITLE.MANUAL, -1f) })
		{
			game.m_subtitle = option;
			game.StartDialog("dlg1", 4); // ten words
			Assert.Equal(time, friend.m_sayTime, 3);
			Frame(game);
			Assert.Equal(option != SUBTITLE.NONE, Graphics.log.Any(l => l.StartsWith("mesh shader=AGE/Text")));
		}
		for (int i = 0; i < 500; i++)
			Frame(game);
		Assert.Equal("obj_friend: I am your old friend from the house over there.", Shown(game));
		Click(game, new Point(320, 100));
		Play(game, "obj_friend: Hello there.");
	}
}
