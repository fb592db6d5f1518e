namespace ObtaNo
{
    /// <summary>
    /// Kind of device; its int goes on the wire.
    /// </summary>
    public enum DeviceType
    {
        iPhone = 0,
        Android = 1,
        Unity = 2,
        Palm = 3,
        Native = 4
    }
}
