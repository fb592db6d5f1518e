/*
 * Wraps an array of BMAddress and serializes it as an int count followed by each address object.
 */
using System.Collections.Generic;

namespace ObtaNo.IO
{
    /*! \brief A friendly container utillity class for storing BMAddress objects
     * 
     */
    public class BMAddressList : BMExternalisable
    {
        /// <summary>
        /// Null until set by the array constructor or by ReadExternal; Get, Length and
        /// WriteExternal throw while it is null.
        /// </summary>
        private BMAddress[] list;

        public BMAddressList() { }

        public BMAddressList(BMAddress[] list)
        {
            this.list = list;
        }

        /// <summary>
        /// Indexes outside the array throw, as array indexing does.
        /// </summary>
        public BMAddress Get(int index)
        {
            return list[index];
        }

        public void ReadExternal(BMStream stream)
        {
            int length = stream.ReadInt();
            List<BMAddress> items = new List<BMAddress>();

            // A count of 0 reads nothing and leaves an empty array.
            for (int i = 0; i < length; i++)
            {
                items.Add((BMAddress)stream.ReadObject());
            }
            this.list = items.ToArray();
            
        }
        public void WriteExternal(BMStream stream)
        {
            stream.WriteInt(this.list.Length);
            foreach (BMAddress addr in list)
            {
                stream.WriteObject(addr);
            }
        }

        /// <summary>
        /// Get the length of list
        /// </summary>
        public int Length
        {
            get { return this.list.Length; }
        }
    }
}
