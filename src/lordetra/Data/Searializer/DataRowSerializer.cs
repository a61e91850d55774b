/*
 * Carries a single DataRow by copying it into a one-row table template and serializing that.
 * Reading rebuilds the template and returns its first row, which belongs to a newly built table
 * rather than the original one.
 */
using System.Data;

namespace lordetra.Data.Searializer
{
    public class DataRowSerializer : ICustomSerializer
    {
        public bool isValidFor(System.Type t)
        {
            return t == typeof(DataRow);
        }

        public byte[] serialize(object o)
        {
            DataRow dataRow = (DataRow)o;
            DataTableTemplate template = DataTableTemplate.fromRow(dataRow);
            return BinarySerializer.serialize(template);
        }

        public object deserialize(byte[] array, ref int startIndex)
        {
            DataTableTemplate template = (DataTableTemplate)BinarySerializer.deserialize(array, ref startIndex);
            return template.toDataRow();
        }
    }
}
