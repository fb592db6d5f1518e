/*
 * Reliable, ordered network channel that casts each incoming packet's message to a TouchSet and
 * raises TouchReceived with it.
 */
using ObtaNo.IO;
using ObtaNo.Util.Logging;

namespace ObtaNo.Devices
{
	public class TouchConnection : NetChannel
	{
		private static ILogger log = LoggerFactory.GetLogger ("TouchConnection");

		public TouchConnection (int channel) : base(channel)
		{
			this.reliability = ConnectionReliability.RELIABLE_ORDERED;
			this.Connect();
		}
		
		public event TouchReceivedEventHandler TouchReceived;
		
		
		public override void ReadPacket (Packet packet)
		{
			// The same warning is logged when there is no subscriber or no message; the packet is
			// dropped either way.
			if (TouchReceived != null && packet.Message != null) {
				TouchSet touchSet = (TouchSet)packet.Message;
				TouchReceived (this, new TouchChangedEventArgs(touchSet));
			} else {
				log.Warn("Discarding a Packet sans Message");
			}
		}
	
	}
}
