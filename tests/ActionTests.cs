using Xunit;

/// <summary>
/// The game's logic as data: scene1's enter chain (delay, fade, shake, box), scene2's goal across
/// a goal delay, a stale goal delay after a restart, and the event dispatch rules.
/// </summary>
public class ActionTests
{
	private static void Frames(Game game, int count)
	{
		for (int i = 0; i < count; i++)
		{
			UnityEngine.Time.deltaTime = 0.02f;
			game.Update();
			game.Render();
		}
	}

	private static Game NewGame()
	{
		Game game = TestGame.Start();
		Assert.True(game.LoadSave(0, true));
		game.m_csMenuGame.Close();
		return game;
	}

	[Fact]
	public void EnterChain_DelayFiresThenFadeThenShakeEndsWithItsEvent()
	{
		Game game = NewGame();
		game.ChangeScene("scene1");
		Assert.Equal(0, game.GetCurrentScene().GetObject("obj_key").m_iDisplay);
		Assert.Single(game.GetCurrentScene().m_delays);
		Frames(game, 20);
		Assert.Equal(0, game.m_fade);
		Frames(game, 10);
		Assert.NotEqual(0, game.m_fade);
		Frames(game, 10);
		Assert.NotEqual(0, game.m_shake);
		Assert.False(game.IsBoxPlayed(1));
		Frames(game, 40);
		Assert.Equal(0, game.m_fade);
		Assert.Equal(0, game.m_shake);
		Assert.True(game.IsBoxPlayed(1));
	}

	[Fact]
	public void Goal_RunsItsStatesInOrder_AndAStaleGoalDelayIsIgnored()
	{
		Game game = NewGame();
		game.ChangeScene("scene2");
		Assert.Equal("1", game.GetVariable("goal")._311);
		Frames(game, 30);
		Assert.Equal("2", game.GetVariable("goal")._311);

		Goal goal = game.GetCurrentScene().GetGoal("goal1");
		goal.Start();
		Delay stale = game.GetCurrentScene().m_delays[0];
		goal.Start();
		game.GetCurrentScene().m_delays.Remove(game.GetCurrentScene().m_delays[1]);
		game.GetVariable("goal")._311 = "0";
		Frames(game, 30);
		Assert.NotEqual(stale.m_goalId, goal._299);
		Assert.Equal("0", game.GetVariable("goal")._311);
	}

	[Fact]
	public void RaiseUserEvent_ExactSwappedAndWildcard_WithTheResult()
	{
		Game game = NewGame();
		Scene scene = game.GetCurrentScene();
		Variable result = new Variable();
		UserEvent[] events =
		{
			Event(5, "a", "b", 7), Event(5, "a", "*", 8), Event(5, "*", "*", 9), Event(1, "c", "", 0)
		};
		scene.m_userEvents = events;
		Assert.True(scene.RaiseUserEvent(5, "a", "b", false, false, result));
		Assert.Equal("7", result._311);
		Assert.True(scene.RaiseUserEvent(5, "b", "a", false, true, result));
		Assert.Equal("7", result._311);
		Assert.True(scene.RaiseUserEvent(5, "a", "x", false, false, result));
		Assert.Equal("8", result._311);
		Assert.True(scene.RaiseUserEvent(5, "x", "y", false, false, result));
		Assert.Equal("9", result._311);
		Assert.False(scene.RaiseUserEvent(5, "x", "y", true, false, result));
		Assert.Equal("0", result._311);
		Assert.True(scene.RaiseUserEvent(1, "c", "", false, false, result));
		Assert.Equal("0", result._311);
	}

	private static UserEvent Event(int type, string param1, string param2, int value)
	{
		UserEvent userEvent = new UserEvent { _56 = type, _650 = param1, _651 = param2 };
		userEvent._51.m_commands.Add(new Actions.Command { m_code = Actions.RETURN, m_args = new[] { value.ToString() } });
		return userEvent;
	}
}
