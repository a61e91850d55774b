/*
 * Carries a DataTable through DataTableTemplate, whose plain arrays of names, type names, values
 * and row states BinarySerializer can write as an ordinary class. Reading parses the template and
 * builds a new table from it, row states included.
 */
using System;
using System.Data;

namespace lordetra.Data.Searializer
{
    public class DataTableSerializer : ICustomSerializer
    {
        #region ICustomSerializer Members

        public bool isValidFor(System.Type t)
        {
            return t == typeof(DataTable);
        }

        public byte[] serialize(object o)
        {
            DataTable table = (DataTable)o;
            DataTableTemplate template = DataTableTemplate.fromTable(table);
            return BinarySerializer.serialize(template);
        }

        public object deserialize(byte[] array, ref int startIndex)
        {
            DataTableTemplate template = (DataTableTemplate)BinarySerializer.deserialize(array, ref startIndex);

            return template.toDataTable();
        }

        #endregion
    }
}
