using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The host's part, as Unity's player loop does it: sets the application paths, creates the start
/// component on a camera, and calls its callbacks each frame with Time.deltaTime. Input comes from
/// a script of frames; the draw requests the stand-in recorded are printed for the frames asked.
/// Usage: Example [script] [sample folder]. Script lines (# starts a comment):
///   frames N          run N frames (60 per second)
///   mouse X Y         move the mouse to camera pixel X, Y (top-left origin)
///   click [right]     press and release a mouse button on the next frame
///   key NAME          press a key (Space, Escape, P) on the next frame
///   print             print the draw requests of the next frame
/// The script stops when the menu's Quit was chosen.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string script = args.Length > 0 ? args[0] : "example/script.txt";
		string sample = args.Length > 1 ? args[1] : "example/sample";
		Application.streamingAssetsPath = sample;
		// Each run starts with no saves and no config, so the script always plays the same way.
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "adventure-example");
		if (Directory.Exists(Application.persistentDataPath))
		{
			Directory.Delete(Application.persistentDataPath, true);
		}
		Directory.CreateDirectory(Application.persistentDataPath);

		global::Main start = new GameObject("camera").AddComponent<global::Main>();
		Camera.main = start.gameObject.AddComponent<Camera>();
		start.Start();

		int frame = 0;
		bool print = false;
		foreach (string raw in File.ReadAllLines(script))
		{
			string line = raw.Split('#')[0].Trim();
			if (line.Length == 0)
			{
				continue;
			}
			if (G.instance.m_csMenuGame.m_quit)
			{
				break;
			}
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			switch (words[0])
			{
				case "mouse":
					Rectangle viewport = G.m_rectViewport;
					Rectangle camera = G.instance.m_rectCamera;
					float x = viewport.x + int.Parse(words[1]) * viewport.width / (float)camera.width;
					float y = Screen.height - viewport.y - int.Parse(words[2]) * viewport.height / (float)camera.height;
					Input.mousePosition = new Vector3(x, y, 0f);
					break;
				case "click":
					int button = (words.Length > 1 && words[1] == "right") ? 1 : 0;
					Input.SetMouseButton(button, true);
					frame = Step(start, frame, print);
					print = false;
					Input.SetMouseButton(button, false);
					break;
				case "key":
					KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1]);
					Input.SetKey(key, true);
					frame = Step(start, frame, print);
					print = false;
					Input.SetKey(key, false);
					break;
				case "print":
					print = true;
					break;
				case "frames":
					for (int i = int.Parse(words[1]); i > 0; i--)
					{
						frame = Step(start, frame, print);
						print = false;
					}
					break;
			}
		}
		Console.WriteLine("ran " + frame + " frames");
		return 0;
	}

	private static int Step(global::Main start, int frame, bool print)
	{
		frame++;
		Time.deltaTime = 1f / 60f;
		Time.time += Time.deltaTime;
		start.Update();
		Graphics.ClearLog();
		start.OnPostRender();
		if (print)
		{
			Console.WriteLine("frame " + frame + ":");
			foreach (string line in Graphics.log)
			{
				Console.WriteLine("  " + line);
			}
		}
		AudioSource.AdvanceAll(Time.deltaTime);
		Input.EndFrame();
		return frame;
	}
}
