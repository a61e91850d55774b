/*
 * Exposes one DataRow as an option with Price, Name and Id. Each property reads and writes the
 * row's columns directly, so changes land in the underlying table.
 */
using System.Data;

namespace lordetra.Data
{
    public class Choice2
    {
        System.Data.DataRow m_row;

        public Choice2(DataRow row)
        {
            m_row = row;
        }

        public decimal Price
        {
            get
            {
                // A DBNull or unparseable price becomes 0.
                return DataService.decimal_TryParse(m_row["Price"].ToString(),0);
            }
            set
            {
                m_row["Price"] = value;
            }
        }

        public string Name
        {
            get
            {
                return m_row["Name"].ToString();
            }
            set
            {
                m_row["Name"] = value;
            }
        }

        public int Id
        {
            get
            {
                // int.Parse throws FormatException if Id is DBNull or not numeric.
                return int.Parse(m_row["Id"].ToString());
            }
            set
            {
                m_row["Id"] = value;
            }
        }
    }
}
