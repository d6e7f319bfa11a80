/*
 * Drives a game built by TestGame.NewGame through scene changes, frame steps and directly built
 * Actions, then checks game, scene and variable state. Each test builds its own game, and the
 * private helpers wrap a single command in an Actions list or a UserEvent, so a test can script
 * one effect without scene data.
 */
using Xunit;

/// <summary>
/// The game's logic as data: scene1's enter chain (delay, fade, shake, box), scene2's goal across
/// a goal delay, a stale goal delay after a restart, and the event dispatch rules.
/// </summary>
public class ActionTests
{
	[Fact]
	public void EnterChain_DelayFiresThenFadeThenShakeEndsWithItsEvent()
	{
		Game game = TestGame.NewGame();
		game.ChangeScene("scene1");
		Assert.Equal(0, game.GetCurrentScene().GetObject("obj_key").m_iDisplay);
		Assert.Single(game.GetCurrentScene().m_delays);
		// The checks pin the delay's expiry between frames 20 and 30: there is no fade after 20
		// frames and there is one by 30.
		TestGame.Frames(game, 20);
		Assert.Equal(0, game.m_fade);
		TestGame.Frames(game, 10);
		Assert.NotEqual(0, game.m_fade);
		// By frame 40 the shake has begun while box 1 is still unplayed.
		TestGame.Frames(game, 10);
		Assert.NotEqual(0, game.m_shake);
		Assert.False(game.IsBoxPlayed(1));
		// By frame 80 fade and shake are both back to 0 and box 1 has played, so the box waits for
		// the shake to end.
		TestGame.Frames(game, 40);
		Assert.Equal(0, game.m_fade);
		Assert.Equal(0, game.m_shake);
		Assert.True(game.IsBoxPlayed(1));
	}

	[Fact]
	public void Goal_RunsItsStatesInOrder_AStaleGoalDelayIsIgnored_AFailedConditionEndsIt()
	{
		Game game = TestGame.NewGame();
		game.ChangeScene("scene2");
		Assert.Equal("1", game.GetVariable("goal").m_value);
		Assert.Null(game.GetVariable("frames2"));
		TestGame.Frames(game, 30);
		Assert.Equal("2", game.GetVariable("goal").m_value);
		Assert.Equal("1", game.GetVariable("frames2").m_value);

		Goal goal = game.GetCurrentScene().GetGoal("goal1");
		goal.Start();
		// Each Start adds a delay; the first one belongs to the earlier run and becomes stale once
		// the goal restarts.
		Delay stale = game.GetCurrentScene().m_delays[0];
		goal.Start();
		// Removing the delay added by the second Start leaves only the stale one queued.
		game.GetCurrentScene().m_delays.Remove(game.GetCurrentScene().m_delays[1]);
		// Resetting goal to 0 makes any state change visible; it is still 0 after 30 frames, so
		// the stale delay, whose m_goalId differs from m_runId, advanced nothing.
		game.GetVariable("goal").m_value = "0";
		TestGame.Frames(game, 30);
		Assert.NotEqual(stale.m_goalId, goal.m_runId);
		Assert.Equal("0", game.GetVariable("goal").m_value);

		// The second state's condition (goal is 1) fails: its actions don't run and the goal ends.
		goal.RunFrom(1);
		Assert.Equal("0", game.GetVariable("goal").m_value);
		// An m_runId of -1 marks the goal as ended.
		Assert.Equal(-1, goal.m_runId);
	}

	[Fact]
	public void RaiseUserEvent_ExactSwappedAndWildcard_WithTheResult()
	{
		Game game = TestGame.NewGame();
		Scene scene = game.GetCurrentScene();
		Variable result = new Variable();
		UserEvent[] events =
		{
			Event(5, "a", "b", 7), Event(5, "a", "*", 8), Event(5, "*", "*", 9), Event(1, "c", "", 0)
		};
		scene.m_userEvents = events;
		Assert.True(scene.RaiseUserEvent(5, "a", "b", false, false, result));
		Assert.Equal("7", result.m_value);
		// Swapped params with the fifth argument true still find the a,b entry, giving 7 rather
		// than a wildcard's value.
		Assert.True(scene.RaiseUserEvent(5, "b", "a", false, true, result));
		Assert.Equal("7", result.m_value);
		// a,x finds the a,* entry (8), while x,y matches only *,* (9).
		Assert.True(scene.RaiseUserEvent(5, "a", "x", false, false, result));
		Assert.Equal("8", result.m_value);
		Assert.True(scene.RaiseUserEvent(5, "x", "y", false, false, result));
		Assert.Equal("9", result.m_value);
		// With the fourth argument true, *,* no longer answers x,y: the call returns false and
		// result is overwritten with 0.
		Assert.False(scene.RaiseUserEvent(5, "x", "y", true, false, result));
		Assert.Equal("0", result.m_value);
		// A matched event that returns 0 still yields true, so the return value reports the match,
		// not the result.
		Assert.True(scene.RaiseUserEvent(1, "c", "", false, false, result));
		Assert.Equal("0", result.m_value);
	}

	[Fact]
	public void FadeToAnotherScene_SwitchesAtBlackAndSendsItsEvents()
	{
		Game game = TestGame.NewGame();
		// The switch to scene2 lands after frame 4 and by frame 8; visited2 is already set while
		// the fade is still running, and the fade clears by frame 18.
		Run(Actions.FADE, "100", "0", "100", "scene2");
		TestGame.Frames(game, 4);
		Assert.Equal(game.GetSceneIndex("scene1"), game.m_scene);
		TestGame.Frames(game, 4);
		Assert.Equal(game.GetSceneIndex("scene2"), game.m_scene);
		Assert.Equal("1", game.GetVariable("visited2").m_value);
		Assert.NotEqual(0, game.m_fade);
		TestGame.Frames(game, 10);
		Assert.Equal(0, game.m_fade);
	}

	[Fact]
	public void OnUseWith_TriesTheSceneThenObjectsThenThePlayer()
	{
		Game game = TestGame.NewGame();
		Obj key = game.GetObj("obj_key");
		Obj door = game.GetObj("obj_door");
		Obj hero = game.GetObj("obj_hero");
		hero.m_usersEvents = new[] { Event(5, "obj_hero", "obj_key", "by", "hero") };
		game.GetCurrentPlayer().m_usersEvents = new[] { Event(5, "*", "*", "by", "player") };

		// Door with key is handled by scene1 (box 2 plays) and neither the hero's nor the player's
		// event sets by, so a handled use goes no further.
		game.OnUseWith(door, key, null, true);
		Assert.True(game.IsBoxPlayed(2));
		Assert.Null(game.GetVariable("by"));
		// With the last argument true, the hero's own event answers even though its params name
		// the hero first; with false it is passed over and the player's wildcard answers.
		game.OnUseWith(key, hero, null, true);
		Assert.Equal("hero", game.GetVariable("by").m_value);
		game.OnUseWith(key, hero, null, false);
		Assert.Equal("player", game.GetVariable("by").m_value);
	}

	[Fact]
	public void ChangePlayer_AnEmptyObjectKeepsThePlayersObject_AGivenOneIsSet()
	{
		Game game = TestGame.NewGame();
		// An empty object argument leaves player2 on obj_friend, and that object can walk in the
		// current scene.
		Run(Actions.CHANGE_PLAYER, "player2", "");
		Assert.Equal(game.GetPlayerIndex("player2"), game.m_player);
		Assert.Same(game.GetObj("obj_friend"), game.GetCurrentPlayer().m_obj);
		Assert.True(game.GetCurrentSceneObj().WalkTo(100000, 300000));
		Run(Actions.CHANGE_PLAYER, "player1", "obj_friend");
		Assert.Same(game.GetObj("obj_friend"), game.GetCurrentPlayer().m_obj);
	}

	private static int Run(int code, params string[] args)
	{
		// Execute's int result is passed back; the tests above ignore it.
		return new Actions { m_commands = { new Actions.Command { m_code = code, m_args = args } } }.Execute();
	}

	private static UserEvent Event(int type, string param1, string param2, string name, string value)
	{
		UserEvent userEvent = new UserEvent { m_type = type, m_param1 = param1, m_param2 = param2 };
		userEvent.m_actions.m_commands.Add(new Actions.Command { m_code = Actions.SET_VARIABLE, m_args = new[] { name, value } });
		return userEvent;
	}

	private static UserEvent Event(int type, string param1, string param2, int value)
	{
		UserEvent userEvent = new UserEvent { m_type = type, m_param1 = param1, m_param2 = param2 };
		// The value goes out as text through RETURN, which RaiseUserEvent hands back in its result
		// variable.
		userEvent.m_actions.m_commands.Add(new Actions.Command { m_code = Actions.RETURN, m_args = new[] { value.ToString() } });
		return userEvent;
	}
}
