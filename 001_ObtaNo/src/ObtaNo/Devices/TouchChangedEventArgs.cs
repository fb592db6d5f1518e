/*
 * Carries the TouchSet read from a touch packet to event subscribers.
 */
using System;

namespace ObtaNo.Devices
{
	public class TouchChangedEventArgs : EventArgs
	{
		public TouchSet TouchSet;
		
		public TouchChangedEventArgs (TouchSet touches)
		{
			this.TouchSet = touches;
		}
	}
}
