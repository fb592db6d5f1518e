/*
 * Exercises the world editor, event-collection saving and loading, event execution and the event
 * editor scene through EngineHost, on a private copy of the game's resources. The constructor
 * copies every file under GameRun.Resources into a new temporary folder, makes it the current
 * directory and points EngineHost's resource root and PlayerPrefs path there, so files the tools
 * write under ./Assets/Resources land in the copy. Dispose quits, resets the engine, restores the
 * saved directory, resource root and prefs path, and deletes the folder. Start loads any scene
 * builder, StartGame adds the game's launch steps, and Outline flattens a collection so two can be
 * compared.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's tools as Host starts them: the world editor (debug key E), the event collections and the game
/// event editor (GameScene.BuildEventEditor). The tools write ./Assets/Resources/..., so each test runs in a
/// temporary folder holding a copy of the Assets/Resources the repository ships.
/// </summary>
[Collection("net")]
public class GameToolsTests : IDisposable
{
	/// <summary>
	/// Field initializers run before the constructor body changes these, so they hold the values
	/// Dispose must restore for later test classes.
	/// </summary>
	readonly string startDirectory = Directory.GetCurrentDirectory();
	readonly string resourcesRoot = EngineHost.ResourcesRoot;
	readonly string prefsPath = EngineHost.PlayerPrefsPath;
	/// <summary>
	/// A new folder for each test instance, deleted with everything in it by Dispose.
	/// </summary>
	readonly string folder = Path.Combine(Path.GetTempPath(), "GameToolsTests_" + Guid.NewGuid().ToString("N"));

	public GameToolsTests()
	{
		// AllDirectories keeps the subfolder layout; each target folder is created first, since
		// File.Copy does not create folders.
		foreach (string file in Directory.GetFiles(GameRun.Resources, "*", SearchOption.AllDirectories))
		{
			string relative = Path.GetRelativePath(GameRun.Resources, file);
			// what the repository ships: a world a world-editor run saved is left out
			if (relative == Path.Combine("Worlds", "Basic.bytes")) { continue; }
			string copy = Path.Combine(folder, "Assets", "Resources", relative);
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		// The current directory belongs to the whole process, which is one reason tests in this
		// assembly must not run in parallel.
		Directory.SetCurrentDirectory(folder);
		EngineHost.ResourcesRoot = Path.Combine(folder, "Assets", "Resources");
		EngineHost.PlayerPrefsPath = Path.Combine(folder, "PlayerPrefs.txt");
	}

	public void Dispose()
	{
		// Quit only if the game hasn't asked to, then one frame to handle it before Reset.
		if (!EngineHost.QuitRequested) { Application.Quit(); }
		EngineHost.RunFrame();
		EngineHost.Reset();
		EngineHost.IsDebugBuild = false;
		EngineHost.ResourcesRoot = resourcesRoot;
		EngineHost.PlayerPrefsPath = prefsPath;
		Directory.SetCurrentDirectory(startDirectory);
		// The working directory was moved back first, so the folder deleted is no longer the
		// process's current directory.
		Directory.Delete(folder, true);
	}

	static void Start(Action scene)
	{
		// Reset drops the previous scene before the new builder is registered and LoadScene runs
		// it.
		EngineHost.Reset();
		EngineHost.RegisterScene(scene);
		EngineHost.LoadScene();
	}

	static void StartGame()
	{
		Start(GameScene.Build);
		// ObtaNo's connection is one per process and is the ObtaNo tests' to use
		((ObtaNoAuthenticationModule)UnityEngine.Object.FindObjectOfType(typeof(ObtaNoAuthenticationModule))).appID = "";
		// Ten frames for the launch popup, OK, then ten more before the test acts.
		EngineHost.RunFrames(10);
		EngineHost.Click("OK");
		EngineHost.RunFrames(10);
	}

	static void Key(KeyCode key)
	{
		EngineHost.PressKey(key);
		EngineHost.RunFrames(2);
	}

	static void ClickGrid(float x, float y)
	{
		// The mouse is moved and a frame lets the game see where it is, then the press gets a
		// frame of its own.
		EngineHost.SetMouse(x, y);
		EngineHost.RunFrame();
		EngineHost.PressMouse(0);
		EngineHost.RunFrame();
	}

	[Fact]
	public void WorldEditorPlacesAndRemovesBuildingsSavesOnLeavingAndTheNextStartLoadsIt()
	{
		// A debug build, so E opens the editor.
		EngineHost.IsDebugBuild = true;
		// the 20 random patterns, the same each run
		UnityEngine.Random.seed = 1;
		StartGame();
		Key(KeyCode.E);
		Assert.Equal(CurrentGameState.GS_EditMode, GameState.Instance().mCurrentState);
		Assert.Contains("Pattern: 1 / 20", EngineHost.LastGUI);
		ChunkSpawnPattern first = GameState.Instance().SpawnManager().GetSpawnPatternCollection().mPatterns[0];
		// A copy, since the editor changes mSpawnBits in place and the original array would follow
		// it.
		byte[] before = (byte[])first.mSpawnBits.Clone();

		// The selected building type, written as 2 into the clicked cell.
		Key(KeyCode.Alpha2);
		ClickGrid(640f, 360f);
		// Single throws unless exactly one cell changed, so placed is the clicked cell's index,
		// reused for the second pattern since the same screen point gives the same cell.
		int placed = Enumerable.Range(0, before.Length).Single(i => first.mSpawnBits[i] != before[i]);
		Assert.Equal(2, first.mSpawnBits[placed]);
		// The first slider set to 40 becomes the pattern's difficulty.
		EngineHost.Slide(0, 40f);
		EngineHost.RunFrames(2);
		Assert.Contains("Difficulty Rating: (40)", EngineHost.LastGUI);
		EngineHost.Click("Next");
		EngineHost.RunFrames(2);
		Assert.Contains("Pattern: 2 / 20", EngineHost.LastGUI);
		ChunkSpawnPattern second = GameState.Instance().SpawnManager().GetSpawnPatternCollection().mPatterns[1];
		ClickGrid(640f, 360f);
		Assert.Equal(2, second.mSpawnBits[placed]);
		// A second click on a filled cell sets it back to 0.
		ClickGrid(640f, 360f);
		Assert.Equal(0, second.mSpawnBits[placed]);

		// Leaving the editor with E saves the world file; the constructor left the shipped
		// Basic.bytes out, so its existence shows this save.
		Key(KeyCode.E);
		Assert.Equal(CurrentGameState.GS_IntroScreen, GameState.Instance().mCurrentState);
		Assert.True(File.Exists("Assets/Resources/Worlds/Basic.bytes"));

		// Drains the log so far, so the next TakeLog holds only the second start's lines.
		EngineHost.TakeLog();
		StartGame();
		Assert.DoesNotContain("ERROR: Could not find world def:Basic", EngineHost.TakeLog());
		ChunkSpawnPattern loaded = GameState.Instance().SpawnManager().GetSpawnPatternCollection().mPatterns[0];
		Assert.Equal(2, loaded.mSpawnBits[placed]);
		// The whole pattern and its difficulty of 40 come back from the saved file.
		Assert.Equal(first.mSpawnBits, loaded.mSpawnBits);
		Assert.Equal(40f, loaded.mDifficulty);
	}

	static string Outline(GameEventsCollection collection)
	{
		// One string of the form group:label,label;group:..., where an empty group gives just its
		// name and a colon.
		return string.Join(";", collection.eventGroups.Select(g => g.groupName + ":" + string.Join(",", g.events.Select(e => e.GetLabel()))));
	}

	[Fact]
	public void GameLoadsBasicEventsAndTheySaveAndLoadBackAsXml()
	{
		StartGame();
		GameEventsCollection basic = GameEventStateManager.Instance().eventCollection;
		// The shipped Crash event in CameraShakes has 8 shakes.
		Assert.Equal(8, ((GE_CameraShake)basic.FindEvent("CameraShakes", "Crash")).numShakes);

		GameEventsSaveData data = new GameEventsSaveData();
		data.mEventsCollection = basic;
		// Saved under a new name and loaded with the same flag, then compared by layout and by a
		// float field.
		GameEventsLoadSave.Save("Copy", data, null, true);
		GameEventsCollection copy = GameEventsLoadSave.Load("Copy", true).mEventsCollection;
		Assert.Equal(Outline(basic), Outline(copy));
		Assert.Equal(0.8f, ((GE_CameraShake)copy.FindEvent("CameraShakes", "Crash")).speed);
	}

	[Fact]
	public void SpawnEventSavedWithoutANameLoadsFromBytesWithAnEmptyOne()
	{
		// A new collection comes with a group at index 0, where the spawn event is created.
		GameEventsCollection collection = GameEventsCollection.CreateContainerInstance();
		GE_Spawn spawn = (GE_Spawn)collection.CreateEvent(typeof(GE_Spawn), collection.eventGroups[0]);
		// Saved with a null name and expected back as an empty string.
		spawn.spawnedObjectName = null;
		spawn.lifetime = 5f;
		GameEventsSaveData data = new GameEventsSaveData();
		data.mEventsCollection = collection;
		GameEventsLoadSave.Save("Spawn", data, null, false);

		GE_Spawn loaded = (GE_Spawn)GameEventsLoadSave.Load("Spawn", false).mEventsCollection.eventGroups[0].events[0];
		Assert.Equal(string.Empty, loaded.spawnedObjectName);
		Assert.Equal(5f, loaded.lifetime);
	}

	[Fact]
	public void MoveEventEndsOnItsTargetAndEachDropStartsFromRest()
	{
		// A scene holding only the crate, at y 10.
		Start(() => new GameObject("Crate").transform.position = new Vector3(0f, 10f, 0f));
		GameObject crate = GameObject.Find("Crate");
		GameEventsCollection collection = GameEventsCollection.CreateContainerInstance();
		GameEventGroup group = collection.eventGroups[0];
		GE_MoveObject move = (GE_MoveObject)collection.CreateEvent(typeof(GE_MoveObject), group);
		move.eventID = "Move";
		move.objectToMove = new GameObjectLink(GameObjectType.NamedObject, "Crate");
		// From (0, 10, 0) with this offset the crate is expected at exactly (4, 10, 0), not (4,
		// 20, 0), so the offset acts as the end point.
		move.moveParms.offset = new Vector3Serialized { x = 4f, y = 10f };
		move.moveParms.Interpolate_Time = 0.5f;
		GE_DropObject drop = (GE_DropObject)collection.CreateEvent(typeof(GE_DropObject), group);
		drop.eventID = "Drop";
		drop.objectToDrop = new GameObjectLink(GameObjectType.NamedObject, "Crate");
		GameEventStateManager events = GameEventStateManager.Instance();
		events.eventCollection = collection;

		Assert.True(events.ExecuteEvent(group.groupName, "Move"));
		// 60 frames cover the 0.5 s move.
		EngineHost.RunFrames(60);
		Assert.Equal(new Vector3(4f, 10f, 0f), crate.transform.position);

		// the second drop falls as the first did
		events.ExecuteEvent(group.groupName, "Drop");
		EngineHost.RunFrames(2);
		// The distance fallen two frames into the first drop.
		float firstFall = 10f - crate.transform.position.y;
		EngineHost.RunFrames(120);
		Assert.True(crate.transform.position.y <= 0f);
		// Put back at the top, the crate must fall the same distance in its first two frames, to
		// three decimals, so the second drop starts from rest.
		crate.transform.position = new Vector3(4f, 10f, 0f);
		events.ExecuteEvent(group.groupName, "Drop");
		EngineHost.RunFrames(2);
		Assert.Equal(firstFall, 10f - crate.transform.position.y, 3);
	}

	static void Click(string text)
	{
		// The editor scenes react within two frames, fewer than GameRun.Click waits.
		EngineHost.Click(text);
		EngineHost.RunFrames(2);
	}

	static void Type(string text, int field = 0)
	{
		// Types into the text field with that index, counting from 0.
		EngineHost.Type(text, field);
		EngineHost.RunFrames(2);
	}

	[Fact]
	public void EventEditorMakesACollectionSavesItAndLoadsItBack()
	{
		// The event editor's own scene, without the game.
		Start(GameScene.BuildEventEditor);
		// with no collection open, the file name is the only text field
		Type("Made");
		Click("New");
		Click("Add");
		Type("Shakes");
		Click("GE_CameraShake");
		Type("Big");
		// Event ID, then Number of shakes
		Type("5", 1);
		Click("GE_Spawn");
		Type("Boom");
		Click("UnitSphere");
		Click("MainCamera");
		Click("Attach To Relative Object");
		// Event ID, Offset x, y, z, Spawned Object Name, then Object Lifetime
		Type("-1", 5);
		Click("Save");
		// Saved under the name typed first.
		Assert.True(File.Exists("Assets/Resources/EventCollections/Made.xml"));

		Click("New");
		// New clears the open collection, so the Shakes group no longer shows.
		Assert.DoesNotContain("[Shakes (2) ]", EngineHost.LastGUI);
		// a group selected in the new collection is not the loaded one's
		Click("Add");
		Click("Load");
		Assert.Contains("Select An EventGroup:", EngineHost.LastGUI);
		// The group's label carries its event count, 2.
		Click("Shakes (2)");
		Assert.Contains("[Big (GE_CameraShake)]", EngineHost.LastGUI);
		Assert.Contains("[Boom (GE_Spawn)]", EngineHost.LastGUI);
		GameEventsCollection loaded = ((GameEventEditorHost)UnityEngine.Object.FindObjectOfType(typeof(GameEventEditorHost))).editor.eventContainer;
		// The loaded collection holds the default Unnamed Group, empty, and Shakes with both
		// events in order.
		Assert.Equal("Unnamed Group:;Shakes:Big (GE_CameraShake),Boom (GE_Spawn)", Outline(loaded));
		// a move past the end of its own group moves nothing
		loaded.RelocateEvent(loaded.FindEvent("Shakes", "Big"), loaded.FindGroup("Shakes"), loaded.FindGroup("Shakes"), 2);
		Assert.Equal("Unnamed Group:;Shakes:Big (GE_CameraShake),Boom (GE_Spawn)", Outline(loaded));
		Assert.Equal(5, ((GE_CameraShake)loaded.FindEvent("Shakes", "Big")).numShakes);
		GE_Spawn spawn = (GE_Spawn)loaded.FindEvent("Shakes", "Boom");
		// The spawn event's object, relative object and lifetime of -1 come back from the file.
		Assert.Equal("UnitSphere", spawn.spawnObjRef.objectID);
		Assert.Equal(GameObjectType.MainCamera, spawn.relativeToObj.type);
		Assert.False(spawn.attachToRelativeObj);
		Assert.Equal(-1f, spawn.lifetime);
	}
}
