using ObtaNo.Devices;
using ObtaNo.Util.Logging;
using ObtaNo.IO;

namespace ObtaNo.IO
{
    /*! \brief A subclass of NetChannel that has supporting functions to distribute messages to Responders and sends repsonses
     * 
     */
    public class MessageChannel : NetChannel
    {
        //Client object to call invocations on
        private object client;
        //List of responders to pass invocations to
        private ResponderList responders = new ResponderList();
        private ILogger log = LoggerFactory.GetLogger("MessageChannel");

        /// <summary>
        /// With RELIABLE_ORDERED, ReadRawPacket accepts every sequence. ThreadSafe routes packets
        /// through the messenger service instead of calling ReadPacket directly.
        /// </summary>
        public MessageChannel(int channel) : base(channel)
        {
            this.reliability = ConnectionReliability.RELIABLE_ORDERED;
            ThreadSafe = true;
            //Connect
            Connect();
        }

        /// <summary>
        /// Set just before each invocation runs, so the invoked method can see the sender. It is
        /// static, so it is shared by all channels and keeps the last sender afterwards.
        /// </summary>
        public static BMDevice CurrentDevice
        {
            get;
            private set;
        }

        public object Client
        {
            get { return client; }
            set { client = value; }
        }

        /*! \brief Send a call to a device without requesting a response
         * 
         * \param device The device to send the call to
         * \param method The name of the message ID to send with
         * \param paramsList Vararg list of params to send
         */
        public void Call(BMDevice device, string method, params object[] paramsList)
        {
            Call(device, method, (Responder)null, paramsList);
        }

        /*! \brief Send a call to a device and request a response from a particular responder callback
         * 
         * \param device The device to send the message to
         * \param method The name of the message ID to send with
         * \param responder The responder to listen for the result
         * \param paramsList Vararg list of message params
         */
        public void Call(BMDevice device, string method, Responder responder, params object[] paramsList)
        {
            //If a responder is passed, add it
            int responderIndex = -1;
            // -1 means no responder is waiting. Otherwise the index comes back as invocation.ID in
            // the reply.
            if (responder != null)
            {
                responderIndex = responders.Add(responder);
            }

            BMInvoke bi = new BMInvoke(responderIndex, method, paramsList);
            // The packet is dropped without error if this channel has no Device.
            SendPacket(Packet.CreatePacket(PacketType.DATA, bi), device);
        }

        /*! \brief The packet callback, which attempts to find the correct responder and invoke it
         * 
         * \param packet The packet read from the network
         */
        public override void ReadPacket(Packet packet)
        {

            BMInvoke invocation = (BMInvoke)packet.Message;
            if (invocation == null)
            {
                log.Error("Invocation is null from device {0}", packet.DeviceName);
                return;
            }
            
            //Get the responder
            Responder responder = responders.GetAtIndex(invocation.ID);
            //if no responder is registered, invoke the method on the client
            if (responder == null)
            {
                // When no registered responder matches the ID, the invocation is run as a call to
                // the named method on client.
                responder = new Responder(client, invocation.Method);
            }
            CurrentDevice = DeviceStore.GetInstance().GetDevice(packet.DeviceId);
            object Return = responder.Invoke(invocation);
            //if the return value is not null ( a void return), send it back to the device's address
            if (Return != null)
            {
                // The return value replaces the parameters. When a ReturnMethod was given, the
                // reply is sent under that name with ReturnMethod cleared, so the reply carries
                // none.
                invocation.Params = new object[1];
                invocation.Params[0] = Return;
                if (invocation.ReturnMethod != "")
                {
                    invocation.Method = invocation.ReturnMethod;
                    invocation.ReturnMethod = "";
                }
                Packet p = Packet.CreatePacket(PacketType.DATA, invocation);
                SendPacketToAddress(p, Device.GetAddress());
            }
        }
       
    }
}
