using System.Collections.Generic;

/// <summary>
/// An action list from the data: commands run in order by Execute, which returns 0 unless a command
/// returns a value (a test, or RETURN). Each command is a code and text arguments; numbers are
/// written as text, times in milliseconds and volumes in percent.
/// </summary>
public class Actions
{
	public const int CHANGE_SCENE = 1;       // scene uid
	public const int CHANGE_PLAYER = 2;      // player uid, object uid (optional: the object the player is)
	public const int SHOW_OBJECT = 3;        // scene uid ("" = current), object uid
	public const int HIDE_OBJECT = 4;        // scene uid ("" = current), object uid
	public const int GIVE_ITEM = 5;          // object uid: to the current player, with the take animation
	public const int REMOVE_ITEM = 6;        // object uid
	public const int SET_VARIABLE = 7;       // name, value
	public const int TEST_VARIABLE = 8;      // name, value: returns 1 when equal, else 0
	public const int START_DIALOG = 9;       // dialog uid, sentence index
	public const int STOP_DIALOG = 10;
	public const int PLAY_SONG = 11;         // sound name, volume
	public const int STOP_SONG = 12;         // fade time
	public const int SONG_VOLUME = 13;       // volume, fade time
	public const int PLAY_VOICE = 14;        // sound name
	public const int PLAY_SOUND = 15;        // sound name
	public const int STOP_SOUND = 16;        // sound name
	public const int START_CINEMATIC = 17;   // cinematic uid
	public const int ADD_DELAY = 18;         // event name, time: raises event 18 with the name
	public const int GOAL_DELAY = 19;        // time: the goal of this list resumes at its next state
	public const int START_GOAL = 20;        // goal uid
	public const int STOP_GOAL = 21;         // goal uid
	public const int FADE = 22;              // fade-in time, hold time, fade-out time, scene uid ("" = events 19 only)
	public const int SHAKE = 23;             // uid, mode (1 vertical), time, power from, power to
	public const int CAMERA_INTRO = 24;      // x, "1" for the left side
	public const int CAMERA_TRAVEL = 25;     // scroll, zoom, time, goal uid
	public const int CAMERA_RESET = 26;
	public const int MASK_FADE = 27;         // mask index, "1" in or "0" out, time
	public const int LOCK = 28;              // "1" locks the game, "0" unlocks it
	public const int LOCK_INVENTORY = 29;    // "1" / "0"
	public const int BOX_PLAYED = 30;        // box id
	public const int METAGAME = 31;          // name
	public const int RETURN = 32;            // value

	public class Command
	{
		public int m_code;
		public string[] m_args;
	}

	public List<Command> m_commands = new List<Command>();
	public Goal m_goal;

	public void Read(Asset asset)
	{
		int count = asset.ReadUInt();
		for (int i = 0; i < count; i++)
		{
			Command command = new Command();
			command.m_code = asset.ReadByte();
			command.m_args = new string[asset.ReadByte()];
			for (int a = 0; a < command.m_args.Length; a++)
			{
				command.m_args[a] = asset.ReadString();
			}
			m_commands.Add(command);
		}
	}

	public int Execute()
	{
		int ret = 0;
		for (int i = 0; i < m_commands.Count; i++)
		{
			Command command = m_commands[i];
			if (command.m_code == RETURN)
			{
				return Number(command, 0);
			}
			if (command.m_code == TEST_VARIABLE)
			{
				Variable variable = G.instance.GetVariable(command.m_args[0]);
				ret = (variable != null && G.Compare(variable.m_value, command.m_args[1]) == 0) ? 1 : 0;
				continue;
			}
			Run(command);
		}
		return ret;
	}

	private static int Number(Command command, int index)
	{
		return (index < command.m_args.Length && command.m_args[index] != string.Empty) ? int.Parse(command.m_args[index]) : 0;
	}

	private static float Seconds(Command command, int index)
	{
		return Number(command, index) / 1000.0f;
	}

	private void Run(Command command)
	{
		Game game = G.instance;
		Scene scene = game.GetCurrentScene();
		string[] args = command.m_args;
		switch (command.m_code)
		{
			case CHANGE_SCENE:
				game.ChangeScene(args[0]);
				break;
			case CHANGE_PLAYER:
				Player next = game.GetPlayer(args[0]);
				if (next != null && args.Length > 1 && args[1] != string.Empty)
				{
					next.m_obj = game.GetObj(args[1]);
				}
				game.ChangePlayer(args[0]);
				break;
			case SHOW_OBJECT:
			case HIDE_OBJECT:
				game.SetObjVisible(args[0], args[1], command.m_code == SHOW_OBJECT);
				break;
			case GIVE_ITEM:
			case REMOVE_ITEM:
				Player player = game.GetCurrentPlayer();
				Obj obj = game.GetObj(args[0]);
				if (player != null && obj != null && command.m_code == GIVE_ITEM)
				{
					player.AddItem(obj);
					game.AddTaker(obj);
				}
				else if (player != null && obj != null)
				{
					player.RemoveItem(obj);
				}
				break;
			case SET_VARIABLE:
				Variable variable = game.GetVariable(args[0]);
				if (variable == null)
				{
					variable = new Variable();
					variable.m_name = args[0];
					game.m_mapVariables.Add(variable.m_name, variable);
				}
				variable.m_value = args[1];
				break;
			case START_DIALOG:
				game.StartDialog(args[0], Number(command, 1));
				break;
			case STOP_DIALOG:
				game.StopDialog();
				break;
			case PLAY_SONG:
				game.PlaySong(args[0], Number(command, 1) / 100.0f);
				break;
			case STOP_SONG:
				game.StopSong(Seconds(command, 0));
				break;
			case SONG_VOLUME:
				game.SetSongVolume(Number(command, 0) / 100.0f, Seconds(command, 1));
				break;
			case PLAY_VOICE:
				game.PlayVoice(args[0]);
				break;
			case PLAY_SOUND:
			case STOP_SOUND:
				Sound sound = game.GetSound(args[0]);
				if (sound != null && command.m_code == PLAY_SOUND)
				{
					sound.Play(sound.m_baseVolume);
				}
				else if (sound != null)
				{
					sound.Stop();
				}
				break;
			case START_CINEMATIC:
				game.m_csCinematicPlayer.Play(game.GetCinematic(args[0]));
				break;
			case ADD_DELAY:
				if (scene != null)
				{
					scene.m_delays.Add(new Delay(Delay.EVENT, Seconds(command, 1), args[0]));
				}
				break;
			case GOAL_DELAY:
				if (scene != null && m_goal != null)
				{
					Delay delay = new Delay(Delay.GOAL, Seconds(command, 0), m_goal.m_uid);
					delay.m_goalId = m_goal.m_runId;
					delay.m_goalState = m_goal.m_state + 1;
					scene.m_delays.Add(delay);
					m_goal.m_waiting = true;
				}
				break;
			case START_GOAL:
			case STOP_GOAL:
				Goal goal = (scene == null) ? null : scene.GetGoal(args[0]);
				if (goal != null && command.m_code == START_GOAL)
				{
					goal.Start();
				}
				else if (goal != null)
				{
					scene.RemoveGoalDelays(goal);
					goal.Stop();
				}
				break;
			case FADE:
				game.m_fadeInDuration = Seconds(command, 0);
				game.m_fadeOutDuration = Seconds(command, 1);
				game.m_fadeMidwayDelay = Seconds(command, 2);
				game.m_doReturnSceneUid = args[3];
				game.m_doReturnAppear = args[3] != string.Empty;
				game.m_doReturnCinematics = true;
				game.m_doReturnEvents = false;
				game.m_doReturnKeepXY = false;
				game.m_fadeTime = 0;
				game.m_fade = 1;
				break;
			case SHAKE:
				game.m_shakeUid = args[0];
				game.m_shake = Number(command, 1);
				game.m_shakeDuration = Seconds(command, 2);
				game.m_shakePower1 = Number(command, 3);
				game.m_shakePower2 = Number(command, 4);
				game.m_shakeTime = 0;
				break;
			case CAMERA_INTRO:
				if (scene != null)
				{
					scene.StartCameraIntro(Number(command, 0), args[1] == "1");
				}
				break;
			case CAMERA_TRAVEL:
				if (scene != null)
				{
					scene.m_travelScrollFrom = scene.m_scroll;
					scene.m_travelScrollTo = Number(command, 0);
					scene.m_travelZoomFrom = scene.m_zoom;
					scene.m_travelZoomTo = Number(command, 1) / 100.0f;
					scene.m_travelDuration = Seconds(command, 2);
					scene.m_travelGoal = args[3];
					scene.m_travelElapsed = 0;
					scene.m_isTraveling = true;
					if (m_goal != null && G.Compare(m_goal.m_uid, args[3]) == 0)
					{
						m_goal.m_waiting = true;
					}
				}
				break;
			case CAMERA_RESET:
				if (scene != null)
				{
					scene.m_isTraveling = false;
					scene.ResetCamera();
				}
				break;
			case MASK_FADE:
				if (scene != null)
				{
					int mask = Number(command, 0);
					scene.m_maskFadeDirs[mask] = (args[1] == "1") ? 1.0f : -1.0f;
					scene.m_maskFadeTimes[mask] = 0;
					scene.m_maskFadeDurations[mask] = Seconds(command, 2);
					if (scene.m_masks[mask] != null)
					{
						scene.m_masks[mask].SetVisible(true);
					}
				}
				break;
			case LOCK:
				game.m_locked = args[0] == "1";
				break;
			case LOCK_INVENTORY:
				game.m_forceInventoryLocked = args[0] == "1";
				break;
			case BOX_PLAYED:
				Box box = game.m_scenario.GetBox(Number(command, 0));
				if (box != null)
				{
					box.m_played = true;
				}
				break;
			case METAGAME:
				game.OnMetagame(args[0]);
				break;
		}
	}
}
