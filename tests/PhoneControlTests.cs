using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ObtaNo.Devices;
using UnityEngine;
using Xunit;

/// <summary>
/// The game (GameScene.Build, loaded as a level so the ObtaNo object of the "obtano" collection stays, as the
/// scene's own copy gives way to it) steered from the phone stand-in, on its own PlayerPrefs file.
/// </summary>
[Collection("obtano")]
public class PhoneControlTests : IDisposable
{
	// the phone's print of a layout sent to it: each button, marked when hidden
	const string MenuButtons = "Left=onSteerLeft(hidden) Right=onSteerRight(hidden) Action=onAction(hidden) Pause=onPause(hidden) Tilt=onToggleTilt(hidden)"
		+ " Menu_Up=onMenuUp Menu_Down=onMenuDown Menu_Left=onMenuLeft Menu_Right=onMenuRight Menu_Action=onMenuAction";
	const string GameplayButtons = "Left=onSteerLeft Right=onSteerRight Action=onAction Pause=onPause Tilt=onToggleTilt"
		+ " Menu_Up=onMenuUp(hidden) Menu_Down=onMenuDown(hidden) Menu_Left=onMenuLeft(hidden) Menu_Right=onMenuRight(hidden) Menu_Action=onMenuAction(hidden)";
	static int nextPort = 9240;

	readonly ObtaNoGame game;
	readonly string prefsPath = Path.Combine(Path.GetTempPath(), "PhoneControlTests_" + Guid.NewGuid().ToString("N") + ".txt");
	readonly string previousPrefsPath = EngineHost.PlayerPrefsPath;
	readonly StringWriter output = new StringWriter();
	readonly Player player;
	readonly RaceTheSunHUD hud;
	readonly Phone phone;
	readonly TouchDevice device;

	public PhoneControlTests(ObtaNoGame game)
	{
		this.game = game;
		EngineHost.PlayerPrefsPath = prefsPath;
		EngineHost.IsDebugBuild = true;
		EngineHost.RegisterScene(GameScene.Build);
		Application.LoadLevel(0);
		EngineHost.RunFrames(10);
		// the demo build's warning, then the version check's answer
		EngineHost.Click("OK");
		game.Until(() => GameState.Instance().bFinishedVersionCheck);
		EngineHost.RunFrames(10);
		if (EngineHost.LastGUI.Contains("Update!")) { EngineHost.Click("NO"); }
		player = GameState.Instance().mPlayer;
		hud = player.GetComponent<RaceTheSunHUD>();

		phone = game.Connect(++nextPort, output);
		device = game.Listed(phone);
	}

	public void Dispose()
	{
		game.Leave(phone);
		EngineHost.RegisterScene(null);
		Application.LoadLevel(0);
		EngineHost.RunFrame();
		// what the game set on the ObtaNo object and the engine, which outlive its scene
		game.Connection.MessageHandler = null;
		game.Connection.SetLogoVisible(true);
		Time.timeScale = 1f;
		AudioListener.pause = false;
		EngineHost.IsDebugBuild = false;
		EngineHost.PlayerPrefsPath = previousPrefsPath;
		File.Delete(prefsPath);
	}

	/// <summary>The buttons of the last update the phone was sent.</summary>
	string Showing()
	{
		string last = output.ToString().Split('\n').LastOrDefault(line => line.Contains("layout updateXML buttons "));
		return last == null ? null : last.Substring(last.IndexOf("buttons ") + "buttons ".Length).TrimEnd('\r');
	}

	int Updates() { return Regex.Matches(output.ToString(), "layout updateXML buttons").Count; }

	/// <summary>A button held until the game shows it, then let go until the game shows that.</summary>
	void Press(string handler, Func<bool> down, Func<bool> up)
	{
		phone.Type(handler + " down");
		game.Until(down);
		phone.Type(handler + " up");
		game.Until(up);
	}

	void MenuMove(string handler, string focused)
	{
		Press(handler, () => hud.GetNameOfFocusedControl() == focused, () => player.obtaNoControl.GetMenuJoystick() == Vector2.zero);
	}

	void StartRound()
	{
		EngineHost.Click("Standard Mode");
		game.Until(() => GameState.Instance().mCurrentState == CurrentGameState.GS_IntroScreen);
		EngineHost.RunFrames(10);
		EngineHost.Click("PLAY");
		game.Until(() => GameState.Instance().mCurrentState == CurrentGameState.GS_Playing && Showing() == GameplayButtons);
	}

	[Fact]
	public void PhoneOnTheMenusGetsTheMenuButtonsAndTheOrientationInterval()
	{
		game.Until(() => Showing() == MenuButtons);
		string sent = output.ToString();
		Assert.True(sent.IndexOf("layout testXML buttons") < sent.IndexOf("layout updateXML buttons"));
		Assert.Contains("game calls setOrientationInterval(0.016666668)", sent);
		Assert.Equal(ObtaNo.IO.ConnectionState.Connected, player.obtaNoControl.currentState);
	}

	[Fact]
	public void MenuButtonsMoveTheFocusAndMenuActionStartsPlay()
	{
		Assert.Equal("Launch_ModeIndex_0", hud.GetNameOfFocusedControl());
		MenuMove("onMenuDown", "Launch_ModeIndex_1");
		MenuMove("onMenuUp", "Launch_ModeIndex_0");
		phone.Type("onMenuAction down");
		phone.Type("onMenuAction up");
		game.Until(() => GameState.Instance().mCurrentState == CurrentGameState.GS_IntroScreen && hud.GetNameOfFocusedControl() == "Play");
		MenuMove("onMenuLeft", "MainMenu_Exit");
		MenuMove("onMenuRight", "Play");
		phone.Type("onMenuAction down");
		phone.Type("onMenuAction up");
		game.Until(() => GameState.Instance().mCurrentState == CurrentGameState.GS_Playing);
	}

	[Fact]
	public void InARoundButtonsAndTiltSteerActionJumpsAndPausePauses()
	{
		StartRound();
		ObtaNoInterface control = player.obtaNoControl;
		Press("onSteerLeft", () => control.SteeringValue() == -1f, () => control.SteeringValue() == 0f);
		Press("onSteerRight", () => control.SteeringValue() == 1f, () => control.SteeringValue() == 0f);
		phone.Type("tilt 0 -0.25 1");
		game.Until(() => control.SteeringValue() == 0.5f);
		phone.Type("tilt 0 0 1");
		game.Until(() => control.SteeringValue() == 0f);

		// jumps are taken once the intro's camera swing has ended with the camera on the craft
		game.Until(() => Camera.main.transform.parent == player.mCameraRoot);
		EngineHost.PressKey(KeyCode.J);
		game.Until(() => player.NumJumpPowerups == 1);
		phone.Type("onAction down");
		game.Until(() => player.NumJumpPowerups == 0);
		phone.Type("onAction up");

		phone.Type("onPause down");
		phone.Type("onPause up");
		game.Until(() => player.Paused() && hud.GetNameOfFocusedControl() == "Pause_Resume" && Showing() == MenuButtons);
	}

	[Fact]
	public void TiltTogglesOffAndOnAndSwapsTheTiltImageOnThePhone()
	{
		StartRound();
		ObtaNoInterface control = player.obtaNoControl;
		BMDisplayObject tilt = BMControlScheme.Instance.GetLayoutForDevice(device).GetDisplayObject("Tilt");
		phone.Type("tilt 0 -0.25 1");
		game.Until(() => control.SteeringValue() == 0.5f);

		int updates = Updates();
		phone.Type("onToggleTilt down");
		phone.Type("onToggleTilt up");
		game.Until(() => control.SteeringValue() == 0f && Updates() == updates + 1);
		Assert.Same(player.ObtaNoTiltDownButtonTex, tilt.UpImage);
		Assert.Same(player.ObtaNoTiltDownButtonTex, tilt.DownImage);

		phone.Type("onToggleTilt down");
		phone.Type("onToggleTilt up");
		game.Until(() => control.SteeringValue() == 0.5f && Updates() == updates + 2);
		Assert.Same(player.ObtaNoTiltUpButtonTex, tilt.UpImage);
	}

	[Fact]
	public void EmailSignupIsNotOfferedWhileAPhoneIsConnected()
	{
		StartRound();
		// six rounds played: the popup is due at the next restart
		for (int round = 1; round < 6; round++)
		{
			EngineHost.PressKey(KeyCode.D);
			game.Until(() => GameState.Instance().mCurrentState == CurrentGameState.GS_GameOver);
			GameState.Instance().NotifyPlayerRestart();
			game.Until(() => GameState.Instance().mCurrentState == CurrentGameState.GS_Playing);
		}
		EngineHost.PressKey(KeyCode.D);
		game.Until(() => EngineHost.LastGUI.Contains("[PLAY AGAIN]") || EngineHost.LastGUI.Contains("[Got it!]"));
		Assert.True(GameState.Instance().ShouldShowEmailSubscriptionPopup());

		// a tip may come first: the death screen's stats follow once it is closed
		if (EngineHost.LastGUI.Contains("[Got it!]"))
		{
			EngineHost.Click("Got it!");
			game.Until(() => EngineHost.LastGUI.Contains("[PLAY AGAIN]"));
		}
		EngineHost.Click("PLAY AGAIN");
		game.Until(() => GameState.Instance().mCurrentState == CurrentGameState.GS_Playing);
		EngineHost.RunFrames(10);
		// the popup's buttons: Submit, Later, Never
		Assert.DoesNotContain("[Later]", EngineHost.LastGUI);
	}
}
