namespace ObtaNo.IO
{
    /// <summary>
    /// A device's or channel's connection state. The two not-yet-connected states come first
    /// (NetChannel.Connect tests for a value below 2). The game's own spellings are aliases of the
    /// same values, since the events carry these; STATE_RECONNECTED and STATE_RECONNECTING are
    /// states of their own that the SDK never reports.
    /// </summary>
    public enum ConnectionState
    {
        NOT_CONNECTED = 0,
        AVAILABLE = 1,
        CONNECTING = 2,
        CONNECTED = 3,
        DISCONNECTED = 4,
        STATE_RECONNECTED = 5,
        STATE_RECONNECTING = 6,

        STATE_UNINITIALIZED = NOT_CONNECTED,
        STATE_CONNECTING = CONNECTING,
        STATE_CONNECTED = CONNECTED,
        STATE_DISCONNECTED = DISCONNECTED,

        Initializing = CONNECTING,
        Connected = CONNECTED,
        Disconnected = DISCONNECTED
    }
}
