namespace ObtaNo.Util.Logging
{
    /// <summary>
    /// Writes through the engine's Debug.Log (errors through Debug.LogError) and keeps the lines
    /// in Output as its base does.
    /// </summary>
    public class UnityLogger : InGameLogger
    {
        public UnityLogger()
        {
        }

        protected override void Write(string level, string message)
        {
            base.Write(level, message);
            if (level == "ERROR")
            {
                UnityEngine.Debug.LogError(message);
            }
            else
            {
                UnityEngine.Debug.Log(message);
            }
        }
    }
}
