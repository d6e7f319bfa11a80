/*
 * Builds game state, saves it to a slot, then starts a new Main on the same folders and loads it
 * back; a second test hand-writes binary saves and loads them. Both compare the result through
 * AssertState, which checks exactly the state that the first test sets up and BinarySave encodes.
 * The game under test is whatever G.instance holds after Main.Start, and save files live under
 * G.m_pathSaves. Restart must follow a TestGame call, because only that call points Application's
 * folders at a written sample.
 */
using System.IO;
using System.Text;
using Xunit;

/// <summary>
/// The save job: the game state round-trips through Save/LoadSave (JSON, format 26) and loads
/// from a binary save (format 25) written here; a save of another render mode is refused.
/// </summary>
public class SaveTests
{
	/// <summary>Starts the program again on the same files, as a restart does.</summary>
	private static Game Restart()
	{
		// Application's folder paths are left as the earlier TestGame.Start set them, so the new
		// Main reads the same data and finds the save just written.
		Main main = new UnityEngine.GameObject("camera").AddComponent<Main>();
		main.Start();
		// Read after Start, the same way TestGame.Start gets its game.
		return G.instance;
	}

	private static void AssertState(Game game)
	{
		Assert.Equal(game.GetSceneIndex("scene2"), game.m_scene);
		Assert.Equal("player1", game.GetCurrentPlayer().m_uid);
		Assert.True(game.GetCurrentPlayer().HasItem(game.GetObj("obj_key")));
		Assert.Equal("1", game.GetVariable("door_open").m_value);
		// A display value of 0 is how the hidden obj_friend reads back; BinarySave writes 0 for it
		// and -1 for every other object.
		Assert.Equal(0, game.GetScene("scene2").GetObject("obj_friend").m_iDisplay);
		Assert.Same(game.GetCurrentSceneObj(), game.GetScene("scene2").GetObject("obj_hero"));
		Assert.Equal("song1", game.m_songPlaying.m_name);
	}

	[Fact]
	public void Save_ThenLoadInANewGame_RestoresTheState()
	{
		Game game = TestGame.NewGame();
		game.ChangeScene("scene2");
		game.GetCurrentPlayer().AddItem(game.GetObj("obj_key"));
		// The variable is set by executing a SET_VARIABLE command rather than by writing it
		// directly.
		new Actions { m_commands = { new Actions.Command { m_code = Actions.SET_VARIABLE, m_args = new[] { "door_open", "1" } } } }.Execute();
		game.SetObjVisible("scene2", "obj_friend", false);
		game.PlaySong("song1");
		// Slot 0 goes to G.m_pathSaves + "game0.sav", the file edited below.
		Assert.True(game.Save(0));

		game = Restart();
		// The restarted game has no scene yet, so whatever AssertState finds afterwards can only
		// have come from the file.
		Assert.Null(game.GetCurrentScene());
		Assert.True(game.LoadSave(0));
		AssertState(game);

		// An inventory player the data no longer has is saved as an empty uid.
		string path = G.m_pathSaves + "game0.sav";
		// Latin1 maps each byte to one char and back, so the rewrite changes only the replaced
		// text.
		string text = Encoding.Latin1.GetString(File.ReadAllBytes(path));
		File.WriteAllBytes(path, Encoding.Latin1.GetBytes(text.Replace("[\"player1\",\"player2\"]", "[\"player1\",\"ghost\"]")));
		Assert.True(game.LoadSave(0));
		Assert.True(game.Save(0));
		// The uid that matches no player is kept in its list position but written back as "".
		Assert.Contains("[\"player1\",\"\"]", Encoding.Latin1.GetString(File.ReadAllBytes(path)));
	}

	[Fact]
	public void LoadSave_BinaryFormat_RestoresTheState_AndAnotherRenderModeIsRefused()
	{
		Game game = TestGame.Start();
		// Slot 1 carries render mode 0, which this game accepts; slot 2 carries mode 1, which it
		// must refuse.
		File.WriteAllBytes(G.m_pathSaves + "game1.sav", BinarySave(game, 0));
		File.WriteAllBytes(G.m_pathSaves + "game2.sav", BinarySave(game, 1));
		Assert.True(game.LoadSave(1));
		AssertState(game);

		Assert.False(game.LoadSave(2));
		// The refused load does not leave the slot 1 state behind: there is no scene, and
		// door_open is gone.
		Assert.Null(game.GetCurrentScene());
		Assert.Null(game.GetVariable("door_open"));
	}

	[Fact]
	public void LogToFile_AppendsFormattedLines()
	{
		Game game = TestGame.NewGame();
		game.LogToFile("first");
		game.LogToFile("second");
		string[] lines = File.ReadAllLines(G.m_pathLog);
		Assert.Equal(2, lines.Length);
		// Each call adds one line, which ends with a braced scene group followed by the braced
		// message.
		Assert.EndsWith("{scene1,640,360} {second}", lines[1]);
	}

	/// <summary>
	/// A format 25 save in LoadBinary's order, for the loaded sample: in scene2 as player1 with the
	/// key, door_open = 1, obj_friend hidden in scene2, song1 playing.
	/// </summary>
	private static byte[] BinarySave(Game game, int renderMode)
	{
		MemoryStream s = new MemoryStream();
		// Header: format 25, title, URL flag, render mode, then an empty string.
		G.WriteUInt(s, 25); G.WriteString(s, game.m_title); G.WriteBool(s, game.m_urlEnabled); G.WriteUInt(s, renderMode); G.WriteString(s, "");
		// One variable, written as a name and value pair.
		G.WriteUInt(s, 1); G.WriteString(s, "door_open"); G.WriteString(s, "1");
		// Scenes are written as save indices, converted from scene indices, with scene2 first and
		// scene1 second.
		G.WriteUInt(s, game.GetSaveIndexFromScene(game.GetSceneIndex("scene2")));
		G.WriteUInt(s, game.GetSaveIndexFromScene(game.GetSceneIndex("scene1")));
		G.WriteUInt(s, game.GetPlayerIndex("player1"));
		// The inventory player list: a count, then the uids.
		G.WriteUInt(s, 2); G.WriteString(s, "player1"); G.WriteString(s, "player2");
		G.WriteBool(s, false); G.WriteBool(s, false); G.WriteBool(s, false);
		foreach (Player player in game.m_players)
		{
			G.WriteBool(s, true); G.WriteBool(s, true);
			// Each player's scene object uid is followed by an item count and the items; only
			// player1 holds obj_key.
			G.WriteString(s, player.m_uid == "player1" ? "obj_hero" : player.m_uid == "player2" ? "obj_friend" : "");
			G.WriteUInt(s, player.m_uid == "player1" ? 1 : 0);
			if (player.m_uid == "player1") G.WriteString(s, "obj_key");
			G.WriteString(s, ""); G.WriteUInt(s, -1); G.WriteUInt(s, -1);
		}
		// One false flag for each obj, in m_objs order.
		foreach (Obj obj in game.m_objs) G.WriteBool(s, false);
		foreach (Scene scene in game.m_scenes)
		{
			G.WriteString(s, "");
			// Every scene gets seven flag and string pairs, then one zero byte per label and per
			// door.
			for (int i = 0; i < 7; i++) { G.WriteBool(s, true); G.WriteString(s, ""); }
			foreach (SceneLabel label in scene.m_labels) s.WriteByte(0);
			foreach (SceneDoor door in scene.m_doors) s.WriteByte(0);
			foreach (SceneObj so in scene.m_objects)
			{
				G.WriteUInt(s, so.m_obj.m_uid == "obj_friend" && scene.m_uid == "scene2" ? 0 : -1);
				// Start positions are multiplied by 1000, the same scale as m_x16K, where 700000
				// is x 700.
				G.WriteUInt(s, so.m_startX * 1000); G.WriteUInt(s, so.m_startY * 1000); G.WriteUInt(s, 0); G.WriteUInt(s, 0);
			}
		}
		foreach (Dialog dialog in game.m_dialogs) G.WriteUInt(s, 0);
		G.WriteUInt(s, 0);
		G.WriteString(s, "song1"); s.WriteByte(100);
		// Each count here must match what the loader reads, or every later field shifts out of
		// place.
		return s.ToArray();
	}
}
