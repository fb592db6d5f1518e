/*
 * Event data carrying a single ConnectionState value, set at construction and read-only
 * afterwards.
 */
using System;

namespace ObtaNo.IO
{
    public class ConnectionChangedEventArgs : EventArgs
    {
        private ConnectionState connectionState;

        public ConnectionChangedEventArgs(ConnectionState connectionState)
        {
            this.connectionState = connectionState;
        }

        public ConnectionState ConnectionState
        {
            get { return connectionState; }
        }
    }
}
