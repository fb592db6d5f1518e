// Stand-in for a phone running the ObtaNo controller app, a device that is not rebuilt.
// It listens on its TCP port, registers with the registry, answers the game's handshake as version 1.5.0
// and asks for its layout (RequestXML); it prints the layouts (and the buttons in them) and every call the
// game or the registry makes, and sends what it is told: a call "NAME args..." (a button is "onAction down"),
// "touch x y [x y ...]", "tilt x y z", or "remove" (leave the registry). Built on the SDK's own packet classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using ObtaNo;
using ObtaNo.Devices;
using ObtaNo.IO;

public class Phone
{
	// Version 1.5.0; it asks 0.9.0 of the game.
	const int Version = 1 << 24 | 5 << 16;
	const int Required = 0 << 24 | 9 << 16;
	public const int ScreenWidth = 320;
	public const int ScreenHeight = 480;

	readonly int port;
	readonly string name;
	readonly TextWriter output;
	readonly Dictionary<string, byte[]> layouts = new Dictionary<string, byte[]>();
	TcpListener listener;
	TcpClient registry;
	NetworkStream registryStream;
	TcpClient game;
	NetworkStream gameStream;
	int sequence;

	public Phone(int port, string name, TextWriter output)
	{
		this.port = port;
		this.name = name;
		this.output = output;
		Id = "phone" + port;
	}

	public string Id { get; private set; }

	public void Start()
	{
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		new Thread(AcceptGame) { IsBackground = true }.Start();

		registry = new TcpClient("registry.service.example", 8088);
		registryStream = registry.GetStream();
		WriteHandshake(registryStream);
		Frames.Read(registryStream);
		new Thread(() => Read(registryStream, "registry")) { IsBackground = true }.Start();

		BMRegistryInfo info = new BMRegistryInfo();
		info.device = new iPhone(name, Id);
		info.address = new BMAddress(IPAddress.Loopback, port, port);
		info.appID = "";
		BMInvoke register = new BMInvoke(-1, "registry.register", new object[] { info });
		register.ReturnMethod = "onRegisterSuccess";
		Send(registryStream, 3, register);
		output.WriteLine("phone " + Id + ": registered on port " + port);
	}

	/// <summary>Closes every link, as a phone that drops out.</summary>
	public void Close()
	{
		listener.Stop();
		if (game != null) { game.Close(); }
		registry.Close();
	}

	public void Type(string line)
	{
		string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) { return; }
		switch (words[0])
		{
			case "touch":
				BMStream touches = new BMStream();
				touches.WriteInt((words.Length - 1) / 2);
				for (int i = 1; i + 1 < words.Length; i += 2)
				{
					touches.WriteFloat(float.Parse(words[i], CultureInfo.InvariantCulture));
					touches.WriteFloat(float.Parse(words[i + 1], CultureInfo.InvariantCulture));
					touches.WriteShort(ScreenWidth);
					touches.WriteShort(ScreenHeight);
					touches.WriteInt((int)UnityEngine.TouchPhase.Began);
					touches.WriteInt(i / 2);
				}
				TouchSet touchSet = new TouchSet();
				touchSet.ReadExternal(new BMStream(touches.Buffer));
				Send(gameStream, 2, touchSet);
				break;
			case "tilt":
				AccelerationState tilt = new AccelerationState();
				tilt.x = double.Parse(words[1], CultureInfo.InvariantCulture);
				tilt.y = double.Parse(words[2], CultureInfo.InvariantCulture);
				tilt.z = double.Parse(words[3], CultureInfo.InvariantCulture);
				Send(gameStream, 1, tilt);
				break;
			case "remove":
				Send(registryStream, 3, new BMInvoke(-1, "registry.remove", new object[] { Id }));
				break;
			default:
				object[] parameters = new object[words.Length - 1];
				for (int i = 1; i < words.Length; i++)
				{
					int number;
					float fraction;
					if (int.TryParse(words[i], out number)) { parameters[i - 1] = number; }
					else if (float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out fraction)) { parameters[i - 1] = fraction; }
					else { parameters[i - 1] = words[i]; }
				}
				Send(gameStream, 3, new BMInvoke(-1, words[0], parameters));
				break;
		}
	}

	void AcceptGame()
	{
		try
		{
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				NetworkStream stream = client.GetStream();
				int version = new BMStream(Frames.Read(stream)).ReadInt();
				output.WriteLine("phone " + Id + ": game version " + (version >> 24 & 255) + "." + (version >> 16 & 255) + "." + (version & 65535));
				WriteHandshake(stream);
				game = client;
				gameStream = stream;
				Send(stream, 3, new BMInvoke(-1, "RequestXML", new object[] { ScreenWidth, ScreenHeight, Id }));
				new Thread(() => Read(stream, "game")) { IsBackground = true }.Start();
			}
		}
		catch (Exception) { }
	}

	void Read(NetworkStream stream, string from)
	{
		try
		{
			byte[] frame;
			while ((frame = Frames.Read(stream)) != null)
			{
				Packet packet = new BMStream(frame).ReadObject() as Packet;
				BMInvoke invoke = packet.Message as BMInvoke;
				if (invoke != null)
				{
					List<string> parameters = new List<string>();
					if (invoke.Params != null) { foreach (object p in invoke.Params) { parameters.Add(Convert.ToString(p, CultureInfo.InvariantCulture)); } }
					output.WriteLine("phone " + Id + ": " + from + " calls " + invoke.Method + "(" + string.Join(", ", parameters) + ")");
				}
				else if (packet.Message is BMByteChunk) { Chunk((BMByteChunk)packet.Message); }
				else { output.WriteLine("phone " + Id + ": " + from + " sends " + packet.PacketType + " on channel " + packet.Channel); }
			}
		}
		catch (Exception) { }
		output.WriteLine("phone " + Id + ": " + from + " closed the link");
	}

	/// <summary>One piece of a layout; the whole layout's buttons (the hidden ones marked) are printed once it is in.</summary>
	void Chunk(BMByteChunk chunk)
	{
		output.WriteLine("phone " + Id + ": layout " + chunk.SetId + " bytes " + chunk.StartByte + "-" + (chunk.StartByte + chunk.Bytes.Length) + " of " + chunk.TotalSize);

		byte[] layout;
		if (chunk.StartByte == 0 || !layouts.TryGetValue(chunk.SetId, out layout)) { layout = layouts[chunk.SetId] = new byte[chunk.TotalSize]; }
		Array.Copy(chunk.Bytes, 0, layout, chunk.StartByte, chunk.Bytes.Length);
		if (chunk.StartByte + chunk.Bytes.Length < chunk.TotalSize) { return; }

		XmlDocument document = new XmlDocument();
		document.LoadXml(Encoding.UTF8.GetString(layout));
		List<string> buttons = new List<string>();
		foreach (XmlElement element in document.SelectNodes("//*[@name]")) { buttons.Add(element.GetAttribute("name") + "=" + element.GetAttribute("handler") + (element.GetAttribute("hidden") == "true" ? "(hidden)" : "")); }
		output.WriteLine("phone " + Id + ": layout " + chunk.SetId + " buttons " + string.Join(" ", buttons));
	}

	static void WriteHandshake(Stream stream)
	{
		BMStream handshake = new BMStream(12);
		handshake.WriteInt(8);
		handshake.WriteInt(Version);
		handshake.WriteInt(Required);
		stream.Write(handshake.Buffer, 0, 12);
	}

	void Send(Stream stream, int channel, object message)
	{
		if (stream == null)
		{
			output.WriteLine("phone " + Id + ": no game is connected");
			return;
		}
		Packet packet = new Packet();
		packet.Channel = channel;
		packet.Sequence = Interlocked.Increment(ref sequence);
		packet.DeviceType = DeviceType.iPhone;
		packet.DeviceId = Id;
		packet.DeviceName = name;
		packet.Message = message;
		byte[] frame = packet.ToStream().Trim().Buffer;
		lock (stream) { stream.Write(frame, 0, frame.Length); }
	}
}
