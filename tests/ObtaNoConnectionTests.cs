/*
 * Runs the game's ObtaNo connection component against a local Registry and scripted Phone clients,
 * checking registration, device connection, input delivery, host-to-phone calls and failure
 * handling. ObtaNoGame is an xUnit collection fixture built once for the obtano collection: it
 * starts the Registry, hooks EngineHost's log into a queue, builds the ObtaNo GameObject with
 * BMConnection and the components on it, and waits until the registry lists one host. The tests
 * share that connection, so each phone a test connects is closed or removed through Leave before
 * the test ends. Until drives frames with short sleeps so socket traffic can arrive between them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ObtaNo;
using ObtaNo.Devices;
using ObtaNo.Discovery;
using ObtaNo.IO;
using UnityEngine;
using Xunit;

// The engine stand-in and BMConnection are one per process: no two test classes may drive frames at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The ObtaNo object as the game's scene holds it, registered with the registry stand-in; built once for
/// the "obtano" collection, since BMConnection is one per process. The game quits at the end.
/// </summary>
public class ObtaNoGame : IDisposable
{
	/// <summary>
	/// Writes its own output nowhere; started in the constructor and stopped in Dispose.
	/// </summary>
	public readonly Registry Registry = new Registry(TextWriter.Null);
	public readonly BMConnection Connection;
	public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();

	public ObtaNoGame()
	{
		// Started first; the constructor ends by waiting for the game to show up in its host list.
		Registry.Start();
		EngineHost.ResourcesRoot = GameRun.Resources;
		EngineHost.LogWritten += Log.Enqueue;
		SettingsManager.SetRequiredVersion(new Version(1, 5, 0));

		GameObject obtaNo = new GameObject("ObtaNo");
		Connection = obtaNo.AddComponent<BMConnection>();
		// A chained assignment gives every field in it the same single 1×1 texture.
		Connection.bmLogo = Connection.bmLogoWithDevice = Connection.bmLogoError = Connection.bmLogoWithConnection = Connection.bmLogoColor = Tex();
		Connection.infoIcon = Connection.errorIcon = Connection.connectIcon = Connection.disconnectIcon = Tex();
		Connection.ApplicationName = "Solar Racer";
		ObtaNoAuthenticationModule authentication = obtaNo.GetComponent<ObtaNoAuthenticationModule>();
		// With an appID the connection goes through setup; EmptyAppIdStopsSetup clears it and puts
		// it back.
		authentication.appID = "solar-racer";
		authentication.devKey = "solar-racer-dev";
		BMDevicesAvailable devices = obtaNo.GetComponent<BMDevicesAvailable>();
		devices.rowBackground = devices.trayBackground = devices.connectedIcon = devices.disconnectedIcon = Tex();
		devices.connectButton = devices.disconnectButton = devices.cancelButton = Tex();
		obtaNo.AddComponent<BMSlotDisplay>();
		BMAssets assets = obtaNo.AddComponent<BMAssets>();
		assets.FullScreenBG = assets.closeButton = assets.errorBackground = assets.infoBackground = Tex();
		assets.Awake();

		// The fixture is ready only once the game has registered as the one host.
		Until(() => Registry.Hosts().Count == 1);
	}

	static Texture2D Tex() { return new Texture2D(1, 1, TextureFormat.RGBA32, false); }

	/// <summary>Runs frames until the condition holds (fails after about 10 s).</summary>
	public void Until(Func<bool> condition)
	{
		// The condition is checked before each frame; on failure the message carries the last 15
		// log lines in their logged order, by reversing, taking and reversing again.
		for (int i = 0; i < 2000; i++)
		{
			if (condition()) { return; }
			EngineHost.RunFrame();
			Thread.Sleep(5);
		}
		Assert.True(condition(), "not met in time; last log lines:\n" + string.Join("\n", Log.Reverse().Take(15).Reverse()));
	}

	public TouchDevice Listed(Phone phone)
	{
		// Null when the game does not list a device with the phone's id.
		return BMConnection.ControllerDevices.Find(d => d.GetDeviceId() == phone.Id);
	}

	/// <summary>A phone started now, waited for until the game has connected it and sent its layout.</summary>
	public Phone Connect(int port, StringWriter output)
	{
		// The name is Phone plus the port, such as Phone9211, which the connection notice shows.
		Phone phone = new Phone(port, "Phone" + port, TextWriter.Synchronized(output));
		phone.Start();
		// Returns only once the game lists the phone and the phone has received its layout.
		Until(() => Listed(phone) != null && output.ToString().Contains("layout testXML buttons"));
		return phone;
	}

	/// <summary>Kills the phone (by the game) and waits until it has left.</summary>
	public void Leave(Phone phone)
	{
		// Both the game's device list and the DeviceStore must forget the phone, so the next test
		// starts without it.
		Connection.KillDevice(phone.Id);
		phone.Close();
		Until(() => Listed(phone) == null && !DeviceStore.GetInstance().ContainsDevice(phone.Id));
	}

	public void Dispose()
	{
		// Quit, then one frame for the game to handle it, before the registry goes away.
		Application.Quit();
		EngineHost.RunFrame();
		Registry.Stop();
	}
}

/// <summary>
/// Ties ObtaNoGame to the obtano collection, so xUnit builds it once and hands it to every test
/// class in it.
/// </summary>
[CollectionDefinition("obtano")]
public class ObtaNoCollection : ICollectionFixture<ObtaNoGame> { }

[Collection("obtano")]
public class ObtaNoConnectionTests
{
	readonly ObtaNoGame game;

	public ObtaNoConnectionTests(ObtaNoGame game)
	{
		this.game = game;
	}

	public class Handler
	{
		public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
		/// <summary>
		/// The method name matches the button mapping Action=onAction, so a phone's onAction
		/// message is handed here with its state.
		/// </summary>
		public void onAction(string state) { Calls.Enqueue("onAction " + state); }
	}

	[Fact]
	public void GameRegistersAndShowsItsSlot()
	{
		BMRegistryInfo host = game.Registry.Hosts().Single();
		Assert.Equal(DeviceType.Unity, host.device.GetDeviceType());
		Assert.Equal("Solar Racer", host.device.GetDeviceName());
		// The registry's slot id matches the one the discovery service holds.
		Assert.Equal(host.slotID, SocketDiscoveryService.slotId);
		Color slot = BMSlotDisplay.GetSlotColor(host.slotID);
		// Red, green and blue are compared; alpha is left out.
		game.Until(() => BMSlotDisplay.Instance.CurrentSlotColor.r == slot.r && BMSlotDisplay.Instance.CurrentSlotColor.g == slot.g
			&& BMSlotDisplay.Instance.CurrentSlotColor.b == slot.b);

		// the registry goes away and comes back (once it has refused the licence check): the game connects and
		// registers again
		game.Until(() => !game.Connection.GetComponent<ObtaNoAuthenticationModule>().IsAppVerified);
		game.Registry.Stop();
		game.Until(() => game.Registry.Hosts().Count == 0);
		game.Registry.Start();
		game.Until(() => game.Registry.Hosts().Count == 1);
	}

	[Fact]
	public void OfferedPhoneIsConnectedListedAndAnnounced()
	{
		// At most 8 notices are on screen at once: the earlier tests' ones go first.
		game.Until(() => UnityEngine.Object.FindObjectsOfType(typeof(BMPopupNotification)).Length == 0);
		StringWriter output = new StringWriter();
		Phone phone = game.Connect(9211, output);
		try
		{
			Assert.Equal(ConnectionState.CONNECTED, game.Listed(phone).GetConnectionState());
			Assert.Contains("buttons Left=onSteerLeft Right=onSteerRight Action=onAction", output.ToString());
			game.Until(() => EngineHost.LastGUI.Any(line => line.Contains("Phone9211 has connected")));
			// The local device is hidden while a phone is connected; the dropped-phone test shows
			// it visible again.
			Assert.False(DeviceManager.GetInstance().LocalDevice.GetVisible());
			phone.Type("RequestData " + phone.Id);
			// Splitting on the marker gives one more piece than there are markers, so 3 pieces
			// means the layout was sent twice: on connecting and for RequestData.
			game.Until(() => output.ToString().Split("layout testXML buttons").Length == 3);
		}
		finally { game.Leave(phone); }
	}

	[Fact]
	public void ButtonsTouchesAndTiltReachTheGame()
	{
		Handler handler = new Handler();
		// Cleared in finally, so later tests' messages do not reach this handler.
		game.Connection.MessageHandler = handler;
		StringWriter output = new StringWriter();
		Phone phone = game.Connect(9212, output);
		try
		{
			TouchDevice device = game.Listed(phone);
			phone.Type("onAction down");
			phone.Type("touch 10 20 30 40");
			phone.Type("tilt 0.5 -0.25 1");
			// Four numbers in one touch message give two touches, (10, 20) and (30, 40), so the
			// first touch's y is 20.
			game.Until(() => handler.Calls.Contains("onAction down") && device.touchCount == 2 && device.acceleration.z == 1f);
			Assert.Equal(new Vector3(0.5f, -0.25f, 1f), device.acceleration);
			Assert.Equal(20f, device.touches[0].position.y);
		}
		finally
		{
			game.Connection.MessageHandler = null;
			game.Leave(phone);
		}
	}

	[Fact]
	public void HostCallsReachThePhone()
	{
		StringWriter output = new StringWriter();
		Phone phone = game.Connect(9213, output);
		try
		{
			BMConnection connection = game.Connection;
			TouchDevice device = game.Listed(phone);
			// A 901-character value is refused with ArgumentException; the final check that no 999
			// reached the phone shows nothing was sent.
			Assert.Throws<ArgumentException>(() => connection.SetCookie(device, "best", new string('9', 901)));
			connection.Vibrate(device);
			connection.SetCookie(device, "best", "1200");
			connection.GetCookie(device, "best");
			connection.SetTouchInterval(device, 0.5f);
			connection.EnableGyro(device, true);
			connection.SetGyroInterval(device, 0.25f);
			connection.EnableOrientation(device, false);
			connection.SetOrientationInterval(device, 0.125f);
			connection.SetControlMode(device, ControlMode.CONTROLMODE_NORMAL, "menu");
			connection.SetIncomingReliability(device, ConnectionReliability.RELIABLE_ORDERED, ConnectionReliability.UNRELIABLE);
			string[] expected = {
				"vibrate()", "setCookie(best, 1200)", "getCookie(best)", "setTouchInterval(0.5)", "enableGyro(True)",
				"setGyroInterval(0.25)", "enableOrientation(False)", "setOrientationInterval(0.125)",
				"SetControlMode(0, menu)", "setReliabilityForTouch(1, 0)" };
			// Only the presence of each call is checked, not their order; the enums reach the
			// phone as numbers, CONTROLMODE_NORMAL as 0, RELIABLE_ORDERED as 1 and UNRELIABLE as
			// 0.
			game.Until(() => expected.All(call => output.ToString().Contains("game calls " + call)));
			Assert.DoesNotContain("999", output.ToString());
		}
		finally { game.Leave(phone); }
	}

	[Fact]
	public void DroppedPhoneIsKilledThroughTheRegistry()
	{
		StringWriter output = new StringWriter();
		Phone phone = game.Connect(9214, output);
		TouchDevice device = game.Listed(phone);
		List<ConnectionState> states = new List<ConnectionState>();
		// Keeps only the transitions of this phone's device object.
		ObtaNo.IO.DeviceConnectionStateEvent record = (c, d, from, to) => { if (d == device) states.Add(to); };
		game.Connection.DeviceStateChange += record;
		try
		{
			// The phone goes away without KillDevice, so the game must notice the drop itself.
			phone.Close();
			game.Until(() => game.Listed(phone) == null);
			// Exactly one transition, to DISCONNECTED.
			Assert.Equal(new[] { ConnectionState.DISCONNECTED }, states);
			Assert.False(DeviceStore.GetInstance().ContainsDevice(phone.Id));
			Assert.True(DeviceManager.GetInstance().LocalDevice.GetVisible());
		}
		finally { game.Connection.DeviceStateChange -= record; }
	}

	[Fact]
	public void PhoneBeyondDevicesAllowedIsKilledAtOnce()
	{
		StringWriter first = new StringWriter();
		Phone phone = game.Connect(9215, first);
		// Not started through Connect, since this phone is never expected to be listed.
		Phone extra = new Phone(9216, "Phone9216", TextWriter.Null);
		List<ConnectionState> states = new List<ConnectionState>();
		// Matched by id, since the device object does not exist until the phone connects.
		ObtaNo.IO.DeviceConnectionStateEvent record = (c, d, from, to) => { if (d.GetDeviceId() == extra.Id) states.Add(to); };
		game.Connection.DeviceStateChange += record;
		try
		{
			extra.Start();
			game.Until(() => states.Contains(ConnectionState.DISCONNECTED));
			Assert.Equal(new[] { ConnectionState.DISCONNECTED }, states);
			// Only the first phone is left listed.
			Assert.Equal(new[] { phone.Id }, BMConnection.ControllerDevices.Select(d => d.GetDeviceId()));
			Assert.False(DeviceStore.GetInstance().ContainsDevice(extra.Id));
		}
		finally
		{
			game.Connection.DeviceStateChange -= record;
			extra.Close();
			game.Leave(phone);
		}
	}

	[Fact]
	public void SecondGameOnTheSamePortGetsFatalErrorAndReconnectRebuilds()
	{
		BMConnection connection = game.Connection;
		connection.Reconnect();
		// A second connection on the same two ports as the game's.
		SmartConnection otherGame = new SmartConnection(9049, 9013);
		Assert.True(otherGame.EstablishConnection());
		try
		{
			game.Until(() => connection.hasFatalError);
			Assert.StartsWith("This connection is already bound.", BMConnection.fatalErrorMsg);
		}
		finally { otherGame.Dispose(); }

		// Reconnect clears the fatal flag at once; for the next 240 frames the ports stay free,
		// and Until then waits for the rebuilt connection to bind them.
		connection.Reconnect();
		Assert.False(connection.hasFatalError);
		EngineHost.RunFrames(4 * 60);
		Assert.False(PortTaken());
		game.Until(PortTaken);
		Assert.False(connection.hasFatalError);
	}

	static bool PortTaken()
	{
		// The probe binds only if the ports are free and is disposed at once so it does not hold
		// them.
		SmartConnection probe = new SmartConnection(9049, 9013);
		bool bound = probe.EstablishConnection();
		probe.Dispose();
		return !bound;
	}

	[Fact]
	public void AuthenticationIsRefusedAndLogged()
	{
		ObtaNoAuthenticationModule authentication = game.Connection.GetComponent<ObtaNoAuthenticationModule>();
		// The registry refuses the licence check, and the refusal message is logged.
		game.Until(() => !authentication.IsAppVerified);
		Assert.Contains(game.Log, line => line.Contains("Authentication request failed with message: This application is not verified"));
	}

	[Fact]
	public void EmptyAppIdStopsSetup()
	{
		ObtaNoAuthenticationModule authentication = game.Connection.GetComponent<ObtaNoAuthenticationModule>();
		authentication.appID = "";
		try
		{
			// What the engine does when the component starts.
			System.Collections.IEnumerator start = (System.Collections.IEnumerator)typeof(BMConnection)
				.GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game.Connection, null);
			// Start is a private coroutine, so it is invoked by reflection and stepped by hand;
			// MoveNext returning false means it ended on its first step without yielding, the
			// message was logged and no second host registered.
			Assert.False(start.MoveNext());
			Assert.Contains(game.Log, line => line.Contains("No authentication data found for ObtaNo."));
			Assert.Single(game.Registry.Hosts());
		}
		finally { authentication.appID = "solar-racer"; }
	}
}
