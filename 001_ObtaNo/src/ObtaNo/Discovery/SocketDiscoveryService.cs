/*
 * Registers the local device with a remote registry over a reliable socket and turns registry
 * calls into locally tracked devices. StartDiscovery opens the socket once, and its connect event
 * marks the internal server device connected and sends a register call. Incoming non-ACK packets
 * are handed to that server device, whose message handler has this service as its client. The
 * timer-driven CheckAlive tears down and reopens the socket whenever it is disconnected and the
 * service is not closing. The static slotId is shared by all instances: onHostConnected sets it
 * and update sends it.
 */
using System;

using ObtaNo;
using ObtaNo.Util.Logging;
using ObtaNo.IO;
using ObtaNo.Devices;
using System.Net.Sockets;


namespace ObtaNo.Discovery
{
	public class SocketDiscoveryService : AbstractDiscoveryService, ISocketListener
	{
		/// <summary>
		/// Created lazily in StartDiscovery and nulled by StopDiscovery; the send methods use it
		/// directly, so StartDiscovery must run before SetHostVisible, update, register or remove.
		/// </summary>
		private ReliableSocket socket;
		/// <summary>
		/// Static and shared by every instance; used both as the connect target and as the
		/// destination of every registry call.
		/// </summary>
		public static BMAddress RegistryServiceAddress = new BMAddress("203.0.113.11", 8088, 8088);
		public static short slotId = 1;
		public BMDevice localDevice;
		protected ServerDevice serverDevice;
		public SocketDiscoveryService(BMDevice device)
			: base()
		{
			localDevice = device;
			Random rand = new Random();
			// The name is "server" followed by a random double in [0, 20000000), so separate
			// instances get different names in practice.
			serverDevice = new ServerDevice("server" + (rand.NextDouble() * 20000000));
			serverDevice.CreateChannels(RegistryServiceAddress);
			// Makes this service the client of the server device's message handler; the
			// ReturnMethod strings set below name methods of this class.
			serverDevice.MessageHandler.Client = this;
			logger.Debug("created the service");
		}

		protected override void StartAliveTimer()
		{
			base.StartAliveTimer();
		}

		public override void StartDiscovery()
		{
			base.StartDiscovery();
			// The guard stops a repeated StartDiscovery from opening a second socket;
			// StopDiscovery resets it to null so a restart connects again.
			if (socket == null)
			{
				socket = new ReliableSocket();
				socket.socketVersion = SettingsManager.DISCOVERY_VERSION;
				// The listener is attached before connecting so that SocketConnected, SocketFailed
				// and ProcessPacket receive this socket's events.
				socket.AddListener(this);
				socket.ConnectSocket(RegistryServiceAddress.address.ToString(), RegistryServiceAddress);
			}
		}

	    public void SetHostVisible(bool visible)
	    {
            // Request id 0 and no ReturnMethod, so no reply callback is named; channel 3 matches
            // the other registry calls.
            BMInvoke invoke = new BMInvoke(0, "registry.setVisible", new object[] { visible, true });
            Packet p = new Packet();
            p.Channel = 3;
            p.DeviceId = localDevice.GetDeviceId();
            p.DeviceName = localDevice.GetDeviceName();
            p.DeviceType = localDevice.GetDeviceType();
            p.Message = invoke;
            socket.SendOnSocket(p, RegistryServiceAddress);
	    }

		public override void StopDiscovery()
		{
            logger.Debug("STOPPING DISCOVERY");
			base.StopDiscovery();
			if (socket != null)
			{
				socket.Dispose();
				// Nulling after Dispose lets the guard in StartDiscovery build a fresh socket on
				// the next start.
				socket = null;
			}
		}

		protected override void CheckAlive(object sender, System.Timers.ElapsedEventArgs e)
		{
            // This replaces the base per-device check with a reconnect. Stop runs before Start so
            // that the old socket is disposed before a new one is created.
            if ( !socket.GetConnected() && !closing)
			{
				logger.Warn("RESTARTING SOCKET CONNECTION FOR DISCOVERY");
				StopDiscovery();
				StartDiscovery();
			}
		}

        public void ProcessPacket(Packet packet)
        {
            logger.Debug("Processing packet on registry socket");
            // ACK packets stop here; only other packet types reach the server device.
            if (packet.PacketType != PacketType.ACK)
            {
                serverDevice.ProcessPacket(packet);
            }
        }

        public void SocketConnected(BMSocket socket, bool connected)
        {
            serverDevice.UpdateConnectionState(ConnectionState.CONNECTED);
            // Every successful connect registers again, including each reconnect triggered by
            // CheckAlive.
            register();
        }

		public void showSlotId()
		{
			BMConnection.getInstance().ShowSlotId(slotId);
		}

		public void update()
		{
			if (localDevice != null)
			{
				BMRegistryInfo clientInfo = new BMRegistryInfo();
				clientInfo.address = new BMAddress("192.168.0.1", 9049, 0);
				clientInfo.appID = SettingsManager.UID;
				clientInfo.device = localDevice;
				clientInfo.slotID = slotId;
				clientInfo.currentPlayers = (short) BMConnection.ControllerDevices.Count;
				clientInfo.maxPlayers = (short)BMConnection.getInstance().DevicesAllowed;
				BMInvoke invoke = new BMInvoke(0, "registry.update", new Object[] { clientInfo });
				// Names onUpdateSuccess below as the method for the registry's reply.
				invoke.ReturnMethod = "onUpdateSuccess";

				Packet p = new Packet();
                p.Channel = 3;
				p.DeviceId = localDevice.GetDeviceId();
				p.DeviceName = localDevice.GetDeviceName();
				p.DeviceType = localDevice.GetDeviceType();
				p.Message = invoke;
				try
				{
					// Serialization is tried before sending. If it throws, the error is logged and
					// nothing is sent.
					p.ToStream();
				}
				catch (Exception e)
				{
					logger.Error(e.Message + " " + e.StackTrace);
					return;
				}
				socket.SendOnSocket(p, RegistryServiceAddress);
			}
		}

		public void register()
		{
			if (localDevice != null)
			{
				BMRegistryInfo clientInfo = new BMRegistryInfo();
				clientInfo.address = new BMAddress("192.168.0.1", 9049, 0);
				clientInfo.appID = SettingsManager.UID;
				clientInfo.device = localDevice;
				// register always sends slot 1, while update sends the shared slotId.
				clientInfo.slotID = 1; // 1 for now
				clientInfo.currentPlayers = (short)BMConnection.ControllerDevices.Count;
				clientInfo.maxPlayers = (short)BMConnection.getInstance().DevicesAllowed;
				BMInvoke invoke = new BMInvoke(0, "registry.register", new Object[] { clientInfo });
				invoke.ReturnMethod = "onRegisterSuccess";

				Packet p = new Packet();
                p.Channel = 3;
				p.DeviceId = localDevice.GetDeviceId();
				p.DeviceName = localDevice.GetDeviceName();
				p.DeviceType = localDevice.GetDeviceType();
				p.Message = invoke;
				try
				{
					p.ToStream();
				}
				catch (Exception e)
				{
					logger.Error(e.Message + " " + e.StackTrace);
					return;
				}
				socket.SendOnSocket(p, RegistryServiceAddress);
			}
		}

		public void deviceConnectRequested(BMRegistryInfo clientInfo)
		{
			BMDevice device = clientInfo.device;

			// Three cases: a stored device that is CONNECTED is ignored; a stored device that is
			// not connected is reused with its existing channels; an unknown device gets its
			// address and channels from clientInfo.
			BMDevice checkDevice = DeviceStore.GetInstance().GetDevice(device.GetDeviceId());
			if (checkDevice != null && checkDevice.GetConnectionState() == ConnectionState.CONNECTED)
			{
				logger.Debug("Not connecting currently connected device: " + checkDevice.GetDeviceName());
				return;
			}
			else if (checkDevice != null)
			{
				device = checkDevice;
			}
			else
			{
				device.SetAddress(clientInfo.address);
                device.CreateChannels(clientInfo.address);
			}
			// Every accepted device is set to AVAILABLE, added to the store and announced through
			// HandleDeviceAdded.
			device.UpdateConnectionState(ConnectionState.AVAILABLE);
			DeviceStore.GetInstance().AddDevice(device);
			HandleDeviceAdded(device);
		}

		public void onHostConnected(BMRegistryInfo hostInfo)
		{
			logger.Debug("Host connected: "+hostInfo.device.GetDeviceId()+" "+localDevice.GetDeviceId());
			// The slot is adopted only when the registry reports this service's own device.
			if (hostInfo.device.GetDeviceId() == localDevice.GetDeviceId())
			{
				slotId = hostInfo.slotID;
			}
		}

		public void onHostUpdate(BMRegistryInfo hostInfo)
		{
			logger.Debug("Updated host info");
		}

		public void onUpdateSuccess(bool registrationSuccess)
		{
			logger.Debug(registrationSuccess + ": update with registry server");
		}

		public void onRegisterSuccess(bool registrationSuccess)
		{
			logger.Debug(registrationSuccess + ": registered with registry server");
		}

		public void onRemoveSuccess(bool registrationSuccess)
		{
			logger.Debug("REMOVED SUCCESSFULLY WITH SOCKET SERVER");
		}

		public void remove()
		{
			if (localDevice != null)
			{
				// Only the device id is sent; onRemoveSuccess receives the reply.
				BMInvoke invoke = new BMInvoke(0, "registry.remove",
					new Object[] { localDevice.GetDeviceId() });
				invoke.ReturnMethod = "onRemoveSuccess";

				Packet p = new Packet();
                p.Channel = 3;
				p.DeviceId = localDevice.GetDeviceId();
				p.DeviceName = localDevice.GetDeviceName();
				p.DeviceType = localDevice.GetDeviceType();
				p.Message = invoke;

				socket.SendOnSocket(p , RegistryServiceAddress);
			}
		}

        /// <summary>
        /// A failure is only logged. Reconnecting is left to CheckAlive on the next timer tick.
        /// </summary>
        public void SocketFailed(BMSocketException e)
        {
            logger.Debug("FAILED TO CONNECT TO THE SOCKET SERVER");
        }
	}
}
