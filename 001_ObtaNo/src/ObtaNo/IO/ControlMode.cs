namespace ObtaNo.IO
{
    /// <summary>
    /// The phone's control mode, sent as its int value.
    /// </summary>
    public enum ControlMode
    {
        CONTROLMODE_NORMAL = 0
    }
}
