using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An object placed in a scene (or, with m_obj null, the scene's global object). Positions are in
/// thousandths of a pixel (m_x16K; a 16 px cell is 16000). It plays its current animation in its
/// direction, keeps its screen rectangle m_rectPosition and depth (m_depthY + m_animDepth) for
/// drawing and hit tests, walks to a target at its speeds, and says dialog lines as subtitles
/// above itself.
/// </summary>
public class SceneObj
{
	public const float FRAME_DURATION = 0.1f;

	public Scene m_scene;
	public Obj m_obj;
	public int m_index;
	public int m_startX;
	public int m_startY;
	public int m_sizeFactor;
	public int m_grpActRange;
	public int m_startAnim;
	public bool m_isCG;
	public BLENDMODE m_blendingMode;
	public bool m_colliderEnabled;
	public SpotPath[] m_spotsInAction;
	public Sheet[] m_listSheets;
	public int[] m_forceDirections;
	public float[] m_forceLevels;
	public int[] m_groupsIndices;
	public float[] m_groupsValues;

	/// <summary>-1 shown when the scene opens, 0 hidden, 1 shown.</summary>
	public int m_iDisplay = -1;
	public int m_x16K;
	public int m_y16K;
	public int m_cellX;
	public int m_cellY;
	public int m_mode;
	public bool m_trigger;
	public float m_delay = -1;
	public Delay m_lock;
	public Obj m_toUse;
	public string m_godUse = string.Empty;
	public string m_xmlUse = string.Empty;

	public Rectangle m_rectPosition;
	public float m_scale = 1f;
	public float m_speedX = 120f;
	public float m_speedY = 90f;
	public float m_angle;
	public int m_depthY;
	public int m_animDepth;
	public int m_sortIndex;
	public int m_orientation;

	public int m_anim;
	public int m_frame;
	public float m_frameTime;
	public bool m_walking;
	public int m_targetX16K;
	public int m_targetY16K;
	public List<int> m_path = new List<int>();
	public int m_pathIndex;
	public Material m_material;
	public string m_sayText = string.Empty;
	public float m_sayTime;

	public int GetX()
	{
		return m_x16K / 1000;
	}

	public int GetY()
	{
		return m_y16K / 1000;
	}

	/// <summary>
	/// Scale at a depth. The data gives one size factor per object (percent, 0 = 100) and no
	/// perspective, so every depth gets the same scale.
	/// </summary>
	public float GetScaleAt(int y)
	{
		return (m_sizeFactor <= 0) ? 1f : m_sizeFactor / 100f;
	}

	public Anim GetAnim()
	{
		if (m_obj == null || m_anim < 0 || m_anim >= m_obj.m_anims.Length)
		{
			return null;
		}
		return m_obj.m_anims[m_anim];
	}

	public Frame GetFrame()
	{
		Anim anim = GetAnim();
		if (anim == null)
		{
			return null;
		}
		AnimDir dir = anim.m_animDirs[m_orientation & 7];
		if (dir == null || dir.m_frames.Length == 0)
		{
			dir = anim.m_animDirFront;
		}
		if (dir == null || dir.m_frames.Length == 0)
		{
			return null;
		}
		return dir.m_frames[m_frame % dir.m_frames.Length];
	}

	public void Reset()
	{
		m_iDisplay = -1;
		m_x16K = m_startX * 1000;
		m_y16K = m_startY * 1000;
		m_cellX = m_x16K / 16000;
		m_cellY = m_y16K / 16000;
		m_anim = m_startAnim;
		m_orientation = (m_obj == null) ? 0 : m_obj.m_defaultOrientation;
		m_frame = 0;
		m_frameTime = 0f;
		m_walking = false;
		m_mode = 0;
		m_trigger = false;
		m_delay = -1;
		m_lock = null;
		m_toUse = null;
		m_sayText = string.Empty;
		m_scale = GetScaleAt(GetY());
	}

	public void Save(JsonObj json)
	{
		json.AddLong("id", m_index);
		json.AddLong("display", m_iDisplay);
		json.AddLong("x", m_x16K);
		json.AddLong("y", m_y16K);
		json.AddLong("anim", m_anim);
		json.AddLong("dir", m_orientation);
	}

	public void LoadBinary(Asset asset)
	{
		m_iDisplay = asset.ReadInt();
		m_x16K = asset.ReadInt();
		m_y16K = asset.ReadInt();
		m_anim = asset.ReadInt();
		m_orientation = asset.ReadInt();
		m_cellX = m_x16K / 16000;
		m_cellY = m_y16K / 16000;
	}

	public void LoadJson(JsonObj json)
	{
		m_iDisplay = json.GetInt("display");
		m_x16K = json.GetInt("x");
		m_y16K = json.GetInt("y");
		m_anim = json.GetInt("anim");
		m_orientation = json.GetInt("dir");
		m_cellX = m_x16K / 16000;
		m_cellY = m_y16K / 16000;
	}

	public void Load(Asset asset)
	{
		m_material = new Material(G.instance.GetShader(m_blendingMode == BLENDMODE.NORMAL ? SHADER.ALPHA_PRE : SHADER.BLEND_SOFT_LIGHT));
		if (m_obj != null)
		{
			for (int i = 0; i < m_obj.m_animAssets.Length; i++)
			{
				if (m_obj.m_animAssets[i] != null && m_obj.m_animAssets[i].NeedsLoading())
				{
					m_obj.m_animAssets[i].Load(asset);
				}
			}
		}
		OnAppear();
	}

	/// <summary>
	/// Keeps the sprites when the next scene shows the same object.
	/// </summary>
	public void Unload(Scene nextScene)
	{
		G.Destroy(m_material);
		m_material = null;
		Quit();
		if (m_obj == null || (nextScene != null && nextScene.GetObject(m_obj) != null))
		{
			return;
		}
		for (int i = 0; i < m_obj.m_animAssets.Length; i++)
		{
			if (m_obj.m_animAssets[i] != null)
			{
				m_obj.m_animAssets[i].Unload();
			}
		}
	}

	/// <summary>
	/// Brings the screen rectangle and depth up to date, so a newly shown object can be hit and
	/// sorted before its first update.
	/// </summary>
	public void OnAppear()
	{
		m_scale = GetScaleAt(GetY());
		UpdateRect();
		UpdateDepth();
	}

	public void UpdateRect()
	{
		Frame frame = GetFrame();
		if (frame == null || m_scene == null)
		{
			m_rectPosition = new Rectangle(0, 0, 0, 0);
			return;
		}
		m_rectPosition.x = m_scene.ToViewX(GetX() + (int)(frame.m_aabb.x * m_scale));
		m_rectPosition.y = m_scene.ToViewY(GetY() + (int)(frame.m_aabb.y * m_scale));
		m_rectPosition.width = (int)(frame.m_aabb.width * m_scale);
		m_rectPosition.height = (int)(frame.m_aabb.height * m_scale);
	}

	/// <summary>
	/// Walks to a point (thousandths of a pixel). With a router on the current sheet, the walk goes
	/// through the centres of the path's cells and ends on the point; without one it goes straight.
	/// False, standing still, when the router finds no path.
	/// </summary>
	public bool WalkTo(int x16K, int y16K)
	{
		m_targetX16K = x16K;
		m_targetY16K = y16K;
		m_path.Clear();
		m_pathIndex = 0;
		Sheet sheet = (m_listSheets != null && m_orientation >= 0 && m_orientation < m_listSheets.Length) ? m_listSheets[m_orientation] : null;
		Router router = (sheet == null) ? null : sheet.m_RouterObstacles;
		// The current player walks in the second router when the game has one, so its path is drawn.
		if (this == G.instance.GetCurrentSceneObj() && G.instance.GetRouter() != null)
		{
			router = G.instance.GetRouter();
		}
		if (router != null)
		{
			if (!router.FindPath(m_cellX, m_cellY, x16K / 16000, y16K / 16000))
			{
				m_walking = false;
				return false;
			}
			// The cell stood on is not walked to; the goal cell is replaced by the point itself.
			m_path.AddRange(router.m_path);
			m_pathIndex = router.m_includesStart ? 2 : 0;
		}
		m_walking = true;
		return true;
	}

	/// <summary>
	/// Advances the animation, walks toward the next point of the walk at the horizontal and
	/// vertical speeds (px per second, scaled), stops on the last one, and updates the rectangle.
	/// </summary>
	public void Update()
	{
		float delta = G.instance.m_deltaTime;
		m_frameTime += delta;
		while (m_frameTime >= FRAME_DURATION)
		{
			m_frameTime -= FRAME_DURATION;
			m_frame++;
		}
		if (m_walking)
		{
			bool last = m_pathIndex + 2 >= m_path.Count;
			int toX16K = last ? m_targetX16K : (m_path[m_pathIndex] * 16 + 8) * 1000;
			int toY16K = last ? m_targetY16K : (m_path[m_pathIndex + 1] * 16 + 8) * 1000;
			float dx = (toX16K - m_x16K) / 1000f;
			float dy = (toY16K - m_y16K) / 1000f;
			m_angle = Mathf.Atan2(dx, dy);
			float stepX = Mathf.Abs(Mathf.Sin(m_angle)) * m_speedX * m_scale * delta;
			float stepY = Mathf.Abs(Mathf.Cos(m_angle)) * m_speedY * m_scale * delta;
			m_x16K = Approach(m_x16K, toX16K, (int)(stepX * 1000));
			m_y16K = Approach(m_y16K, toY16K, (int)(stepY * 1000));
			m_cellX = m_x16K / 16000;
			m_cellY = m_y16K / 16000;
			if (m_x16K == toX16K && m_y16K == toY16K)
			{
				m_pathIndex += 2;
				m_walking = !last;
				if (last && this == G.instance.GetCurrentSceneObj())
				{
					G.instance.GetCurrentPlayer().ClearPath();
				}
			}
		}
		if (m_sayTime > 0f)
		{
			m_sayTime -= delta;
			if (m_sayTime <= 0f)
			{
				Quit();
			}
		}
		UpdateRect();
	}

	private static int Approach(int from, int to, int step)
	{
		if (from < to)
		{
			return (from + step > to) ? to : from + step;
		}
		return (from - step < to) ? to : from - step;
	}

	/// <summary>
	/// Depth pass: the feet's y plus the animation's depth.
	/// </summary>
	public void UpdateDepth()
	{
		Anim anim = GetAnim();
		m_depthY = GetY();
		m_animDepth = (anim == null) ? 0 : anim.m_depth;
	}

	public void Draw()
	{
		if (m_iDisplay != 1 || m_material == null)
		{
			return;
		}
		Frame frame = GetFrame();
		if (frame == null || frame.m_sprite == null || frame.m_sprite.m_texture2D == null)
		{
			return;
		}
		Texture2D texture = frame.m_sprite.m_texture2D;
		m_material.mainTexture = texture;
		m_material.mainTextureOffset = new Vector2((frame.m_invertedSprite ? frame.m_source.Right() : frame.m_source.x) / (float)texture.width, 1f - frame.m_source.Bottom() / (float)texture.height);
		m_material.mainTextureScale = new Vector2((frame.m_invertedSprite ? -1f : 1f) * frame.m_source.width / (float)texture.width, frame.m_source.height / (float)texture.height);
		G.m_graphicsDevice.Draw(m_material, m_rectPosition, 1f);
	}

	/// <summary>
	/// Draws the line being said above the object (or at the top for the global object), unless
	/// the subtitle option is NONE.
	/// </summary>
	public void DrawSubtitle()
	{
		if (m_sayText == string.Empty || !G.instance.m_displaySubtitles || G.instance.m_subtitle == SUBTITLE.NONE)
		{
			return;
		}
		FontType font = G.instance.GetFont();
		Color color = (G.instance.GetCurrentSceneObj() == this) ? G.instance.m_subtitlePhysicalTextColorPlayer : G.instance.m_subtitlePhysicalTextColorDefault;
		Point size = font.GetTextSize(m_sayText);
		int x = (m_obj == null) ? G.instance.m_rectCamera.width / 2 : m_rectPosition.x + m_rectPosition.width / 2;
		int y = (m_obj == null) ? 16 : m_rectPosition.y - size.y - 4;
		x -= size.x / 2;
		x = (x < 0) ? 0 : (x + size.x > G.instance.m_rectCamera.width) ? G.instance.m_rectCamera.width - size.x : x;
		font.DrawText(m_sayText, x, (y < 0) ? 0 : y, color, G.instance.m_useShaderColor);
	}

	// Dialog lines

	/// <summary>
	/// Says alternative id of the sentence's text, plays its voice, and returns the id said. The
	/// line lasts as long as the subtitle option gives for its word count (manual: until clicked).
	/// </summary>
	public int Say(Sentence sentence, int id)
	{
		string[] choices = (sentence.m_optionVerbLanguages == null) ? new string[] { string.Empty } : sentence.m_optionVerbLanguages.GetChoices();
		if (id < 0 || id >= choices.Length)
		{
			id = 0;
		}
		m_sayText = choices[id].Trim('\u0001');
		m_sayTime = Localization.GetSubtitleDuration(m_sayText.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries).Length);
		List<string> voices = (sentence.m_voice == null) ? new List<string>() : sentence.m_voice.m_optionVerbVoices[G.instance.m_audioLanguage];
		if (voices.Count > 0)
		{
			G.instance.PlayVoice(voices[id < voices.Count ? id : 0]);
		}
		if (m_sayText == string.Empty)
		{
			m_sayTime = 0f;
		}
		return id;
	}

	/// <summary>
	/// True while a line is being said.
	/// </summary>
	public bool IsSaying()
	{
		return m_sayText != string.Empty;
	}

	public void Quit()
	{
		m_sayText = string.Empty;
		m_sayTime = 0f;
		if (G.instance.m_voiceSound != null)
		{
			G.instance.m_voiceSound.Stop();
		}
	}
}
