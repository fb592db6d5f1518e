namespace ObtaNo.IO
{
    /// <summary>
    /// Told by a socket of each packet it reads, of its connection and of its failures.
    /// </summary>
    public interface ISocketListener
    {
        void ProcessPacket(Packet packet);
        void SocketConnected(BMSocket socket, bool connected);
        void SocketFailed(BMSocketException e);
    }
}
