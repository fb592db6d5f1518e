namespace ObtaNo.IO
{
    /// <summary>
    /// How a channel's packets travel: UNRELIABLE on UDP, RELIABLE_ORDERED on TCP. Sent as int.
    /// </summary>
    public enum ConnectionReliability
    {
        UNRELIABLE = 0,
        RELIABLE_ORDERED = 1
    }
}
