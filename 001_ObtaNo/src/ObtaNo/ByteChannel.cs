/*
 * Sends a byte array to one device over channel 5, reliable and ordered, as a series of
 * BMByteChunk packets.
 */
using System;

using ObtaNo.IO;
using ObtaNo.Util.Logging;

namespace ObtaNo {

    public class ByteChannel : NetChannel {

        public ByteChannel() : base(5){
            reliability = ConnectionReliability.RELIABLE_ORDERED;
        }
		
		public override void ReadPacket (Packet packet) {
		}

        /// <summary>
        /// Example: 2500 bytes with chunkSize 1000 give chunks at 0, 1000 and 2000 of sizes 1000,
        /// 1000 and 500, each carrying totalSize 2500; chunkSize must be positive.
        /// </summary>
        public void SendBytes(BMDevice toDevice, String setId, byte[] bytes, int chunkSize)
        {
            for (int i = 0; i < bytes.Length; i += chunkSize) {
                int size = Math.Min(bytes.Length - i, chunkSize);
                byte[] temp = new byte[size];
                Array.Copy(bytes, i, temp, 0, size);
                Packet packet = new Packet();
                packet.PacketType = PacketType.DATA;
                packet.Channel = 5;
                packet.Message = new BMByteChunk(setId, i, size, bytes.Length, temp);
                SendPacket(packet, toDevice);
            }
        }
    }
}
