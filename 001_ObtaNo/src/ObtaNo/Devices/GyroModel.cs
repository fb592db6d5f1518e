using ObtaNo.IO;
using UnityEngine;

namespace ObtaNo.Devices {
	
	/// <summary>
	/// A gyroscope reading: three doubles in x, y, z order, like AccelerationState.
	/// </summary>
	public class GyroState : BMExternalisable {
		
		public double x;
		public double y;
		public double z;
		
		public GyroState () {
		}
		
		public void WriteExternal (BMStream output) {
			output.WriteDouble (x);
			output.WriteDouble (y);
			output.WriteDouble (z);
		}
		
		public void ReadExternal (BMStream input) {
			x = input.ReadDouble ();
			y = input.ReadDouble ();
			z = input.ReadDouble ();
		}
		
		public Vector3 ToVector3()
		{
			return new Vector3((float)x, (float)y, (float)z);
		}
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
