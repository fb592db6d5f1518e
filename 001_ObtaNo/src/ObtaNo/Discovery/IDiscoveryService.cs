namespace ObtaNo.Discovery
{
	using System;
	using System.Collections.Generic;

	public delegate void DiscoveryCompleteEvent(List<BMDevice> devices);
	public delegate void DeviceAddedEvent(BMDevice device);
	public delegate void DeviceKilledEvent(BMDevice device);

	/// <summary>
	/// Finds devices and tells of the ones found, added and killed.
	/// </summary>
	public interface IDiscoveryService : IDisposable
	{
		event DiscoveryCompleteEvent DiscoveryComplete;
		event DeviceKilledEvent DeviceKilled;
		event DeviceAddedEvent DeviceAdded;

		void StartDiscovery();
		void StopDiscovery();
	}
}
