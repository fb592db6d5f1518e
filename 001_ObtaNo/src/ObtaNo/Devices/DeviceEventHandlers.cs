/*
 * Handler types for a device's acceleration and touch events; both touch handlers take
 * TouchChangedEventArgs.
 */
namespace ObtaNo.Devices
{
	public delegate void AccelerometerChangedEventHandler(object sender, AccelerationChangedEventArgs e);
	
	public delegate void TouchChangedEventHandler(object sender, TouchChangedEventArgs e);
	
	public delegate void TouchReceivedEventHandler(object sender, TouchChangedEventArgs e);
}
