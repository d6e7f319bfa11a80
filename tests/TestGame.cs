using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Shared setup: the sample game written by the writer to a fresh temp folder, and a game started
/// on it the way Unity starts the program (the Main component on the camera).
/// </summary>
public static class TestGame
{
	public static string WriteSample()
	{
		string dir = Directory.CreateTempSubdirectory("adventure-").FullName;
		SampleGame.Build().Write(Path.Combine(dir, "game.dat"), Path.Combine(dir, "game.gfx"));
		return dir;
	}

	/// <summary>Starts Main on the sample (saves and config in its "save" subfolder) and returns G.instance.</summary>
	public static Game Start()
	{
		string dir = WriteSample();
		Application.streamingAssetsPath = dir;
		Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(dir, "save")).FullName;
		Main main = new GameObject("camera").AddComponent<Main>();
		Camera.main = main.gameObject.AddComponent<Camera>();
		main.Start();
		return G.instance;
	}
}
