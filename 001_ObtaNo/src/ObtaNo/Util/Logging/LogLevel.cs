namespace ObtaNo.Util.Logging
{
    /// <summary>
    /// Levels in rising order; a logger set to a level writes that level and the ones above it.
    /// </summary>
    public enum LogLevel
    {
        DEBUG,
        INFO,
        WARN,
        ERROR
    }
}
