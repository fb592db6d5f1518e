/*
 * Touch device of type iPhone, with reference screen dimensions and commands to vibrate or play a
 * system sound, each sent as a named message.
 */
using UnityEngine;
using ObtaNo.IO;
using System;
using ObtaNo.Util.Logging;

namespace ObtaNo.Devices
{
	
	public static class iPhoneConstants {
		public static float SCREEN_WIDTH = 320;
		public static float SCREEN_HEIGHT = 480;
	}

	public static class iPhoneRefStorage {
		
		private static bool initialised = false;
		
		public static void init() {
			if(!initialised) {
				initialised = true;
			}			
		}
	}

	public class iPhone : TouchDevice {

		/// <summary>
		/// Uses the base constructor, which sets no TouchManager.
		/// </summary>
		public iPhone() : base() {
			Init();
		}
		
		public iPhone (String deviceName, String deviceId)
			: base(deviceName, deviceId)
		{
			Init();
		}
		
		protected virtual void Init() {
			logger = LoggerFactory.GetLogger("iPhone");
			
			deviceType = DeviceType.iPhone;
			
			iPhoneRefStorage.init();
		}

		private static String VIBRATE_MESSAGE = "vibrate";
		private static String SYSTEM_SOUND_MESSAGE = "playSystemSound";

		/// <summary>
		/// Like PlaySystemSound, this is dropped unless the device is connected.
		/// </summary>
		public void Vibrate ()
		{
			SendMessage (VIBRATE_MESSAGE);
		}
		
		public void PlaySystemSound ()
		{
			SendMessage (SYSTEM_SOUND_MESSAGE);
		}
	}
}
