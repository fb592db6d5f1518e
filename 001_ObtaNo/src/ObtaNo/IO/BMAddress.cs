/*
 * Holds one IP address with two ports and serializes them as a UTF address string, then the
 * unreliable port int, then the reliable port int; ReadExternal and WriteExternal must keep that
 * order. Every constructor that sets an address also builds the two cached IPEndPoint values that
 * the properties return.
 */
using System;
using System.Net;

namespace ObtaNo.IO
{
    /*! \brief Contains an IP Address and two ports
     * 
     *  \sa IPEndPoint
     */
    public class BMAddress : BMExternalisable
    {
        public IPAddress address;
        public int unreliablePort;
        public int reliablePort;

        IPEndPoint unreliableEndPoint;
        IPEndPoint reliableEndPoint;

        /// <summary>
        /// Leaves the address null and the endpoints unset, for ReadExternal to fill.
        /// </summary>
        public BMAddress() { }
        public BMAddress(IPAddress address)
        {
            this.address = address;
            // Both ports stay 0 here, so both endpoints point at port 0.
            ValidateEndPoints();
        }

        public BMAddress(IPAddress address, int unreliablePort, int reliablePort)
        {
            this.address = address;
            this.unreliablePort = unreliablePort;
            this.reliablePort = reliablePort;
            ValidateEndPoints();
        }

        public BMAddress(string address, int unreliablePort, int reliablePort)
        {
            try
            {
                // A string that is not a literal IP is resolved by DNS and the first returned
                // address is used. If the lookup returns no addresses, indexing [0] throws.
                this.address = IPAddress.Parse(address);
            }
            catch (Exception e)
            {
                this.address = Dns.GetHostAddresses(address)[0];
                UnityEngine.Debug.Log("RESOLVED ADDRESS: " + this.address.ToString());
            }
            this.unreliablePort = unreliablePort;
            this.reliablePort = reliablePort;
            ValidateEndPoints();
        }

        public void ReadExternal(BMStream stream)
        {
            string paddress = stream.ReadUTF();
            // If the text fails to parse, the port ints are not read, and the address, ports and
            // endpoints keep their earlier values.
            try
            {
                this.address = IPAddress.Parse(paddress);
                this.unreliablePort = stream.ReadInt();
                this.reliablePort = stream.ReadInt();
                ValidateEndPoints();
            }
            catch (Exception e)
            {
                Console.WriteLine("Address could not be parsed {0}", paddress);
            }
        }
        public void WriteExternal(BMStream stream)
        {

            stream.WriteUTF(this.address.ToString());
            stream.WriteInt(this.unreliablePort);
            stream.WriteInt(this.reliablePort);
        }

        public override string ToString()
        {
            return "BMAddress[" + this.address + ":" + this.unreliablePort + ":" + this.reliablePort + "]";
        }

        /// <summary>
        /// IPEndPoint throws on a null address or on a port outside 0 to 65535.
        /// </summary>
        private void ValidateEndPoints()
        {
            this.unreliableEndPoint = new IPEndPoint(this.address, this.unreliablePort);
            this.reliableEndPoint = new IPEndPoint(this.address, this.reliablePort);
        }

        /// <summary>
        /// Get the endpoint that holds the unreliable port
        /// </summary>
        public IPEndPoint UnreliableEndPoint
        {
            get { return this.unreliableEndPoint; }
        }

        /// <summary>
        /// Get the endpoint that holds the reliable port
        /// </summary>
        public IPEndPoint ReliableEndPoint
        {
            get { return this.reliableEndPoint; }
        }
    }
}
