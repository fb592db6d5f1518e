/*
 * Data flows from a background read thread through `GetPacketFromBuffer` to a snapshot of the
 * listeners, and outgoing packets go out directly or through the send queue's thread. Socket
 * errors are not thrown to callers. They are wrapped as `BMSocketException` and passed to every
 * listener's `SocketFailed`. The `closing` flag, set by `Dispose`, is what stops both background
 * loops. Listeners can be added from any thread, because each callback pass works on a copy of the
 * list taken under its lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
    /// <summary>
    /// A UDP socket (by default) that reads packets on its own thread and hands them to its
    /// listeners. Each datagram holds one packet padded to 1024 bytes. Once StartQueueReaders has
    /// run, Send queues packets for a sending thread; before that it sends at once.
    /// ReliableSocket and BMBroadcastSocket build on it.
    /// </summary>
    public class UnreliableSocket : Socket, BMSocket
    {
        private static ILogger log = LoggerFactory.GetLogger("UnreliableSocket");

        /// <summary>
        /// One buffer is reused for every read, so a packet must be decoded from it before the next
        /// `ReceiveFrom` overwrites it. `bytesRead` is not passed on, so decoding starts at the
        /// buffer's start.
        /// </summary>
        protected byte[] receiveBuffer;
        protected bool connected = false;
        /// <summary>
        /// Set by `Dispose`; the read and send loops check it on each pass and stop once it is
        /// true.
        /// </summary>
        protected bool closing = false;
        protected bool isMulticast = false;
        protected List<ISocketListener> listeners = new List<ISocketListener>();

        /// <summary>
        /// Version this socket requires of its peer; SettingsManager.REQUIRED_VERSION when unset.
        /// </summary>
        public Version socketVersion;

        /// <summary>
        /// Null until `StartQueueReaders`; `Send` picks queued or direct sending by testing it for
        /// null.
        /// </summary>
        private BlockingCollection<KeyValuePair<Packet, BMAddress>> sendQueue;

        public UnreliableSocket()
            : this(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)
        {
        }

        public UnreliableSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
            : base(addressFamily, socketType, protocolType)
        {
            // Runs during construction, so a subclass override runs before that subclass's own
            // constructor body.
            Init();
        }

        protected virtual void Init()
        {
            receiveBuffer = new byte[SettingsManager.READ_BUFFER_SIZE];
        }

        public Version GetRequiredVersion()
        {
            return socketVersion != null ? socketVersion : SettingsManager.REQUIRED_VERSION;
        }

        public void AddListener(ISocketListener listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        /// <summary>
        /// Callbacks loop over this copy outside the lock, so a listener added during a callback
        /// cannot break the enumeration.
        /// </summary>
        private ISocketListener[] Listeners()
        {
            lock (listeners)
            {
                return listeners.ToArray();
            }
        }

        /// <summary>
        /// One UDP socket serves every device, so owners leave it open when they go.
        /// </summary>
        public virtual bool isSharedConnection()
        {
            return true;
        }

        public virtual bool GetConnected()
        {
            return connected;
        }

        public void SetConnected(bool connected)
        {
            this.connected = connected;
            // Listeners are told on every call, even when the value does not change.
            SocketConnected(connected);
        }

        protected virtual void SocketConnected(bool connected)
        {
            foreach (ISocketListener listener in Listeners())
            {
                listener.SocketConnected(this, connected);
            }
        }

        /// <summary>
        /// Binds to the address's unreliable port on every local interface; a port in use throws
        /// the SocketException to the caller.
        /// </summary>
        public virtual void BindSocket(BMAddress address)
        {
            base.Bind(new IPEndPoint(IPAddress.Any, address.unreliablePort));
        }

        public virtual void ConnectSocket(BMAddress address)
        {
            try
            {
                base.Connect(address.UnreliableEndPoint);
                SetConnected(true);
            }
            catch (SocketException e)
            {
                log.Error("Problem Connecting Unreliable Socket (" + e.ErrorCode + ") - " + e.Message);
                // The error is not rethrown: the caller returns normally, listeners get
                // `SocketFailed`, and `connected` stays false.
                ThrowSocketError("Problem Connecting Socket", e);
            }
        }

        public virtual void BeginWaitingForData()
        {
            Thread thread = new Thread(new ThreadStart(WaitForData));
            // A background thread does not keep the process alive, so a socket left undisposed
            // does not block exit.
            thread.IsBackground = true;
            thread.Start();
        }

        public virtual void WaitForData()
        {
            while (!closing)
            {
                try
                {
                    EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    int bytesRead = base.ReceiveFrom(receiveBuffer, ref remote);
                    // Zero-byte datagrams are skipped rather than decoded.
                    if (bytesRead > 0)
                    {
                        OnPacketReceived(GetPacketFromBuffer());
                    }
                }
                catch (SocketException e)
                {
                    // Disposing the socket makes a blocked `ReceiveFrom` throw; `closing` tells
                    // that shutdown apart from a real error. After a real error the loop goes on
                    // reading.
                    if (closing)
                    {
                        break;
                    }
                    log.Error("Problem reading from socket (" + e.ErrorCode + ") - " + e.Message);
                    ThrowSocketError("Problem Reading Data", e);
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
            }
            log.Debug("Killing Unreliable Read Thread");
        }

        /// <summary>
        /// The packet in receiveBuffer, or null (logged) when the bytes don't hold one.
        /// </summary>
        public Packet GetPacketFromBuffer()
        {
            try
            {
                return new BMStream(receiveBuffer).ReadObject() as Packet;
            }
            catch (Exception e)
            {
                log.Error("Problem reading a packet: " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Hands the packet to each listener; one that throws is logged and the others still get it.
        /// </summary>
        public void OnPacketReceived(Packet packet)
        {
            if (packet == null)
            {
                return;
            }
            // Stamped with local time before any listener sees the packet.
            packet.Received = DateTime.Now;
            foreach (ISocketListener listener in Listeners())
            {
                try
                {
                    listener.ProcessPacket(packet);
                }
                catch (Exception e)
                {
                    log.Error("Problem processing a packet: " + e);
                }
            }
        }

        public void ThrowSocketError(string message, SocketException e)
        {
            BMSocketException error = new BMSocketException(BMSocketException.SOCKET_FAILED, message, e);
            foreach (ISocketListener listener in Listeners())
            {
                listener.SocketFailed(error);
            }
        }

        public void StartQueueReaders()
        {
            // From here on, `Send` only enqueues, and the thread started below sends each item in
            // order.
            sendQueue = new BlockingCollection<KeyValuePair<Packet, BMAddress>>();
            Thread thread = new Thread(new ThreadStart(ReadSendQueue));
            thread.IsBackground = true;
            thread.Start();
        }

        private void ReadSendQueue()
        {
            while (!closing)
            {
                KeyValuePair<Packet, BMAddress> item;
                // The wait times out after `READ_SEND_QUEUE_RATE` milliseconds, so even an idle
                // queue lets the loop recheck `closing` that often.
                if (sendQueue.TryTake(out item, SettingsManager.READ_SEND_QUEUE_RATE))
                {
                    SendOnSocket(item.Key, item.Value);
                }
            }
        }

        public void Send(Packet packet, BMAddress address)
        {
            if (sendQueue != null)
            {
                // Returns at once; a send error shows up later on the send thread through the
                // listeners, not to this caller.
                sendQueue.Add(new KeyValuePair<Packet, BMAddress>(packet, address));
            }
            else
            {
                SendOnSocket(packet, address);
            }
        }

        public virtual void SendOnSocket(Packet packet, BMAddress address)
        {
            try
            {
                base.SendTo(packet.ToStream(1024).Buffer, address.UnreliableEndPoint);
            }
            catch (SocketException e)
            {
                log.Error("Problem Sending Data " + e.ErrorCode + " -- " + e.Message);
                ThrowSocketError("Problem Sending Data", e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Set before the base dispose closes the socket, so the read thread's resulting
            // exception is taken as shutdown and ends the loop.
            closing = true;
            connected = false;
            base.Dispose(disposing);
        }
    }
}
