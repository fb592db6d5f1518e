using UnityEngine;

namespace ObtaNo.Devices
{
	/// <summary>
	/// DefaultTouchManager's work on a component, so a connected device's touches live (and go)
	/// with the ObtaNo object.
	/// </summary>
	public class UnityTouchManager : MonoBehaviour, ITouchManager
	{
		private DefaultTouchManager manager = new DefaultTouchManager();

		public TouchState[] touches {
			get {
				return manager.touches;
			}
		}

		public void reset()
		{
			manager.reset();
		}

		public void SetTouches(TouchState[] touches)
		{
			manager.SetTouches(touches);
		}
	}
}
