using System.Collections.Generic;

namespace ObtaNo.Devices
{
	/// <summary>
	/// Holds the known devices by type and id.
	/// </summary>
	public interface IDeviceStore
	{
		void AddDevice (BMDevice device);
		void RemoveDevice (BMDevice device);
		bool ContainsDevice (string id);
		BMDevice GetDevice (string id);
		BMDevice GetDevice (DeviceType type, string id);
		List<BMDevice> ToList ();
		int Size ();
		void Clear ();
	}
}
