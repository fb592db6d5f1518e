using ObtaNo.Devices;

/// <summary>
/// Status changes BMConnection reports for a device: its layout was sent (INITIALIZED), it asked
/// to pause, or it parsed its control scheme.
/// </summary>
public enum BMStatusEvent
{
    INITIALIZED,
    PAUSE,
    CONTROLSCHEMEPARSED
}

public delegate void BMStatusEventDelegate(BMStatusEvent status, TouchDevice device);
