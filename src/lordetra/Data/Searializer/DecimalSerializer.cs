/*
 * Writes a decimal as the four ints from decimal.GetBits, each as a full int value pair through
 * BinarySerializer. Reading takes four ints back to rebuild it.
 */
using System;

namespace lordetra.Data.Searializer
{
    public class DecimalSerializer : ICustomSerializer
    {
        #region ICustomSerializer Members

        public bool isValidFor(Type t)
        {
            return typeof(decimal) == t;
        }

        public byte[] serialize(object o)
        {
            decimal d = (decimal)o;
            int[] bits = decimal.GetBits(d);
            byte[] first = BinarySerializer.serialize(bits[0]);
            byte[] second = BinarySerializer.serialize(bits[1]);
            byte[] third = BinarySerializer.serialize(bits[2]);
            byte[] fourth = BinarySerializer.serialize(bits[3]);
            // All four pairs share the same type key and a four-byte payload, so they have equal
            // length, and one pair's length times four sizes the buffer.
            byte[] serial = new byte[first.Length * 4];
            Array.Copy(first, serial, first.Length);
            Array.Copy(second, 0, serial, first.Length, first.Length);
            Array.Copy(third, 0, serial, first.Length * 2, first.Length);
            Array.Copy(fourth, 0, serial, first.Length * 3, first.Length);
            return serial;
        }

        public object deserialize(byte[] array, ref int startIndex)
        {
            int[] bits = new int[4];
            bits[0] = (int)BinarySerializer.deserialize(array, ref startIndex);
            bits[1] = (int)BinarySerializer.deserialize(array, ref startIndex);
            bits[2] = (int)BinarySerializer.deserialize(array, ref startIndex);
            bits[3] = (int)BinarySerializer.deserialize(array, ref startIndex);
            // The decimal(int[]) constructor takes the same four-part layout GetBits produced, so
            // scale and sign come back with the value.
            return new decimal(bits);
        }

        #endregion
    }
}
