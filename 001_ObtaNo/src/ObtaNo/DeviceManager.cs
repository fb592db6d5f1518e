using System;
using System.Collections.Generic;
using ObtaNo.Devices;
using ObtaNo.Discovery;

namespace ObtaNo
{
	/// <summary>
	/// The one place the host learns of devices: it runs a discovery service and raises its
	/// DeviceAdded and DeviceKilled again. Devices a discovery run lists go into the DeviceStore,
	/// and each one not stored before raises DeviceAdded.
	/// </summary>
	public class DeviceManager : IDisposable
	{
		private static DeviceManager instance;

		private IDiscoveryService discoveryService;

		public event DeviceAddedEvent DeviceAdded;
		public event DeviceKilledEvent DeviceKilled;

		/// <summary>
		/// The host's own device, as the discovery service announces it (null until a service
		/// that has one is given).
		/// </summary>
		public BMDevice LocalDevice { get; private set; }

		public static DeviceManager GetInstance()
		{
			if (instance == null) {
				instance = new DeviceManager();
			}
			return instance;
		}

		public DeviceManager Initialize(IDiscoveryService service)
		{
			discoveryService = service;
			discoveryService.DeviceAdded += OnDeviceAdded;
			discoveryService.DeviceKilled += OnDeviceKilled;
			discoveryService.DiscoveryComplete += OnDiscoveryComplete;

			SocketDiscoveryService socketService = service as SocketDiscoveryService;
			LocalDevice = socketService != null ? socketService.localDevice : null;

			return this;
		}

		public void Start()
		{
			discoveryService.StartDiscovery();
		}

		/// <summary>
		/// Stops and drops the service; nothing to do when none was given.
		/// </summary>
		public void Dispose()
		{
			if (discoveryService != null) {
				discoveryService.Dispose();
			}
		}

		private void OnDeviceAdded(BMDevice device)
		{
			if (DeviceAdded != null) {
				DeviceAdded(device);
			}
		}

		private void OnDeviceKilled(BMDevice device)
		{
			if (DeviceKilled != null) {
				DeviceKilled(device);
			}
		}

		private void OnDiscoveryComplete(List<BMDevice> devices)
		{
			IDeviceStore store = DeviceStore.GetInstance();
			foreach (BMDevice device in devices) {
				if (!store.ContainsDevice(device.GetDeviceId())) {
					store.AddDevice(device);
					OnDeviceAdded(device);
				}
			}
		}
	}
}
