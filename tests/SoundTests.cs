/*
 * Drives songs, hand sounds and cin1 through 20 ms TestGame frames, with AudioSource.AdvanceAll
 * moving playback time, and checks volumes, playing state and text at set frame counts.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Songs, hand sounds and cinematics of the sample: a song's fade, a scene's music, a finished
/// one-shot, a looping singleton, and cin1's narration lines over its two seconds and its skip.
/// </summary>
public class SoundTests
{
	[Fact]
	public void Song_SceneMusicStartsAndStops_AndStopSongFades()
	{
		Game game = TestGame.NewGame();
		Assert.Null(game.m_songPlaying);
		game.ChangeScene("scene2");
		Assert.Same(game.m_music, game.m_songPlaying);
		Assert.Equal("song1", game.m_songPlaying.m_name);
		Assert.True(game.m_music.IsPlaying());
		Assert.True(game.m_music.m_source.loop);
		// The scene's music starts at volume 0.8; the song option raises it to 0.9.
		Assert.Equal(0.8f, game.m_music.m_source.volume, 3);
		game.m_csMenuGame.OnOption(MenuGame.OPTION_SONG);
		Assert.Equal(0.9f, game.m_music.m_source.volume, 3);
		game.ChangeScene("scene1");
		Assert.Null(game.m_songPlaying);
		Assert.False(game.m_music.IsPlaying());

		Assert.False(game.PlaySong("nothing"));
		Assert.True(game.PlaySong("song1", 1f));
		game.StopSong(2f);
		TestGame.Frames(game, 50);
		// StopSong(2f) lasts 100 frames. At frame 50, one second in, the volume is 0.45, half of
		// 0.9.
		Assert.Equal(0.45f, game.m_music.m_source.volume, 2);
		Assert.True(game.m_music.IsPlaying());
		// Frame 101 is past the fade's end, so the song is cleared and stopped.
		TestGame.Frames(game, 51);
		Assert.Null(game.m_songPlaying);
		Assert.False(game.m_music.IsPlaying());

		// A fade left running does not stop the next scene's music.
		Assert.True(game.PlaySong("song1", 1f));
		game.StopSong(1f);
		TestGame.Frames(game, 10);
		// The scene change starts song1 again. The old one-second fade has run out by frame 60,
		// and the music stays at full 0.9.
		game.ChangeScene("scene2");
		TestGame.Frames(game, 60);
		Assert.True(game.m_music.IsPlaying());
		Assert.Equal(0.9f, game.m_music.m_source.volume, 3);
	}

	[Fact]
	public void HandSounds_AFinishedOneShotLeaves_AndALoopingSingletonStaysOne()
	{
		Game game = TestGame.NewGame();
		Sound door = game.GetSound("sfx_door");
		Sound song = game.GetSound("song1");
		song.m_singleton = true;
		Assert.True(door.Play(1f));
		Assert.True(song.Play(1f));
		TestGame.Frames(game, 10);
		// Playing a singleton again neither adds a second list entry nor restarts it; it stays 0.2
		// s in after 10 frames.
		Assert.True(song.Play(1f));
		Assert.Equal(2, game.m_listHandSounds.Count);
		Assert.Equal(0.2f, song.m_source.time, 3);
		TestGame.Frames(game, 16);
		// After 26 frames the door one-shot has finished and is removed from the list.
		Assert.Equal(new[] { song }, game.m_listHandSounds);
		Assert.False(door.IsPlaying());
		game.StopHandSounds();
		Assert.Empty(game.m_listHandSounds);
		Assert.False(song.IsPlaying());
	}

	[Fact]
	public void Cinematic_ShowsEachNarrationLineInItsTime_EndsAfterItsDuration_AndSkipsUnlessForbidden()
	{
		Game game = TestGame.NewGame();
		game.m_csCinematicPlayer.Play(game.GetCinematic("cin1"));
		CinematicPlayer player = game.m_csCinematicPlayer;
		Assert.True(player.IsPlaying());
		Assert.True(game.m_csCinematicPlayer.m_sound.IsPlaying());
		Assert.Equal("Long ago...", Assert.Single(player.GetCurrentTexts()).m_text);
		// After 51 frames (1.02 s) the second narration line is showing.
		TestGame.Frames(game, 51);
		Assert.Equal("the door was locked.", Assert.Single(player.GetCurrentTexts()).m_text);
		game.m_textLanguage = 1;
		// Changing the language changes the text returned right away.
		Assert.Equal("la porte était fermée.", Assert.Single(player.GetCurrentTexts()).m_text);
		TestGame.Frames(game, 48);
		Assert.True(player.IsPlaying());
		// 99 frames (1.98 s) is still inside the two seconds; 101 frames (2.02 s) ends the
		// cinematic and its sound.
		TestGame.Frames(game, 2);
		Assert.False(player.IsPlaying());
		Assert.False(game.m_csCinematicPlayer.m_sound.IsPlaying());

		Cinematic cin1 = game.GetCinematic("cin1");
		cin1.m_skipComplete = true;
		player.Play(cin1);
		player.Skip();
		// With m_skipComplete set, Skip does not stop the cinematic.
		Assert.True(player.IsPlaying());
		cin1.m_skipComplete = false;
		player.Skip();
		Assert.False(player.IsPlaying());
	}
}
