namespace ObtaNo.IO
{
    /// <summary>
    /// Raises messages that BMMessengerService hands back to it on the frame thread.
    /// </summary>
    public interface BMInternalMessenger
    {
        event BMInternalMessageEvent BMInternalMessage;
    }
}
