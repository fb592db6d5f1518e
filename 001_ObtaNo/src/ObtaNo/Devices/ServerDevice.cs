namespace ObtaNo.Devices
{
	using ObtaNo.IO;
	using ObtaNo.Util.Logging;

	/// <summary>
	/// Device that only gets the base channels, and only for a non-null address.
	/// </summary>
	public class ServerDevice: AbstractDevice
	{
		
		public ServerDevice (string deviceId)
		{
			this.deviceId = deviceId;
		}
	
		public override void CreateChannels (BMAddress remoteAddress)
		{
			if (remoteAddress != null) {
				// Calling base allows us to see if we've set a default remote address or not
				base.CreateChannels (remoteAddress);
			}
		}
	}
}
