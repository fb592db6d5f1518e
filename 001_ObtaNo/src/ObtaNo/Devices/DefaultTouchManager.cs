/*
 * Holds the touch array most recently passed to SetTouches and returns that same reference through
 * touches; reset does nothing.
 */
using ObtaNo.Util;
using ObtaNo.Util.Logging;

namespace ObtaNo.Devices
{
	public class DefaultTouchManager : ITouchManager
	{	
		private static ILogger log = LoggerFactory.GetLogger ("TouchManager");
	
		protected TouchState[] m_touches;
		
		public TouchState[] touches {
			get {
				return this.m_touches;
			}
		}
	
		public DefaultTouchManager ()
		{
		}
		
		public void reset ()
		{
		}
		
		public void SetTouches(TouchState[] touches) {
			this.m_touches = touches;
		}
	}
}
