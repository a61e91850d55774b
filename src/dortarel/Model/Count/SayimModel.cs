/*
 * Reads and writes count headers in SayimBaslik and their product lines in SayimDetay through one
 * shared BaseConnection, and looks up stock, unit and inventory data through its vegaConnection.
 * Header queries are scoped by the same five keys: FirmaId, DonemId, DepoId, SubeId and KasaId. A
 * count is inserted with CreateCount and filled through AddCountProduct, which finds the header
 * again through GetCount as the newest open one; its SayimSonlandi flag is later written through
 * UpdateCount. GetCountProduct can recompute each line's ENVANTER_ORG from live inventory minus
 * the quantity used since the previous sent count. Some methods read a second database whose
 * connection string is stored Base64-encoded under a named setting.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using lordetra.Data;
using System.Data;
using System.Linq;
using System.Data.SqlTypes;
using dortarel.Data;
using lordetra.Production.Utility;
using dortarel.Model.Integration;
using System.Text.RegularExpressions;
using System.Text;





namespace dortarel.Model.Count
{
    public class SayimModel
    {
        SqlDateTime sqldatenull;
        SqlInt32 sqlIntNull; 
        /// <summary>
        /// One BaseConnection per SayimModel instance. Its connection is shared by all local
        /// SayimBaslik and SayimDetay methods, its vegaConnection by the stock, unit and inventory
        /// lookups. Some methods close the shared connection when they finish and others leave it
        /// open, so each method checks State before use.
        /// </summary>
        BaseConnection conn;
        public SayimModel()
        {
            conn = new BaseConnection();
        }

        //Sayım Yap
        public void CreateCount(SayimBaslik sayimBaslik)
        {
            if (conn.connection.State != System.Data.ConnectionState.Open)
            {
                conn.connection.Open();
            }
            string query = "insert into SayimBaslik (SayimTarihi,SayimSonlandi,SayimGonderildi,GirisBelgeNo,CikisBelgeNo,FirmaId,DonemId,DepoId,SubeId,KasaId) values(@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10)";
            SqlCommand cmd = new SqlCommand(query, conn.connection);
            cmd.Parameters.AddWithValue("@p1", sayimBaslik.SayimTarihi);
            cmd.Parameters.AddWithValue("@p2", sayimBaslik.SayimSonlandi);
            cmd.Parameters.AddWithValue("@p3", sayimBaslik.SayimGonderildi);
            cmd.Parameters.AddWithValue("@p4", sayimBaslik.GirisBelgeNo);
            cmd.Parameters.AddWithValue("@p5", sayimBaslik.CikisBelgeNo);
            cmd.Parameters.AddWithValue("@p6", sayimBaslik.FirmaId);
            cmd.Parameters.AddWithValue("@p7", sayimBaslik.DonemId);
            cmd.Parameters.AddWithValue("@p8", sayimBaslik.DepoId);
            cmd.Parameters.AddWithValue("@p9", sayimBaslik.SubeId);
            cmd.Parameters.AddWithValue("@p10", sayimBaslik.KasaId);
            cmd.ExecuteNonQuery();
            conn.connection.Close();
        }

        //Sayım Güncelle
        public int UpdateCount(SayimBaslik sayimBaslik)
        {
            if (conn.connection.State != System.Data.ConnectionState.Open)
            {
                conn.connection.Open();
            }
            string query = "update SayimBaslik set SayimTarihi=@p1,SayimSonlandi=@p2 where Id=" + sayimBaslik.Id;
            SqlCommand cmd = new SqlCommand(query, conn.connection);
            cmd.Parameters.AddWithValue("@p1", sayimBaslik.SayimTarihi);
            cmd.Parameters.AddWithValue("@p2", sayimBaslik.SayimSonlandi);
            int result = cmd.ExecuteNonQuery();
            conn.connection.Close();
            return result;
        }

        //Sayım Sil
        public void DeleteCount(int Id)
        {
            if (conn.connection.State != System.Data.ConnectionState.Open)
            {
                conn.connection.Open();
            }
            string query = "delete SayimBaslik where Id=" + Id;
            SqlCommand cmd = new SqlCommand(query, conn.connection);
            cmd.ExecuteNonQuery();
            conn.connection.Close();
        }

        //Sayım Getir
        public SayimBaslik GetCount(int firma, int donem, int depo, int sube, int kasa)
        {
            var query = "select * from SayimBaslik where SayimSonlandi=0  and FirmaId=" + firma
                + " and DonemId=" + donem
                + " and DepoId=" + depo
                + " and SubeId=" + sube
                + " and KasaId=" + kasa + " order by Id desc ";
            var dapt = new SqlDataAdapter(query, conn.connection);
            var dt = new DataTable();
            dapt.Fill(dt);
            return dt.Rows.Cast<DataRow>().Select(f => new SayimBaslik()
            {
                Id = Convert.ToInt32(f["Id"]),
                SayimTarihi = Convert.ToDateTime(f["SayimTarihi"]),
                SayimSonlandi = Convert.ToBoolean(f["SayimSonlandi"]),
                SayimGonderildi = Convert.ToInt32(f["SayimGonderildi"]),
                GirisBelgeNo = Convert.ToInt32(f["GirisBelgeNo"]),
                CikisBelgeNo = Convert.ToInt32(f["CikisBelgeNo"]),
                FirmaId = Convert.ToInt32(f["FirmaId"]),
                DonemId = Convert.ToInt32(f["DonemId"]),
                DepoId = Convert.ToInt32(f["DepoId"]),
                SubeId = Convert.ToInt32(f["SubeId"]),
                KasaId = Convert.ToInt32(f["KasaId"])
            }).FirstOrDefault();
        }
        /// <summary>
        /// Same mapping as GetCount but over closed headers (SayimSonlandi=1), so it yields the
        /// closed count with the highest Id, or null when there is none.
        /// </summary>
        public SayimBaslik GetCountClosed(int firma, int donem, int depo, int sube, int kasa)
        {
            var query = "select * from SayimBaslik where SayimSonlandi=1  and FirmaId=" + firma
                + " and DonemId=" + donem
                + " and DepoId=" + depo
                + " and SubeId=" + sube
                + " and KasaId=" + kasa + " order by Id desc ";
            var dapt = new SqlDataAdapter(query, conn.connection);
            var dt = new DataTable();
            dapt.Fill(dt);
            return dt.Rows.Cast<DataRow>().Select(f => new SayimBaslik()
            {
                Id = Convert.ToInt32(f["Id"]),
                SayimTarihi = Convert.ToDateTime(f["SayimTarihi"]),
                SayimSonlandi = Convert.ToBoolean(f["SayimSonlandi"]),
                SayimGonderildi = Convert.ToInt32(f["SayimGonderildi"]),
                GirisBelgeNo = Convert.ToInt32(f["GirisBelgeNo"]),
                CikisBelgeNo = Convert.ToInt32(f["CikisBelgeNo"]),
                FirmaId = Convert.ToInt32(f["FirmaId"]),
                DonemId = Convert.ToInt32(f["DonemId"]),
                DepoId = Convert.ToInt32(f["DepoId"]),
                SubeId = Convert.ToInt32(f["SubeId"]),
                KasaId = Convert.ToInt32(f["KasaId"])
            }).FirstOrDefault();
        }
        /// <summary>
        /// Returns the stored SayimGonderildi of one header. The row must exist and the column must
        /// be non-null, since a null or DBNull scalar makes the int cast throw. The shared
        /// connection stays open afterwards.
        /// </summary>
        public int GetCountById(int Id)
        {
            if (conn.connection.State != ConnectionState.Open) conn.connection.Open();
            var cmd = new SqlCommand("select SayimGonderildi from SayimBaslik where Id=" + Id, conn.connection);
            return (int)cmd.ExecuteScalar();
        }

        //Sayım Listesi
        public List<SayimBaslik> GetCountList(int firma, int donem, int depo, int sube, int kasa)
        {
            var query = "select * from SayimBaslik where SayimSonlandi=1 and FirmaId=" + firma
                + " and DonemId=" + donem
                + " and DepoId=" + depo
                + " and SubeId=" + sube
                + " and KasaId=" + kasa;
            var dapt = new SqlDataAdapter(query, conn.connection);
            var dt = new DataTable();
            dapt.Fill(dt);
            return dt.Rows.Cast<DataRow>().Select(f => new SayimBaslik()
            {
                Id = Convert.ToInt32(f["Id"]),
                SayimTarihi = Convert.ToDateTime(f["SayimTarihi"]),
                SayimSonlandi = Convert.ToBoolean(f["SayimSonlandi"]),
                SayimGonderildi = Convert.ToInt32(f["SayimGonderildi"]),
                GirisBelgeNo = Convert.ToInt32(f["GirisBelgeNo"]),
                CikisBelgeNo = Convert.ToInt32(f["CikisBelgeNo"]),
                FirmaId = Convert.ToInt32(f["FirmaId"]),
                DonemId = Convert.ToInt32(f["DonemId"]),
                DepoId = Convert.ToInt32(f["DepoId"]),
                SubeId = Convert.ToInt32(f["SubeId"]),
                KasaId = Convert.ToInt32(f["KasaId"])
            }).ToList();
        }

        /// <summary>
        /// Counts all headers for the five keys whatever their SayimSonlandi or SayimGonderildi
        /// state, so 0 means no header was ever created for that combination.
        /// </summary>
        public int GetCountRow(int firma, int donem, int depo, int sube, int kasa)
        {
            if (conn.connection.State == System.Data.ConnectionState.Closed) conn.connection.Open();

            string cs = @"select count(Id) from SayimBaslik " +
                " where  FirmaId=@p1 and DonemId=@p2 and DepoId=@p3 and SubeId=@p4 and KasaId=@p5 ";
            SqlCommand cmd = new SqlCommand(cs, conn.connection);
            cmd.Parameters.AddWithValue("@p1", firma);
            cmd.Parameters.AddWithValue("@p2", donem);
            cmd.Parameters.AddWithValue("@p3", depo);
            cmd.Parameters.AddWithValue("@p4", sube);
            cmd.Parameters.AddWithValue("@p5", kasa);
            return (int)cmd.ExecuteScalar();
        }

        //Sayım Detayına Ürün Ekle
        public void AddCountProduct(List<SayimDetay> sayimDetay, int firma, int donem, int depo, int sube, int kasa)
        {
            if (conn.connection.State != System.Data.ConnectionState.Open)
            {
                conn.connection.Open();
            }
            foreach (var item in sayimDetay)
            {
                // Nothing in the loop changes SayimBaslik, so each call returns the same header.
                // If no open header exists, GetCount returns null and reading its Id throws before
                // the first insert.
                SayimBaslik sayimBaslik = GetCount(firma, donem, depo, sube, kasa);
                string query = "insert into SayimDetay (SayimId,STOKIND,SAYIM,ENVANTER_ORG,ZAYI,ALISFIYATI,MALIYET,KAYNAK,BIRIMID) values(@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9)";
                SqlCommand cmd = new SqlCommand(query, conn.connection);
                cmd.Parameters.AddWithValue("@p1", sayimBaslik.Id);
                cmd.Parameters.AddWithValue("@p2", item.STOKID);
                cmd.Parameters.AddWithValue("@p3", Convert.ToDecimal(item.SAYIM));
                cmd.Parameters.AddWithValue("@p4", Convert.ToDecimal(item.ENVANTER_ORG));
                cmd.Parameters.AddWithValue("@p5", Convert.ToDecimal(item.ZAYI));
                cmd.Parameters.AddWithValue("@p6", Convert.ToDecimal(item.ALISFIYATI));
                cmd.Parameters.AddWithValue("@p7", Convert.ToDecimal(item.MALIYET));
                cmd.Parameters.AddWithValue("@p8", Convert.ToInt32(item.KAYNAK));
                cmd.Parameters.AddWithValue("@p9", Convert.ToInt32(item.BIRIMID));
                cmd.ExecuteNonQuery();
            }
            conn.connection.Close();
        }

        //Sayımdaki ürünü güncelle
        public void UpdateCountProduct(SayimDetay sayimDetay, int sayimId)
        {
            if (conn.connection.State != System.Data.ConnectionState.Open)
            {
                conn.connection.Open();
            }
            string query = "update SayimDetay set SAYIM=@p1,ALISFIYATI=@p2,ZAYI=@p3,ENVANTER_ORG=@p4 where STOKIND=" + sayimDetay.STOKID + " and sayimId=" + sayimId;
            SqlCommand cmd = new SqlCommand(query, conn.connection);
            cmd.Parameters.AddWithValue("@p1", Convert.ToDecimal(sayimDetay.SAYIM));
            cmd.Parameters.AddWithValue("@p2", Convert.ToDecimal(sayimDetay.ALISFIYATI));
            cmd.Parameters.AddWithValue("@p3", Convert.ToDecimal(sayimDetay.ZAYI));
            cmd.Parameters.AddWithValue("@p4", Convert.ToDecimal(sayimDetay.ENVANTER_ORG));
            cmd.ExecuteNonQuery();
            conn.connection.Close();
        }

        //Sayım Detayından Ürün Sil
        public void DeleteCountProduct(int stokkodu, int sayimId)
        {
            if (conn.connection.State != System.Data.ConnectionState.Open)
            {
                conn.connection.Open();
            }
            string query = "delete SayimDetay where STOKIND=" + stokkodu + " and sayimId=" + sayimId;
            SqlCommand cmd = new SqlCommand(query, conn.connection);
            cmd.ExecuteNonQuery();
            conn.connection.Close();
        }

        //Sayımdaki Ürünleri Getir
        public List<SayimDetay> GetCountProduct(int sayId, bool isUpdate = false)
        {

            var sayimDetay = new List<SayimDetay>();
            var sql = @"select * from SayimDetay where SayimId=" + sayId;
            if (conn.connection.State == ConnectionState.Closed) conn.connection.Open();
            using (SqlCommand sayim = new SqlCommand(sql, conn.connection))
            {
                using (SqlDataReader sdr = sayim.ExecuteReader())
                {
                    while (sdr.Read())
                    {
                        var item = new SayimDetay();
                        item.STOKID = Convert.ToInt32(sdr["STOKIND"]);
                        item.SAYIM = sdr["SAYIM"].ToString() ?? "";

                        if (isUpdate)
                        {
                            // The inventory query further down runs on vegaConnection, so it must
                            // be open before that point.
                            if (conn.vegaConnection.State == ConnectionState.Closed) conn.vegaConnection.Open();
                            // A second connection with the same connection string is needed
                            // because the shared connection is busy with the open SqlDataReader. A
                            // connection cannot run another command while a reader is open on it
                            // unless multiple active result sets are enabled.
                            SqlConnection connection = new SqlConnection();
                            connection.ConnectionString = conn.connection.ConnectionString;
                            connection.Open();
                            var f = Convert.ToInt32(UserSettings.Instance.FirmaId);
                            var d = Convert.ToInt32(UserSettings.Instance.DonemId);
                            var dp = Convert.ToInt32(UserSettings.Instance.DepoId);
                            var s = Convert.ToInt32(UserSettings.Instance.SubeId);
                            var k = Convert.ToInt32(UserSettings.Instance.KasaId);
                            // Finds the SayimTarihi of the latest earlier header (Id below sayId)
                            // that is closed and has SayimGonderildi=2. Its five keys come from
                            // UserSettings rather than from the count being read.
                            string t1 = @"Select Top 1  SayimTarihi from SayimBaslik  Where SayimSonlandi=1 and SayimGonderildi=2 and FirmaId=" + f + " and DonemId=" + d
                               + " and DepoId=" + dp
                               + " and SubeId=" + s
                               + " and KasaId=" + k + " and Id < {0}  Order By SayimTarihi DESC";
                            t1 = string.Format(t1, sayId);

                            SqlCommand tsql = new SqlCommand(t1, connection);
                            var lastTime = (DateTime?)tsql.ExecuteScalar();

                            // With no such earlier header, the window starts at midnight today, so
                            // only today's usage is subtracted.
                            if (lastTime == null)
                                lastTime = DateTime.Now.Date;

                            // Gets the used quantity for this product between lastTime and now. It
                            // runs on the second connection, which is closed right after.
                            var usedQ = IntegrationModel.GetUsedBomAndBomOptionsQuantity(connection, item.STOKID, (DateTime)lastTime, DateTime.Now);
                            connection.Close();

                            // The inventory table name is built from the firm and period prefixes.
                            // GROUP BY gives one row per product and depot, and ExecuteScalar
                            // takes its sum. With no inventory row it returns null, which is
                            // taken as 0.
                            string env = @"SELECT SUM(ENVANTER) as ENV FROM [" + UserSettings.Instance.FirmaPrefix + UserSettings.Instance.DonemPrefix + "TBLDEPOENVANTER]";
                            env += " Where STOKNO IN ({0}) AND DEPO={1} GROUP BY STOKNO,DEPO";
                            env = string.Format(env, item.STOKID, UserSettings.Instance.DepoId);

                            SqlCommand cenv = new SqlCommand(env, conn.vegaConnection);
                            var envVal = cenv.ExecuteScalar();
                            // Example: an inventory sum of 120 and a used quantity of 15 give 105;
                            // with no inventory row the result is 0 - 15 = -15. The decimal is
                            // kept as text in ENVANTER_ORG.
                            var countedVal = (envVal == null || envVal == DBNull.Value ? 0m : (decimal)envVal) - usedQ;
                            item.ENVANTER_ORG = countedVal.ToString();
                        }
                        else
                        {
                            item.ENVANTER_ORG = sdr["ENVANTER_ORG"].ToString() ?? "";
                        }

                        item.ZAYI = sdr["ZAYI"].ToString() ?? "";
                        item.ALISFIYATI = sdr["ALISFIYATI"].ToString() ?? "";
                        item.KAYNAK = Convert.ToInt32(sdr["KAYNAK"]);
                        // A NULL MALIYET becomes 0 instead of failing in Convert.ToDecimal.
                        item.MALIYET = sdr.IsDBNull(sdr.GetOrdinal("MALIYET")) ? 0 : Convert.ToDecimal(sdr["MALIYET"]);
                        item.BIRIMID = Convert.ToInt32(sdr["BIRIMID"]);
                        if (conn.vegaConnection.State == ConnectionState.Closed) conn.vegaConnection.Open();
                        // Fetches BARCODE, STOKKODU, MALINCINSI and BIRIMADI for the line's
                        // product and unit. Only stock rows with IND of at least 100 and a STATUS
                        // other than 2 qualify, with NULL STATUS treated as 0.
                        sql = "select b.IND BIRIMID,s.IND STOKID, b.BARCODE, s.STOKKODU,s.MALINCINSI,b.BIRIMADI,s.MALIYET from " + conn.firmaPrefix + "TBLSTOKLAR s join " + conn.firmaPrefix + "TBLBIRIMLEREX b on s.IND=b.STOKNO where 1=1 and s.IND>=100 AND ISNULL(STATUS,0) NOT IN (2)";
                        sql += @"  AND s.IND = {0} AND b.IND={1}";
                        // The product id is read by position from ordinal 2 of the SayimDetay row,
                        // so this depends on that table's column order. The unit id is the BIRIMID
                        // read just above.
                        sql = string.Format(sql, sdr.GetInt32(2), item.BIRIMID);
                        using (SqlCommand command = new SqlCommand(sql, conn.vegaConnection))
                        {
                            using (SqlDataReader dr = command.ExecuteReader())
                            {
                                // When no stock and unit row matches, the four text fields stay
                                // unset and BIRIMID keeps its stored value.
                                if (dr.Read())
                                {
                                    item.BIRIMID = dr.GetInt32(0);
                                    item.BARCODE = dr["BARCODE"] != DBNull.Value ? dr.GetString(2) : "";
                                    item.STOKKODU = dr["STOKKODU"] != DBNull.Value ? dr.GetString(3) : "";
                                    item.MALINCINSI = dr["MALINCINSI"] != DBNull.Value ? dr.GetString(4) : "";
                                    item.BIRIMADI = dr["BIRIMADI"] != DBNull.Value ? dr.GetString(5) : "";
                                }
                            }
                        }
                        sayimDetay.Add(item);
                    }
                }
            }
            return sayimDetay;
        }

        /// <summary>
        /// Collects material name and StokID pairs from Bom and BomOptions. UNION also drops pairs
        /// that appear in both tables, so one StokID repeats only when it has more than one
        /// MaterialName.
        /// </summary>
        public List<SayimDetay> GetBomAndOptionsRawProducts()
        {
            var query = "select MaterialName,StokID from Bom group by StokID, MaterialName union select MaterialName,StokID from BomOptions group by StokID, MaterialName";
            var dapt = new SqlDataAdapter(query, conn.connection);
            DataTable dt = new DataTable();
            dapt.Fill(dt);
            return dt.Rows.Cast<DataRow>().Select(f => new SayimDetay()
            {
                STOKID = Convert.ToInt32(f["StokID"]),
                MALINCINSI = f["MaterialName"].ToString()
            }).ToList();
        }

        /// <summary>
        /// Takes a comma-separated id list and returns, once each through GROUP BY, the ids that
        /// exist as stock rows joined to at least one unit row, with IND of 100 or more and a
        /// STATUS other than 2.
        /// </summary>
        public List<SayimDetay> IsThereProductOnArctos(string ids)
        {
            if (conn.vegaConnection.State != ConnectionState.Open) conn.vegaConnection.Open();
            // Each piece is trimmed and parsed as an int, so " 101, 205" becomes "101,205". An
            // empty string or any non-numeric piece throws FormatException before the query runs.
            var safeIds = string.Join(",", ids.Split(',').Select(x => int.Parse(x.Trim())));
            var query = "select s.IND STOKID from " + conn.firmaPrefix + "TBLSTOKLAR s join " + conn.firmaPrefix + "TBLBIRIMLEREX b on s.IND=b.STOKNO where 1=1 and s.IND>=100 AND s.IND in(" + safeIds + ") and ISNULL(STATUS,0) NOT IN (2) group by s.IND";
            var dapt = new SqlDataAdapter(query, conn.vegaConnection);
            DataTable dt = new DataTable();
            dapt.Fill(dt);
            List<int> retIds = new List<int>();
            return dt.Rows.Cast<DataRow>().Select(f => new SayimDetay()
            {
                STOKID = Convert.ToInt32(f["STOKID"])

            }).ToList();
        }
        /// <summary>
        /// Returns total ENVANTER_ORG minus total SAYIM over the count's lines; for example, lines
        /// of 10 and 8, and 5 and 5, give 15 - 13 = 2. With no lines both sums are NULL, and
        /// converting DBNull to decimal throws InvalidCastException.
        /// </summary>
        public decimal GetInventoryAndCountStatus(int sayimId)
        {
            if (conn.connection.State != System.Data.ConnectionState.Open)
            {
                conn.connection.Open();
            }
            string query = "select (SUM(ENVANTER_ORG)-SUM(SAYIM)) from SayimDetay where SayimId="+sayimId;
            SqlCommand cmd = new SqlCommand(query, conn.connection);
            object differenceQuantity = cmd.ExecuteScalar();
            conn.connection.Close();
            return Convert.ToDecimal(differenceQuantity);
        }
        /// <summary>
        /// Runs the same count as GetClosedAndNotSendCount, but against the database whose
        /// connection string is stored Base64-encoded under the ReplicationDb named value. A new
        /// connection is created on every call.
        /// </summary>
        public int GetClosedAndNotSentLastCountListFromHeadOffice(int firma, int donem, int depo, int sube, int kasa, int Id)
        {
            var vegaDb = DataService.get().getNamedValue("ReplicationDb");
            var vegaBDecrypt = BinaryToString(vegaDb);

            SqlConnection vegaServerCon = new SqlConnection(vegaBDecrypt);
            if (vegaServerCon.State != ConnectionState.Open) vegaServerCon.Open();

            //Closed count was send
            var idCondition = "";
            // A non-zero Id leaves that header out of the count; 0 counts all matching headers.
            if (Id != 0) { idCondition = " and Id<>" + Id + ""; }

            string qu = @"select Count(Id) from SayimBaslik " +
            " where SayimSonlandi=1 and SayimGonderildi=0 and FirmaId=" + firma + " and DonemId=" + donem + " and DepoId=" + depo + " and SubeId=" + sube + " and KasaId=" + kasa + idCondition;
            SqlCommand clo = new SqlCommand(qu, vegaServerCon);

            var s = (int?)clo.ExecuteScalar() ?? 0;
            return s;
        }

        //Get Count Status From Server
        public int GetCountStatusFromHeadOffice(int Id)
        {
            var vegaDb = DataService.get().getNamedValue("ReplicationDb");
            var vegaBDecrypt = BinaryToString(vegaDb);

            SqlConnection vegaServerCon = new SqlConnection(vegaBDecrypt);
            if (vegaServerCon.State != ConnectionState.Open) vegaServerCon.Open();
            var cmd = new SqlCommand("select SayimGonderildi from SayimBaslik where Id=" + Id, vegaServerCon);
            return (int)cmd.ExecuteScalar();
        }

        /// <summary>
        /// Decodes Base64 text to bytes and reads those bytes as UTF-8. Input that is not valid
        /// Base64 throws FormatException.
        /// </summary>
        public static string BinaryToString(string data)
        {
            byte[] buffer = Convert.FromBase64String(data);
            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// Decodes the VEGADB named value into a connection string and splits it on ';' and then
        /// '='. For the first key exactly equal to "Data Source", with case and spacing as written,
        /// it returns how many groups of four dot-separated numbers of one to three digits the
        /// value contains; a host name gives 0. Returns -1 when no such key exists.
        /// </summary>
        public int CheckHeadOffice()
        {
            byte[] getButtonBase = Convert.FromBase64String(DataService.get().getNamedValue("VEGADB"));
            string vegaDb = UTF8Encoding.UTF8.GetString(getButtonBase);
            var arr = vegaDb.Split(';');
            foreach (var item in arr)
            {
                var itemArr = item.Split('=');
                if (itemArr[0] == "Data Source")
                {
                    var ipAddress = new Regex(@"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b");
                    var matches = ipAddress.Matches(itemArr[1]);
                    return matches.Count;
                }
            }
            return -1;
        }

        //Get Closed And Not Sent count
        public int GetClosedAndNotSendCount(int firma, int donem, int depo, int sube, int kasa, int Id)
        {
            if (conn.connection.State == System.Data.ConnectionState.Closed) conn.connection.Open();
            //Closed count was send
            var idCondition = "";
            if (Id != 0) { idCondition = " and Id<>" + Id + ""; }

            string qu = @"select Count(Id) from SayimBaslik " +
            " where SayimSonlandi=1 and SayimGonderildi=0 and FirmaId=" + firma + " and DonemId=" + donem + " and DepoId=" + depo + " and SubeId=" + sube + " and KasaId=" + kasa + idCondition;
            SqlCommand clo = new SqlCommand(qu, conn.connection);

            var s = (int?)clo.ExecuteScalar() ?? 0;
            return s;
        }



    }

}
