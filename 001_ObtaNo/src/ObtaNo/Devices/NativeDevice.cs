/*
 * Touch device that, when built with a name and id, tags itself as DeviceType.Native and logs
 * under "Native".
 */
using ObtaNo.Util.Logging;

namespace ObtaNo.Devices
{
	/// <summary>
	/// A native device
	/// </summary>
	public class NativeDevice : TouchDevice
	{
		public NativeDevice():base("", "") {}
		public NativeDevice(string deviceName, string deviceId):base(deviceName, deviceId)
		{
			Init();
		}

		protected virtual void Init()
		{
			logger = LoggerFactory.GetLogger("Native");

			deviceType = DeviceType.Native;
		}
	}
}
