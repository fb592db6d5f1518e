// Stand-in for ObtaNo's registry server, which is not rebuilt. On 127.0.0.1:8088 it
// answers the handshake and the registry calls (register, update, setVisible, remove), gives each game
// that registers a slot, offers each phone that registers to the visible games (deviceConnectRequested)
// and tells the games when a phone goes (onKillEvent). On port 8080 /bmregistry/BMVerify stands for the
// maker's licence check, which nothing may pass: it always refuses, with the reason in an <h1>.
// Built on the SDK's own packet classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ObtaNo.IO;

public class Registry
{
	public const int Port = 8088;
	public const int VerifyPort = 8080;
	// Version 1.5.0; it asks 0.9.0 of its peers.
	const int Version = 1 << 24 | 5 << 16;
	const int Required = 0 << 24 | 9 << 16;

	readonly TextWriter log;
	readonly List<Peer> peers = new List<Peer>();
	TcpListener listener;
	HttpListener verify;

	public Registry(TextWriter log)
	{
		this.log = log;
	}

	class Peer
	{
		public TcpClient client;
		public NetworkStream stream;
		public BMRegistryInfo info;
		public bool visible = true;
	}

	public void Start()
	{
		listener = new TcpListener(IPAddress.Loopback, Port);
		listener.Start();
		new Thread(Accept) { IsBackground = true }.Start();

		verify = new HttpListener();
		verify.Prefixes.Add("http://" + ObtaNo.SettingsManager.GetRegistryURL() + ":" + VerifyPort + "/bmregistry/");
		verify.Start();
		new Thread(Verify) { IsBackground = true }.Start();
		log.WriteLine("registry: listening on " + Port + " and " + VerifyPort);
	}

	public void Stop()
	{
		listener.Stop();
		verify.Close();
		foreach (Peer peer in Snapshot()) { peer.client.Close(); }
	}

	/// <summary>The games registered now, with the slot each was given.</summary>
	public List<BMRegistryInfo> Hosts()
	{
		return Snapshot().FindAll(p => p.info != null && p.info.isHost()).ConvertAll(p => p.info);
	}

	List<Peer> Snapshot()
	{
		lock (peers) { return new List<Peer>(peers); }
	}

	void Verify()
	{
		while (verify.IsListening)
		{
			HttpListenerContext context;
			try { context = verify.GetContext(); }
			catch (Exception) { return; }
			log.WriteLine("registry: refusing " + context.Request.Url.PathAndQuery);
			byte[] body = Encoding.UTF8.GetBytes("<html><body><h1>This application is not verified: the registry stand-in verifies no application.</h1></body></html>");
			context.Response.ContentType = "text/html";
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}

	void Accept()
	{
		while (true)
		{
			TcpClient client;
			try { client = listener.AcceptTcpClient(); }
			catch (Exception) { return; }
			Peer peer = new Peer { client = client, stream = client.GetStream() };
			new Thread(() => Serve(peer)) { IsBackground = true }.Start();
		}
	}

	void Serve(Peer peer)
	{
		try
		{
			BMStream handshake = new BMStream(Frames.Read(peer.stream));
			int version = handshake.ReadInt();
			log.WriteLine("registry: peer version " + (version >> 24 & 255) + "." + (version >> 16 & 255) + "." + (version & 65535));
			BMStream answer = new BMStream(12);
			answer.WriteInt(8);
			answer.WriteInt(Version);
			answer.WriteInt(Required);
			lock (peer) { peer.stream.Write(answer.Buffer, 0, 12); }
			lock (peers) { peers.Add(peer); }

			byte[] frame;
			while ((frame = Frames.Read(peer.stream)) != null)
			{
				Packet packet = new BMStream(frame).ReadObject() as Packet;
				BMInvoke invoke = packet == null ? null : packet.Message as BMInvoke;
				if (invoke != null) { Handle(peer, invoke); }
			}
		}
		catch (Exception e)
		{
			log.WriteLine("registry: link ended: " + e.Message);
		}
		lock (peers) { peers.Remove(peer); }
		Drop(peer);
		peer.client.Close();
	}

	void Handle(Peer peer, BMInvoke invoke)
	{
		log.WriteLine("registry: " + invoke.Method);
		switch (invoke.Method)
		{
			case "registry.register":
				peer.info = (BMRegistryInfo)invoke.Params[0];
				Answer(peer, invoke, true);
				if (peer.info.isHost())
				{
					peer.info.slotID = FreeSlot(peer);
					log.WriteLine("registry: game " + peer.info.device.GetDeviceId() + " has slot " + peer.info.slotID);
					Call(peer, "onHostConnected", peer.info);
					Call(peer, "showSlotId");
				}
				else
				{
					foreach (Peer host in Snapshot())
					{
						if (host.info != null && host.info.isHost() && host.visible)
						{
							log.WriteLine("registry: offering " + peer.info.device.GetDeviceId() + " to " + host.info.device.GetDeviceId());
							Call(host, "deviceConnectRequested", peer.info);
						}
					}
				}
				break;
			case "registry.update":
				BMRegistryInfo info = (BMRegistryInfo)invoke.Params[0];
				if (peer.info != null) { info.slotID = peer.info.slotID; }
				peer.info = info;
				Answer(peer, invoke, true);
				break;
			case "registry.setVisible":
				peer.visible = (bool)invoke.Params[0];
				Answer(peer, invoke, true);
				break;
			case "registry.remove":
				Answer(peer, invoke, true);
				Drop(peer);
				break;
		}
	}

	short FreeSlot(Peer peer)
	{
		short slot = 1;
		while (Snapshot().Exists(p => p != peer && p.info != null && p.info.isHost() && p.info.slotID == slot)) { slot++; }
		return slot;
	}

	/// <summary>A phone that leaves is killed on every game.</summary>
	void Drop(Peer peer)
	{
		BMRegistryInfo info = peer.info;
		peer.info = null;
		if (info == null || info.isHost()) { return; }
		foreach (Peer host in Snapshot())
		{
			if (host.info != null && host.info.isHost())
			{
				log.WriteLine("registry: killing " + info.device.GetDeviceId() + " on " + host.info.device.GetDeviceId());
				Call(host, "onKillEvent", info.device.GetDeviceId());
			}
		}
	}

	void Answer(Peer peer, BMInvoke invoke, object result)
	{
		if (invoke.ReturnMethod != "") { Call(peer, invoke.ReturnMethod, result); }
	}

	void Call(Peer peer, string method, params object[] parameters)
	{
		Packet packet = Packet.CreatePacket(PacketType.DATA, new BMInvoke(-1, method, parameters));
		packet.Channel = 3;
		packet.DeviceId = "registry";
		packet.DeviceName = "registry";
		byte[] frame = packet.ToStream().Trim().Buffer;
		try
		{
			lock (peer) { peer.stream.Write(frame, 0, frame.Length); }
		}
		catch (Exception e)
		{
			log.WriteLine("registry: could not call " + method + ": " + e.Message);
		}
	}
}
