using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Shared setup: the sample game written by the writer to a fresh temp folder, and a game started
/// on it the way Unity starts the program (the Main component on the camera).
/// </summary>
public static class TestGame
{
	public static string WriteSample(GameWriter game = null)
	{
		string dir = Directory.CreateTempSubdirectory("adventure-").FullName;
		(game ?? SampleGame.Build()).Write(Path.Combine(dir, "game.dat"), Path.Combine(dir, "game.gfx"));
		return dir;
	}

	/// <summary>Starts Main on the sample or a variant of it (saves and config in its "save" subfolder) and returns G.instance.</summary>
	public static Game Start(GameWriter variant = null)
	{
		string dir = WriteSample(variant);
		Application.streamingAssetsPath = dir;
		Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(dir, "save")).FullName;
		Main main = new GameObject("camera").AddComponent<Main>();
		Camera.main = main.gameObject.AddComponent<Camera>();
		main.Start();
		return G.instance;
	}

	/// <summary>Starts the sample's new game (slot 0) in scene1, with the menu closed.</summary>
	public static Game NewGame()
	{
		Game game = Start();
		Xunit.Assert.True(game.LoadSave(0, true));
		game.m_csMenuGame.Close();
		return game;
	}

	/// <summary>Runs frames of 20 ms as the host does: update, draw, then audio and input.</summary>
	public static void Frames(Game game, int count)
	{
		for (int i = 0; i < count; i++)
		{
			Time.deltaTime = 0.02f;
			game.Update();
			Graphics.ClearLog();
			game.Render();
			AudioSource.AdvanceAll(0.02f);
			Input.EndFrame();
		}
	}
}
