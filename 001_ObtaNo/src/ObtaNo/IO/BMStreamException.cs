/*
 * Exception raised by BMStream when reading fails. Its numeric type, such as UNDEFINED_TYPE for an
 * unregistered type id, gives the reason.
 */
using System;

namespace ObtaNo.IO
{
    public class BMStreamException : Exception
    {
        public static int UNDEFINED_TYPE = 1;

        public int type;

        public BMStreamException(int type, string message)
            : base(message)
        {
            this.type = type;
        }
    }
}
