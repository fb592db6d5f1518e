namespace ObtaNo.IO
{
    /// <summary>
    /// Kind of a packet; DATA is 0, so a packet whose type is never set is a data packet.
    /// </summary>
    public enum PacketType
    {
        DATA = 0,
        ACK = 1,
        PING = 2
    }
}
