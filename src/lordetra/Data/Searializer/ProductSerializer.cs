/*
 * Carries a Product by serializing only its HeaderRow as a DataRow. Reading builds a new Product
 * from the rebuilt row through its DataRow constructor.
 */
using System.Data;

namespace lordetra.Data.Searializer
{
    public class ProductSerializer : ICustomSerializer
    {
        public bool isValidFor(System.Type t)
        {
            return t == typeof(Product);
        }

        public byte[] serialize(object o)
        {
            Product p = (Product)o;
            return BinarySerializer.serialize(p.HeaderRow);
        }

        public object deserialize(byte[] array, ref int startIndex)
        {
            DataRow temp = (DataRow)BinarySerializer.deserialize(array, ref startIndex);
            Product p = new Product(temp);
            return p;
        }
    }
}
