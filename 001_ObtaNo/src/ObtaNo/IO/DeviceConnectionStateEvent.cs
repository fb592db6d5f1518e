namespace ObtaNo.IO
{
    /// <summary>
    /// Raised by a connection when a device moves from one state to another.
    /// </summary>
    public delegate void DeviceConnectionStateEvent(INetConnection connection, BMDevice device, ConnectionState fromState, ConnectionState toState);
}
