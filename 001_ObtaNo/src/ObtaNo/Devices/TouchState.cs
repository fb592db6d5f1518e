/*
 * One touch point with a pixel position, phase, touch id and the screen size it was measured
 * against, serialisable to and from a BMStream. Setting position or reading from a stream
 * recomputes normalisedPosition by dividing by the screen width and height.
 */
using UnityEngine;
using ObtaNo.IO;
using ObtaNo.Util;

namespace ObtaNo.Devices
{
	public class TouchState : BMExternalisable
	{
		
		private Point M_position;
		private TouchPhase M_phase;
		
		//internal field
		//it is updated whenever touch.position is set
		//or whenever it is read from the byte stream
		private Point normalisedPosition;

		private int M_touchID;
		private short screenWidth;
		private short screenHeight;
		
		public TouchState ()
		{
			M_position = Point.ZERO;
			normalisedPosition = Point.ZERO;
		}
		
		public short ScreenWidth {
			get {return this.screenWidth;}
        	set {this.screenWidth = value;}
		}
		public short ScreenHeight {
			get {return this.screenHeight;}
        	set {this.screenHeight = value;}
		}
		
		/// <summary>
		/// Record layout is float x, float y, short width, short height, int phase, int id;
		/// ReadExternal must read in the same order.
		/// </summary>
		public void WriteExternal (BMStream stream)
		{
			
			stream.WriteFloat(M_position.x);
			stream.WriteFloat(M_position.y);
			stream.WriteShort(screenWidth);
			stream.WriteShort(screenHeight);
			stream.WriteInt((int)M_phase);
			stream.WriteInt(M_touchID);
		}

		public void ReadExternal (BMStream stream)
		{
			if(M_position == null) {
				position = Point.ZERO;
			}
			M_position.x = (float)stream.ReadFloat();
			M_position.y = (float)stream.ReadFloat();
			screenWidth = stream.ReadShort();
			screenHeight = stream.ReadShort();
			M_phase = (TouchPhase)stream.ReadInt();
			M_touchID = stream.ReadInt();
			
			// Normalising runs after the screen size has been read; for example, x 160 on a width
			// of 320 gives 0.5.
			NormalisePosition();
		}
		
		protected void NormalisePosition() {
			
			if(normalisedPosition == null) {
				normalisedPosition = Point.ZERO;
			}
			// This is floating-point division, so a zero width or height gives infinity or NaN
			// rather than an exception.
			normalisedPosition.x = M_position.x / this.screenWidth;
			normalisedPosition.y = M_position.y / this.screenHeight;	
			
		}
	
		
		public override string ToString ()
		{
			return "TouchData [" + M_position.x + ", " + M_position.y + "]";
		}
		
		public Point position {
			get {
				return M_position;
			}
			set {
				M_position = value;
				NormalisePosition();
			}
		}

		public Point NormalisedPosition {
			get {
				return normalisedPosition;
			}
		}
	
		public TouchPhase phase {
			get {
				return M_phase;
			}
			set {
				M_phase = value;
			}
		}
		
		public void setPhase(int p) {
			phase = (TouchPhase)p;
		}
		
		public int touchID
		{
			get
			{
				return M_touchID;
			}
			set
			{
				M_touchID = value;
			}
				
		}
		
		public TouchState clone(int newPhase)
		{
			// The copy keeps position and id but not the screen size, and takes its phase from the
			// int argument.
			TouchState t2 = new TouchState();
			
			
			// perform a shallow copy of the data
			t2.position = this.position;
			t2.touchID = this.touchID;
			t2.phase = (TouchPhase)newPhase;
			return t2;
		}
	}
}
