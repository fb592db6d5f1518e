/*
 * Event data holding the single device an event concerns, read through Device.
 */
using System;

namespace ObtaNo
{
	public class DeviceEventArgs : EventArgs
	{
		private BMDevice device;

		public DeviceEventArgs(BMDevice device)
		{
			this.device = device;
		}

		public BMDevice Device {
			get { return device; }
		}
	}
}
