/*
 * Runs a TCP connection that carries length-prefixed messages. ConnectSocket connects, wraps the
 * socket in a NetworkStream, marks it connected and starts a thread running WaitForData. The
 * SocketConnected override sends this side's handshake before passing the event on. WaitForData
 * reads a 4-byte length, then that many bytes into receiveBuffer. The first such message is
 * checked as the peer's handshake, and every later one becomes a packet that is passed on. A read
 * failure, end of stream or bad handshake clears connected, which ends the loop and closes the
 * stream.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
    public class ReliableSocket : UnreliableSocket
    {
        private static ILogger log = LoggerFactory.GetLogger("ReliableSocket");

        protected NetworkStream stream;
        private Thread thread;
        protected BMAddress remoteAddress;
        /// <summary>
        /// Set after the first complete message whether or not it was a valid handshake, so the
        /// handshake is checked only once per socket.
        /// </summary>
        private bool receivedHandshake = false;

        public ReliableSocket()
            : base(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
        {
            log.Debug("CREATED RELIABLE SOCKET");
        }

        public override bool isSharedConnection()
        {
            return false;
        }

        public override bool GetConnected()
        {
            return connected;
        }

        protected override void Init()
        {
            base.Init();
            // Lingering is turned off, so closing does not block waiting for unsent data.
            base.LingerState = new LingerOption(false, 0);
            StartQueueReaders();
        }

        /// <summary>
        /// Left empty, so a MultiSocket's BindSocket has no effect on this member.
        /// </summary>
        public override void BindSocket(BMAddress address)
        {
        }

        public void ConnectSocket(string host, BMAddress address)
        {
            try
            {
                remoteAddress = address;
                base.Connect(host, address.reliablePort);
                log.Debug("reliable: " + address.address + " " + address.reliablePort);
                // ownsSocket is false, so closing the stream at the end of WaitForData does not
                // close this socket.
                stream = new NetworkStream(this, false);
                SetConnected(true);
                // This read thread is not marked as background, unlike the one in
                // AcceptConnection, so it can keep the process alive until the connection ends.
                thread = new Thread(new ThreadStart(WaitForData));
                thread.Start();
            }
            catch (SocketException e)
            {
                log.Error("Problem Connecting Reliable Socket (" + e.ErrorCode + ") - " + e.Message);
            }
        }

        public override void ConnectSocket(BMAddress address)
        {
            try
            {
                remoteAddress = address;
                base.Connect(address.ReliableEndPoint);
                log.Debug("reliable: " + address.address + " " + address.reliablePort);
                stream = new NetworkStream(this, false);
                SetConnected(true);
                thread = new Thread(new ThreadStart(WaitForData));
                thread.Start();
            }
            catch (SocketException e)
            {
                log.Error("Problem Connecting Reliable Socket (" + e.ErrorCode + ") - " + e.Message);
            }
        }

        private bool ReadHandshake()
        {
            // Parses a copy of the last received message, so receiveBuffer itself is left as it
            // was.
            byte[] data = new byte[receiveBuffer.Length];
            Array.Copy(receiveBuffer, data, receiveBuffer.Length);
            try
            {
                BMStream input = new BMStream(data);
                Handshake handshake = new Handshake(GetRequiredVersion());
                handshake.ParseHandshake(input);
                return handshake.isValid();
            }
            catch (Exception e)
            {
                // A parse failure, such as a message shorter than the two 4-byte ints, is logged
                // and counts as an invalid handshake.
                log.Error("Got an error on handshake: " + e.Message);
            }
            return false;
        }

        protected override void SocketConnected(bool connected)
        {
            // The handshake goes out before listeners hear of the connection. The peer therefore
            // receives it ahead of any packet sent in response to the event.
            Handshake handshake = new Handshake(GetRequiredVersion());
            stream.Socket.Send(handshake.WriteHandshake().Buffer);
            base.SocketConnected(connected);
        }

        public override void BeginWaitingForData()
        {
        }

        protected void AcceptConnection(IAsyncResult Asyn)
        {
            log.Debug("Trying to accept Connection");
            try
            {
                base.EndConnect(Asyn);
                stream = new NetworkStream(this, false);
                SetConnected(true);
                Thread readThread = new Thread(new ThreadStart(WaitForData));
                readThread.IsBackground = true;
                // Listeners are told before the read thread starts, so they can send before any
                // incoming data is handled.
                foreach (ISocketListener listener in listeners)
                {
                    listener.SocketConnected(this, true);
                }
                readThread.Start();
            }
            catch (SocketException e)
            {
                log.Error("Problem accepting socket connection (" + e.ErrorCode + ") - " + e.Message);
            }
        }

        public override void SendOnSocket(Packet packet, BMAddress address)
        {
            try
            {
                if (isMulticast)
                {
                    base.Send(packet.ToStream().Trim().Buffer);
                }
                else
                {
                    stream.Socket.Send(packet.ToStream().Trim().Buffer);
                }
            }
            catch (SocketException e)
            {
                log.Error("Problem Sending Data " + e.ErrorCode + " -- " + e.Message + " -- " + this);
                // Socket-level send failures are reported through ThrowSocketError, while other
                // exceptions are only logged.
                ThrowSocketError("Problem Sending Data", e);
            }
            catch (Exception e)
            {
                log.Error("Problem Sending Data " + e.Message);
            }
        }

        public override void WaitForData()
        {
            int bytesRead = 0;
            try
            {
                while (!closing && connected)
                {
                    try
                    {
                        BMStream header = new BMStream(4);
                        // A read may return fewer than 4 bytes, so the loop keeps reading until
                        // all four arrive. A first read of 0 means the peer closed the connection.
                        bytesRead = stream.Read(header.Buffer, 0, 4);
                        while (bytesRead > 0 && bytesRead < 4)
                        {
                            bytesRead += stream.Read(header.Buffer, bytesRead, 4 - bytesRead);
                        }
                        if (bytesRead == 4)
                        {
                            int length = header.ReadInt();
                            // A negative length is handled like a lost connection: bytesRead
                            // becomes -1, so the connection is marked closed below.
                            if (length < 0)
                            {
                                log.Debug("invalid packet length: " + length);
                                bytesRead = -1;
                            }
                            else
                            {
                                // The first buffer is capped at WRITE_BUFFER_SIZE so a large
                                // claimed length is not allocated at once. It doubles as data
                                // arrives but never beyond length; for example, length 5000 with a
                                // cap of 1024 grows 1024, 2048, 4096, 5000.
                                byte[] data = new byte[Math.Min(length, SettingsManager.WRITE_BUFFER_SIZE)];
                                bytesRead = 0;
                                while (bytesRead < length)
                                {
                                    if (bytesRead == data.Length)
                                    {
                                        // The max with 1 keeps a zero-size start buffer from
                                        // staying empty, and the long arithmetic keeps the
                                        // doubling from overflowing int.
                                        long grownSize = Math.Min((long)length, Math.Max((long)data.Length * 2, 1L));
                                        byte[] grown = new byte[(int)grownSize];
                                        Array.Copy(data, grown, bytesRead);
                                        data = grown;
                                    }
                                    int read = stream.Read(data, bytesRead, data.Length - bytesRead);
                                    // Read returns 0 only at end of stream, so a message cut short
                                    // marks the read as failed.
                                    if (read == 0)
                                    {
                                        bytesRead = -1;
                                        break;
                                    }
                                    bytesRead += read;
                                }
                                // A zero-length message leaves bytesRead at 0, which the check
                                // below treats as a closed connection.
                                receiveBuffer = data;
                            }
                        }
                        else
                        {
                            log.Debug("trying to read bytes: " + bytesRead);
                            bytesRead = -1;
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("Problem reading from NetworkStream " + e.Message);
                        connected = false;
                    }

                    if (bytesRead > 0)
                    {
                        if (receivedHandshake)
                        {
                            Packet packet = GetPacketFromBuffer();
                            OnPacketReceived(packet);
                        }
                        else
                        {
                            bool valid = ReadHandshake();
                            receivedHandshake = true;
                            if (!valid)
                            {
                                log.Debug("NOT VALID HANDSHAKE - KILLING");
                                connected = false;
                            }
                            else
                            {
                                log.Debug("Parsed the handshake");
                            }
                        }
                    }
                    else
                    {
                        log.Debug("No bytes were read");
                        connected = false;
                    }
                    Thread.Sleep(1);
                }
                log.Debug("Killing Reliable Read Thread");
            }
            catch (SocketException e)
            {
                log.Debug("Problem reading from NetworkStream (" + e.ErrorCode + ") - " + e.Message);
                connected = false;
            }
            finally
            {
                // Cleared in finally, so the socket reports disconnected however the loop ended.
                // The stream does not own the socket, so closing the stream leaves the socket
                // open.
                connected = false;
                stream.Close();
                log.Debug("Closed reliable thread successfully");
            }
        }
    }
}
