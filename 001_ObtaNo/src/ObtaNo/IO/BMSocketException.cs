/*
 * Bundles an error category, a message and the SocketException behind it. Listeners receive it
 * through their SocketFailed method.
 */
using System.Net.Sockets;

namespace ObtaNo.IO
{
    public class BMSocketException
    {
        /// <summary>
        /// Category values stored in the type field. They are plain static fields, not constants.
        /// </summary>
        public static int SOCKET_FAILED = 1001;
        public static int SOCKET_FAILED_SAFE = 1003;
        public static int SOCKET_GENERAL_ERROR = 1002;
        public static int SOCKET_PARSE_ERROR = 1004;

        public string Message;
        public int type;
        public SocketException exception;

        public BMSocketException(int type, string message, SocketException exception)
        {
            this.type = type;
            Message = message;
            this.exception = exception;
        }
    }
}
