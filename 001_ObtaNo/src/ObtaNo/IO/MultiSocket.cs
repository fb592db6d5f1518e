/*
 * Presents several sockets, keyed by reliability, as one BMSocket. Connect, bind and
 * start-listening calls go to every member, and Dispose goes to every member that is not shared.
 * Send picks the member for the packet's reliability and otherwise uses the unreliable one. The
 * MultiSocket subscribes to each member it holds, so packets from any member pass through
 * ProcessPacket to its own listeners. Connection changes are passed on only when they come from a
 * ReliableSocket.
 */
using System.Collections;
using System.Collections.Generic;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
    public class MultiSocket : ISocketListener, BMSocket
    {
        private static ILogger log = LoggerFactory.GetLogger("MultiSocket");

        public static int mid = 0;

        /// <summary>
        /// Dictionary keys allow one socket per reliability, and adding a second socket for the
        /// same key throws.
        /// </summary>
        protected Dictionary<ConnectionReliability, BMSocket> sockets = new Dictionary<ConnectionReliability, BMSocket>();
        /// <summary>
        /// Guarded by its SyncRoot in add, remove and the forwarding loops. A listener added or
        /// removed on another thread waits until any delivery loop finishes.
        /// </summary>
        protected ArrayList listeners = new ArrayList();

        public MultiSocket()
        {
            CreateSockets();
        }

        /// <summary>
        /// Takes an existing unreliable socket and subscribes to it before the reliable member is
        /// created.
        /// </summary>
        public MultiSocket(BMSocket unreliable)
        {
            sockets.Add(ConnectionReliability.UNRELIABLE, unreliable);
            unreliable.AddListener(this);
            CreateSockets();
        }

        public void AddListener(ISocketListener listener)
        {
            lock (listeners.SyncRoot)
            {
                listeners.Add(listener);
            }
        }

        public virtual bool isSharedConnection()
        {
            return false;
        }

        public void RemoveListener(ISocketListener listener)
        {
            lock (listeners.SyncRoot)
            {
                listeners.Remove(listener);
            }
        }

        public void ProcessPacket(Packet packet)
        {
            lock (listeners.SyncRoot)
            {
                foreach (ISocketListener listener in listeners)
                {
                    // Each listener runs on the caller's thread while the lock is held. The lock
                    // is re-entrant, so a listener that adds or removes listeners from here
                    // changes the list during enumeration, and the loop throws.
                    listener.ProcessPacket(packet);
                }
            }
        }

        public virtual void SocketFailed(BMSocketException e)
        {
        }

        protected void CreateSockets()
        {
            sockets.Add(ConnectionReliability.RELIABLE_ORDERED, CreateReliableSocket());
        }

        protected BMSocket CreateUnreliableSocket()
        {
            return RegisterEventListeners(new UnreliableSocket());
        }

        protected BMSocket CreateReliableSocket()
        {
            return RegisterEventListeners(new ReliableSocket());
        }

        protected BMSocket RegisterEventListeners(BMSocket socket)
        {
            socket.AddListener(this);
            return socket;
        }

        public void ConnectSocket(BMAddress address)
        {
            foreach (BMSocket socket in sockets.Values)
            {
                socket.ConnectSocket(address);
            }
        }

        public void BindSocket(BMAddress address)
        {
            foreach (BMSocket socket in sockets.Values)
            {
                socket.BindSocket(address);
            }
        }

        public void WaitForData()
        {
        }

        public void BeginWaitingForData()
        {
            foreach (BMSocket socket in sockets.Values)
            {
                socket.BeginWaitingForData();
            }
        }

        public void Send(Packet packet, BMAddress address)
        {
            BMSocket socket = null;
            if (sockets.TryGetValue(packet.Reliability, out socket))
            {
                socket.Send(packet, address);
            }
            else
            {
                sockets[ConnectionReliability.UNRELIABLE].Send(packet, address);
            }
        }

        public void Dispose()
        {
            foreach (BMSocket socket in sockets.Values)
            {
                // Members that report a shared connection are skipped and stay open.
                if (!socket.isSharedConnection())
                {
                    socket.Dispose();
                }
            }
        }

        public bool GetConnected()
        {
            // True only when every member reports connected. An empty set counts as connected.
            bool allConnected = true;
            foreach (BMSocket socket in sockets.Values)
            {
                if (!socket.GetConnected())
                {
                    allConnected = false;
                    break;
                }
            }
            return allConnected;
        }

        public void SocketConnected(BMSocket socket, bool connected)
        {
            // Only reliable members' state is forwarded, and it is reported with this MultiSocket
            // as the sender.
            if (socket is ReliableSocket)
            {
                lock (listeners.SyncRoot)
                {
                    foreach (ISocketListener listener in listeners)
                    {
                        listener.SocketConnected(this, connected);
                    }
                }
            }
        }
    }
}
