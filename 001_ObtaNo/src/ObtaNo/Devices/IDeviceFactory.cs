/*
 * Maps a DeviceType to a factory that builds the matching device class from a name and an id.
 */
using System;

namespace ObtaNo.Devices
{
	/// <summary>
	/// A factory for creating devices
	/// </summary>
	public interface IDeviceFactory
	{
		BMDevice NewDevice(String name, String id);
	}
	
	public abstract class DeviceFactory : IDeviceFactory
	{
		public abstract BMDevice NewDevice(String name, String id);

		protected DeviceFactory () {}

		/// <summary>
		/// A new factory is created on each call, and a type not listed in the switch returns null;
		/// for example, DeviceType.Palm gives a PalmDeviceFactory whose NewDevice returns a
		/// PalmDevice.
		/// </summary>
		public static IDeviceFactory GetFactory(DeviceType deviceType)
		{
			IDeviceFactory factory = null;
			switch (deviceType) {
				case DeviceType.iPhone:
					factory = new iPhoneDeviceFactory();
					break;
				case DeviceType.Android:
					factory = new AndroidDeviceFactory();
					break;
				case DeviceType.Unity:
					factory = new UnityDeviceFactory();
					break;
				case DeviceType.Palm:
					factory = new PalmDeviceFactory();
					break;
				case DeviceType.Native:
					factory = new NativeDeviceFactory();
					break;
			}
			return factory;
		}
    }
	
	/// <summary>
	/// Each factory below passes the name and id straight to its device's two-argument constructor
	/// and returns a new device on every call.
	/// </summary>
	public class NativeDeviceFactory : DeviceFactory
	{
		public override BMDevice NewDevice(String name, String id)
		{
			return new NativeDevice(name, id);
		}

		public NativeDeviceFactory () { }
	}
	
	public class PalmDeviceFactory : DeviceFactory
	{
		public override BMDevice NewDevice(String name, String id)
		{
			return new PalmDevice(name, id);
		}

		public PalmDeviceFactory () { }
	}
	
	public class UnityDeviceFactory : DeviceFactory
	{
		public override BMDevice NewDevice(String name, String id)
		{
			return new UnityDevice(name, id);
		}

		public UnityDeviceFactory () { }
	}
	
	public class iPhoneDeviceFactory : DeviceFactory
	{
		public override BMDevice NewDevice(String name, String id)
		{
			return new iPhone(name, id);
		}

		public iPhoneDeviceFactory () { }
	}

	public class AndroidDeviceFactory : DeviceFactory
	{
		public override BMDevice NewDevice(String name, String id)
		{
			return new Android(name, id);
		}

		public AndroidDeviceFactory () { }
	}
}
