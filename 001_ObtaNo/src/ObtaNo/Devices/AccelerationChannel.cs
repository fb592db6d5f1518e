/*
 * Channel that raises AccelerationReceived with an AccelerationState, either from a network packet
 * or from an internal "AccelerationEvent" message; it uses unreliable delivery and connects on
 * construction.
 */
using ObtaNo.IO;

using ObtaNo.Util.Logging;

namespace ObtaNo.Devices {
	public delegate void AccelerationReceivedEventHandler(
			object sender, 
			AccelerationChangedEventArgs e);
	
	public class AccelerationChannel:NetChannel {
		
		private static ILogger log = LoggerFactory.GetLogger ("AccelerationChannel");
		
		public event AccelerationReceivedEventHandler AccelerationReceived;
		public bool threadSafeEvents = false;
		
		public AccelerationChannel (int channel):base (channel) {
			reliability = ConnectionReliability.UNRELIABLE;
			Connect();
		}
		
		/// <summary>
		/// Nothing happens without subscribers or a message; the message is cast directly to
		/// AccelerationState.
		/// </summary>
		public override void ReadPacket (Packet packet) {
			if (AccelerationReceived != null && packet.Message != null) {
				AccelerationState accelData = (AccelerationState)packet.Message;
				AccelerationReceived(this, new AccelerationChangedEventArgs(accelData));
			}
		}

		/// <summary>
		/// The base handler runs first; the first parameter is taken with as, so a value that is
		/// not an AccelerationState arrives as null in the event args.
		/// </summary>
		public override void HandleInternalMessage (BMInternalMessenger sender, string messageId, params object[] parameters)
		{
			base.HandleInternalMessage (sender, messageId, parameters);
			if (messageId=="AccelerationEvent" && AccelerationReceived != null) {
				AccelerationState accelData = parameters[0] as AccelerationState;
				AccelerationReceived(this, new AccelerationChangedEventArgs (accelData));
			}
		}
	}
}	
