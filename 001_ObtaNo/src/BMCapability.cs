/// <summary>
/// A phone's features, each a bit index into the flags it sends with setCapabilities.
/// </summary>
public enum BMCapability
{
    ACCELEROMETER = 0,
    TOUCH = 1,
    VIBRATE = 2,
    GYRO = 3,
    ORIENTATION = 4
}
