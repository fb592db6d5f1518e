// Stand-in for UnityOSC's Osc, OscMessage and UDPPacketIO (Open Sound Control over UDP for Unity
// scripts). Only receiving, as OSCInput uses it: OSC messages and bundles with int, float and
// string arguments, read on a background thread and handed to the address handlers in Update.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

public class OscMessage
{
	public string Address;
	public ArrayList Values = new ArrayList();
}

public delegate void OscMessageHandler(OscMessage oscMessage);

/// <summary>
/// The UDP socket: listens on the local port. The remote host and port are where packets would be
/// sent; nothing is sent.
/// </summary>
public class UDPPacketIO : MonoBehaviour
{
	string remoteHost;
	int remotePort;
	UdpClient client;

	public void init(string remoteHost, int remotePort, int localPort)
	{
		this.remoteHost = remoteHost;
		this.remotePort = remotePort;
		client = new UdpClient(localPort);
	}

	/// <summary>
	/// Blocks until a packet arrives; throws once the socket is closed.
	/// </summary>
	public byte[] ReceivePacket()
	{
		IPEndPoint from = null;
		return client.Receive(ref from);
	}

	protected void OnDestroy()
	{
		if (client != null)
		{
			client.Close();
		}
	}
}

public class Osc : MonoBehaviour
{
	UDPPacketIO packetIO;
	Dictionary<string, OscMessageHandler> handlers = new Dictionary<string, OscMessageHandler>();
	Queue<OscMessage> received = new Queue<OscMessage>();

	public void init(UDPPacketIO oscPacketIO)
	{
		packetIO = oscPacketIO;
		Thread reader = new Thread(ReadPackets);
		reader.IsBackground = true;
		reader.Start();
	}

	public void SetAddressHandler(string address, OscMessageHandler handler)
	{
		handlers[address] = handler;
	}

	void ReadPackets()
	{
		try
		{
			while (true)
			{
				byte[] packet = packetIO.ReceivePacket();
				List<OscMessage> messages = new List<OscMessage>();
				ReadPacket(packet, 0, packet.Length, messages);
				lock (received)
				{
					foreach (OscMessage message in messages)
					{
						received.Enqueue(message);
					}
				}
			}
		}
		catch (ObjectDisposedException)
		{
			// The socket was closed.
		}
		catch (SocketException)
		{
			// The socket was closed.
		}
	}

	protected void Update()
	{
		lock (received)
		{
			while (received.Count > 0)
			{
				OscMessage message = received.Dequeue();
				OscMessageHandler handler;
				if (handlers.TryGetValue(message.Address, out handler))
				{
					handler(message);
				}
			}
		}
	}

	// A bundle is "#bundle", an 8-byte time tag, then elements each preceded by its size.
	static void ReadPacket(byte[] data, int start, int end, List<OscMessage> messages)
	{
		int index = start;
		string address = ReadString(data, ref index);
		if (address == "#bundle")
		{
			index += 8;
			while (index < end)
			{
				int size = ReadInt(data, ref index);
				ReadPacket(data, index, index + size, messages);
				index += size;
			}
			return;
		}

		OscMessage message = new OscMessage();
		message.Address = address;
		if (index < end)
		{
			string typeTags = ReadString(data, ref index);
			foreach (char tag in typeTags.Substring(1))
			{
				if (tag == 'i')
				{
					message.Values.Add(ReadInt(data, ref index));
				}
				else if (tag == 'f')
				{
					message.Values.Add(BitConverter.Int32BitsToSingle(ReadInt(data, ref index)));
				}
				else if (tag == 's')
				{
					message.Values.Add(ReadString(data, ref index));
				}
			}
		}
		messages.Add(message);
	}

	// Strings end with a zero byte and are padded to a multiple of four bytes.
	static string ReadString(byte[] data, ref int index)
	{
		int length = 0;
		while (data[index + length] != 0)
		{
			length++;
		}
		string text = Encoding.ASCII.GetString(data, index, length);
		index += (length + 4) & ~3;
		return text;
	}

	// Ints are big-endian.
	static int ReadInt(byte[] data, ref int index)
	{
		int value = (data[index] << 24) | (data[index + 1] << 16) | (data[index + 2] << 8) | data[index + 3];
		index += 4;
		return value;
	}
}
