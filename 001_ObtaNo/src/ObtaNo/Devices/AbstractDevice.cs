/*
 * Base device that owns a table of network channels keyed by channel number and passes its
 * connection, state and outgoing packets through them. Incoming packets arrive at ProcessPacket
 * and are routed to the matching channel. Sends stamp the device's identity before handing packets
 * to the INetConnection. The connection state is held here and copied into every channel whenever
 * it changes, and CreateChannels must run before OnSocketConnected can report CONNECTED. Dispose
 * marks the device disconnected, disposes each channel and releases the socket unless it is
 * shared.
 */
using System;
using System.Collections.Generic;
using ObtaNo.Util.Logging;
using ObtaNo.IO;

namespace ObtaNo.Devices
{
	/// <summary>
	/// The abstract base class for all ObtaNo devices
	/// </summary>
	public class AbstractDevice : BMDevice, IDisposable, ISocketListener, BMExternalisable
	{
		protected DeviceType deviceType;
		protected String deviceName;
		protected String deviceId;
		protected INetConnection connection;
		protected BMAddress address;

		protected BMSocket socket;
		protected MessageChannel messageChannel;


		protected ILogger logger = LoggerFactory.GetLogger("AbstractDevice");

		protected ConnectionState connectionState = ConnectionState.NOT_CONNECTED;

		/// <summary>
		/// The last time the device was heard from; SetAlive only moves it forward.
		/// </summary>
		protected DateTime alive = DateTime.Now;

		/// <summary>
		/// Set by CreateChannels; until then OnSocketConnected reports CONNECTING whatever the
		/// socket says.
		/// </summary>
		protected bool channelsCreated = false;

		protected bool active = true;
		
		protected bool isVisible = true;

		protected DateTime connectionTime = DateTime.Now;

        /// <summary>
        /// The channel number of the message channel that CreateChannels adds; ByteChannel uses 5.
        /// </summary>
        protected static int MESSAGE_CHANNEL = 3;

		public AbstractDevice ()
		{
            isVisible = true;
		}
		
		public AbstractDevice(String deviceName, String deviceId)
		{
			this.deviceName = deviceName;
			this.deviceId = deviceId;
		}

		/// <summary>
		/// Subclasses may override this; the base version records the address and adds only the
		/// message channel.
		/// </summary>
		public virtual void CreateChannels (BMAddress address)
		{
            this.address = address;
            CreateMessageChannel(address);
            channelsCreated = true;
		}

        /// <summary>
        /// Returns null for a number with no registered channel.
        /// </summary>
        public NetChannel GetChannel(int id)
        {
            if (netChannels.ContainsKey(id)) return netChannels[id];
            return null;
        }

        public MessageChannel MessageHandler
        {
          get { return messageChannel; }
        }

		protected void CreateMessageChannel (  BMAddress remoteAddress   )
		{
			messageChannel = new MessageChannel (MESSAGE_CHANNEL);
			
			AddChannel(messageChannel);
		}

        private Dictionary<int, NetChannel> netChannels = new Dictionary<int, NetChannel>();
		
        /// <summary>
        /// A channel with the same number replaces the earlier one; the new channel takes the
        /// device's connection and current state.
        /// </summary>
        public void AddChannel(NetChannel channel)
        {
			channel.Device = this;
			netChannels[channel.Channel] = channel;
			channel.Connection = connection;
            channel.connectionState = GetConnectionState();
        }

		/// <summary>
		/// Called by all three Send variants before the packet reaches the connection.
		/// </summary>
		protected void WriteDeviceInfo (Packet packet)
		{
            if (packet.DeviceId == "")
            {
                // Only write device info if packet isn't created by a device
                packet.DeviceName = this.deviceName;
                packet.DeviceType = this.deviceType;
                packet.DeviceId = this.deviceId;
                packet.TimeStamp = DateTime.Now.Millisecond;
            }
		}

        /// <summary>
        /// The three Send overloads differ only in target: every device on the connection, a raw
        /// address, or one device.
        /// </summary>
        public void Send(Packet packet)
        {
            WriteDeviceInfo(packet);
            connection.SendPacketToAllDevices(packet);
        }

        public void SendToAddress(Packet packet, BMAddress address)
        {
            WriteDeviceInfo(packet);
            connection.SendPacket(packet, address);
        }

		public void Send (Packet packet, BMDevice toDevice)
		{
			WriteDeviceInfo (packet);
			connection.SendPacket(packet, toDevice);
		}

		// Called by connection
		public void ProcessPacket (Packet packet)
		{
			// ACK packets stop here, and packets for a channel number with no registered channel
			// are dropped silently.
			if (packet.PacketType == PacketType.ACK) return;
			NetChannel channel = null;
            if (netChannels.TryGetValue(packet.Channel, out channel))
            {
				channel.ReadRawPacket(packet, this);
            }
		}
		
		public void SocketConnected(BMSocket socket, bool connected) {
		}
		
		/// <summary>
		/// Once channels exist, a connected socket gives CONNECTED and any other gives CONNECTING;
		/// either result reaches the channels through UpdateConnectionState.
		/// </summary>
		public virtual void OnSocketConnected(BMSocket socket, bool connected) {
			ConnectionState beforeState = connectionState;
			ConnectionState newState;
			
			if (!channelsCreated) {
				newState = ConnectionState.CONNECTING;
				UpdateConnectionState(newState);
				return;
			}

			if (socket.GetConnected())
				newState = ConnectionState.CONNECTED;
			else
				newState = ConnectionState.CONNECTING;

			UpdateConnectionState(newState);
		}

		public DateTime GetConnectionTime ()
		{
			return connectionTime;
		}

		public void SetConnectionTime (DateTime conTime)
		{
			connectionTime = conTime;
		}

		public INetConnection GetConnection ()
		{
			return connection;
		}

		/// <summary>
		/// Existing channels are repointed too, and channels added later pick the connection up in
		/// AddChannel.
		/// </summary>
		public void SetConnection (INetConnection connection)
		{
			this.connection = connection;
			foreach (NetChannel channel in netChannels.Values) {
				channel.Connection = connection;
			}
		}

		/// <summary>
		/// Produces the device line, then one line per channel with its state and type, ending with
		/// a dashed separator.
		/// </summary>
		public string ConnectionStatus ()
		{
			String status = deviceName + " " + GetConnectionState () + "\n";
			foreach (NetChannel channel in netChannels.Values) {
				status = status + channel.ConnectionState + " " + channel.GetType () + "\n";
			}
			status = status + "--------------------";
			return status;
		}

		/// <summary>
		/// Channels see DISCONNECTED before they are disposed; a shared socket is left open, but
		/// the reference is still cleared.
		/// </summary>
		public void Dispose ()
		{
			logger.Debug ("!!!!!!!!!!!DISPOSING OF A DEVICE!!!!!!!!!!!!! " + this);
			UpdateConnectionState (ConnectionState.DISCONNECTED);
			foreach (NetChannel channel in netChannels.Values) {
				channel.Dispose ();
			}
			if (socket != null && !socket.isSharedConnection ()) {
				socket.Dispose ();
			} 
			socket = null;

		}
		
		/// <summary>
		/// Repeating the current state does nothing, so the connection time is reset only on an
		/// actual move to CONNECTED.
		/// </summary>
		public void UpdateConnectionState(ConnectionState state) {
			if(state!=this.connectionState) {
				this.connectionState = state;
				foreach (NetChannel channel in netChannels.Values) {
					channel.connectionState = state;
				}
				if (state == ConnectionState.CONNECTED) SetConnectionTime(DateTime.Now);
			}
		}

		public ConnectionState GetConnectionState ()
		{
			return connectionState;
		}

		/// <summary>
		/// Older or equal timestamps are ignored, so out-of-order updates cannot move the time
		/// back.
		/// </summary>
		public void SetAlive (DateTime alive)
		{
			if (this.alive.Ticks < alive.Ticks) {
				this.alive = alive;
			}
		}

		public DateTime GetAlive ()
		{
			return alive;
		}

		public DeviceType GetDeviceType ()
		{
			return deviceType;
		}

		public String GetDeviceId ()
		{
			return deviceId;
		}

		public String GetDeviceName ()
		{
			return deviceName;
		}

		public bool GetActive ()
		{
			return active;
		}

		public void SetActive (bool active)
		{
			this.active = active;
		}

		public BMAddress GetAddress ()
		{
			return address;
		}

		public BMSocket GetSocket ()
		{
			return socket;
		}

		public void SetSocket (BMSocket socket)
		{
			this.socket = socket;
		}

		/// <summary>
		/// Reads the type as an int, then the id, then the name, the same order WriteExternal
		/// writes them.
		/// </summary>
		public void ReadExternal (BMStream stream)
		{
			deviceType = (DeviceType) stream.ReadInt ();
            deviceId = stream.ReadUTF();
			deviceName = stream.ReadUTF ();
		}

		public void WriteExternal (BMStream stream)
		{
			stream.WriteInt ((int) deviceType);
			stream.WriteUTF (deviceId);
			stream.WriteUTF (deviceName);
		}
		
		public virtual void SocketFailed (BMSocketException e)
		{
			
		}
		public void SetAddress (BMAddress address)
		{
			this.address = address;
		}
		
		public void SetVisible(bool visible) {
			isVisible = visible;
		}
		
		public bool GetVisible() {
			return isVisible;
		}
	}
}
