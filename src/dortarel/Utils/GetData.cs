using System;
using System.Data;
using System.Data.SqlClient;
using dortarel.Data;
using dortarel.Model.Integration;
using lordetra.Production.Utility;

namespace dortarel.Utils
{
    /// <summary>
    /// Reads the records a branch definition points at: the branch's database by its id on the
    /// branch server, and the customer, bank, store, branch, cash desk, company and period rows by
    /// their IND in the Vega accounting database (the named value VEGADB, company tables with the
    /// FirmaPrefix prefix). A record that is not there comes back as null.
    /// </summary>
    public static class GetData
    {
        /// <summary>
        /// The database with this id on the branch server. When the server cannot be reached the
        /// name stays unknown (null), so that branch fails when it is opened and the others go on.
        /// </summary>
        public static Db GetDb(int id, string server, string userName, string password)
        {
            using (SqlConnection con = new SqlConnection("Data Source=" + server + ";Initial Catalog=master;Persist Security Info=True;User ID=" + userName + ";Password=" + password))
            {
                try
                {
                    con.Open();
                }
                catch (SqlException)
                {
                    return new Db { Id = id };
                }
                DataRow row = GetRow(con, "select dbid, name from master..sysdatabases where dbid=@p1", id);
                if (row == null)
                    return null;
                return new Db { Id = Convert.ToInt32(row["dbid"]), Name = row["name"].ToString() };
            }
        }

        public static Cari GetCustomer(int id)
        {
            DataRow row = GetVegaRow("select IND from " + UserSettings.Instance.FirmaPrefix + "TBLCARI where IND=@p1", id);
            return row == null ? null : new Cari { IND = Convert.ToInt32(row["IND"]) };
        }

        public static Banka GetBank(int id)
        {
            DataRow row = GetVegaRow("select IND from " + UserSettings.Instance.FirmaPrefix + "TBLBANKALAR where IND=@p1", id);
            return row == null ? null : new Banka { IND = Convert.ToInt32(row["IND"]) };
        }

        public static Depo GetStore(int id)
        {
            DataRow row = GetVegaRow("select IND from " + UserSettings.Instance.FirmaPrefix + "TBLDEPOLAR where IND=@p1", id);
            return row == null ? null : new Depo { IND = Convert.ToInt32(row["IND"]) };
        }

        /// <summary>The branch with this IND, when it belongs to the given store.</summary>
        public static Sube GetBranch(int id, int storeId)
        {
            DataRow row = GetVegaRow("select IND, SUBEADI from " + UserSettings.Instance.FirmaPrefix + "TBLSUBELER where IND=@p1 AND DEPO=@p2", id, storeId);
            return row == null ? null : new Sube { IND = Convert.ToInt32(row["IND"]), SUBEADI = row["SUBEADI"].ToString() };
        }

        /// <summary>The cash desk with this IND, when it belongs to the given branch.</summary>
        public static Kasa GetCase(int id, int branchId)
        {
            DataRow row = GetVegaRow("select IND, KASAADI from " + UserSettings.Instance.FirmaPrefix + "TBLKASALAR where IND=@p1 AND SUBE=@p2", id, branchId);
            return row == null ? null : new Kasa { IND = Convert.ToInt32(row["IND"]), KASAADI = row["KASAADI"].ToString() };
        }

        public static Firma GetFirma(int id)
        {
            DataRow row = GetVegaRow("select IND from TBLFIRMALAR where IND=@p1", id);
            return row == null ? null : new Firma { IND = Convert.ToInt32(row["IND"]) };
        }

        public static Donem GetDonem(int id)
        {
            DataRow row = GetVegaRow("select IND from TBLDONEMLER where IND=@p1", id);
            return row == null ? null : new Donem { IND = Convert.ToInt32(row["IND"]) };
        }

        static DataRow GetVegaRow(string query, params object[] values)
        {
            using (BaseConnection con = new BaseConnection())
            {
                return GetRow(con.vegaConnection, query, values);
            }
        }

        static DataRow GetRow(SqlConnection con, string query, params object[] values)
        {
            SqlDataAdapter da = new SqlDataAdapter(query, con);
            for (int i = 0; i < values.Length; i++)
                da.SelectCommand.Parameters.AddWithValue("@p" + (i + 1), values[i]);
            DataTable dt = new DataTable();
            da.Fill(dt);
            if (dt.Rows.Count == 0)
                return null;
            return dt.Rows[0];
        }
    }
}
