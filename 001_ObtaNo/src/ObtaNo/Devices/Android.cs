/*
 * Android touch device that tags itself with DeviceType.Android and sends named commands for
 * vibration and the system sound.
 */
using System;

using ObtaNo.Util.Logging;

namespace ObtaNo.Devices
{
	/// <summary>
	/// An Android device
	/// </summary>
	public class Android : TouchDevice {
		
		private static String VIBRATE_MESSAGE = "vibrate";
		private static String SYSTEM_SOUND_MESSAGE = "playSystemSound";

		public Android()
		{
			Init ();

		}

		public Android(String deviceName, String deviceId): base(deviceName, deviceId)
		{
			Init ();
		}

		/// <summary>
		/// Both constructors call this, so the type and logger name are set however the device is
		/// built.
		/// </summary>
		protected virtual void Init ()
		{
			logger = LoggerFactory.GetLogger ("Android");

			deviceType = DeviceType.Android;
		}

		public void Vibrate ()
		{
			SendMessage (VIBRATE_MESSAGE);
		}

		public void PlaySystemSound ()
		{
			SendMessage (SYSTEM_SOUND_MESSAGE);
		}
		
	}
	
	public static class AndroidConstants {
		public static float SCREEN_WIDTH = 320;
		public static float SCREEN_HEIGHT = 480;
	}

}
