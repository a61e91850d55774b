/*
 * Copies values by name, in either direction, between a DataRow and an object's public properties.
 * Properties with no column of the same name are skipped.
 */
using System;
using System.Data;
using System.Reflection;

namespace lordetra.Data
{
    public class DataRowMapper
    {
        DataRow row_;
        public void copyValuesFrom(object obj)
        { 
            PropertyInfo[] props=obj.GetType().GetProperties();
            foreach (PropertyInfo prop in props)
            {
                if(row_.Table.Columns.IndexOf(prop.Name)==-1)
                    continue;

                // A value the column can't hold makes the DataTable throw, and the exception
                // leaves this method.
                row_[prop.Name]=prop.GetValue(obj, null);

            }
        }

        public DataRowMapper(DataRow row)
        {
            this.row_ = row;
        }

        public object copyValuesTo(object obj)
        {
            PropertyInfo[] props = obj.GetType().GetProperties();
            foreach (PropertyInfo prop in props)
            {
                if (row_.Table.Columns.IndexOf(prop.Name) == -1)
                    continue;
                // Any failure setting a property, such as DBNull into an int, is swallowed and
                // leaves that property unchanged.
                try
                {
                    // String properties get the text form, so DBNull becomes "".
                    if (prop.PropertyType == typeof(string))
                        prop.SetValue(obj, row_[prop.Name].ToString(), null);
                    else
                        prop.SetValue(obj, row_[prop.Name], null);
                }
                catch (Exception)
                {

                }

            }

            // Returns the same instance that was passed in, filled in place.
            return obj;
        }

        public static object mapRowToObject(DataRow row, object o)
        {
            DataRowMapper m = new DataRowMapper(row);
            m.copyValuesTo(o);
            return o;
        }
    }
}
