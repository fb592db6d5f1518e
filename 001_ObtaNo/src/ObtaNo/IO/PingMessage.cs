namespace ObtaNo.IO
{
    /*! \brief A Packet class specific to networking Ping packets
     * 
     * This class holds information relevant for a ping packet, such as device address and the device itself
     */
    public class PingMessage : BMExternalisable
    {
        public PingMessage()
        {
        }

        public PingMessage(string id, BMAddress address)
        {
            UID = id;
            deviceAddress = address;
        }

        /// <summary>
        /// Wire order is UID, then address, read back in the same order. The default constructor
        /// leaves the address null.
        /// </summary>
        public void WriteExternal(BMStream output)
        {
            output.WriteUTF(UID);
            output.WriteObject(deviceAddress);
        }

        public void ReadExternal(BMStream input)
        {
            UID = input.ReadUTF();
            deviceAddress = (BMAddress) input.ReadObject();
        }

        public string UID = "";
        public BMAddress deviceAddress = null;
    }
}
