using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using static GameRun;

/// <summary>
/// The game's calls to its studio's web backend (version check, news, email signup), with the backend's
/// stand-in started here on port 80, or not started for a server that is down.
/// </summary>
[Collection("net")]
public class WebBackendTests : IDisposable
{
	readonly string folder = Path.Combine(Path.GetTempPath(), "WebBackendTests_" + Guid.NewGuid().ToString("N"));
	HttpListener server;

	void StartGame(string version)
	{
		Directory.CreateDirectory(folder);
		File.WriteAllBytes(Path.Combine(folder, "one.png"), new Texture2D(32, 16, TextureFormat.RGBA32, false).EncodeToPNG());
		File.WriteAllText(Path.Combine(folder, "news.json"), "[{\"id\":\"7\",\"headline\":\"Sunset patch\",\"text\":\"Faster craft.\","
			+ "\"linkurl\":\"http://www.game-studio.example/patch\",\"imageurl\":\"http://news.game-studio.example/LatestNews/one.png\"}]");
		if (version != null) server = WebBackend.Start(new[] { "--version", version, "--news", Path.Combine(folder, "news.json") });

		LoadGame(Path.Combine(folder, "prefs.txt"), false);
		EngineHost.RunFrames(10);
		// the demo build's warning comes first
		Click("OK");
	}

	void QuitGame()
	{
		GameRun.QuitGame();
		server?.Close();
		server = null;
	}

	public void Dispose()
	{
		QuitGame();
		Directory.Delete(folder, true);
	}

	// runs frames while the backend's replies arrive in the background
	static bool RunUntil(Func<bool> condition)
	{
		DateTime end = DateTime.Now.AddSeconds(20);
		while (!condition() && DateTime.Now < end) { EngineHost.RunFrame(); Thread.Sleep(1); }
		return condition();
	}

	// plays six rounds, each ended as sunset ends it, going back to the main menu between them (the level-up
	// and hint popups that come up on the way are closed), then asks to play again
	void PlaySixRoundsAndAskToPlayAgain()
	{
		Click("Standard Mode");
		for (int round = 1; round <= 6; round++)
		{
			Click("PLAY");
			Assert.True(RunUntil(() => GameState.Instance().mCurrentState == CurrentGameState.GS_Playing));
			GameState.Instance().mPlayer.NotifySunWentDown();
			string next = round < 6 ? "Main" : "PLAY AGAIN";
			Assert.True(RunUntil(() =>
			{
				if (Shows("[Next]")) EngineHost.Click("Next");
				if (Shows("[Got it!]")) EngineHost.Click("Got it!");
				return Shows("[" + next + "]") && !Shows("[Got it!]") && !Shows("[Next]");
			}));
			Click(next);
		}
	}

	[Fact]
	public void NewerVersionAsksToUpdateAndYesOpensTheDownloadPage()
	{
		// also where a comma is the decimal separator
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try
		{
			StartGame("0.26");
			Assert.True(RunUntil(() => Shows("Update!")));
		}
		finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
		Click("YES");
		Assert.Contains(EngineHost.OpenedURLs, opened => opened.StartsWith("OpenURL http://www.game-studio.example/") && opened.EndsWith("/download/"));
	}

	[Theory]
	[InlineData("0.251")]
	[InlineData(null)]
	public void SameVersionOrServerDownFinishesTheCheckWithoutDialog(string version)
	{
		StartGame(version);
		Assert.True(RunUntil(() => GameState.Instance().bFinishedVersionCheck));
		EngineHost.RunFrames(30);
		Assert.False(GameState.Instance().bNewVersionAvailable);
		Assert.False(Shows("Update!"));
	}

	[Fact]
	public void NewsIsListedWithItsImageAndOpensItsLinkOrShowsTheFailure()
	{
		StartGame("0.251");
		// the HUD, on the player's object, is the news listener
		LatestNewsListener hud = GameState.Instance().mPlayer.GetComponent<LatestNewsListener>();
		// the HUD takes a new list when the news arrives
		Func<List<NewsItem>> loaded = () => (List<NewsItem>)hud.GetType().GetField("mLoadedNewsItems", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hud);
		Assert.True(RunUntil(() => Shows("Sunset patch") && loaded()[0].texture != null));
		List<NewsItem> items = loaded();
		Assert.True(Shows("Faster craft."));
		Assert.Equal(32, items[0].texture.width);
		// a click inside the first item of the news area (mouse y counts from the bottom)
		EngineHost.SetMouse(100f, 321f);
		EngineHost.PressMouse(0);
		EngineHost.RunFrame();
		Assert.Contains("OpenURL http://www.game-studio.example/patch", EngineHost.OpenedURLs);

		QuitGame();
		StartGame(null);
		Assert.True(RunUntil(() => Shows(StringManager.GetString("newsstate_failed"))));
	}

	[Fact]
	public void EmailPopupAfterSixRoundsLaterNeverAndSubmit()
	{
		// the popup's Submit button shows while it asks
		const string ask = "[Submit]";
		const string failed = "Sorry, there was a server issue or something... Maybe try again?";
		// Later closes it for this session only
		StartGame("0.251");
		PlaySixRoundsAndAskToPlayAgain();
		Assert.True(Shows(ask));
		Click("Later");
		Assert.False(Shows(ask));
		Click("PLAY AGAIN");
		Assert.Equal(CurrentGameState.GS_Playing, GameState.Instance().mCurrentState);
		Assert.False(PlayerPrefs.HasKey("email_dontask"));

		// next session: an error reply fails, a good address succeeds
		QuitGame();
		StartGame("0.251");
		PlaySixRoundsAndAskToPlayAgain();
		Assert.True(Shows(ask));
		EngineHost.Type("not an address");
		Click("Submit");
		Assert.True(RunUntil(() => Shows(failed)));
		EngineHost.Type("me@example.com");
		Click("Submit");
		Assert.True(RunUntil(() => Shows("Success! Check your email for a confirmation message")));

		// with the server down it fails too; Never stores the opt-out
		QuitGame();
		File.Delete(Path.Combine(folder, "prefs.txt"));
		StartGame(null);
		PlaySixRoundsAndAskToPlayAgain();
		Click("Submit");
		Assert.True(RunUntil(() => Shows(failed)));
		Assert.False(PlayerPrefs.HasKey("email_dontask"));
		Click("Never");
		Assert.False(Shows(ask));
		Assert.Equal(1, PlayerPrefs.GetInt("email_dontask"));
	}
}
