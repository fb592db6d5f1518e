/*
 * Checks ObtaNo's wire format and its socket's link checks. Packets are encoded with ToStream and
 * read back with BMStream.ReadObject, and the header fields are compared. Then the message body is
 * compared: an invoke, a touch set or a tilt. PhoneSends connects a ReliableSocket to a loopback
 * TcpListener acting as the phone. The fake phone writes a handshake carrying its version and then
 * raw bytes, and the test waits for the socket to drop the link. The test then inspects the
 * packets its Listener collected.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ObtaNo;
using ObtaNo.Devices;
using ObtaNo.IO;
using ObtaNo.Util;
using UnityEngine;
using Xunit;

public class ObtaNoWireTests
{
    /// <summary>
    /// Records what the socket reports; the concurrent queue and volatile flag let callbacks on
    /// another thread be read by the test.
    /// </summary>
    private class Listener : ISocketListener
    {
        public ConcurrentQueue<Packet> Packets = new ConcurrentQueue<Packet>();
        public volatile bool Connected;

        public void ProcessPacket(Packet packet) { Packets.Enqueue(packet); }
        /// <summary>
        /// Once any connect is reported the flag stays true, even if a later callback reports
        /// false.
        /// </summary>
        public void SocketConnected(BMSocket socket, bool connected) { Connected |= connected; }
        public void SocketFailed(BMSocketException e) { }
    }

    private static Packet NewPacket(int channel, object message)
    {
        Packet packet = new Packet();
        packet.Channel = channel;
        packet.Sequence = 5;
        packet.TimeStamp = 123.5;
        packet.DeviceType = DeviceType.iPhone;
        packet.DeviceId = "phone1";
        packet.DeviceName = "Phone";
        packet.Message = message;
        return packet;
    }

    /// <summary>
    /// The packet goes through a full encode and decode; the header values checked are the ones
    /// NewPacket sets. The result is returned for message checks.
    /// </summary>
    private static Packet RoundTrip(Packet packet)
    {
        Packet back = (Packet)new BMStream(packet.ToStream().Buffer).ReadObject();
        Assert.Equal(packet.Channel, back.Channel);
        Assert.Equal(5, back.Sequence);
        Assert.Equal(123.5, back.TimeStamp);
        Assert.Equal(DeviceType.iPhone, back.DeviceType);
        Assert.Equal("phone1", back.DeviceId);
        Assert.Equal("Phone", back.DeviceName);
        return back;
    }

    private static bool WaitFor(Func<bool> condition)
    {
        DateTime end = DateTime.Now.AddSeconds(5);
        // Polls every 10 ms for up to 5 s; the final return evaluates the condition once more, so
        // a late success still counts.
        while (!condition() && DateTime.Now < end) { Thread.Sleep(10); }
        return condition();
    }

    [Fact]
    public void PacketsWithInvokeTouchesAndTiltComeBackEqual()
    {
        BMInvoke invoke = (BMInvoke)RoundTrip(NewPacket(3, new BMInvoke(-1, "SetControlMode", new object[] { 2, "menu" }))).Message;
        Assert.Equal(-1, invoke.ID);
        Assert.Equal("SetControlMode", invoke.Method);
        Assert.Equal(new object[] { 2, "menu" }, invoke.Params);

        TouchState touch = new TouchState();
        touch.ScreenWidth = 320;
        touch.ScreenHeight = 480;
        touch.position = new Point { x = 160.5f, y = 240f };
        touch.phase = TouchPhase.Moved;
        touch.touchID = 7;
        // A count of 1, then one touch's fields, is read by ReadExternal to build a set holding
        // that touch.
        BMStream touches = new BMStream();
        touches.WriteInt(1);
        touch.WriteExternal(touches);
        TouchSet set = new TouchSet();
        set.ReadExternal(new BMStream(touches.Buffer));

        TouchState backTouch = ((TouchSet)RoundTrip(NewPacket(2, set)).Message).Touches[0];
        Assert.Equal(160.5f, backTouch.position.x);
        Assert.Equal(240f, backTouch.position.y);
        Assert.Equal(320, backTouch.ScreenWidth);
        Assert.Equal(480, backTouch.ScreenHeight);
        Assert.Equal(TouchPhase.Moved, backTouch.phase);
        Assert.Equal(7, backTouch.touchID);
        // 240 / 480 = 0.5, the y position over the screen height.
        Assert.Equal(0.5f, backTouch.NormalisedPosition.y);

        AccelerationState tilt = new AccelerationState { x = 0.25, y = -0.5, z = 1.0 };
        AccelerationState backTilt = (AccelerationState)RoundTrip(NewPacket(1, tilt)).Message;
        Assert.Equal(new[] { 0.25, -0.5, 1.0 }, new[] { backTilt.x, backTilt.y, backTilt.z });
    }

    /// <summary>
    /// The game's socket (required version 1.5.0) connected, as the program connects it, to a phone that answers
    /// with version 1.minor.0 and sends the bytes given, then closes when asked to; returns what reached the game
    /// once it has dropped the link.
    /// </summary>
    private static Listener PhoneSends(int minor, byte[] bytes, bool close)
    {
        // Port 0 lets the system pick a free port, read back below from LocalEndpoint.
        TcpListener phone = new TcpListener(IPAddress.Loopback, 0);
        phone.Start();
        ReliableSocket host = new ReliableSocket();
        try
        {
            Listener hostListener = new Listener();
            host.AddListener(hostListener);
            host.socketVersion = new Version(1, 5, 0);
            host.ConnectSocket(new BMAddress(IPAddress.Loopback, 0, ((IPEndPoint)phone.LocalEndpoint).Port));
            Assert.True(host.GetConnected());

            using (Socket peer = phone.AcceptSocket())
            {
                BMStream handshake = new BMStream();
                handshake.WriteInt(8);
                // Major in the top byte, minor in the next: for minor 2 this is 0x01020000,
                // version 1.2.0.
                handshake.WriteInt(1 << 24 | minor << 16);
                handshake.WriteInt(0);
                // Only the first 12 bytes of the stream's buffer are sent as the handshake.
                peer.Send(handshake.Buffer, 12, SocketFlags.None);
                peer.Send(bytes);
                if (close) { peer.Shutdown(SocketShutdown.Send); }

                // The socket must close the link itself; the pause then lets any packets still in
                // flight reach the listener.
                Assert.True(WaitFor(() => !host.GetConnected()));
                Thread.Sleep(100);
                return hostListener;
            }
        }
        finally
        {
            // Runs even when an assertion fails, so neither the socket nor the port stays open.
            host.Dispose();
            phone.Stop();
        }
    }

    static byte[] RequestXML() { return NewPacket(3, new BMInvoke(-1, "RequestXML", new object[] { 320, 480, "phone1" })).ToStream().Trim().Buffer; }

    [Fact]
    public void PeerOlderThanRequiredVersionIsDropped()
    {
        // Version 1.2 is older than the required 1.5, so the call after the handshake must not be
        // delivered.
        Assert.True(PhoneSends(2, RequestXML(), false).Packets.IsEmpty);
    }

    [Fact]
    public void CallCutShortByThePhoneClosingIsNotDelivered()
    {
        // the frame announces 10 bytes more than the phone sends before it closes
        byte[] call = RequestXML();
        BMStream length = new BMStream();
        length.WriteInt(call.Length - 4 + 10);
        // Overwrites the frame's leading length. For a 50-byte call it then announces 56 bytes,
        // while only 46 follow.
        Array.Copy(length.Buffer, call, 4);
        // Version 1.5 meets the requirement, so only the cut-short frame keeps the call from being
        // delivered.
        Assert.True(PhoneSends(5, call, true).Packets.IsEmpty);
    }
}
