/*
 * Runs the sample through TestGame frames and inspects scene fields and the Graphics log to test
 * the camera, draw order, hit tests, hover text and scene-change events. Positions use the x16K
 * scale, where 700000 is 700 pixels. The mouse is given in screen pixels, twice the scene's, with
 * y counted up from the bottom.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Scenes on the sample: the camera (scroll follow, clamping, zoom, travel), depth sorting and
/// drawing, the hit tests and hover words, and the events of a scene change.
/// </summary>
public class SceneTests
{
	private static string[] Order(Scene scene)
	{
		// The uids in m_sortedObjects order, which is also the order the objects are drawn in.
		return scene.m_sortedObjects.Select(o => o.m_obj.m_uid).ToArray();
	}

	[Fact]
	public void Scroll_FollowsTheHeroSmoothlyOrAtOnce_ClampedToTheRoom()
	{
		Game game = TestGame.NewGame();
		game.ChangeScene("scene2");
		Scene scene = game.GetCurrentScene();
		SceneObj hero = game.GetCurrentPlayer().m_SceneObj;
		TestGame.Frames(game, 1);
		// At the start, the hero is near enough to the left that no scroll is needed.
		Assert.Equal(0, scene.m_scroll);

		hero.m_x16K = 700000;
		TestGame.Frames(game, 10);
		// After 10 frames the camera is only part of the way there, which shows the follow is
		// smooth.
		Assert.InRange(scene.m_scroll, 1, 379);
		TestGame.Frames(game, 380); // at least a pixel a frame
		Assert.Equal(380, scene.m_scroll);
		// The drawn x is the scene x 700, minus 12, minus the scroll 380, which gives 308.
		Assert.Equal(700 - 12 - 380, hero.m_rectPosition.x);
		// The grayscale layer's x of -190 is half of the -380 scroll.
		Assert.Contains(Graphics.log, l => l.Contains("AGE/Grayscale") && l.Contains("rect=-190,0,1728,360"));

		game.GetCurrentPlayer().m_smooth = false;
		hero.m_x16K = 1270000;
		TestGame.Frames(game, 1);
		// With smoothing off, the scroll jumps in one frame: x 1270 clamps to the largest scroll,
		// 640, and x 10 clamps to 0.
		Assert.Equal(640, scene.m_scroll);
		hero.m_x16K = 10000;
		TestGame.Frames(game, 1);
		Assert.Equal(0, scene.m_scroll);
	}

	[Fact]
	public void Zoom_TakesThePlayersScale_AndTravelMovesTheCameraThenResumesItsGoal()
	{
		Game game = TestGame.NewGame();
		game.GetScene("scene2").GetObject("obj_hero").m_sizeFactor = 150;
		game.ChangeScene("scene2");
		Scene scene = game.GetCurrentScene();
		TestGame.Frames(game, 1);
		// The zoom is the current player's size factor over 100: 150 gives 1.5.
		Assert.Equal(1.5f, scene.m_zoom);
		// The render texture is 640x360 times 1.5, 960x540, centred: (640-960)/2 = -160 and
		// (360-540)/2 = -90.
		Assert.Contains(Graphics.log, l => l.Contains("rendertexture") && l.Contains("rect=-160,-90,960,540"));

		Actions travel = new Actions();
		travel.m_commands.Add(new Actions.Command { m_code = Actions.CAMERA_TRAVEL, m_args = new[] { "640", "100", "190", "goal1" } });
		travel.Execute();
		TestGame.Frames(game, 5);
		Assert.InRange(scene.m_scroll, 1, 639);
		Assert.InRange(scene.m_zoom, 1.01f, 1.49f);
		// goal is 1 while the travel is under way and 2 after it ends, when scroll 640 and zoom 1
		// are reached.
		Assert.Equal("1", game.GetVariable("goal").m_value);
		TestGame.Frames(game, 5);
		Assert.False(scene.m_isTraveling);
		Assert.Equal(640, scene.m_scroll);
		Assert.Equal(1f, scene.m_zoom);
		Assert.Equal("2", game.GetVariable("goal").m_value);
	}

	[Fact]
	public void Objects_AreSortedAndDrawnByDepth_TheOverlayDoorLast_WithTheFrameSource()
	{
		Game game = TestGame.NewGame();
		Scene scene = game.GetCurrentScene();
		TestGame.Frames(game, 1);
		// A y of 270 puts the hero first in the sorted order.
		game.GetCurrentPlayer().m_SceneObj.m_y16K = 270000;
		TestGame.Frames(game, 1);
		Assert.Equal(new[] { "obj_hero", "obj_door_open", "obj_friend", "obj_key", "obj_door" }, Order(scene));
		string[] rects = { "rect=0,0,640,360", "rect=108,222,", "rect=248,252,", "rect=392,304,", "rect=484,216," };
		int[] lines = rects.Select(r => Graphics.log.FindIndex(l => l.Contains(r))).ToArray();
		// The draw calls come in the same order as the sort, with the background's full-screen
		// rect first.
		Assert.Equal(lines.OrderBy(i => i), lines);
		Assert.True(lines[0] >= 0);
		// The hero's slot 0 is the data's direction 1 (rows 48..96 of 384): v runs upward.
		Assert.EndsWith(",0.75,0.5,0.125", Graphics.log[lines[1]]);
	}

	[Fact]
	public void HitTests_ObjectMaskBitSubObjectLabelAndDoor_AndTheHoverWord()
	{
		Game game = TestGame.NewGame();
		Scene scene = game.GetCurrentScene();
		TestGame.Frames(game, 1);
		SceneObj door = scene.GetObject("obj_door");
		door.m_frame = 0; // top 8 rows empty
		Assert.Same(door, scene.GetObjectAt(500, 250, true));
		// y 220 falls in the door's empty top rows for frame 0, so nothing is hit there.
		Assert.Null(scene.GetObjectAt(500, 220, true));
		door.m_frame = 1; // left half empty
		Assert.Same(door, scene.GetObjectAt(500, 220, true));
		// In frame 1, x 490 lies in the empty left half.
		Assert.Null(scene.GetObjectAt(490, 250, true));
		Assert.Null(scene.GetSubObjectAt(door, 500, 250));
		Assert.Same(door, scene.GetObjectAt(509, 250, true));
		Assert.Equal("handle", scene.GetSubObjectAt(door, 509, 250).m_uid);
		Assert.Null(scene.GetObjectAt(120, 280, true));
		// With true, the hero and the window label are not returned at the same points where false
		// finds them.
		Assert.Same(game.GetCurrentPlayer().m_SceneObj, scene.GetObjectAt(120, 280, false));
		Assert.Null(scene.GetLabelAt(320, 100, true));
		Assert.Equal("window", scene.GetLabelAt(320, 100, false).m_uid);
		Assert.Equal("exit", scene.GetDoorAt(600, 200).m_uid);
		Assert.Null(scene.GetDoorAt(500, 250));

		// Hover words: "handle" (6 glyphs) over the door's word, "exit" in the door colour.
		foreach ((int x, int y, string quads) in new[] { (509, 250, "quads=6"), (505, 265, "quads=4"), (600, 200, "quads=4") })
		{
			// The scene point is doubled for the screen, and y is flipped from the bottom.
			Input.mousePosition = new Vector3(x * 2, Screen.height - y * 2, 0f);
			TestGame.Frames(game, 1);
			Assert.Contains(Graphics.log, l => l.Contains("AGE/Text") && l.EndsWith(quads));
		}
		// The text is tinted in the door's colour.
		Assert.Contains(Graphics.log, l => l.Contains("AGE/Text") && l.Contains("0.784, 0.784, 0.314"));
	}

	[Fact]
	public void ZoomedScene_HoverAndWalkTargetTakeTheScenePointUnderTheMouse()
	{
		// Zoom 1.25 around the centre: screen = scene * 1.25 - (80, 45).
		Game game = TestGame.NewGame();
		game.GetCurrentScene().GetObject("obj_hero").m_sizeFactor = 125;
		game.ChangeScene("scene1");
		game.GetCurrentScene().m_delays.Clear();
		TestGame.Frames(game, 1);
		Input.mousePosition = new Vector3(245 * 2, Screen.height - 300 * 2, 0f); // the friend's feet, drawn at (245, 300)
		TestGame.Frames(game, 1);
		Assert.Contains(Graphics.log, l => l.Contains("AGE/Text") && l.EndsWith("quads=6"));

		Input.mousePosition = new Vector3(560 * 2, Screen.height - 330 * 2, 0f);
		Input.SetMouseButton(0, true);
		TestGame.Frames(game, 1);
		Input.SetMouseButton(0, false);
		// Working back from the screen: ((560+80)/1.25, (330+45)/1.25) = (512, 300), which is
		// 512000 and 300000 in x16K.
		Assert.Equal(512000, game.GetCurrentSceneObj().m_targetX16K);
		Assert.Equal(300000, game.GetCurrentSceneObj().m_targetY16K);
	}

	[Fact]
	public void ChangeScene_SendsExit15Enter12Switch13_AndPlaysTheScenesMusic()
	{
		Game game = TestGame.NewGame();
		// Builds an event of the given type that sets the named variable to "1".
		UserEvent Set(int type, string scene, string name)
		{
			UserEvent e = new UserEvent { m_type = type, m_param1 = scene };
			e.m_actions.m_commands.Add(new Actions.Command { m_code = Actions.SET_VARIABLE, m_args = new[] { name, "1" } });
			return e;
		}
		game.GetScene("scene1").m_userEvents = new[] { Set(15, "scene1", "exit1") };
		game.GetScene("scene2").m_userEvents = new[] { Set(12, "scene2", "enter2"), Set(13, "scene2", "switch2") };

		// With false, no events run, but the scene's music still starts.
		game.ChangeScene("scene2", false);
		Assert.Null(game.GetVariable("exit1"));
		Assert.Null(game.GetVariable("enter2"));
		Assert.Equal("song1", game.m_songPlaying.m_name);
		game.ChangeScene("scene1");
		Assert.Null(game.m_songPlaying);

		// With both flags set, scene1's exit (15), then scene2's enter (12) and switch (13), all
		// run.
		game.ChangeScene("scene2", true, true);
		Assert.Equal("1", game.GetVariable("exit1").m_value);
		Assert.Equal("1", game.GetVariable("enter2").m_value);
		Assert.Equal("1", game.GetVariable("switch2").m_value);
	}
}
