/*
 * Reads and writes the network wire format over one byte array, using a single cursor for both
 * reads and writes. Reads advance the cursor by each value's width, and writes append at the
 * cursor, growing the array when needed. ReadObject and WriteObject frame each object as an
 * encoding string plus a registry type id. They then hand the stream to the object's own
 * ReadExternal or WriteExternal, so nested objects share the cursor. Trim turns the written bytes
 * into a length-prefixed message for a stream socket.
 */
using System;
using System.Text;
using ObtaNo.Util.Conversion;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
    public class BMStream
    {
        private static ILogger log;
        /// <summary>
        /// Chosen once to match the machine's byte order, so multi-byte values use the same native
        /// order as BitConverter.
        /// </summary>
        private static EndianBitConverter bitConverter;

        private byte[] buffer;
        /// <summary>
        /// Shared by reads and writes. A stream filled by writing must be rebuilt from its Buffer
        /// before it can be read from the start.
        /// </summary>
        private int pointer = 0;
        private Encoding stringEncoder = new UTF8Encoding();

        static BMStream()
        {
            log = LoggerFactory.GetLogger("BMStream");
            if (BitConverter.IsLittleEndian)
            {
                bitConverter = EndianBitConverter.Little;
            }
            else
            {
                bitConverter = EndianBitConverter.Big;
            }
        }

        public BMStream()
        {
            buffer = new byte[SettingsManager.WRITE_BUFFER_SIZE];
        }

        public BMStream(int size)
        {
            buffer = new byte[size];
        }

        public BMStream(byte[] buffer)
        {
            this.buffer = buffer;
        }

        /// <summary>
        /// Copies the whole backing array but not the cursor, so the copy starts at position zero.
        /// </summary>
        public BMStream(BMStream stream)
        {
            buffer = new byte[stream.buffer.Length];
            Array.Copy(stream.buffer, buffer, buffer.Length);
        }

        public bool ReadBoolean()
        {
            bool value = bitConverter.ToBoolean(buffer, pointer);
            pointer++;
            return value;
        }

        public double ReadDouble()
        {
            double value = bitConverter.ToDouble(buffer, pointer);
            pointer += 8;
            return value;
        }

        public float ReadFloat()
        {
            float value = bitConverter.ToSingle(buffer, pointer);
            pointer += 4;
            return value;
        }

        public long ReadLong()
        {
            long value = bitConverter.ToInt64(buffer, pointer);
            pointer += 8;
            return value;
        }

        public int ReadInt()
        {
            int value = bitConverter.ToInt32(buffer, pointer);
            pointer += 4;
            return value;
        }

        public short ReadShort()
        {
            short value = bitConverter.ToInt16(buffer, pointer);
            pointer += 2;
            return value;
        }

        public int ReadUnsignedByte()
        {
            int value = buffer[pointer];
            pointer++;
            return value;
        }

        public uint ReadUnsignedInt()
        {
            // Reinterprets the signed 32-bit pattern, so a stored -1 comes back as 4294967295.
            uint value = (uint)bitConverter.ToInt32(buffer, pointer);
            pointer += 4;
            return value;
        }

        public int ReadUnsignedShort()
        {
            // Casting through ushort maps negative shorts into 32768 to 65535; for example, -2
            // becomes 65534.
            int value = (ushort)bitConverter.ToInt16(buffer, pointer);
            pointer += 2;
            return value;
        }

        public string ReadUTF()
        {
            // The prefix counts UTF-8 bytes, not characters, and is a signed 16-bit value. Strings
            // longer than 32767 bytes therefore cannot round-trip.
            int length = ReadShort();
            string value = stringEncoder.GetString(buffer, pointer, length);
            pointer += length;
            return value;
        }

        public string ReadUTFBytes(int Length)
        {
            string value = stringEncoder.GetString(buffer, pointer, Length);
            pointer += Length;
            return value;
        }

        public object ReadObject(bool allowPacket)
        {
            // The encoding string is read only to move past it. The type id that follows chooses
            // the class.
            ReadUTF();
            short typeId = ReadShort();
            Type type = BMRegistry.GetType(typeId);
            if (!allowPacket && type != null && typeId == 0)
            {
                log.Debug("DONTA LLOW PING!!!");
                byte[] shifted = new byte[buffer.Length + 1];
                shifted[0] = 0;
                buffer.CopyTo(shifted, 1);
                buffer = shifted;
                return null;
            }
            if (type != null)
            {
                // Each registered type needs a public parameterless constructor for
                // Activator.CreateInstance.
                BMExternalisable instance = (BMExternalisable)Activator.CreateInstance(type);
                try
                {
                    instance.ReadExternal(this);
                }
                catch (BMStreamException)
                {
                    log.Error("failed to read externalisable");
                    throw;
                }
                catch (Exception e)
                {
                    log.Error("Problem reading instance of object from stream: {0}, [{1}], {2}", new object[] { e.Message, instance, type });
                    throw;
                }
                return instance;
            }
            log.Error("There is no Type defined for ref (" + typeId + ")");
            // An id with no registered type throws instead of returning null, so callers receive a
            // BMStreamException with UNDEFINED_TYPE.
            throw new BMStreamException(BMStreamException.UNDEFINED_TYPE, "There is not Type for " + typeId);
        }

        public object ReadObject()
        {
            return ReadObject(true);
        }

        public void Write(byte[] buffer)
        {
            // Grows to exactly the size needed, and only the bytes before the cursor are copied.
            // For example, a 10-byte array holding 8 written bytes grows to 12 when 4 more arrive.
            if (this.buffer.Length < buffer.Length + pointer)
            {
                byte[] grown = new byte[buffer.Length + pointer];
                Array.Copy(this.buffer, grown, pointer);
                this.buffer = grown;
            }
            Array.Copy(buffer, 0, this.buffer, pointer, buffer.Length);
            pointer += buffer.Length;
        }

        public void WriteInt(int Value)
        {
            Write(bitConverter.GetBytes(Value));
        }

        public void WriteShort(short Value)
        {
            Write(bitConverter.GetBytes(Value));
        }

        public void WriteBoolean(bool Value)
        {
            Write(bitConverter.GetBytes(Value));
        }

        public void WriteBytes(byte[] bytes)
        {
            Write(bytes);
        }

        public void WriteBytes(byte[] bytes, int offset)
        {
        }

        public void WriteBytes(byte[] bytes, int offset, int length)
        {
        }

        public void WriteDouble(double Value)
        {
            Write(BitConverter.GetBytes(Value));
        }

        public void WriteFloat(float Value)
        {
            Write(BitConverter.GetBytes(Value));
        }

        public void WriteLong(long Value)
        {
            Write(BitConverter.GetBytes(Value));
        }

        public void WriteMultiByte(string Value, string Encoding)
        {
        }

        public void WriteUnsignedInt(uint Value)
        {
            Write(BitConverter.GetBytes(Value));
        }

        public void WriteUTF(string value)
        {
            byte[] bytes = stringEncoder.GetBytes(value);
            WriteShort((short)bytes.Length);
            Write(bytes);
        }

        public void WriteUTFBytes(string Value)
        {
        }

        public void WriteObject(object Value)
        {
            string typeName = Value.GetType().Name;
            string encoding = BMRegistry.GetEncodingForType(typeName);
            WriteUTF(encoding);
            short typeId = BMRegistry.GetId(Value.GetType());
            WriteShort(typeId);
            // Values that are not externalisable get only the encoding and type id header, with no
            // body.
            if (Value is BMExternalisable)
            {
                ((BMExternalisable)Value).WriteExternal(this);
            }
        }

        public BMStream Trim()
        {
            // Rebuilds the buffer as a 4-byte length followed by exactly the written bytes, and
            // leaves the cursor at the end. For example, 20 written bytes become a 24-byte array
            // with the cursor at 24. ReliableSocket.WaitForData reads this prefix to size each
            // message.
            byte[] oldBuffer = buffer;
            int length = pointer;
            buffer = new byte[pointer + 4];
            pointer = 0;
            WriteInt(length);
            Array.Copy(oldBuffer, 0, buffer, 4, length);
            pointer = length + pointer;
            return this;
        }

        /// <summary>
        /// Returns the whole backing array, which can be longer than Size when the stream was
        /// created with spare capacity.
        /// </summary>
        public byte[] Buffer
        {
            get { return buffer; }
        }

        public int Size
        {
            get { return pointer; }
        }
    }
}
