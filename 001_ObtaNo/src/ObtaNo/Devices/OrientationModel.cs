/*
 * Carries a device's orientation quaternion over the network and hands each reading received to
 * listeners. OrientationState writes and reads its four doubles in the same x, y, z, w order, and
 * OrientationChannel raises each packet's message as one.
 */
using ObtaNo.IO;
using UnityEngine;

namespace ObtaNo.Devices {
	
	/// <summary>
	/// An orientation reading: a quaternion as four doubles in x, y, z, w order.
	/// </summary>
	public class OrientationState : BMExternalisable {
		
		public double x;
		public double y;
		public double z;
		public double w;
		
		public OrientationState () {
		}
		
		public void WriteExternal (BMStream output) {
			output.WriteDouble (x);
			output.WriteDouble (y);
			output.WriteDouble (z);
			output.WriteDouble (w);
		}
		
		public void ReadExternal (BMStream input) {
			x = input.ReadDouble ();
			y = input.ReadDouble ();
			z = input.ReadDouble ();
			w = input.ReadDouble ();
		}
		
		public Quaternion ToQuaternion()
		{
			// Each double is narrowed to float for Unity's Quaternion.
			return new Quaternion((float)x, (float)y, (float)z, (float)w);
		}
	}
	
	public delegate void OrientationHandler(object sender, OrientationState state);
	
	/// <summary>
	/// Orientation channel, unreliable like the acceleration channel.
	/// </summary>
	public class OrientationChannel : NetChannel {
		
		public event OrientationHandler OrientationReceived;
		
		public OrientationChannel (int channel) : base (channel) {
			reliability = ConnectionReliability.UNRELIABLE;
			Connect();
		}
		
		public override void ReadPacket (Packet packet) {
			// A packet without a message, or with no listener, is dropped.
			if (OrientationReceived != null && packet.Message != null) {
				// The cast throws for a message of any other type.
				OrientationReceived(this, (OrientationState)packet.Message);
			}
		}
	}
}
