/*
 * Process-wide settings held in static fields, plus one live instance that owns the device store
 * and a list of listeners. The constructor registers itself as Instance, and Dispose clears the
 * store and drops it. ConnectionChanged turns a state change into a method name and calls that
 * method on each listener by reflection. Listeners therefore need no shared interface, only a
 * public method of that name taking a device.
 */
using System;
using System.Collections;
using System.Reflection;
using ObtaNo.Devices;
using ObtaNo.IO;
using ObtaNo.Util.Logging;

namespace ObtaNo
{
	public sealed class SettingsManager
	{
		public static string UID = "DEFAULT_APPLICATION";

		public static int WRITE_BUFFER_SIZE = 1024;
		public static int READ_BUFFER_SIZE = 1024;
		public static string DEVELOPER_KEY = "";

		public static int ALIVE_TIMER_FREQ = 200;
		public static int MAX_ALIVE_TIMER = 4000;
		public static int MAX_KEEPALIVE_TIMER = 2000;
		public static int PING_TIMER_FREQ = 1000;
		public static int KEEP_ALIVE_TIMER_FREQ = 200;
		public static int MIN_TCP_PORTRANGE = 9055;
		public static int MAX_TCP_PORTRANGE = 10455;
		public static int READ_RECEIVE_QUEUE_RATE = 2;
		/// <summary>
		/// Copied once at type initialization, so later changes to READ_RECEIVE_QUEUE_RATE do not
		/// carry over.
		/// </summary>
		public static int READ_SEND_QUEUE_RATE = READ_RECEIVE_QUEUE_RATE;
		public static double MAX_RTT = 0.7;

		public static int FLOOD_TIMER_DURATION = 2000;

		public static bool isSeriouslyFunControlled = false;
        internal static string SFCUID = "SFC_APP_ID_PLACEHOLDER";

		private static ILogger log = LoggerFactory.GetLogger("ObtaNo");

		public static readonly System.Version VERSION = new System.Version("0.9.1");
		
		internal static readonly System.Version DISCOVERY_VERSION = new System.Version("0.9.0");
		private static System.Version _required = new System.Version("0.9.0");
		
		public static readonly System.Version LIB_MIN_VERSION = new System.Version("0.9.0");
		
		public static string GetRegistryURL()
		{
			string REGISTRY = "registry.example";

			return REGISTRY;
		}
		
		public static System.Version REQUIRED_VERSION {
			get {
				return _required;
			}
			private set {
				_required = value;
			}
		}
		
		/// <summary>
		/// Lowering is refused: a version below the current one is logged as an error and ignored,
		/// while an equal or higher one replaces it.
		/// </summary>
		public static void SetRequiredVersion(System.Version v)
		{
			if (v.CompareTo(REQUIRED_VERSION) < 0) {
				log.Error("Your minimum version must be greater than {0}", REQUIRED_VERSION);
				return;
			}
			
			REQUIRED_VERSION = v;
		}
		
		/// <summary>
		/// ToString(3) keeps major, minor and build, giving "0.9.1" here.
		/// </summary>
		public static string GetVersion()
		{
			return VERSION.ToString(3);
		}

		/// <summary>
		/// Each construction replaces the static instance.
		/// </summary>
		public SettingsManager(IDeviceStore deviceStore)
		{
			instance = this;
			this.deviceStore = deviceStore;
			listeners = new ArrayList();
		}

		public void AddListener(object listener)
		{
			listeners.Add(listener);
		}

		public void RemoveListener(object listener)
		{
			if (listeners.Contains(listener))
				listeners.Remove(listener);
		}

		/// <summary>
		/// Failures, including a listener without the method, are logged and swallowed, so the loop
		/// goes on to the remaining listeners.
		/// </summary>
		protected void UpdateListeners(object target, String method, object[] args)
		{
			try {
				target.GetType().InvokeMember(method, BindingFlags.InvokeMethod,
				null, target, args);
			} catch (Exception e) {
				log.Error("Error Invoking method on Listener - {0}", e.Message);
			}
		}

		public void ConnectionChanged(INetConnection connection, BMDevice device, ConnectionState fromState, ConnectionState toState)
		{
			log.Info("Device of type {0} has changed connection state from to {1} to {2}", device, fromState, toState);
			
			String method = "";
			// States other than these three leave the method name empty, and no listener is
			// called.
			switch(toState) {
				case ConnectionState.CONNECTED:
					method = "OnDeviceConnected";
					break;
				case ConnectionState.DISCONNECTED:
					method = "OnDeviceDisconnected";
					break;
				case ConnectionState.AVAILABLE:
					method = "OnDeviceAvailable";
					break;
			}
			if (method != "") {
				object[] args = {device};
				lock (listeners.SyncRoot) {
					foreach (object ml in listeners) {
						UpdateListeners(ml, method, args);
					}
				}
			}
			
		}

		public void ConnectDevice(BMDevice device)
		{
			log.Debug("Connecting device {0}", device.GetDeviceType());
		}

		static SettingsManager instance;

		IDeviceStore deviceStore;

		public ArrayList listeners;

		public void Dispose()
		{
			if (deviceStore != null) {
				deviceStore.Clear();
			}
			instance = null;
		}

		public IDeviceStore GetDeviceStore()
		{
			return deviceStore;
		}

		/// <summary>
		/// Null until a SettingsManager is constructed, and null again after Dispose.
		/// </summary>
		public static SettingsManager Instance {
			get { return instance; }
		}
	}
}
