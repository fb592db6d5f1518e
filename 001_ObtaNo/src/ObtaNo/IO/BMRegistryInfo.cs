namespace ObtaNo.IO
{
    /*! \brief A Packet class specific to networking registration info
     * 
     * This class holds information relevant for a registry packet, such as device address and the device itself
     */
    public class BMRegistryInfo : BMExternalisable
    {
        public BMRegistryInfo()
        {
        }

        /// <summary>
        /// A positive slotID marks a host. Zero and negative values do not.
        /// </summary>
        public bool isHost()
        {
            return slotID > 0;
        }

        public void WriteExternal(BMStream output)
        {
            output.WriteObject(device);
            output.WriteObject(address);
            output.WriteUTF(appID);
            if (slotID != 0) output.WriteShort(slotID); else output.WriteShort(0);
            // Player counts go on the wire only for hosts. ReadExternal decides from the slotID it
            // has just read, so both sides must keep this order.
            if (isHost())
            {
                output.WriteShort(currentPlayers);
                output.WriteShort(maxPlayers);
            }
        }

        public void ReadExternal(BMStream input)
        {
            device = (BMDevice)input.ReadObject();
            address = (BMAddress)input.ReadObject();
            appID = input.ReadUTF();
            // For a non-host slotID the counts are not read and keep their previous values.
            slotID = input.ReadShort();
            if (isHost())
            {
                currentPlayers = input.ReadShort();
                maxPlayers = input.ReadShort();
            }
        }

        public BMDevice device;
        public BMAddress address;
        public string appID;
        public short slotID;
        public short currentPlayers, maxPlayers;
    }
}
