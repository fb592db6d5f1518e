/*
 * Wraps a single call argument so it travels with a short type code written ahead of its bytes.
 * WriteExternal asks BMRegistry for the code that matches the value's runtime type name and writes
 * it. It then writes either the nested externalisable object or the raw bytes of the primitive.
 * ReadExternal reads the code back and picks the matching BMStream read. The two sides depend on
 * the registry's codes matching the letters in the read switch.
 */
using System;
using System.Text;

namespace ObtaNo.IO
{
    public class BMParameter : BMExternalisable
    {
        private object val;

        public BMParameter()
        {
        }

        public BMParameter(object val)
        {
            this.val = val;
        }

        public void ReadExternal(BMStream stream)
        {
            string encoding = stream.ReadUTF();
            switch (encoding)
            {
                case "i":
                    val = stream.ReadInt();
                    break;
                case "I":
                    val = stream.ReadUnsignedInt();
                    break;
                case "s":
                    val = stream.ReadShort();
                    break;
                case "S":
                    val = stream.ReadUnsignedShort();
                    break;
                case "f":
                    val = stream.ReadFloat();
                    break;
                case "d":
                    val = stream.ReadDouble();
                    break;
                case "B":
                    val = stream.ReadBoolean();
                    break;
                case "*":
                    val = stream.ReadUTF();
                    break;
                case "@":
                    val = stream.ReadObject();
                    break;
            }
        }

        public void WriteExternal(BMStream stream)
        {
            Type type = val.GetType();
            string encoding = BMRegistry.GetEncodingForType(type.Name);
            stream.WriteUTF(encoding);
            if (val is BMExternalisable)
            {
                stream.WriteObject(val);
            }
            else
            {
                // Primitives go through BitConverter in machine byte order, which matches the
                // converter BMStream picks for reading. Strings are written as a 16-bit byte count
                // followed by UTF-8 bytes, the layout ReadUTF expects.
                byte[] bytes = null;
                switch (type.Name)
                {
                    case "Int16":
                        bytes = BitConverter.GetBytes((short)val);
                        break;
                    case "Int32":
                        bytes = BitConverter.GetBytes((int)val);
                        break;
                    case "UInt32":
                        bytes = BitConverter.GetBytes((uint)val);
                        break;
                    case "Single":
                        bytes = BitConverter.GetBytes((float)val);
                        break;
                    case "Double":
                        bytes = BitConverter.GetBytes((double)val);
                        break;
                    case "Boolean":
                        bytes = BitConverter.GetBytes((bool)val);
                        break;
                    case "String":
                        Encoding encoder = new UTF8Encoding();
                        byte[] stringBytes = encoder.GetBytes(val as string);
                        stream.WriteShort((short)stringBytes.Length);
                        stream.WriteBytes(stringBytes);
                        break;
                }
                if (bytes != null)
                {
                    stream.WriteBytes(bytes);
                }
            }
        }

        public object Value
        {
            get { return val; }
            set { val = value; }
        }
    }
}
