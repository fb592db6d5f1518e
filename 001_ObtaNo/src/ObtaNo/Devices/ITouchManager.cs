/*
 * Contract for storing and exposing a device's current touch array.
 */
using UnityEngine;

namespace ObtaNo.Devices
{
	public interface ITouchManager
	{
		TouchState[] touches { get; }
		
		void reset();
		
		void SetTouches(TouchState[] touches);
	}
}
