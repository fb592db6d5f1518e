/*
 * A TouchDevice of type Palm; only the two-argument constructor runs Init, which sets that type
 * and the logger.
 */
using System;
using ObtaNo.IO;
using UnityEngine;
using ObtaNo.Util.Logging;

namespace ObtaNo.Devices
{
	public class PalmDevice : TouchDevice
	{
		public PalmDevice() : base("","") {
		}
		
		public PalmDevice (String deviceName, String deviceId) : base(deviceName, deviceId) {
			Init();
		}
		
		protected virtual void Init() {
			logger = LoggerFactory.GetLogger("Android");
			
			deviceType = DeviceType.Palm;
		}
	}
}
