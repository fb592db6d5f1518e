using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ObtaNo.Devices;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
    /// <summary>
    /// The host's connection to its devices. EstablishConnection binds one UDP socket on the
    /// unreliable port for every device; each phone then gets a MultiSocket whose ReliableSocket
    /// connects to the phone's reliable port and exchanges the handshake. Unreliable packets go out
    /// on the shared UDP socket, reliable ones on the phone's own socket. Packets that come in go to
    /// the device they name, which is marked alive; a ping is answered with an ACK. Every change of
    /// a phone's state (AVAILABLE -> CONNECTING -> CONNECTED -> DISCONNECTED) raises
    /// DeviceStateChange. Socket threads raise both events through BMMessengerService, so they are
    /// handled on the frame thread.
    /// </summary>
    public class SmartConnection : INetConnection, ISocketListener, IDisposable, BMInternalMessenger
    {
        private static ILogger log = LoggerFactory.GetLogger("SmartConnection");

        public event DeviceConnectionStateEvent DeviceStateChange;
        public event ServerErrorEvent ServerError;
        public event BMInternalMessageEvent BMInternalMessage;

        private BMAddress localAddress;
        private ServerInterface serverInterface;
        private BMDevice localDevice;
        private List<BMDevice> devices = new List<BMDevice>();

        public SmartConnection(int unreliablePort, int reliablePort)
        {
            localAddress = new BMAddress(IPAddress.Any, unreliablePort, reliablePort);
            serverInterface = new ServerInterface(this);
            BMMessengerService.getInstance().AddMessenger(this);
            BMMessengerService.getInstance().InternalMessage += new BMInternalMessageEvent(HandleInternalMessage);
        }

        public void clearEvents()
        {
            DeviceStateChange = null;
            ServerError = null;
        }

        /// <summary>
        /// Binds the shared UDP socket (once); false when the port is taken, which is reported
        /// through ServerError.
        /// </summary>
        public bool EstablishConnection()
        {
            try
            {
                if (!serverInterface.Bound) { serverInterface.CreateSocket(localAddress); }
                return true;
            }
            catch (SocketException e)
            {
                log.Error("Could not bind " + localAddress + ": " + e.Message);
                OnServerError(new ObtaNoSocketException(ObtaNoException.SOCKET_ERROR, e.Message, e));
                return false;
            }
        }

        /// <summary>
        /// The local device only gets this connection to send through; a phone is connected over a
        /// new MultiSocket and killed when that fails.
        /// </summary>
        public void ConnectDevice(BMDevice device)
        {
            AbstractDevice abstractDevice = (AbstractDevice)device;
            abstractDevice.SetConnection(this);

            if (device is UnityDevice)
            {
                localDevice = device;
                return;
            }

            lock (devices) { devices.Add(device); }

            MultiSocket socket = new MultiSocket();
            abstractDevice.SetSocket(socket);
            socket.AddListener(this);

            ChangeState(device, ConnectionState.CONNECTING);
            socket.ConnectSocket(device.GetAddress());

            if (!socket.GetConnected())
            {
                log.Error("Could not connect " + device.GetDeviceName() + " at " + device.GetAddress());
                KillDevice(device);
            }
        }

        /// <summary>
        /// Closes the device's socket and reports it DISCONNECTED, whatever its state was.
        /// </summary>
        public void KillDevice(BMDevice device)
        {
            lock (devices) { devices.Remove(device); }

            BMSocket socket = device.GetSocket();
            ((AbstractDevice)device).SetSocket(null);
            if (socket != null) { socket.Dispose(); }

            ChangeState(device, ConnectionState.DISCONNECTED);
        }

        public void ProcessPacket(Packet packet)
        {
            BMDevice device = DeviceStore.GetInstance().GetDevice(packet.DeviceId);
            if (device == null)
            {
                log.Debug("Dropping a packet from an unknown device: " + packet.DeviceId);
                return;
            }

            device.SetAlive(DateTime.Now);

            if (packet.PacketType == PacketType.PING && localDevice != null)
            {
                Packet ack = PacketBuilder.BuildAckPacket(localDevice.GetDeviceId(), packet.Channel);
                ack.Message = new AckPacket(localDevice, localAddress);
                SendPacket(ack, device);
                return;
            }

            ((AbstractDevice)device).ProcessPacket(packet);
        }

        public void SocketConnected(BMSocket socket, bool connected)
        {
            BMDevice device;
            lock (devices) { device = devices.Find(d => d.GetSocket() == socket); }
            if (device == null) { return; }

            ConnectionState fromState = device.GetConnectionState();
            ((AbstractDevice)device).OnSocketConnected(socket, connected);
            OnDeviceStateChange(device, fromState, device.GetConnectionState());
        }

        public void SocketFailed(BMSocketException e)
        {
            OnServerError(new ObtaNoSocketException(ObtaNoException.SOCKET_ERROR, e.Message, e.exception));
        }

        public void SendPacketToAllDevices(Packet packet)
        {
            BMDevice[] all;
            lock (devices) { all = devices.ToArray(); }
            foreach (BMDevice device in all)
            {
                SendPacket(packet, device);
            }
        }

        public void SendPacket(Packet packet, BMAddress address)
        {
            BMDevice device;
            lock (devices) { device = devices.Find(d => d.GetAddress() == address); }

            if (device != null) { SendPacket(packet, device); }
            else { serverInterface.SendTo(packet, address); }
        }

        public void SendPacket(Packet packet, BMDevice device)
        {
            BMSocket socket = device.GetSocket();

            if (packet.Reliability == ConnectionReliability.RELIABLE_ORDERED && socket != null) { socket.Send(packet, device.GetAddress()); }
            else { serverInterface.SendTo(packet, device.GetAddress()); }
        }

        /// <summary>
        /// Kills every phone it connected, then closes the shared socket.
        /// </summary>
        public void Dispose()
        {
            BMDevice[] all;
            lock (devices) { all = devices.ToArray(); }
            foreach (BMDevice device in all)
            {
                KillDevice(device);
            }
            serverInterface.Dispose();
        }

        private void ChangeState(BMDevice device, ConnectionState toState)
        {
            ConnectionState fromState = device.GetConnectionState();
            device.UpdateConnectionState(toState);
            OnDeviceStateChange(device, fromState, toState);
        }

        private void OnDeviceStateChange(BMDevice device, ConnectionState fromState, ConnectionState toState)
        {
            log.Debug("{0}: {1} -> {2}", device.GetDeviceName(), fromState, toState);
            BMInternalMessage(this, "DeviceStateChange", device, fromState, toState);
        }

        private void OnServerError(ObtaNoException exception)
        {
            BMInternalMessage(this, "ServerError", exception);
        }

        public void HandleInternalMessage(BMInternalMessenger sender, string messageId, params object[] parameters)
        {
            if (messageId == "DeviceStateChange" && DeviceStateChange != null)
            {
                DeviceStateChange(this, (BMDevice)parameters[0], (ConnectionState)parameters[1], (ConnectionState)parameters[2]);
            }
            else if (messageId == "ServerError" && ServerError != null)
            {
                ServerError((ObtaNoException)parameters[0]);
            }
        }

        /// <summary>
        /// The shared UDP socket: what it reads goes to the connection, its failures become server
        /// errors.
        /// </summary>
        private class ServerInterface : NetInterface
        {
            private SmartConnection owner;

            public ServerInterface(SmartConnection owner)
            {
                this.owner = owner;
                Connection = owner;
            }

            public bool Bound
            {
                get { return socket != null; }
            }

            public override void CreateSocket(BMAddress localAddress)
            {
                this.localAddress = localAddress;
                UnreliableSocket udp = new UnreliableSocket();
                try
                {
                    udp.BindSocket(localAddress);
                }
                catch (SocketException)
                {
                    udp.Dispose();
                    throw;
                }
                udp.AddListener(this);
                udp.BeginWaitingForData();
                socket = udp;
            }

            public override void SocketFailed(BMSocketException e)
            {
                owner.SocketFailed(e);
            }
        }
    }
}
