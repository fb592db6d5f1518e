namespace ObtaNo.IO
{
    /// <summary>
    /// Raised by a connection when it fails.
    /// </summary>
    public delegate void ServerErrorEvent(ObtaNoException exception);
}
