/*
 * An acceleration reading of three doubles, serialized as x, y, z in that order, plus the event
 * args that carry it.
 */
using ObtaNo.IO;
using UnityEngine;

namespace ObtaNo.Devices {
	
	public class AccelerationState : BMExternalisable {
		
		public double x;
		public double y;
		public double z;
		
		public AccelerationState () {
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
		
		/// <summary>
		/// Each component is narrowed to float for Unity's Vector3, so any precision beyond float
		/// is lost.
		/// </summary>
		public Vector3 ToVector3()
		{ 
			return new Vector3((float)x, (float)y, (float)z);
		}
		
		public override string ToString () {
			return "AccelInfo [" + x + ", " + y + ", " + z +  "]";
		}
	}
	
	public class AccelerationChangedEventArgs : System.EventArgs {
		public AccelerationState AccelerationState;
		
		public AccelerationChangedEventArgs (AccelerationState accel) {
			this.AccelerationState = accel;
		}
	}
}
