/*
 * Sensor device that, once channels are created for a remote address, receives acceleration,
 * touch, gyro and orientation data on fixed channel numbers. Each channel's event goes to a
 * private handler that caches the latest value on this device and then raises a public event with
 * this device as sender. Touch arrays are handed to a pluggable ITouchManager under touchLocker.
 * Outgoing commands go through the message channel only while connected.
 */
using UnityEngine;
using ObtaNo.IO;

namespace ObtaNo.Devices
{
	public class TouchDevice : AbstractDevice
	{
		protected const int ACCELERATION_CHANNEL = 1;
		protected const int TOUCH_CHANNEL        = 2;
		protected const int GYRO_CHANNEL         = 6;
		protected const int ORIENTATION_CHANNEL  = 7;
		
		protected Vector3 M_acceleration;
		protected Vector3 M_gyro;
		protected Quaternion M_orientation;
		protected TouchState[] M_touches;
	
		protected ITouchManager touchManager;
		
		/// <summary>
		/// Guards SetTouches in TouchReceived and the read in touchCount.
		/// </summary>
		public object touchLocker = new object();
		
		/// <summary>
		/// Leaves TouchManager null; it must be assigned before touch packets arrive or touchCount
		/// is read.
		/// </summary>
		public TouchDevice ()
		{
		}
		
		public TouchDevice (string deviceName, string deviceId)
			: base(deviceName, deviceId)
		{		
			TouchManager = new DefaultTouchManager();
		}
		public event AccelerometerChangedEventHandler AccelerationChanged;
		
		public event TouchChangedEventHandler TouchChanged;
		
		public event GyroHandler GyroChanged;
		
		public event OrientationHandler OrientationChanged;
		
		public void SendMessage (string method)
		{
			SendMessage (method, null, null);
		}

		public void SendMessage (string method, params object[] paramsList)
		{
			SendMessage (method, null, paramsList);
		}

		public void SendMessage (string method, Responder responder, params object[] paramsList)
		{
			// Calls made while not CONNECTED are dropped without an error or a responder callback.
			if (connectionState == ConnectionState.CONNECTED) {
				messageChannel.Call (this, method, responder, paramsList);
			}
		}

		public void SetControlMode (ControlMode mode)
		{
			SetControlMode (mode, "");
		}
	
		public void SetControlMode (ControlMode mode, string currentInput)
		{
			// The mode is sent as its integer value, followed by the current input string.
			SendMessage ("setControlMode", null, (int)mode, currentInput);
		}
	
		public override void CreateChannels (BMAddress remoteAddress)
		{
			// With a null address no channels are created, so none of the sensor events will fire.
			if (remoteAddress != null) {
				// Calling base allows us to see if we've set a default remote address or not
				base.CreateChannels (remoteAddress);
				CreateAccelerationChannel ();
				CreateTouchChannel ();
				CreateGyroChannel ();
				CreateOrientationChannel();
			}
		}
	
		protected void CreateAccelerationChannel ()
		{
			AccelerationChannel accelChannel = new AccelerationChannel(ACCELERATION_CHANNEL);
			accelChannel.AccelerationReceived += this.AccelerationReceived;
			AddChannel(accelChannel);
		}
		
		protected void CreateTouchChannel()
		{
			TouchConnection touchChannel = new TouchConnection(TOUCH_CHANNEL);
			touchChannel.TouchReceived += this.TouchReceived;
			AddChannel(touchChannel);
		}
		
		protected void CreateGyroChannel()
		{
			GyroChannel gyroChannel = new GyroChannel(GYRO_CHANNEL);
			gyroChannel.GyroReceived += GyroReceived;
			AddChannel(gyroChannel);
		}
		
		protected void CreateOrientationChannel()
		{
			OrientationChannel orientChannel = new OrientationChannel(ORIENTATION_CHANNEL);
			orientChannel.OrientationReceived += this.OrientationReceived;
			AddChannel(orientChannel);
		}

		private void AccelerationReceived(object sender, AccelerationChangedEventArgs e) {
			M_acceleration = e.AccelerationState.ToVector3();
			
			if(AccelerationChanged != null) {
				AccelerationChanged(this, e);
			}
		}
		
		private void TouchReceived(object sender, TouchChangedEventArgs e) {
			// The lock keeps touchCount from reading the manager while its array is being
			// replaced.
			lock (touchLocker) {
				touchManager.SetTouches(e.TouchSet.Touches);
			}
			
			// Raised after the manager is updated, so handlers that read touches see the new set.
			if (TouchChanged != null) {
				TouchChanged(this, e);
			}
		}
		
		private void GyroReceived(object sender, GyroState state) {
			M_gyro = state.ToVector3();
			
			if(GyroChanged != null) {
				GyroChanged(this, state);
			}
		}
		
		private void OrientationReceived(object sender, OrientationState state) {
			M_orientation = state.ToQuaternion();
			
			if(OrientationChanged != null) {
				OrientationChanged(this, state);
			}
		}
		
		public Vector3 acceleration {
			get {
				return M_acceleration;
			}
		}
	
		public Vector3 Gyro {
			get {
				return M_gyro;
			}
		}
	
		public Quaternion Orientation {
			get {
				return M_orientation;
			}
		}
	
		/// <summary>
		/// Returns 0 while the manager holds no array yet.
		/// </summary>
		public int touchCount {
			get {
				lock (touchLocker) {
					if (touchManager.touches != null) {
						return touchManager.touches.Length;
					} else {
						return 0;
					}
				}
			}
		}
	
		public TouchState[] touches {
			get {
				// Reads the manager's array without taking touchLocker.
				return touchManager.touches;
			}
		}
	
		public ITouchManager TouchManager {
			get {
				return this.touchManager;
			}
			set {
				this.touchManager = value;
			}
		}
	
		public object Client {
			set { 
				// Passes the value straight to the message channel; there is no getter.
				messageChannel.Client = value;
			}
		}
	}
}
