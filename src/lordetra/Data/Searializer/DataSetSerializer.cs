/*
 * Carries a DataSet as a template of its first table only. Reading rebuilds that table inside a
 * new DataSet, so any further tables and their relations are not carried.
 */
using System.Data;

namespace lordetra.Data.Searializer
{
    public class DataSetSerializer : ICustomSerializer
    {
        public bool isValidFor(System.Type t)
        {
            return t == typeof(DataSet);
        }

        public byte[] serialize(object o)
        {
            DataSet dataSet = (DataSet)o;
            return BinarySerializer.serialize(DataTableTemplate.fromDataSet(dataSet));
        }

        public object deserialize(byte[] array, ref int startIndex)
        {
            DataTableTemplate template = (DataTableTemplate)BinarySerializer.deserialize(array, ref startIndex);
            return template.toDataSet();
        }
    }
}
