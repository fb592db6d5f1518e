namespace ObtaNo.IO
{
    /// <summary>
    /// A message raised by a messenger, with its id and parameters.
    /// </summary>
    public delegate void BMInternalMessageEvent(BMInternalMessenger sender, string id, params object[] p);
}
