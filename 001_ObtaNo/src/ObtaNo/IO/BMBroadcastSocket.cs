/*
 * Sends each packet to the IPv4 broadcast address. The constructor turns on the socket's Broadcast
 * option, and SendOnSocket serialises the packet and sends it to the target's unreliable port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
    public class BMBroadcastSocket : UnreliableSocket
    {
        public static ILogger log = LoggerFactory.GetLogger("BMBroadcastSocket");

        public BMBroadcastSocket()
        {
            base.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
        }

        protected override void Init()
        {
            base.Init();
        }

        public override void SendOnSocket(Packet packet, BMAddress address)
        {
            try
            {
                // Only the port of the given address is used. The host part is replaced by the
                // broadcast address, so any host listening on that port on the local segment can
                // receive the packet.
                EndPoint endPoint = new IPEndPoint(IPAddress.Broadcast, address.unreliablePort);
                base.SendTo(packet.ToStream(1024).Buffer, endPoint);
            }
            catch (SocketException e)
            {
                // Send errors are logged and not rethrown, so the caller gets no sign that the
                // broadcast failed.
                log.Error("Problem Sending Data " + e.ErrorCode + " -- " + e.Message);
            }
            catch (Exception e)
            {
                log.Error("Problem Sending Data " + e.Message + " " + e.StackTrace);
            }
        }
    }
}
