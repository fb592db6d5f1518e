using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ObtaNo;
using ObtaNo.Devices;
using UnityEngine;
using Xunit;

/// <summary>
/// The phone's control layout and ObtaNo's on-screen parts (notices, boxes, device list), on the ObtaNo
/// object the game's scene holds.
/// </summary>
[Collection("obtano")]
public class ObtaNoLayoutTests
{
	/// <summary>
	/// Shared between the collection's tests, so state one test leaves on it is seen by the next.
	/// </summary>
	readonly ObtaNoGame game;

	public ObtaNoLayoutTests(ObtaNoGame game)
	{
		this.game = game;
	}

	/// <summary>
	/// A 1×1 texture whose name is the text that EngineHost.Click and LastGUI match for a
	/// texture-only button, as with "[close info]".
	/// </summary>
	static Texture2D Named(string name)
	{
		Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
		texture.name = name;
		return texture;
	}

	[Fact]
	public void RequestedLayoutIsSentAndAnnounced()
	{
		List<BMControlLayout> created = new List<BMControlLayout>();
		List<BMStatusEvent> statuses = new List<BMStatusEvent>();
		Action<BMDevice, BMControlLayout> onCreated = (device, layout) => created.Add(layout);
		BMStatusEventDelegate onStatus = (status, device) => statuses.Add(status);
		// Subscribed before Connect so the layout event and status raised while the phone joins
		// are captured.
		BMControlScheme.Instance.OnDeviceLayoutCreated += onCreated;
		game.Connection.BMStatusChange += onStatus;
		StringWriter output = new StringWriter();
		Phone phone = game.Connect(9221, output);
		try
		{
			Assert.Contains("layout testXML buttons Left=onSteerLeft Right=onSteerRight Action=onAction Pause=onPause Tilt=onToggleTilt"
				+ " Menu_Up=onMenuUp Menu_Down=onMenuDown Menu_Left=onMenuLeft Menu_Right=onMenuRight Menu_Action=onMenuAction", output.ToString());
			// Assert.Equal on the list also proves exactly one layout was created, and that it is
			// the one the scheme holds for this phone.
			Assert.Equal(new[] { BMControlScheme.Instance.GetLayoutForDevice(game.Listed(phone)) }, created);
			Assert.Contains(BMStatusEvent.INITIALIZED, statuses);
		}
		finally
		{
			// The scheme is a single shared instance, so a handler left attached would keep firing
			// in later tests.
			BMControlScheme.Instance.OnDeviceLayoutCreated -= onCreated;
			game.Connection.BMStatusChange -= onStatus;
			game.Leave(phone);
		}
	}

	[Fact]
	public void ChangedLayoutIsSentOnceAsAnUpdate()
	{
		StringWriter output = new StringWriter();
		Phone phone = game.Connect(9222, output);
		try
		{
			TouchDevice device = game.Listed(phone);
			// Three calls with only one real change between them; the output must still hold
			// exactly one update.
			game.Connection.UpdateControlScheme(device);
			BMControlScheme.Instance.GetLayoutForDevice(device).GetDisplayObject("Pause").hidden = true;
			game.Connection.UpdateControlScheme(device);
			game.Connection.UpdateControlScheme(device);
			game.Until(() => output.ToString().Contains("layout updateXML buttons"));
			// Extra frames give a duplicate update time to arrive before the count.
			EngineHost.RunFrames(30);
			Assert.Single(Regex.Matches(output.ToString(), "layout updateXML buttons"));
			Assert.Contains("Pause=onPause(hidden)", output.ToString());
		}
		finally { game.Leave(phone); }
	}

	[Fact]
	public void NoticesFadeAwayAndTheOnesBelowSlideUp()
	{
		// Waits out notices left by earlier tests, so the first notice shown here takes the start
		// position.
		game.Until(() => UnityEngine.Object.FindObjectsOfType(typeof(BMPopupNotification)).Length == 0);
		BMNotification.Show("Phone A has connected", BMNotificationType.CONNECT);
		BMNotification.Show("Phone B was refused", BMNotificationType.ERROR);
		game.Until(() => EngineHost.LastGUI.Contains("Phone B was refused"));
		Assert.Contains("Phone A has connected", EngineHost.LastGUI);
		Transform second = UnityEngine.Object.FindObjectsOfType(typeof(BMPopupNotification)).Cast<BMPopupNotification>()
			.Single(notice => notice.msg == "Phone B was refused").transform;
		// The second notice is stacked 65 below the start position while the first is on screen.
		Assert.Equal(BMPopupNotification.startPositionY - 65, second.position.y);

		// The first is shown 4 s and fades out in 1 s; the error, shown 8 s, then slides up into its place in 1 s.
		EngineHost.RunFrames(6 * 60 + 30);
		Assert.DoesNotContain("Phone A has connected", EngineHost.LastGUI);
		Assert.Contains("Phone B was refused", EngineHost.LastGUI);
		// With the first notice gone, the second has moved up to the start position.
		Assert.Equal(BMPopupNotification.startPositionY, second.position.y);
	}

	[Fact]
	public void LogoOpensTheInfoBoxAndTheErrorBoxShowsItsMessage()
	{
		BMInfoBox.closeButton = Named("close info");
		BMErrorBox.closeButton = Named("close error");
		// The logo is the only button without text or texture name once the device list is empty.
		game.Until(() => DeviceLabel.deviceList.Count == 0);
		EngineHost.Click("");
		game.Until(() => EngineHost.LastGUI.Contains("[close info]"));
		EngineHost.Click("close info");
		game.Until(() => UnityEngine.Object.FindObjectOfType(typeof(BMInfoBox)) == null);

		// Closing the error box is expected to clear this flag, as checked below.
		game.Connection.hasFatalError = true;
		BMErrorBox.ShowError("The game lost its connection");
		game.Until(() => EngineHost.LastGUI.Contains("The game lost its connection"));
		EngineHost.Click("close error");
		game.Until(() => UnityEngine.Object.FindObjectOfType(typeof(BMErrorBox)) == null);
		Assert.False(game.Connection.hasFatalError);
	}

	[Fact]
	public void DeviceListRowDisconnectsItsPhoneAndFadesAway()
	{
		// Named so the row, the tray and the disconnect button can be clicked by name.
		DeviceLabel.bg = Named("row");
		DeviceLabel.dropBG = Named("tray");
		DeviceLabel.disconnectButton = Named("disconnect");
		StringWriter output = new StringWriter();
		Phone phone = game.Connect(9223, output);
		try
		{
			game.Until(() => EngineHost.LastGUI.Contains("Phone9223"));
			// Clicking the row opens its tray, which holds the disconnect button.
			EngineHost.Click("row");
			// The tray's buttons act once the row is fully shown and a second after the last click (at start, 0).
			game.Until(() => EngineHost.LastGUI.Contains("[disconnect]") && DeviceLabel.deviceList.Single().alpha == 1
				&& Time.realtimeSinceStartup > 1);
			EngineHost.Click("disconnect");
			// The phone must leave the game's list and its label must be gone from the GUI.
			game.Until(() => game.Listed(phone) == null && !EngineHost.LastGUI.Contains("Phone9223"));
			Assert.Empty(DeviceLabel.deviceList);
		}
		finally { game.Leave(phone); }
	}
}
