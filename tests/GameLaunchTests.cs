using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static GameRun;

/// <summary>
/// The game started as Host starts it (GameScene.Build), on its own PlayerPrefs file.
/// </summary>
[Collection("net")]
public class GameLaunchTests : IDisposable
{
	readonly string prefsPath = Path.Combine(Path.GetTempPath(), "GameLaunchTests_" + Guid.NewGuid().ToString("N") + ".txt");

	List<string> firstGUI;

	void StartGame()
	{
		LoadGame(prefsPath, false);
		EngineHost.RunFrame();
		firstGUI = EngineHost.LastGUI;
		EngineHost.RunFrames(10);
		// the demo build's warning comes first, then the update offer when a web backend answers a newer version
		Click("OK");
		DeclineUpdate();
	}

	// moves the HUD's focus up one control, then holds steering left for some frames
	static void Lower(int frames)
	{
		EngineHost.SetAxis("Vertical", 1f);
		EngineHost.RunFrame();
		EngineHost.SetAxis("Vertical", 0f);
		EngineHost.SetAxis("Steering", -1f);
		EngineHost.RunFrames(frames);
		EngineHost.SetAxis("Steering", 0f);
	}

	public void Dispose()
	{
		QuitGame();
		File.Delete(prefsPath);
	}

	[Fact]
	public void LaunchScreenShowsModesAndNewsAndModeZeroOpensMainMenu()
	{
		StartGame();
		Assert.True(Shows("[Standard Mode]"));
		Assert.True(Shows("[Apocolypse Mode]"));
		Assert.True(Shows("Coming soon, full version only!"));
		// the news is being fetched when the first frame is drawn
		Assert.Contains(StringManager.GetString("newsstate_waiting"), firstGUI);

		Click("Standard Mode");
		Assert.Equal(CurrentGameState.GS_IntroScreen, GameState.Instance().mCurrentState);
		Assert.True(Shows("[PLAY]"));
		Assert.True(Shows("Next Level Objectives:"));
		AudioSource music = GameState.Instance().mPlayer.MusicGenerator().GetComponent<AudioSource>();
		Assert.Equal("IntroTrack", music.clip.name);
		Assert.True(music.isPlaying);
	}

	[Fact]
	public void OptionVolumesAreStoredOnDoneAndReadBackOnNextStart()
	{
		StartGame();
		Click("Options");
		// up from Done to the SFX slider, lowered with the steering axis, then up to the music slider
		Lower(30);
		Lower(20);
		GameOptions options = GameState.Instance().mOptions;
		Assert.True(options.mMusicVolume < 1f && options.mSfXVolume < 1f);
		int music = (int)(options.mMusicVolume * 100f), sfx = (int)(options.mSfXVolume * 100f);
		Assert.False(PlayerPrefs.HasKey("opt_music_volume"));

		Click("Done");
		Assert.Equal(music, PlayerPrefs.GetInt("opt_music_volume"));
		Assert.Equal(sfx, PlayerPrefs.GetInt("opt_sfx_volume"));

		QuitGame();
		StartGame();
		Assert.Equal(music / 100f, GameState.Instance().mOptions.mMusicVolume);
		Assert.Equal(sfx / 100f, GameState.Instance().mOptions.mSfXVolume);
		Assert.Equal(music / 100f, GameState.Instance().mPlayer.MusicGenerator().UserMusicVolume);
	}

	[Fact]
	public void QuitAsksToConfirmThenQuits()
	{
		StartGame();
		Click("Quit");
		Assert.True(Shows("Quit Game?"));
		Assert.False(EngineHost.QuitRequested);

		Click("YES");
		Assert.True(EngineHost.QuitRequested);
	}
}
