// Stand-in for the Unity engine API (not Unity's code), written for this project.
// Host-controlled state: input, time, screen, application settings, resources and audio.

using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		private static readonly HashSet<int> buttonsHeld = new HashSet<int>();
		private static readonly HashSet<int> buttonsDown = new HashSet<int>();

		public static Vector3 mousePosition { get; set; }

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDown.Contains(key);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return buttonsDown.Contains(button);
		}

		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
			{
				if (keysHeld.Add(key))
				{
					keysDown.Add(key);
				}
			}
			else
			{
				keysHeld.Remove(key);
			}
		}

		public static void SetMouseButton(int button, bool down)
		{
			if (down)
			{
				if (buttonsHeld.Add(button))
				{
					buttonsDown.Add(button);
				}
			}
			else
			{
				buttonsHeld.Remove(button);
			}
		}

		public static void EndFrame()
		{
			keysDown.Clear();
			buttonsDown.Clear();
		}
	}

	public static class Time
	{
		public static float deltaTime { get; set; }
		public static float time { get; set; }
	}

	public static class Application
	{
		public static int targetFrameRate;
		public static string streamingAssetsPath = string.Empty;
		public static string persistentDataPath = string.Empty;
		public static bool isMobilePlatform;
	}

	public static class Screen
	{
		private static Resolution[] resolutionList;

		public static int width = 1280;
		public static int height = 720;
		public static bool fullScreen;

		// Unless the host sets a list, this reports a single entry of the current size.
		public static Resolution[] resolutions
		{
			get
			{
				if (resolutionList != null)
				{
					return resolutionList;
				}
				Resolution current = new Resolution();
				current.width = width;
				current.height = height;
				return new Resolution[] { current };
			}
			set
			{
				resolutionList = value;
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class SystemInfo
	{
		public static int systemMemorySize = 8192;
	}

	public static class Resources
	{
		// Reads the file whose path relative to the Resources folder, without extension, is the given path.
		public static Object Load(string path, Type systemTypeInstance)
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*") : new string[0];
			if (files.Length == 0)
			{
				return null;
			}
			byte[] data = File.ReadAllBytes(files[0]);
			if (systemTypeInstance == typeof(TextAsset))
			{
				TextAsset asset = new TextAsset();
				asset.name = Path.GetFileNameWithoutExtension(files[0]);
				asset.bytes = data;
				return asset;
			}
			Texture2D texture = new Texture2D(2, 2);
			if (!texture.LoadImage(data))
			{
				return null;
			}
			texture.name = path;
			return texture;
		}
	}

	public class AudioClip : Object
	{
		public float length;

		internal AudioClip()
		{
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.length = frequency > 0 ? lengthSamples / (float)frequency : 0f;
			return clip;
		}
	}

	public class AudioSource : Behaviour
	{
		private static readonly List<AudioSource> sources = new List<AudioSource>();

		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public float time;

		public bool isPlaying { get; private set; }

		public AudioSource()
		{
			sources.Add(this);
		}

		public void Play()
		{
			time = 0f;
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
			time = 0f;
		}

		public static void AdvanceAll(float deltaTime)
		{
			sources.RemoveAll(s => s.destroyed);
			foreach (AudioSource source in sources)
			{
				source.Advance(deltaTime);
			}
		}

		private void Advance(float deltaTime)
		{
			if (!isPlaying)
			{
				return;
			}
			float length = clip != null ? clip.length : 0f;
			time += deltaTime;
			if (time < length)
			{
				return;
			}
			if (!loop)
			{
				isPlaying = false;
				time = 0f;
			}
			else if (length > 0f)
			{
				time %= length;
			}
			else
			{
				time = 0f;
			}
		}
	}
}
