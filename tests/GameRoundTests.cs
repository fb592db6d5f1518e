/*
 * Drives whole rounds of the game through EngineHost, frame by frame, and checks game state, HUD
 * text, audio clip names and log lines. Each test calls StartGame, which fixes
 * UnityEngine.Random's seed and the private static GameState.DateCode before LoadGame, then caches
 * the GameState and its player. Play, Until and UntilRestartAllowed step frames until a state is
 * reached and fail through Assert when the frame budget runs out. Put and PutBuilding instantiate
 * the SpawnManager's own prefabs ahead of the craft, and EmptyWorld, called before Play, keeps the
 * spawner from adding its own. Log lines reach a queue through EngineHost.LogWritten, which
 * Dispose unhooks after quitting.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static GameRun;

/// <summary>
/// A round of the game started as Host starts it (GameScene.Build), on its own PlayerPrefs file, with a fixed
/// random seed and date seed (the same world every day). Pickups and buildings a case needs are put in front of
/// the craft from the scene's own prefabs; the world's first buildings lie past the pre-round stretch.
/// </summary>
[Collection("net")]
public class GameRoundTests : IDisposable
{
	/// <summary>
	/// A new file name for each test instance, so the high score, stats and volumes one test writes
	/// to PlayerPrefs never reach another; Dispose deletes it.
	/// </summary>
	readonly string prefsPath = Path.Combine(Path.GetTempPath(), "GameRoundTests_" + Guid.NewGuid().ToString("N") + ".txt");
	/// <summary>
	/// Kept for the whole test, across QuitGame and a second StartGame, so a test that starts twice
	/// sees the lines from both starts; the analytics test relies on this to tell the debug start's
	/// lines from the normal start's.
	/// </summary>
	readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();

	/// <summary>
	/// Reassigned by every StartGame, so a test that quits and starts again reads the state of the
	/// new load rather than the one it quit.
	/// </summary>
	GameState game;
	Player player;

	public GameRoundTests()
	{
		// xUnit builds a new instance for each test, so each test subscribes once here and
		// unsubscribes once in Dispose.
		EngineHost.LogWritten += log.Enqueue;
	}

	public void Dispose()
	{
		// Quitting before unhooking the log handler lets lines written while the game shuts down
		// still land in the queue.
		QuitGame();
		EngineHost.LogWritten -= log.Enqueue;
		// EngineHost is static and shared by every test class, so the debug flag is put back for
		// whichever test runs next.
		EngineHost.IsDebugBuild = false;
		File.Delete(prefsPath);
	}

	void StartGame(bool debugBuild = false)
	{
		// Set before LoadGame so the scene build sees the fixed seed.
		UnityEngine.Random.seed = 1;
		// DateCode is private and static, so it is written by reflection with a null target; if
		// the field were renamed, GetField would return null and this line would throw
		// NullReferenceException before the game loads.
		typeof(GameState).GetField("DateCode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 100);
		LoadGame(prefsPath, debugBuild);
		// Ten frames let the launch screen's first popup appear before OK is clicked;
		// DeclineUpdate then waits for the version check to finish.
		EngineHost.RunFrames(10);
		Click("OK");
		DeclineUpdate();
		game = GameState.Instance();
		player = game.mPlayer;
	}

	static void Until(Func<bool> condition, int maxFrames)
	{
		// The condition is checked before each frame, so nothing runs when it already holds; the
		// loop stops on the budget without a last check, and the Assert makes it. With maxFrames
		// 60 that is at most 60 frames and 61 checks.
		for (int i = 0; i < maxFrames && !condition(); i++) { EngineHost.RunFrame(); }
		Assert.True(condition());
	}

	// PLAY on the main menu, then frames until the intro sequence has put the camera behind the craft
	void Play()
	{
		// From the launch screen a mode must be chosen first to reach the menu that holds PLAY;
		// after a death the game-over screen labels the same button PLAY AGAIN.
		if (game.mCurrentState == CurrentGameState.GS_LaunchScreen) { Click("Standard Mode"); }
		Click(game.mCurrentState == CurrentGameState.GS_GameOver ? "PLAY AGAIN" : "PLAY");
		// GS_Playing comes within 60 frames, but the intro camera move takes longer, so
		// measurements start only once the main camera is parented to the craft's camera root.
		Until(() => game.mCurrentState == CurrentGameState.GS_Playing, 60);
		Until(() => Camera.main.transform.parent == player.mCameraRoot, 240);
	}

	// the death sequence, then the game over screen until PLAY AGAIN can be clicked (the objectives hint,
	// shown once from the second round on, is dismissed)
	void UntilRestartAllowed()
	{
		// From the second round on, the objectives hint can appear before PLAY AGAIN, so either
		// label ends the first wait; the 600 frames cover the death sequence.
		Until(() => Shows("[PLAY AGAIN]") || Shows("[Got it!]"), 600);
		if (Shows("[Got it!]")) { Click("Got it!"); }
		Until(() => Shows("[PLAY AGAIN]"), 300);
	}

	// only the pickups and buildings a case puts in front of the craft (before PLAY: the first rows spawn with the round)
	void EmptyWorld()
	{
		game.SpawnManager().mPowerupDistanceFrequency = float.MaxValue;
		game.SpawnManager().mBuildingSpawnDistance = float.MinValue;
	}

	GameObject Put(Powerup.PowerupType type, float ahead = 20f)
	{
		// The first prefab whose Powerup component has the requested type; First throws
		// InvalidOperationException when the list holds none, which fails the test at this point.
		GameObject prefab = game.SpawnManager().mPowerupPrefabs.Select(info => info.Prefab).First(p => p.GetComponent<Powerup>().mType == type);
		// The offset is along +x, the direction the flight test shows the craft moving, so a
		// pickup 20 ahead is met within the 8 to 12 frames the tests wait after Put.
		return (GameObject)UnityEngine.Object.Instantiate(prefab, player.transform.position + new Vector3(ahead, 0f, 0f), Quaternion.identity);
	}

	GameObject PutBuilding(float ahead = 40f)
	{
		// The first style of the first building class, placed at y 0 and at the craft's z, so it
		// stands in the flight path; 40 ahead is reached within the 30-frame waits that follow.
		GameObject prefab = game.SpawnManager().BuildingClasses[0].BuildingStyles[0].Prefab;
		return (GameObject)UnityEngine.Object.Instantiate(prefab, new Vector3(player.transform.position.x + ahead, 0f, player.transform.position.z), Quaternion.identity);
	}

	// the camera shake moves the camera away from where its parent holds it, within a few frames
	static bool CameraShakes()
	{
		// localPosition rather than position: the craft moves every frame, while the camera's
		// offset from its parent stays put unless a shake moves it.
		Vector3 held = Camera.main.transform.localPosition;
		for (int i = 0; i < 10; i++)
		{
			EngineHost.RunFrame();
			// The 0.001 threshold ignores float noise, and the first frame that moves returns at
			// once, so the check spends at most 10 frames.
			if ((Camera.main.transform.localPosition - held).magnitude > 0.001f) { return true; }
		}
		return false;
	}

	/// <summary>
	/// Null while nothing plays, so the Until loops that wait on a track name never match a stopped
	/// clip.
	/// </summary>
	string Music() { AudioSource source = player.MusicGenerator().GetComponent<AudioSource>(); return source.isPlaying ? source.clip.name : null; }

	[Fact]
	public void PlayRunsTheIntroThenTheCraftFliesSteersJumpsAndTheWorldAndSunMoveOn()
	{
		StartGame();
		float sunStart = game.SpawnManager().sunPivot.transform.eulerAngles.z;
		Play();
		float x = player.transform.position.x;
		EngineHost.RunFrames(30);
		// More than 50 units along x in 30 frames shows the round has handed speed to the craft.
		Assert.True(player.transform.position.x > x + 50f);

		Put(Powerup.PowerupType.PT_Jump);
		EngineHost.RunFrames(12);
		Assert.Equal(1, player.NumJumpPowerups);
		EngineHost.PressButton("Action");
		// Ten frames after Action the jump pickup is spent and the craft is more than 5 units up.
		EngineHost.RunFrames(10);
		Assert.Equal(0, player.NumJumpPowerups);
		Assert.True(player.transform.position.y > 5f);

		float z = player.transform.position.z;
		EngineHost.SetAxis("Steering", 1f);
		EngineHost.RunFrames(30);
		EngineHost.SetAxis("Steering", 0f);
		// A positive steering axis moves the craft toward negative z.
		Assert.True(player.transform.position.z < z - 5f);

		// Waits until a pickup lies more than 500 units ahead, which shows the world keeps being
		// built in front of the craft as it flies.
		Until(() => UnityEngine.Object.FindObjectsOfType(typeof(Powerup)).Cast<Powerup>().Any(p => p.transform.position.x > player.transform.position.x + 500f), 300);
		Assert.Contains(GameObject.FindGameObjectsWithTag("buildings"), b => b.renderer.enabled && b.transform.position.x > player.transform.position.x);
		// the patterns' odd rows too
		float chunk = game.SpawnManager().mGridSize, cell = game.SpawnManager().GetGridSubdivSize();
		// A building's x is taken into its chunk and divided by the cell size to get its cell
		// index; an odd index is an odd row. The double modulo keeps x positive: with a chunk of
		// 100, a cell of 10 and x of -30, (-30 % 100 + 100) % 100 = 70, and 70 / 10 = 7, odd.
		Assert.Contains(GameObject.FindGameObjectsWithTag("buildings"), b => b.renderer.enabled && (int)Math.Round((b.transform.position.x % chunk + chunk) % chunk / cell) % 2 == 1);
		Assert.True(game.SpawnManager().sunPivot.transform.eulerAngles.z > sunStart + 5f);

		// with no powerup allowed yet, the round goes on without them
		foreach (PowerupPrefabInfo info in game.SpawnManager().mPowerupPrefabs) { info.mMinStage = 99; }
		// The mMinStage of 99 set just above applies to the shared prefab info list, so for the
		// rest of this load no powerup passes the stage check, and the craft must still cover 100
		// units in 120 frames.
		x = player.transform.position.x;
		EngineHost.RunFrames(120);
		Assert.True(player.transform.position.x > x + 100f);
	}

	[Fact]
	public void DistanceScoresTrisFillTheComboAndRaiseTheMultiplierBoostSpeedsUpAndPainSlowsDown()
	{
		StartGame();
		EmptyWorld();
		Play();
		long score = player.Score();
		EngineHost.RunFrames(30);
		Assert.True(player.Score() > score);

		// Each coin adds one tri; nine leave the combo at 9 with the multiplier at 1, and the
		// tenth wraps the count to 0, doubles the multiplier and awards 1000 extra points.
		for (int i = 0; i < 9; i++) { Put(Powerup.PowerupType.PT_Coin); EngineHost.RunFrames(8); }
		Assert.Equal(9, player.TriComboCount());
		Assert.Equal(1, player.Multiplier());
		Put(Powerup.PowerupType.PT_Coin);
		EngineHost.RunFrames(8);
		Assert.Equal(0, player.TriComboCount());
		Assert.Equal(2, player.Multiplier());
		Assert.Equal(1000, player.ExtraPoints());
		// The wait gives the HUD time to redraw; n0 formats with the current culture's group
		// separators, the form the HUD text is matched in.
		Until(() => player.Distance() > 500f, 120);
		Assert.True(Shows(player.Score().ToString("n0")));
		Assert.True(Shows("x 2"));

		Put(Powerup.PowerupType.PT_Boost);
		EngineHost.RunFrames(60);
		// Boost lifts the desired speed more than 20 over maxSpeedDefault and lights every booster
		// trail; 140 frames later every trail is off, so the boost runs out on its own.
		Assert.True(player.mDesiredVelocity.x > player.maxSpeedDefault + 20f);
		Assert.True(player.mBoosterTrailPlanes.All(trail => trail.enabled));
		EngineHost.RunFrames(140);
		Assert.True(player.mBoosterTrailPlanes.All(trail => !trail.enabled));

		float speed = player.mDesiredVelocity.x;
		Put(Powerup.PowerupType.PT_Pain);
		EngineHost.RunFrames(8);
		// Pain more than halves the desired speed and drops the multiplier from 2 back to 1.
		Assert.True(player.mDesiredVelocity.x < speed * 0.5f);
		Assert.Equal(1, player.Multiplier());
		// HitPainObject fades the screen red
		RaceTheSunHUD hud = player.GetComponent<RaceTheSunHUD>();
		// Up to 20 frames, since the fade's alpha rises over several frames before it passes 0.3.
		Until(() => hud.mFadeColor.r == 1f && hud.mFadeColor.g == 0f && hud.mFadeColor.a > 0.3f, 20);
	}

	[Fact]
	public void ShadowLowersTheLightACrashEndsTheRoundWithTheCrashShakeAndSoDoesTheSunset()
	{
		StartGame();
		Play();
		// The speed before any crash, compared after the restart to show that the first round's
		// death sequence does not slow the next.
		float speed = player.mDesiredVelocity.x;
		// a cloud between the camera and the sun
		Vector3 camera = Camera.main.transform.position;
		// A unit vector from the camera to the sun; the cloud goes 150 units along it, on the line
		// of sight.
		Vector3 toSun = (game.SpawnManager().sunPivot.mSun.transform.position - camera).normalized;
		GameObject cloud = (GameObject)UnityEngine.Object.Instantiate(game.SpawnManager().mCloudPrefabs[0], camera + toSun * 150f, Quaternion.identity);
		EngineHost.RunFrames(2);
		// Two frames after the cloud appears the light is exactly 0.5, and it returns to 1 once
		// the craft has flown on and the cloud no longer blocks the sun.
		Assert.Equal(0.5f, player.CurrentLightLevel);
		Until(() => player.CurrentLightLevel == 1f, 120);
		UnityEngine.Object.Destroy(cloud);

		GameObject building = PutBuilding();
		Until(() => game.mCurrentState == CurrentGameState.GS_GameOver, 30);
		Assert.True(player.Dead());
		// The crash shake still runs after game over, so the camera moves away from where its
		// parent holds it.
		Assert.True(CameraShakes());
		UnityEngine.Object.Destroy(building);

		UntilRestartAllowed();
		Play();
		// the first round's death sequence no longer slows the craft
		Assert.True(player.mDesiredVelocity.x > speed * 0.9f);
		// The sun pivot is turned 35 ahead so the round ends by sunset within 900 frames, with the
		// light at 0 and a SunSet action in the log.
		game.SpawnManager().sunPivot.AddRotation(35f, 1f);
		Until(() => game.mCurrentState == CurrentGameState.GS_GameOver, 900);
		Assert.Equal(0f, player.CurrentLightLevel);
		Assert.Contains(log, line => line.Contains("action=SunSet"));
	}

	[Fact]
	public void GameOverShowsTheScoreAndANewHighScoreWhichIsSavedPlayAgainAndMainWorkAndTheNextStartShowsIt()
	{
		StartGame();
		Play();
		Put(Powerup.PowerupType.PT_Coin);
		EngineHost.RunFrames(30);
		GameObject building = PutBuilding();
		Until(() => game.mCurrentState == CurrentGameState.GS_GameOver, 30);
		// The first round on a fresh prefs file, so its score is also the new best.
		long best = player.Score();
		UntilRestartAllowed();
		Assert.True(Shows("Score: " + best.ToString("n0")));
		Assert.True(Shows("New High Score!"));
		// Stored as a string under LocalHighscore without the group separators the screen shows.
		Assert.Equal(best.ToString(), PlayerPrefs.GetString("LocalHighscore"));

		Click("Main");
		Assert.Equal(CurrentGameState.GS_IntroScreen, game.mCurrentState);
		Assert.True(Shows("[PLAY]"));
		// Removed after Main, before the next round starts; that round meets its own building at
		// once, without the coin and the 30 extra frames, so it scores less than the best.
		UnityEngine.Object.Destroy(building);
		Play();
		PutBuilding();
		Until(() => game.mCurrentState == CurrentGameState.GS_GameOver, 30);
		UntilRestartAllowed();
		Assert.True(player.Score() < best);
		Assert.True(Shows("(High Score:" + best.ToString("n0") + ")"));
		Click("PLAY AGAIN");
		Assert.Equal(CurrentGameState.GS_Playing, game.mCurrentState);

		QuitGame();
		// A fresh start on the same prefs file reads the best score back into the stats page.
		StartGame();
		Click("Standard Mode");
		Click("MORE STATS");
		Assert.True(Shows("Best Score: " + best.ToString("n0")));
	}

	[Fact]
	public void PauseFreezesTheRoundAndOffersResumeOptionsAndMainWithItsConfirmation()
	{
		StartGame();
		Play();
		// The pause button is drawn as a texture labelled mPauseTex and appears only some frames
		// into the round, hence the wait.
		Until(() => Shows("[mPauseTex]"), 300);
		Click("mPauseTex");
		// With timeScale at 0 the craft stays at the same position through 30 frames.
		Assert.Equal(0f, Time.timeScale);
		Assert.True(Shows("Paused") && Shows("[Resume]") && Shows("[Options]") && Shows("[Main]"));
		Vector3 position = player.transform.position;
		EngineHost.RunFrames(30);
		Assert.Equal(position, player.transform.position);
		Click("Resume");
		Assert.Equal(1f, Time.timeScale);
		// Resume puts timeScale back to 1, and the 10 frames of Click are enough to move the
		// craft.
		Assert.NotEqual(position, player.transform.position);

		// The Pause button is a second way into the same menu.
		EngineHost.PressButton("Pause");
		EngineHost.RunFrames(10);
		Assert.Equal(0f, Time.timeScale);
		Click("Options");
		Assert.True(Shows("[Done]"));
		// Done returns from the options to the pause menu, where Main can be clicked.
		Click("Done");
		Click("Main");
		Assert.True(Shows("Quit To Main?"));
		Click("NO");
		// NO keeps the round in GS_Playing; YES goes to the intro screen and puts timeScale back
		// to 1, so the menu is not left frozen.
		Assert.Equal(CurrentGameState.GS_Playing, game.mCurrentState);
		Click("Main");
		Click("YES");
		Assert.Equal(CurrentGameState.GS_IntroScreen, game.mCurrentState);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Shows("[PLAY]"));
	}

	void Key(KeyCode key)
	{
		// Two frames give the game an update to read the key.
		EngineHost.PressKey(key);
		EngineHost.RunFrames(2);
	}

	// a round whose objectives the debug key L completes (a level-up), ended with the debug key D
	void LevelUpRound(int newLevel)
	{
		// L completes the round's objectives and D ends the round; Next shows once the death
		// sequence and level-up screen have come up.
		Key(KeyCode.L);
		Key(KeyCode.D);
		Until(() => Shows("[Next]"), 600);
		Assert.True(Shows("NEW LEVEL: " + newLevel));
	}

	[Fact]
	public void RoundStatsCompleteObjectivesLevelUpsUnlockAbilitiesForSlotsAndAllIsReadBackOnTheNextStart()
	{
		// A debug build, so the L and D keys work.
		StartGame(debugBuild: true);
		EmptyWorld();
		Play();
		for (int i = 0; i < 5; i++) { Put(Powerup.PowerupType.PT_Coin); EngineHost.RunFrames(8); }
		Until(() => Shows("[X] Collect 5 tris in one round"), 60);
		PlayerStats stats = player.mStatsTemplate;
		// The counts live in player.Stats() and are read through the template's GetStat.
		Assert.Equal(1, stats.GetStat(player.Stats(), PlayerStatType.RoundsPlayed));
		Assert.Equal(5, stats.GetStat(player.Stats(), PlayerStatType.CoinsCollected));

		// Each LevelUpRound gains one level, so three rounds take the player from 1 to 4;
		// RoundsPlayed ends at 3 while CoinsCollected keeps the first round's 5.
		LevelUpRound(2);
		Click("Next");
		UntilRestartAllowed();
		Play();
		LevelUpRound(3);
		Click("Next");
		UntilRestartAllowed();
		Play();
		LevelUpRound(4);
		Assert.True(Shows("Unlocked: Magnet"));
		Click("Next");
		// the hint puts the focus on the first ability, which the menu action selects into a slot
		Until(() => Shows("Select the Magnet ability to activate it.\n (Click the icon or use the [Action] button)"), 120);
		// The hint puts the focus on the first ability, so MenuAction puts ability 0 into slot 0.
		EngineHost.PressButton("MenuAction");
		EngineHost.RunFrames(2);
		Assert.Equal(0, player.Stats().mAssignedAbilities[0]);
		Assert.True(stats.IsAbilityActive(player.Stats(), ItemID.Ability_Magnet));

		// Level, slot and stats are expected back from the prefs file after a quit and a fresh
		// start.
		QuitGame();
		StartGame();
		Assert.Equal(4, player.Stats().Level);
		Assert.Equal(0, player.Stats().mAssignedAbilities[0]);
		Assert.Equal(3, player.mStatsTemplate.GetStat(player.Stats(), PlayerStatType.RoundsPlayed));
		Assert.Equal(5, player.mStatsTemplate.GetStat(player.Stats(), PlayerStatType.CoinsCollected));
	}

	[Fact]
	public void MusicFollowsTheStateEventsFireFromBasicEventsAndHintsAndStoryMessagesShow()
	{
		StartGame();
		EmptyWorld();
		Click("Standard Mode");
		// The main menu plays IntroTrack.
		Assert.Equal("IntroTrack", Music());
		// a story message rises in the sky a few seconds into the main menu
		string[] story = player.StoryMsgs.BuiltInMessages.Select(StringManager.GetString).ToArray();
		// Story strings go through StringManager and are matched against every TextMesh, since the
		// message is shown as 3D text, not in the GUI.
		Until(() => UnityEngine.Object.FindObjectsOfType(typeof(TextMesh)).Cast<TextMesh>().Any(text => story.Contains(text.text)), 240);

		Play();
		// The player message changes once a jump pickup is held.
		Assert.Equal("Left/Right Keys To Steer", player.GetPlayerMessage());
		Put(Powerup.PowerupType.PT_Jump);
		EngineHost.RunFrames(8);
		Assert.Equal("[up arrow] Activate Jump", player.GetPlayerMessage());
		// DoJump shakes the camera
		EngineHost.PressButton("Action");
		Assert.True(CameraShakes());

		// The music moves from the pre-round track to the first stage melody; the sun turn then
		// brings the sundown music, and the crash brings the game-over music.
		Until(() => Music() == "PreRoundTrack", 300);
		Until(() => Music() == "StageMelody0", 600);
		game.SpawnManager().sunPivot.AddRotation(35f, 1f);
		Until(() => Music() == "mSundownMusic", 120);
		Put(Powerup.PowerupType.PT_Pain);
		EngineHost.RunFrames(8);
		// HitPainObject fades the screen red
		RaceTheSunHUD hud = player.GetComponent<RaceTheSunHUD>();
		Until(() => hud.mFadeColor.r == 1f && hud.mFadeColor.g == 0f && hud.mFadeColor.a > 0.3f, 20);
		PutBuilding();
		Until(() => game.mCurrentState == CurrentGameState.GS_GameOver, 30);
		Assert.Equal("mAudio_GameOver", Music());
	}

	[Fact]
	public void DebugKeysWorkInADebugBuildAndOtherwiseAnalyticsHitsAreLoggedForTheLaunchAndEachRound()
	{
		// A debug build, so the debug keys work and, as the last checks show, no analytics lines
		// are written.
		StartGame(debugBuild: true);
		EmptyWorld();
		Play();
		// T runs the scene's test event, CameraShakes.Crash
		EngineHost.PressKey(KeyCode.T);
		Assert.True(CameraShakes());
		// U overrides the stage to 1, shown as a blinking message, so Until waits for a frame
		// where it is visible.
		Key(KeyCode.U);
		Assert.Equal(1, player.Stage());
		// the message blinks
		Until(() => player.GetPlayerMessage() == "Stage Override: 1", 40);
		Key(KeyCode.S);
		Assert.True(player.mBoosterTrailPlanes.All(trail => trail.enabled));
		Key(KeyCode.J);
		Assert.Equal(1, player.NumJumpPowerups);
		EngineHost.RunFrames(30);
		long score = player.Score();
		// C multiplies the score by at least ten over its value 30 frames into the round.
		Key(KeyCode.C);
		Assert.True(player.Score() >= score * 10);
		Key(KeyCode.L);
		Assert.True(player.Stats().mThisRoundCompletedObjectives.All(done => done));
		Key(KeyCode.D);
		Assert.Equal(CurrentGameState.GS_GameOver, game.mCurrentState);
		// The debug start logged no analytics lines at all.
		Assert.DoesNotContain(log, line => line.StartsWith("Analytics"));
		QuitGame();

		StartGame();
		// The normal start logs a launch page view.
		Assert.Contains("Analytics page view: 0.251_/GameLaunch", log);
		Play();
		// D is a debug key, so without a debug build the round goes on.
		Key(KeyCode.D);
		Assert.Equal(CurrentGameState.GS_Playing, game.mCurrentState);
		PutBuilding();
		Until(() => game.mCurrentState == CurrentGameState.GS_GameOver, 30);
		// Exactly one Started_Round across both starts' lines, since the debug start logged none;
		// the finish line carries the final score.
		Assert.Single(log, line => line.Contains("action=Started_Round"));
		Assert.Contains(log, line => line.Contains("action=Finished_Round label=Score value=" + player.Score()));
	}
}
