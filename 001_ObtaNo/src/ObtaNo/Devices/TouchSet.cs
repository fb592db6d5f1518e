/*
 * Serialises a set of touches as an int count followed by each TouchState's own record, and reads
 * them back in the same order.
 */
using System.Collections.Generic;
using System.IO;
using ObtaNo.IO;

namespace ObtaNo.Devices
{
	public class TouchSet : BMExternalisable
	{
		private TouchState[] touches;
		
		public TouchSet ()
		{
		}
		
		public void WriteExternal (BMStream output)
		{
			// Touches must already have been set, as ReadExternal does; a null array throws here.
			int length = touches.Length;
			output.WriteInt(length);
			for(int i = 0; i < length; i++) {
				touches[i].WriteExternal(output);
			}
		}

		public void ReadExternal (BMStream input)
		{
			int length = input.ReadInt();
			// A negative count throws InvalidDataException before any touch is read.
			if (length < 0) {
				throw new InvalidDataException("Invalid touch count: " + length);
			}
			// grow with the data actually read rather than trusting the declared count
			List<TouchState> readTouches = new List<TouchState>();
			for(int i = 0; i < length; i++) {
				TouchState touchState = new TouchState();
				touchState.ReadExternal(input);
				readTouches.Add(touchState);
			}
			touches = readTouches.ToArray();
		}
		
		public TouchState[] Touches {
			get {
				return this.touches;
			}
		}
	}
}
