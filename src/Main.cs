using System.IO;
using UnityEngine;

/// <summary>
/// The start: attached to the scene's camera. Sets the paths (game files from the streaming
/// assets, saves, config and log in the persistent data), creates the Game, then updates it every
/// frame and renders it when the camera renders.
/// </summary>
public class Main : MonoBehaviour
{
	public void Start()
	{
		G.m_appFileNameLight = Path.Combine(Application.streamingAssetsPath, "game.dat");
		G.m_appFileNameGraphics = Path.Combine(Application.streamingAssetsPath, "game.gfx");
		G.m_pathSaves = Application.persistentDataPath + Path.DirectorySeparatorChar;
		G.m_pathConfig = Path.Combine(Application.persistentDataPath, "config.cfg");
		G.m_pathLog = Path.Combine(Application.persistentDataPath, "log.txt");
		G.instance = new Game();
		G.instance.Init();
		G.instance.Load();
	}

	public void Update()
	{
		G.instance.Update();
	}

	public void OnPostRender()
	{
		G.instance.Render();
	}
}
