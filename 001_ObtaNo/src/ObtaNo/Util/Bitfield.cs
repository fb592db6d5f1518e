using System.Collections;

namespace ObtaNo.Util
{
    /// <summary>
    /// A fixed number of bits, all clear at first.
    /// </summary>
    public class Bitfield
    {
        private BitArray bits;

        public Bitfield(int size)
        {
            bits = new BitArray(size);
        }
    }
}
