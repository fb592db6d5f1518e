namespace ObtaNo.Util.Logging
{
    /// <summary>
    /// Hands out named loggers that pass what passes LogLevel on to the logger given to SetLogger,
    /// prefixed with their name. Until SetLogger is called they write through a UnityLogger.
    /// </summary>
    public static class LoggerFactory
    {
        private static ILogger target = new UnityLogger();

        public static LogLevel LogLevel = LogLevel.DEBUG;

        public static ILogger GetLogger(string name)
        {
            return new NamedLogger(name);
        }

        public static void SetLogger(ILogger logger)
        {
            target = logger;
        }

        private class NamedLogger : ILogger
        {
            private string name;

            public NamedLogger(string name)
            {
                this.name = name;
            }

            private string Line(string fmt, object[] args)
            {
                return "[" + name + "] " + InGameLogger.Format(fmt, args);
            }

            public void Debug(string fmt, params object[] args)
            {
                if (LogLevel <= LogLevel.DEBUG) target.Debug(Line(fmt, args));
            }

            public void Info(string fmt, params object[] args)
            {
                if (LogLevel <= LogLevel.INFO) target.Info(Line(fmt, args));
            }

            public void Warn(string fmt, params object[] args)
            {
                if (LogLevel <= LogLevel.WARN) target.Warn(Line(fmt, args));
            }

            public void Error(string fmt, params object[] args)
            {
                if (LogLevel <= LogLevel.ERROR) target.Error(Line(fmt, args));
            }
        }
    }
}
