using System;
using System.Collections.Generic;
using ObtaNo.Devices;

namespace ObtaNo.IO
{
    /// <summary>
    /// The one class-id table for everything on the wire, shared by the host and the stand-ins,
    /// and the codes BMParameter writes before a parameter's value.
    /// </summary>
    public static class BMRegistry
    {
        private static readonly Type[] types = new Type[]
        {
            typeof(Packet),
            typeof(BMAddress),
            typeof(BMParameter),
            typeof(BMInvoke),
            typeof(AccelerationState),
            typeof(TouchSet),
            typeof(AckPacket),
            typeof(PingMessage),
            typeof(StringLiteral),
            typeof(BMShake),
            typeof(BMByteChunk),
            typeof(BMRegistryInfo),
            typeof(BMAddressList),
            typeof(GyroState),
            typeof(OrientationState),
            typeof(iPhone),
            typeof(Android),
            typeof(UnityDevice),
            typeof(PalmDevice),
            typeof(NativeDevice)
        };

        private static readonly Dictionary<string, string> encodings = new Dictionary<string, string>
        {
            { "Int32", "i" },
            { "UInt32", "I" },
            { "Int16", "s" },
            { "UInt16", "S" },
            { "Single", "f" },
            { "Double", "d" },
            { "Boolean", "B" },
            { "String", "*" }
        };

        /// <summary>
        /// The type registered under id, or null for an id outside the table.
        /// </summary>
        public static Type GetType(short id)
        {
            if (id < 0 || id >= types.Length)
            {
                return null;
            }
            return types[id];
        }

        public static short GetId(Type type)
        {
            int id = Array.IndexOf(types, type);
            if (id < 0)
            {
                throw new BMStreamException(BMStreamException.UNDEFINED_TYPE, "There is no id for " + type);
            }
            return (short)id;
        }

        /// <summary>
        /// The parameter code for a value type's name; "@" for a type in the table, "" for any other.
        /// </summary>
        public static string GetEncodingForType(string typeName)
        {
            string encoding;
            if (encodings.TryGetValue(typeName, out encoding))
            {
                return encoding;
            }
            foreach (Type type in types)
            {
                if (type.Name == typeName)
                {
                    return "@";
                }
            }
            return "";
        }
    }
}
