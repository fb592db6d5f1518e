namespace ObtaNo
{
    /// <summary>
    /// Kinds of statistic ObtaNoAuthenticationModule.LogStat takes; nothing logs one yet.
    /// </summary>
    public enum StatTypes
    {
    }
}
