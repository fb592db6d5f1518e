using ObtaNo.IO;
using UnityEngine;

namespace ObtaNo.Devices {
	
	/// <summary>
	/// A gyroscope reading: three doubles in x, y, z order, as AccelerationState writes them, under its
	/// own class id.
	/// </summary>
	public class GyroState : AccelerationState {
	}
	
	public delegate void GyroHandler(object sender, GyroState state);
	
	/// <summary>
	/// Gyroscope channel, unreliable like the acceleration channel.
	/// </summary>
	public class GyroChannel : NetChannel {
		
		public event GyroHandler GyroReceived;
		
		public GyroChannel (int channel) : base (channel) {
			reliability = ConnectionReliability.UNRELIABLE;
			Connect();
		}
		
		public override void ReadPacket (Packet packet) {
			if (GyroReceived != null && packet.Message != null) {
				GyroReceived(this, (GyroState)packet.Message);
			}
		}
	}
}
