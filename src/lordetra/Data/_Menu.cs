/*
 * Presents one DataRow as a menu entry with Price, MenuName and Id. Each property reads from or
 * writes straight to the row's column of the same name.
 */
using System.Data;

namespace lordetra.Data
{
    public class _Menu
    {
        System.Data.DataRow m_row;

        public _Menu(DataRow row)
        {
            m_row = row;
        }

        public decimal Price
        {
            get
            {
                // DBNull or unparseable prices read as 0.
                return DataService.decimal_TryParse(m_row["Price"].ToString(),0);
            }
            set
            {
                m_row["Price"] = value;
            }
        }

        public string MenuName
        {
            get
            {
                return m_row["MenuName"].ToString();
            }
            set
            {
                m_row["MenuName"] = value;
            }
        }

        public int Id
        {
            get
            {
                // int.Parse throws when Id is DBNull or not numeric.
                return int.Parse(m_row["Id"].ToString());
            }
            set
            {
                m_row["Id"] = value;
            }
        }


    }
}
