namespace ObtaNo.IO
{
    /*! \brief A Packet class specific to networking Ack packets
     * 
     * This class holds information relevant for an ack packet, such as device address and the device itself
     */
    public class AckPacket :  BMExternalisable
    {
        public BMDevice device;
        public BMAddress address;

        public AckPacket()
        {
        }

        public AckPacket(BMDevice device, BMAddress address)
        {
            this.device = device;
            this.address = address;
        }

        /// <summary>
        /// Writes device, then address. ReadExternal must read them in the same order, or each cast
        /// receives the other object.
        /// </summary>
        public void WriteExternal(BMStream output)
        {
            output.WriteObject(device);
            output.WriteObject(address);
        }

        public void ReadExternal(BMStream input)
        {
            device = (BMDevice)input.ReadObject();
            address = (BMAddress)input.ReadObject();
        }

    }
}
