/*
 * Declares what every device offers: its id, name and type, its connection state, address and
 * socket, sending a packet to itself, another device or an address, and when it was last heard
 * from.
 */
using System;
using ObtaNo.IO;

namespace ObtaNo
{
    /// <summary>
    /// A device on the ObtaNo network: a phone, the game host or the registry.
    /// </summary>
    public interface BMDevice : IDisposable
    {
        string GetDeviceId();
        string GetDeviceName();
        DeviceType GetDeviceType();
        ConnectionState GetConnectionState();
        void UpdateConnectionState(ConnectionState state);
        BMAddress GetAddress();
        void SetAddress(BMAddress address);
        void CreateChannels(BMAddress address);
        void Send(Packet packet);
        void Send(Packet packet, BMDevice toDevice);
        void SendToAddress(Packet packet, BMAddress address);
        bool GetVisible();
        bool GetActive();
        /// <summary>
        /// SmartConnection sets this on every packet it receives from the device.
        /// </summary>
        void SetAlive(DateTime alive);
        DateTime GetAlive();
        DateTime GetConnectionTime();
        BMSocket GetSocket();
    }
}
