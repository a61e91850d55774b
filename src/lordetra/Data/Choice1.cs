/*
 * Wraps one DataRow as an option whose Id, Name and Price are read from and written to the row. It
 * looks up second-level options in the DataSet a Product returns for this option's Id.
 */
using System;
using System.Linq;
using System.Data;

namespace lordetra.Data
{
    public class Choice1
    {
        System.Data.DataRow m_row;

        public Choice1(DataRow row)
        {
            m_row = row;
        }

        public decimal Price
        {
            get
            {
                // A value that doesn't parse yields 0, unlike Id, whose int.Parse throws on DBNull
                // or non-numeric text.
                return DataService.decimal_TryParse(m_row["Price"].ToString(),0);
            }
            set
            {
                m_row["Price"] = value;
            }
        }

        public int Id
        {
            get
            {
                return int.Parse(m_row["Id"].ToString());
            }
            set
            {
                m_row["Id"] = value;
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

        public Choice2 getChoice2ById(Product u, int secim2Id)
        {
            DataSet data = u.getChoice2(Id);
            // Filter expression on the Id column. When several rows match, the first is used; when
            // none match, InvalidProgramException is thrown.
            DataRow[] rows = data.Tables[0].Select("Id=" + secim2Id);
            if (rows.Length > 0)
                return new Choice2(rows[0]);
            else
                throw new InvalidProgramException(secim2Id + " id sine sahip secim2 bulunamadi.");
        }

        public Choice2 getChoice2ByName(Product u, string v)
        {
            DataSet data = u.getChoice2(Id);
            // qs doubles single quotes and wraps the name, so a name containing an apostrophe
            // still forms a valid filter expression.
            DataRow[] rows = data.Tables[0].Select("Name="+DataService.qs(v));
            if (rows.Length > 0)
                return new Choice2(rows[0]);
            else
                throw new InvalidProgramException(v + " isimli secim2 bulunamadi.");
        }
    }
}
