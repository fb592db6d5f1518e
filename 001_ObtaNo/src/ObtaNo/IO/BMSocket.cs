using System;

namespace ObtaNo.IO
{
    /// <summary>
    /// A socket that sends packets and hands the packets it reads to its listeners.
    /// </summary>
    public interface BMSocket : IDisposable
    {
        void AddListener(ISocketListener listener);
        bool isSharedConnection();
        void ConnectSocket(BMAddress address);
        void BindSocket(BMAddress address);
        void WaitForData();
        void BeginWaitingForData();
        void Send(Packet packet, BMAddress address);
        bool GetConnected();
    }
}
