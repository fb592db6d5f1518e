using System;
using System.Net;
using ObtaNo.Devices;
using ObtaNo.Util;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
    /*! \brief A base class for all network channels.  A channel is used to split network calls and state.
     * 
     * This class handles sequencing packets and determining reliability for a channel.
     * \note This class is abstract
     */
    public abstract class NetChannel : IDisposable, BMInternalMessenger
    {
        #region BMInternalMessenger
        private static ILogger log = LoggerFactory.GetLogger("BMNetChannel");
        public static BMMessengerService ums;
        public event BMInternalMessageEvent BMInternalMessage;
        #endregion

        // Made with the first channel, on the frame thread, before any socket thread reads a packet.
        static NetChannel()
        {
            ums = BMMessengerService.getInstance();
        }

        /// <summary>
        /// the (assumed) single instance of NetInterface
        /// </summary>
        protected NetInterface netInterface;
        /// <summary>
        /// BMAddress of the device
        /// </summary>
        public BMAddress address;

        private BMDevice device;
        /// <summary>
        /// Connection hosting the channel
        /// </summary>
        private INetConnection connection;
        /// <summary>
        /// Current connection state
        /// </summary>
        public ConnectionState connectionState = ConnectionState.NOT_CONNECTED;
        /// <summary>
        /// Reliablity of the channel
        /// </summary>
        protected ConnectionReliability reliability = ConnectionReliability.UNRELIABLE;
        /// <summary>
        /// Send sequence
        /// </summary>
        private int localSequence = 0;
        /// <summary>
        /// Latest receive sequence
        /// </summary>
        private int remoteSequence = -1;
        /// <summary>
        /// Set when SetMessenger is called by handler in case it wasn't set yet
        /// </summary>
        protected bool threadSafe ;
        /// <summary>
        /// True once this channel has subscribed to ums. Dispose unsubscribes only then.
        /// </summary>
        private bool setMessenger;
        private Bitfield ackBitfield = new Bitfield(32);
        private int channel = 0;

        public NetChannel(int channel)
        {
            this.channel = channel;
        }

        public NetChannel(BMAddress address, int channel)
        {
            this.address = address;
            this.channel = channel;
        }

        public NetChannel(IPAddress address, int channel)
        {
            this.address = new BMAddress(address);
            this.channel = channel;
        }

        public bool ThreadSafe { get { return threadSafe; } set { threadSafe = value; } }

        public virtual void ReadRawPacket(Packet packet, BMDevice d)
        {
            // Packets are dropped unless the channel has been connected and not yet disconnected.
            if (connectionState == ConnectionState.NOT_CONNECTED || connectionState == ConnectionState.DISCONNECTED)
            {

                log.Warn("Dropping Packet -- " + ConnectionState + " " + d.GetConnectionState());
                return;
            }

            // Unreliable channels drop any packet older than the last one seen, and a packet with
            // an equal sequence passes. Reliable-ordered channels accept all packets, so
            // remoteSequence can move backwards.
            if ((reliability == ConnectionReliability.RELIABLE_ORDERED) || (packet.Sequence >= remoteSequence))
            {
                remoteSequence = packet.Sequence;
                //if thread safe is auto-handled - check to see if I need to be added to the messenger list
                if (ThreadSafe)
                {
                    // Subscription happens once, on the first accepted packet. After that the
                    // packet is passed to the messenger service and read in HandleInternalMessage,
                    // not here.
                    if (!setMessenger)
                    {
                        ums.InternalMessage += new BMInternalMessageEvent(HandleInternalMessage);
                        ums.AddMessenger(this);
                        setMessenger = true;
                    }
                    BMInternalMessage(this, "NetChannelPacket", packet);
                }
                else
                {
                    ReadPacket(packet);
                }
            }
            else
            {
                // d is dereferenced here and in the warning above, so it must not be null.
                log.Warn("Dropping Late Packet, {0} - {1}: {2}", packet.Sequence, remoteSequence, d.GetDeviceName());
            }

        }

        #region NetChannel
        /// <summary>
        /// Called when a channel reads a packet that isn't an ACK or PING.
        /// </summary>
        /// <param name="packet"></param>
        public abstract void ReadPacket(Packet packet);

        #endregion

        /// <summary>
        /// Connect the channel
        /// </summary>
        public void Connect()
        {
            // Only states whose numeric value is below 2 move to CONNECTED. Any other state is
            // left unchanged.
            if ((int)this.connectionState < 2)
            {
                this.connectionState = ConnectionState.CONNECTED;
            }
        }

        /// <summary>
        /// Send a packet using the references channel address
        /// </summary>
        /// <param name="packet">Packet to send</param>
        public void SendPacket(Packet packet)
        {
            // WriteHeader sets Sequence to ++localSequence, then Send overwrites it with
            // localSequence++. Starting from 0, the packet gets 1 and the counter ends at 2.
            WriteHeader(packet);
            Send(packet);
        }

        public void SendPacketToAddress(Packet packet, BMAddress address)
        {
            WriteHeader(packet);
            SendToAddress(packet, address);
        }

        /// <summary>
        /// Send a packet to a specified device
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="toDevice"></param>
        protected void SendPacket(Packet packet, BMDevice toDevice)
        {
            // Without a Device the packet is dropped without error. This path advances the
            // sequence once.
            if (this.device != null)
            {
                WriteHeader(packet);
                this.device.Send(packet, toDevice);
            }
        }

        protected void Send(Packet packet)
        {
            if (device != null)
            {
                packet.Sequence = localSequence++;
                device.Send(packet);
            }
        }
        protected void SendToAddress(Packet packet, BMAddress address)
        {
            if (device != null)
            {
                packet.Sequence = localSequence++;
                device.SendToAddress(packet, address);
            }
        }
        /// <summary>
        /// Read a packet... currently does nothing
        /// </summary>
        /// <param name="stream"></param>
        protected void ReadHeader(BMStream stream)
        {
        }

        /**
         * Write the connection header to a packet
         * */
        protected void WriteHeader(Packet packet)
        {
            // The channel id, the next sequence and this channel's reliability are stamped on
            // every outgoing packet.
            packet.Channel = this.channel;
            packet.Sequence = ++localSequence;
            packet.Reliability = reliability;
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose of the channel, closing all state
        /// </summary>
        public void Dispose()
        {
            netInterface = null;
            if (setMessenger)
            {
                // Removing a fresh delegate works because delegates compare equal by target and
                // method.
                ums.InternalMessage -= new BMInternalMessageEvent(HandleInternalMessage);
            }
        }

        /// <summary>
        /// Connection that is hosting the channel
        /// </summary>
        public INetConnection Connection
        {
            get
            {
                return this.connection;
            }
            set
            {
                this.connection = value;
            }
        }

        /// <summary>
        /// Get the connection state of a channel
        /// </summary>
        /// <returns></returns>
        public ConnectionState ConnectionState
        {
            get
            {
                return this.connectionState;
            }
        }

        /// <summary>
        /// Get the address to send packets to
        /// </summary>
        public BMAddress Address
        {
            get
            {
                return this.address;
            }
        }

        public ConnectionReliability Reliability
        {
            get
            {
                return this.reliability;
            }
        }

        /// <summary>
        /// Get the channel ID
        /// </summary>
        public int Channel
        {
            get
            {
                return this.channel;
            }
            set
            {
                channel = value;
            }
        }

        #endregion


        public BMDevice Device
        {
            get
            {
                return device;
            }
            set
            {
                device = value;
            }
        }

        protected void InvokeInternalMessage(BMInternalMessenger sender, string messageId, params object[] parameters)
        {
            BMInternalMessage(sender, messageId, parameters);
        }

        /// <summary>
        /// Receives packets queued by ReadRawPacket. Message IDs other than "NetChannelPacket" are
        /// ignored.
        /// </summary>
        public virtual void HandleInternalMessage(BMInternalMessenger sender, string messageId, params object[] parameters)
        {
            switch (messageId)
            {
                case "NetChannelPacket":
                    // as gives null when the parameter is not a Packet.
                    var p = parameters[0] as Packet;
                    ReadPacket(p);
                    break;
            }
        }

    }

}
