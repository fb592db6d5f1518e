/*
 * Defines the unit sent between devices. It carries a fixed header of channel, sequence,
 * timestamp, round-trip time, packet type, device type, device id and device name, followed by a
 * flag and an optional message object. WriteExternal and ReadExternal must handle the fields in
 * the same order. CreatePacket fills only the type and message, and NetChannel.WriteHeader later
 * sets channel, sequence and reliability. Reliability, Received and networkDelta stay in memory
 * and are never written to the wire.
 */
using System;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
    /*! \brief The root network object sent over the network on ObtaNo.  Packets are built dynamically and can contain messages for any channel.
     * 
     */
    public class Packet : BMExternalisable
    {
        public Packet()
        {
        }

        /// <summary>
        /// Used only by the debug lines in ReadExternal, which stay silent while DEBUGMODE is
        /// false.
        /// </summary>
        private static ILogger log = LoggerFactory.GetLogger("Packet");

        #region Object

        public override string ToString()
        {
            // Joins the header fields with spaces and leaves out the message.
            return channel + " " + sequence + " " + timestamp + " " + rtt + " " + packetType + " " + deviceType + " " + deviceId + " " + deviceName;
        }

        #endregion
        /// <summary>
        /// Starts empty, whereas deviceName has no initializer and stays null until it is set or
        /// read.
        /// </summary>
        private string deviceId = "";
        /// <summary>
        /// Neither written nor read by the serialization methods.
        /// </summary>
        public int networkDelta = 0;

        public void WriteExternal(BMStream output)
        {
            output.WriteInt(channel);
            output.WriteInt(sequence);
            output.WriteDouble(timestamp);
            output.WriteDouble(rtt);
            output.WriteInt((int)packetType);
            output.WriteInt((int)deviceType);
            output.WriteUTF(deviceId);
            output.WriteUTF(deviceName);
            // A boolean tells the reader whether a message object follows; a null message writes
            // only false.
            if (message != null)
            {
                output.WriteBoolean(true);
                output.WriteObject(message);
            }
            else
            {
                output.WriteBoolean(false);
            }

        }

        public void ReadExternal(BMStream input)
        {
            // Set this to true to log each header field as it is read.
            bool DEBUGMODE = false;
            channel = input.ReadInt();
            sequence = input.ReadInt();
            timestamp = input.ReadDouble();
            rtt = input.ReadDouble();
            packetType = (PacketType)input.ReadInt();
            deviceType = (DeviceType)input.ReadInt();
            deviceId = input.ReadUTF();
            deviceName = input.ReadUTF();
            // When the flag is false, message is left as it was (null on a new packet).
            bool hasMessage = input.ReadBoolean();
            if (DEBUGMODE) log.Debug("read channel" + channel.ToString());
            if (DEBUGMODE) log.Debug("read sequence" + sequence.ToString());
            if (DEBUGMODE) log.Debug("read time" + timestamp.ToString());
            if (DEBUGMODE) log.Debug("read rtt" + rtt);
            if (DEBUGMODE) log.Debug("read packettype" + packetType);
            if (DEBUGMODE) log.Debug("read type: {0}", deviceType);
            if (DEBUGMODE) log.Debug("read id: {0}", deviceId);
            if (DEBUGMODE) log.Debug("read name: {0}", deviceName);
            if (DEBUGMODE) log.Debug("should read the packet message {0}", hasMessage);

            if (hasMessage)
            {
                message = input.ReadObject(false);
                if(DEBUGMODE) log.Debug("read Message: {0}", message);
            }

            if (DEBUGMODE) log.Debug("---------------------------");
        }

        /// <summary>
        /// The order of these declarations has no effect on the wire; only the order of calls in
        /// the two methods matters.
        /// </summary>
        private int channel;
        private int sequence;
        private double timestamp;
        private double rtt;
        private PacketType packetType;
        private DeviceType deviceType;
        private string deviceName;
        private object message ;
        /// <summary>
        /// Not serialized, so a read packet carries no reliability unless the receiver sets it.
        /// </summary>
        private ConnectionReliability reliability;
        private DateTime received;

        /// <summary>
        /// Create a stream out of a packet
        /// </summary>
        /// <returns></returns>
        public BMStream ToStream()
        {
            // Serializes the whole packet, header and message, into a new stream through
            // WriteObject.
            BMStream stream = new BMStream();
            stream.WriteObject(this);
            return stream;
        }

        public BMStream ToStream(int size)
        {
            // Same as ToStream, but passes size to the BMStream constructor.
            BMStream stream = new BMStream(size);
            stream.WriteObject(this);
            return stream;
        }

        public static Packet CreatePacket(PacketType packetType, BMExternalisable message)
        {
            // Channel, sequence, device fields and reliability keep their defaults until
            // NetChannel.WriteHeader or the caller sets them.
            Packet p = new Packet();
            p.packetType = packetType;
            p.message = message;

            return p;
        }


        #region Properties

        /// <summary>
        /// Channel ID
        /// </summary>
        public int Channel
        {
            get
            {
                return channel;
            }

            // NetChannel.WriteHeader sets this from the channel's ID.
            set
            {
                channel = value;
            }
        }


        /// <summary>
        /// Sequence of the packet
        /// </summary>
        public int Sequence
        {
            get
            {
                return sequence;
            }
            // Through NetChannel.SendPacket this is set twice: WriteHeader stores ++localSequence,
            // and Send then stores localSequence++. Starting from a counter of 0, the packet gets
            // 1 and the counter ends at 2.
            set
            {
                sequence = value;
            }
        }
   

        //PacketType
        /// <summary>
        /// Type of packet (PING, DATA)
        /// </summary>
        public PacketType PacketType
        {
            get
            {
                return packetType;
            }

            set
            {
                packetType = value;
            }
        }

        //DeviceType
        /// <summary>
        /// Type of device (UNKNOWN, IPAD, IPHONE, ...)
        /// </summary>
        public DeviceType DeviceType
        {
            get
            {
                return deviceType;
            }

            set
            {
                deviceType = value;
            }
        }

        /// <summary>
        /// Unique identifier for the device
        /// </summary>
        public string DeviceId
        {
            get
            {
                return deviceId;
            }

            set
            {
                deviceId = value;
            }
        }

        /// <summary>
        /// Device friendly name
        /// </summary>
        public string DeviceName
        {
            get
            {
                return deviceName;
            }

            set
            {
                deviceName = value;
            }
        }

        /// <summary>
        /// Message in packet (Ping, JSON/BSON/Protobuf, Byte[])
        /// </summary>
        public object Message
        {
            // MessageChannel.ReadPacket casts this value to BMInvoke.
            get
            {
                return message;
            }

            set
            {
                message = value;
            }
        }

        public ConnectionReliability Reliability
        {
            get
            {
                return reliability;
            }

            set
            {
                reliability = value;
            }
        }

        /// <summary>
        /// Timestamp of packet
        /// </summary>
        public double TimeStamp
        {
            get
            {
                return timestamp;
            }

            set
            {
                timestamp = value;
            }
        }

        /// <summary>
        /// Round trip time of packet, set assuming a ping has been validated and the device has calculated the rtt
        /// </summary>
        public double RTT
        {
            // Has no setter, so it changes only when ReadExternal reads it off the wire, and it is
            // 0 on a freshly built packet.
            get
            {
                return rtt;
            }
        }

        /// <summary>
        /// The time the packet was received
        /// </summary>
        public DateTime Received
        {
            get
            {
                return received;
            }

            // Not serialized, so it stays default(DateTime) until it is set.
            set
            {
                received = value;
            }
        }

        #endregion
    }
}
