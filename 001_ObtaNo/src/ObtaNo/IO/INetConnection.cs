namespace ObtaNo.IO
{
    /// <summary>
    /// The connection devices send through and read from.
    /// </summary>
    public interface INetConnection
    {
        void ProcessPacket(Packet packet);
        void SendPacketToAllDevices(Packet packet);
        void SendPacket(Packet packet, BMAddress address);
        void SendPacket(Packet packet, BMDevice device);
    }
}
