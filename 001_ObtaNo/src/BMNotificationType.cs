/// <summary>
/// Kind of popup notification, which picks its icon.
/// </summary>
public enum BMNotificationType
{
    INFO,
    ERROR,
    CONNECT,
    DISCONNECT
}
