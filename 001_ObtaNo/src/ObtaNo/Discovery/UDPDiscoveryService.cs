using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ObtaNo;
using ObtaNo.Devices;
using ObtaNo.IO;
using ObtaNo.Util.Logging;
using ObtaNo.Util;

namespace ObtaNo.Discovery
{
	/// <summary>
	/// LAN discovery by broadcast pings. A device is accepted only when its ping carries this app's
	/// UID, or SFCUID under isValviRoControlled.
	/// </summary>
	public class UDPDiscoveryService : AbstractDiscoveryService, BMInternalMessenger, IDiscoveryService, ISocketListener
	{
		// Private class members

		private static ILogger log = LoggerFactory.GetLogger("UDPDiscoveryService");

		private BMBroadcastSocket broadcastSocket;

		/// <summary>
		/// These ints are used as the port pair of every BMAddress built here, both for binding and
		/// for broadcasting.
		/// </summary>
		protected int unreliableSocket;
		protected int reliableSocket;

		private System.Threading.Timer pingListTimer;
		// the broadcast address where everyone is listening
		protected BMAddress broadcastAddress;

		// -- Events --
		public event DeviceAddedEvent DeviceAdded;
		public event DiscoveryCompleteEvent DiscoveryComplete;
		public event BMInternalMessageEvent BMInternalMessage;

		// constructor that starts the UDP discovery without pings
		public UDPDiscoveryService(int unreliableSocket, int reliableSocket)
			: this(unreliableSocket, reliableSocket, false)
		{
		}

		// constructor that starts the UDP discovery (and with an option to start the ping timer)
		public UDPDiscoveryService(int unreliableSocket, int reliableSocket, bool sendPings)
		{
			// Hooks into the messenger service before the ports are set.
			Init();
			this.unreliableSocket = unreliableSocket;
			this.reliableSocket = reliableSocket;
			broadcastAddress = new BMAddress(IPAddress.Broadcast, unreliableSocket, reliableSocket);
			if (sendPings)
			{
				StartPingTimer();
			}
		}

		protected void Init()
		{
			BMMessengerService.getInstance().InternalMessage += new BMInternalMessageEvent(HandleInternalMessage);
			BMMessengerService.getInstance().AddMessenger(this);
		}

		/// <summary>
		/// Disposing any earlier timer keeps a single ping loop. The first ping goes out after one
		/// PING_TIMER_FREQ, not at once.
		/// </summary>
		public void StartPingTimer()
		{
			// We're going to send a Ping every couple seconds so everyone else knows we're still 
			// "alive" and streaming to this point.
			if (pingListTimer != null)
			{
				pingListTimer.Dispose();
			}
			pingListTimer = new Timer(
					 new TimerCallback(SendPings),
					 null,
					 SettingsManager.PING_TIMER_FREQ,
					 SettingsManager.PING_TIMER_FREQ);
		}

		/// <summary>
		/// Runs on a timer thread. broadcastSocket is copied to a local so StopDiscovery clearing
		/// the field after the null check cannot affect this send.
		/// </summary>
		public void SendPings(object stateinfo)
		{
			BMDevice device = DeviceManager.GetInstance().LocalDevice;
			BMBroadcastSocket socket = broadcastSocket;

			if (device != null && device.GetVisible() && socket != null)
			{
				Packet p = new Packet();
				p.PacketType = PacketType.PING;
				p.DeviceType = device.GetDeviceType();
				p.Channel = 0;
				p.DeviceId = device.GetDeviceId();
				p.DeviceName = device.GetDeviceName();
				p.Message = new PingMessage(
					SettingsManager.UID,
					new BMAddress("0.0.0.0", 9051, 9050)
				);

				socket.Send(p, broadcastAddress);
			}
		}

		public void ProcessPacket(Packet packet)
		{
			BMDevice device = DeviceStore.GetInstance().GetDevice(packet.DeviceType, packet.DeviceId);

			// Ignore any packets from killed devices
			if (device != null && device.GetConnectionState() == ConnectionState.DISCONNECTED)
			{
				return;
			}

			// Only PING is handled. Every other packet type is dropped.
			switch (packet.PacketType)
			{
				case PacketType.PING:
					{
						PingReceived(packet);
						break;
					}
			}
		}

		protected void PingReceived(Packet packet)
		{
			// Assumes PING packets carry a PingMessage.
			string uid = ((PingMessage)packet.Message).UID;
			if (uid != SettingsManager.UID)
			{
				if (!SettingsManager.isValviRoControlled || uid != SettingsManager.SFCUID)
				{
					return;
				}
			}

			IDeviceStore ds = DeviceStore.GetInstance();
			string deviceId = packet.DeviceId;
			BMDevice device;
			// Looks up by id only, while ProcessPacket looks up by type and id.
			if (!ds.ContainsDevice(deviceId))
			{
				// This is a new device that we've seen.
				DeviceType type = packet.DeviceType;
				device = DeviceFactory.GetFactory(type).NewDevice(packet.DeviceName, deviceId);
				device.CreateChannels(((PingMessage)packet.Message).deviceAddress);

				ds.AddDevice(device);

				log.Debug("adding the device: "+device.GetDeviceId());

				// A new device starts AVAILABLE and alive at the time the packet was received. It
				// is then announced through the messenger and reaches HandleInternalMessage.
				device.UpdateConnectionState(ConnectionState.AVAILABLE);
				
				// Update the Alive time
				device.SetAlive(packet.Received);

				// Notify everyone else of the new device
				BMInternalMessage(this, "DeviceAdded", new Object[] { device });
			}
			else
			{
				device = ds.GetDevice(deviceId);
			}

			/***
			Update the device alive time, as long as there is no ping for time between states.  This will
			avoid getting pings from the controller after a kill, while it's also changing connection states!
		 */
			if (device.GetConnectionState() != ConnectionState.CONNECTED)
			{
				device.SetAlive(packet.Received);
			}


		}

        #region ISocketListener implementation

        public void SocketConnected(BMSocket socket, bool connected)
        {
            //no-op - the socket is datagram
        }
        public void SocketFailed(BMSocketException e)
        {
        }
        #endregion

        #region DiscoveryService implementation

		public override void StartDiscovery()
		{
			broadcastSocket = new BMBroadcastSocket();
			broadcastSocket.AddListener(this);
			broadcastSocket.BindSocket(new BMAddress(IPAddress.Any, unreliableSocket, reliableSocket));
			broadcastSocket.BeginWaitingForData();
			
			// Pings also start here under isValviRoControlled. If the constructor already started
			// them, StartPingTimer replaces that timer.
			if (SettingsManager.isValviRoControlled)
			{
				StartPingTimer();
			}

			base.StartDiscovery();
		}

		public override void StopDiscovery()
		{
			if (broadcastSocket != null)
			{
				broadcastSocket.Dispose();
			}
			broadcastSocket = null;

			base.StopDiscovery();

			if (pingListTimer != null)
			{
				pingListTimer.Dispose();
			}

			pingListTimer = null;
		}

        #endregion

		public void HandleInternalMessage(BMInternalMessenger sender, string messageId, params Object[] parameters)
		{
			if (messageId == "DeviceAdded" && DeviceAdded != null)
			{
				// A first parameter that is not a BMDevice is raised as null.
				DeviceAdded(parameters[0] as BMDevice);
			}
		}
	}
}
