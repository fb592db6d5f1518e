/*
 * Device of type Unity that builds its channels from the inherited address as soon as it is
 * constructed.
 */
using ObtaNo.IO;
using ObtaNo.Util;

namespace ObtaNo.Devices
{
	public class UnityDevice : AbstractDevice
	{

		public UnityDevice () : base("defUnityD","id0")
		{
			Init();
		}
		
		public UnityDevice (string deviceName, string deviceId)
			: base(deviceName, deviceId)
		{		
			Init();
		}
		
		protected virtual void Init() {
			deviceType = DeviceType.Unity;
			
			CreateChannels(address);
		}
	
	}
}
