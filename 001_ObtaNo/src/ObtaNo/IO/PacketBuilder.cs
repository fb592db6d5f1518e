using ObtaNo.Devices;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
    /*! \brief Factory for building packets
     * 
     */
    public sealed class PacketBuilder 
    {
        public PacketBuilder()
        {
        }

        /// <summary>
        /// Create an ack packet
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="channel"></param>
        /// <returns></returns>
        public static Packet BuildAckPacket(string deviceId, int channel)
        {
            Packet p = new Packet();
            p.PacketType = PacketType.ACK;
            p.DeviceId = deviceId;
            p.Channel = channel;
            return p;
        }

        
    }
}
