/*
 * Base for a network endpoint that owns a BMSocket and forwards incoming packets to one
 * INetConnection. SendTo lets a subclass add a header before the socket sends. Subclasses create
 * the socket through CreateSocket, which does nothing here. Packets that arrive before Connection
 * is set are logged and dropped.
 */
using System;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
    public abstract class NetInterface : IDisposable, ISocketListener
    {
        private static ILogger log = LoggerFactory.GetLogger("BMNetInterface");

        /// <summary>
        /// Port counters handed out by the static properties below. Each read returns the current
        /// value and then increments it, so the first NextAvailableSendPort is 9051 and the next is
        /// 9052.
        /// </summary>
        public static int CURRENT_SEND_PORT = 9051;
        public static int CURRENT_RECEIVE_PORT = 9050;

        protected BMSocket socket;
        protected BMAddress localAddress;
        private INetConnection connection;

        public NetInterface()
        {
        }

        public NetInterface(BMAddress localAddress)
        {
            this.localAddress = localAddress;
        }

        public virtual void CreateSocket(BMAddress localAddress)
        {
        }

        public virtual void ProcessPacket(Packet packet)
        {
            if (connection != null)
            {
                connection.ProcessPacket(packet);
            }
            else
            {
                log.Debug("CONNECTION IS NULL");
            }
        }

        public void SocketConnected(BMSocket socket, bool connected)
        {
        }

        public virtual void SendTo(Packet packet, BMAddress address)
        {
            WriteHeader(packet);
            socket.Send(packet, address);
        }

        protected virtual void WriteHeader(Packet packet)
        {
        }

        public virtual void Dispose()
        {
            // A null socket, as left when CreateSocket was never overridden, makes Dispose do
            // nothing.
            if (socket != null)
            {
                socket.Dispose();
            }
        }

        public INetConnection Connection
        {
            set { connection = value; }
        }

        public virtual void SocketFailed(BMSocketException e)
        {
        }

        public BMAddress GetLocalAddress()
        {
            return localAddress;
        }

        public static int NextAvailableSendPort
        {
            get { return CURRENT_SEND_PORT++; }
        }

        public static int NextAvailableReceivePort
        {
            get { return CURRENT_RECEIVE_PORT++; }
        }
    }
}
