/*
 * Error records that carry one of the numeric type codes below and a message; they do not derive
 * from System.Exception, so they hold error data rather than being thrown.
 */
using ObtaNo.Util.Logging;

namespace ObtaNo
{
    public class ObtaNoException
    {

        public static int FATAL_ERROR = 0;
        public static int STATUS = 1;
        public static int PARSE_ERROR = 2;
        public static int SAFE_ERROR = 3;
        public static int SOCKET_ERROR = 4;
        public static int ACK_TIMEOUT = 5;

        public int type;
        public string message;

        public ObtaNoException(int type, string msg)
        {
            this.type = type;
            this.message = msg;
        }
    }

    public class ObtaNoSocketException : ObtaNoException
    {
        /// <summary>
        /// The socket error behind this record, kept alongside the type code and message.
        /// </summary>
        public System.Net.Sockets.SocketException exception;

        public ObtaNoSocketException(int type, string msg, System.Net.Sockets.SocketException exception)
            : base(type, msg)
        {
            this.exception = exception;
        }
    }
}
