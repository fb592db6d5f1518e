/*
 * Holds every formatted line in memory, guarded by a lock so threads such as the socket read
 * thread can log at once. `Output` returns a copy of the text so far. Subclasses hook `Write` to
 * send each line elsewhere as well.
 */
using System;
using System.Text;

namespace ObtaNo.Util.Logging
{
    /// <summary>
    /// Keeps every line written to it in Output, which BMConnection's log panel shows.
    /// </summary>
    public class InGameLogger : ILogger
    {
        private readonly object outputLock = new object();
        private StringBuilder output = new StringBuilder();

        public string Output
        {
            get { lock (outputLock) { return output.ToString(); } }
        }

        internal static string Format(string fmt, object[] args)
        {
            // With no arguments, `fmt` is returned as is, so a message with braces in it, such as
            // exception text, is never parsed. With arguments, `String.Format` is used: "{0} of
            // {1}" with 3 and 5 gives "3 of 5".
            if (args == null || args.Length == 0)
            {
                return fmt;
            }
            return String.Format(fmt, args);
        }

        protected virtual void Write(string level, string message)
        {
            lock (outputLock)
            {
                output.Append(level).Append(' ').Append(message).Append('\n');
            }
        }

        public void Debug(string fmt, params object[] args)
        {
            Write("DEBUG", Format(fmt, args));
        }

        public void Info(string fmt, params object[] args)
        {
            Write("INFO", Format(fmt, args));
        }

        public void Warn(string fmt, params object[] args)
        {
            Write("WARN", Format(fmt, args));
        }

        public void Error(string fmt, params object[] args)
        {
            Write("ERROR", Format(fmt, args));
        }
    }
}
