/*
 * Turns closed stock counts for one store, branch and till into ERP stock documents through
 * VegaBelgeWrapper, and can delete those documents again. For each closed count in the date
 * window, SendCount builds up to three documents: an exit for recorded loss (ZAYI), an exit for
 * the count shortage net of BOM usage (FIRE), and an entry for the surplus net of BOM usage. Each
 * saved document number goes into integration data with the count id, and UpdateCountSentStatus is
 * called. CancelSentCount reads those numbers back and deletes the documents. The reader methods
 * sort SayimDetay rows by the sign of ENVANTER_ORG-(SAYIM+ZAYI) and add stock and unit details
 * read over con.vegaConnection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using DevExpress.XtraGrid.Columns;
using System.Text;
using dortarel.Model.Count;
using lordetra.Production.Utility;
using System.Windows.Forms;
using Vega.Belge.Wrapper;
namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        /// <summary>
        /// Returns one status message per document whose integration row was inserted, plus one
        /// message for each count that needed no document. hataMsjVer picks between a message box
        /// and the log file for document errors. Each document has its own try block, so a failure
        /// in the loss document does not stop the wastage or surplus documents for the same count.
        /// </summary>
        private List<string> SendCount(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem,string dbName,bool hataMsjVer)
        {
            // SendCount, CancelSentCount and GetClosedCountListWithOutDate share myLock, so
            // sending and cancelling on this lock never run at the same time.
            lock (myLock)
            {
                string tbl = "SayimBaslik";
                // Fetched once and used as part of the key in every integration row written below,
                // together with the count id and the document kind.
                string pKeyName = GetPrimaryKeyName(bCon, tbl);
                List<string> returnValue = new List<string>();

                // Only closed counts that match the current company, period, store, branch and
                // till are returned, further filtered by the clause from GetDataIntegrationStatus.
                List<SayimBaslik> fisList = GetClosedCountList(bCon, startDate, endDate,branchItem,dbName);
                foreach (SayimBaslik item in fisList)
                {
                    // Loss lines come straight from the ZAYI column of rows that show no surplus.
                    List<EntDifference> list = GetCountLoss(bCon, item.Id, startDate, endDate);
                    if (list.Count > 0)
                    {
                        try
                        {
                            // A new wrapper is created per document and disposed after the save,
                            // so each document is saved on its own.
                            using (VegaBelgeWrapper btw = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {                                  
                                    VegaBelgeBaslik baslik = new VegaBelgeBaslik();
                                    baslik.CariNo = 1;
                                    // The loss and wastage exits both use SAYIMCIKIS as Izahat, so
                                    // CancelSentCount finds both under that one value.
                                    baslik.BelgeAlSat = VegaBelgeHareketTipi.BELGE_CIKIS;
                                    baslik.Izahat = SAYIMCIKIS;
                                    baslik.DepoNo = branchItem.Store.IND;
                                    // The document is dated on the day of the count, not on the
                                    // start of the send window.
                                    baslik.Tarih = item.SayimTarihi.Date;
                                    baslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                    baslik.OzelKod2 = branchItem.Case.KASAADI;
                                    baslik.KdvDahil = 1;
                                    baslik.HareketDeposu = branchItem.Store.IND;
                                    // OzelKod5 is the only header field that tells the loss exit
                                    // ("ZAYI") apart from the wastage exit ("FIRE").
                                    baslik.OzelKod5 = "ZAYI";
                                    // The header has to be added before any SatirEkle call;
                                    // BelgeKaydet below then saves the header and its lines
                                    // together.
                                    btw.BelgeEkle(baslik);
                                    
                                    foreach (EntDifference par in list)
                                    {

                                        VegaBelgeHareket detay = new VegaBelgeHareket();
                                        detay.DepoNo = branchItem.Store.IND;
                                        // For loss lines Miktar is the ZAYI quantity itself, with
                                        // no BOM adjustment.
                                        detay.Miktar = par.Miktar;
                                        detay.StokNo = par.StokId;
                                        detay.BirimNo = par.BirimId;
                                        detay.Aciklama = "ZAYI";
                                        detay.Sayim = par.Sayim;
                                        detay.Maliyet = par.Maliyet;
                                        detay.Tarih = item.SayimTarihi.Date;
                                        detay.Envanter = par.Envanter;
                                        btw.SatirEkle(detay);
                                    }
                                    // The returned document number is the value that
                                    // CancelSentCount later passes to BelgeSil.
                                    int docIndex = btw.BelgeKaydet();
                                    // Both date arguments receive the count date; the last
                                    // argument is passed as 0.
                                    int flag = InsertIntegrationData(dbName, tbl, pKeyName, item.Id.ToString(), docIndex, SAYIMCIKIS, item.SayimTarihi, item.SayimTarihi, 0);
                                    // If the insert reports no rows, the count status is not
                                    // updated and no message is added, even though the document is
                                    // already saved.
                                    if (flag > 0)
                                    {
                                        UpdateCountSentStatus(bCon, item.Id, false, false);
                                        returnValue.Add("Sayım İşlendi");
                                    }
                                
                            }
                        }
                        catch (Exception ex)
                        {
                            // In interactive mode the full exception is shown in a topmost message
                            // box. Otherwise its message goes to the log file. The count stays
                            // eligible for the next run only when none of its documents was saved.
                            if (hataMsjVer)
                                MessageBox.Show("Çıkış Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Çıkış Belgesi Oluşturulamadı" + ex.Message);
                        }
                    }

                    // BOM usage for wastage is counted from the count date to endDate, while the
                    // surplus query below uses the whole startDate window.
                    List<EntDifference> listWastage = GetCountAndBomWastage(bCon, item.Id, item.SayimTarihi, endDate);
                    if (listWastage.Count > 0)
                    {
                        try
                        {
                            //sarf
                            using (VegaBelgeWrapper btw = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                // Same header as the loss exit except for OzelKod5, so both exits
                                // share Izahat, store and date.
                                VegaBelgeBaslik baslik = new VegaBelgeBaslik();
                                baslik.CariNo = 1;
                                baslik.BelgeAlSat = VegaBelgeHareketTipi.BELGE_CIKIS;
                                baslik.Izahat = SAYIMCIKIS;
                                baslik.DepoNo = branchItem.Store.IND;
                                baslik.Tarih = item.SayimTarihi.Date;
                                baslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                baslik.OzelKod2 = branchItem.Case.KASAADI;
                                baslik.KdvDahil = 1;
                                baslik.HareketDeposu = branchItem.Store.IND;
                                baslik.OzelKod5 = "FIRE";
                                btw.BelgeEkle(baslik);
                                
                                foreach (EntDifference par in listWastage)
                                {

                                    VegaBelgeHareket detay = new VegaBelgeHareket();
                                    detay.DepoNo = branchItem.Store.IND;
                                    detay.Miktar = par.Miktar;
                                    detay.StokNo = par.StokId;
                                    detay.BirimNo = par.BirimId;
                                    detay.Aciklama = "FIRE";
                                    detay.Maliyet = par.Maliyet;
                                    detay.Sayim = par.Sayim;
                                    detay.Tarih = item.SayimTarihi.Date;
                                    detay.Envanter = par.Envanter;
                                    btw.SatirEkle(detay);
                                }
                                // A count can end up with two SAYIMCIKIS integration rows, one for
                                // loss and one for wastage.
                                int docIndex = btw.BelgeKaydet();
                                int flag = InsertIntegrationData(dbName, tbl, pKeyName, item.Id.ToString(), docIndex, SAYIMCIKIS, item.SayimTarihi, item.SayimTarihi, 0);
                                if (flag > 0)
                                {
                                    UpdateCountSentStatus(bCon, item.Id, false, false);
                                    returnValue.Add("Sayım İşlendi");
                                }
                            }


                        }
                        catch (Exception ex)
                        {
                            if (hataMsjVer)
                                MessageBox.Show("Çıkış Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Çıkış Belgesi Oluşturulamadı" + ex.Message);
                            
                        }
                    }


                    // Surplus rows are those where SAYIM+ZAYI exceeds ENVANTER_ORG, reduced by BOM
                    // usage in the startDate to endDate window.
                    List<EntDifference> listSurplus = GetCountAndBomSurplus(bCon, item.Id, startDate, endDate);
                    if (listSurplus.Count > 0)
                    {
                        try
                        {                               
                                using (VegaBelgeWrapper btw = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                                {                                 
                                    VegaBelgeBaslik baslik = new VegaBelgeBaslik();
                                    baslik.CariNo = 1;
                                    // Entry document under SAYIMGIRIS; unlike the exits, it sets
                                    // no OzelKod5 and its lines carry no Aciklama.
                                    baslik.BelgeAlSat = VegaBelgeHareketTipi.BELGE_GIRIS;
                                    baslik.Izahat = SAYIMGIRIS;
                                    baslik.DepoNo = branchItem.Store.IND;
                                    baslik.Tarih = item.SayimTarihi.Date;
                                    baslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                    baslik.OzelKod2 = branchItem.Case.KASAADI;
                                    baslik.KdvDahil = 1;
                                    baslik.HareketDeposu = branchItem.Store.IND;
                                    btw.BelgeEkle(baslik);
                                    
                                    foreach (EntDifference par in listSurplus)
                                    {

                                        VegaBelgeHareket detay = new VegaBelgeHareket();
                                        detay.DepoNo = branchItem.Store.IND;
                                        detay.Miktar = par.Miktar;
                                        detay.StokNo = par.StokId;
                                        detay.BirimNo = par.BirimId;
                                        detay.Sayim = par.Sayim;
                                        detay.Maliyet = par.Maliyet;
                                        detay.Tarih = item.SayimTarihi.Date;
                                        detay.Envanter = par.Envanter;
                                        btw.SatirEkle(detay);
                                    }
                                    int docIndex = btw.BelgeKaydet();
                                    // The row is stored under SAYIMGIRIS, which is how
                                    // CancelSentCount finds entry documents before exit documents.
                                    int flag = InsertIntegrationData(dbName, tbl, pKeyName, item.Id.ToString(), docIndex, SAYIMGIRIS, item.SayimTarihi, item.SayimTarihi, 0);
                                    if (flag > 0)
                                    {
                                        UpdateCountSentStatus(bCon, item.Id, false, false);
                                        returnValue.Add("Sayım İşlendi");
                                    }
                                }

                            }
                        
                        catch (Exception ex1)
                        {
                            
                            if (hataMsjVer)
                                MessageBox.Show("Giriş Belgesi Oluşturulamadı \n" + ex1, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else 
                                WriteToFile(DateTime.Now +">>>Giriş Belgesi Oluşturulamadı" + ex1.Message);
                                
                        }
                    }
                    
                    //Hiçbir Belge Oluşmadıda güncellenip tekrar oluşturulmaması için.
                    if (listSurplus.Count == 0 && listWastage.Count == 0&&list.Count==0)
                    {
                        // Only reached when all three lists are empty. Lists can also be empty
                        // because of the 0.01 threshold: shortage 2 and BOM usage 2 give a net of
                        // 0, so no line is produced. The row is written with document 0 and kind
                        // 999, the same pair that CancelSentCount removes, and the status call
                        // passes true instead of false.
                        int flag = InsertIntegrationData(dbName, tbl, pKeyName, item.Id.ToString(), 0, 999, item.SayimTarihi, item.SayimTarihi, 0);
                        UpdateCountSentStatus(bCon, item.Id, true, false);
                        returnValue.Add("Sayım ve Envanter Bilgileri Birbirine Eşit, Sayım Giriş veya Sayım Çıkış Fişi Oluşturulmadı");
                    }
                }
                // Empty when no closed count was found or every document attempt failed or
                // inserted no integration row.
                return returnValue;
            }
        }

        /// <summary>
        /// Stops and returns "Belge İptal Edilemedi" at the first document that BelgeSil does not
        /// delete. Documents deleted before that point stay deleted. If no delete fails, it returns
        /// "Hareket Bulunamadı" after all counts are processed.
        /// </summary>
        private string CancelSentCount(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem,string dbName)
        {
            lock (myLock)
            {
                try
                {
                    string tbl = "SayimBaslik";
                    string pKeyName = GetPrimaryKeyName(bCon, tbl);
                    List<SayimBaslik> fisList = GetClosedCountList(bCon, startDate, endDate,branchItem,dbName);
                    foreach (SayimBaslik item in fisList)
                    {
                        
                        if (item != null)
                        {
                            bool deletedGiris=false;
                            bool deletedCikis=false;

                            // This can return several numbers per count, since SendCount may
                            // record more than one document of a kind.
                            int[] docNumGiris = GetDocNumForCount(dbName, tbl, pKeyName,item.Id.ToString(),SAYIMGIRIS);
                            if (docNumGiris.Length > 0)
                            {
                                foreach (int i in docNumGiris)
                                {
                                    using (VegaBelgeWrapper btw = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                                    {
                                        // Each document is deleted with its own wrapper; the flag
                                        // only reflects the latest document.
                                        deletedGiris = btw.BelgeSil(i, SAYIMGIRIS);
                                        if (!deletedGiris)
                                        {
                                            // Returns without a status call, unlike the
                                            // exit-document failure path below.
                                            return "Belge İptal Edilemedi";
                                        }
                                    }
                                    // The status and the integration row are changed only after
                                    // BelgeSil succeeds, so a document whose deletion failed keeps
                                    // its integration row.
                                    UpdateCountSentStatus(bCon, item.Id, false, true);
                                    DeleteIntegrationData(dbName, tbl, pKeyName, item.Id.ToString(), i, SAYIMGIRIS);

                                   
                                }
                            }

                            int[] docNumCikis = GetDocNumForCount(dbName, tbl, pKeyName,item.Id.ToString(),SAYIMCIKIS);
                            if (docNumCikis.Length > 0)
                            {
                                foreach (int i in docNumCikis)
                                {
                                    using (VegaBelgeWrapper btw = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                                    {
                                        deletedCikis = btw.BelgeSil(i, SAYIMCIKIS);
                                        if (!deletedCikis)
                                        {
                                            // Before returning, the status is set with (false,
                                            // false), the same arguments SendCount uses after a
                                            // successful save.
                                            UpdateCountSentStatus(bCon, item.Id, false, false);
                                            return "Belge İptal Edilemedi";
                                        }
                                    }
                                    UpdateCountSentStatus(bCon, item.Id, false, true);
                                    DeleteIntegrationData(dbName, tbl, pKeyName, item.Id.ToString(), i, SAYIMCIKIS);

                                    
                                }
                            }
                            // Removes the document-0/kind-999 marker row that SendCount writes for
                            // counts that needed no document.
                            DeleteIntegrationData(dbName, tbl, pKeyName, item.Id.ToString(), 0, 999);
                        }
                    }
                    return "Hareket Bulunamadı";
                }
                catch (Exception ex)
                {
                    // The original exception text, including its stack trace, is kept in the
                    // message, and the method name is added so the log shows where it failed.
                    throw new Exception(ex.ToString() + " CancelSentCount");
                }
            }
        }

        /// <summary>
        /// Returns surplus rows when izahat is SAYIMGIRIS and shortage rows for any other value.
        /// ZAYI counts together with SAYIM: with ENVANTER_ORG 10, SAYIM 7 and ZAYI 1 the result is
        /// 2, a shortage row; with SAYIM 12 it is -3, a surplus row. Rows where the difference is
        /// exactly zero match neither query.
        /// </summary>
        private List<SayimDetay> GetCountProductByDifference(SqlConnection bCon,int sayId,int izahat)
        {
            try
            {
                List<SayimDetay> products = new List<SayimDetay>();

                string query = "";
                // sayId is an int, so it is concatenated into the query as digits.
                if(izahat==SAYIMGIRIS)query = "select * from SayimDetay where [ENVANTER_ORG]-([SAYIM]+[ZAYI])<0 and SayimId=" + sayId;
                else query = "select * from SayimDetay where [ENVANTER_ORG]-([SAYIM]+[ZAYI])>0 and SayimId=" + sayId;

                // bCon is opened if closed and left open for the caller.
                if (bCon.State == ConnectionState.Closed) bCon.Open();
                using (SqlCommand cmd = new SqlCommand(query, bCon))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            SayimDetay product = new SayimDetay();

                            // Numeric detail columns are kept as their ToString text on
                            // SayimDetay; only MALIYET is read as decimal, with NULL read as 0.
                            product.STOKID = Convert.ToInt32(reader["STOKIND"]);
                            product.SAYIM = reader["SAYIM"].ToString() ?? "";
                            product.ENVANTER_ORG = reader["ENVANTER_ORG"].ToString() ?? "";
                            product.ZAYI = reader["ZAYI"].ToString() ?? "";
                            product.ALISFIYATI = reader["ALISFIYATI"].ToString() ?? "";
                            product.KAYNAK = Convert.ToInt32(reader["KAYNAK"]);
                            product.MALIYET = reader.IsDBNull(reader.GetOrdinal("MALIYET")) ? 0 : Convert.ToDecimal(reader["MALIYET"]);
                            product.BIRIMID = Convert.ToInt32(reader["BIRIMID"]);

                            // The lookup uses a second connection because bCon still has its
                            // reader open for the outer loop.
                            if (con.vegaConnection.State == ConnectionState.Closed) con.vegaConnection.Open();
                            // Stocks with index below 100 or with STATUS 2 do not match, so such
                            // rows keep only their SayimDetay values and leave barcode, code and
                            // name unset.
                            string query1 = "select b.IND BIRIMID,s.IND STOKID, b.BARCODE, s.STOKKODU,s.MALINCINSI,b.BIRIMADI,s.MALIYET from " + companyPrefix + "TBLSTOKLAR s join " + companyPrefix + "TBLBIRIMLEREX b on s.IND=b.STOKNO where 1=1 and s.IND>=100 AND ISNULL(STATUS,0) NOT IN (2)";

                            query1 += " AND s.IND = {0} AND b.IND={1}";
                            // The stock index comes from ordinal 2 of the SELECT * row, so it
                            // depends on the column order of SayimDetay.
                            query1 = string.Format(query1, reader.GetInt32(2), product.BIRIMID);

                            using (SqlCommand cmdVega = new SqlCommand(query1, con.vegaConnection))
                            {
                                using (SqlDataReader readerVega = cmdVega.ExecuteReader())
                                {
                                    if (readerVega.Read())
                                    {
                                        // b.IND equals the BIRIMID used in the filter, so this
                                        // writes back the same unit id.
                                        product.BIRIMID = readerVega.GetInt32(0);
                                        product.BARCODE = readerVega["BARCODE"] != DBNull.Value ? readerVega.GetString(2) : "";
                                        product.STOKKODU = readerVega["STOKKODU"] != DBNull.Value ? readerVega.GetString(3) : "";
                                        product.MALINCINSI = readerVega["MALINCINSI"] != DBNull.Value ? readerVega.GetString(4) : "";
                                    }
                                }
                            }
                            // Rows are added whether or not the stock lookup found a match.
                            products.Add(product);
                        }
                    }
                }
                return products;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetCountProductByDifference");
            }
        }

        /// <summary>
        /// Builds wastage lines from shortage rows, net of BOM usage. With ENVANTER_ORG 10, SAYIM 6
        /// and ZAYI 1, usedByCount is 3. BOM usage of 2.5 gives a Miktar of 0.5, and BOM usage of 3
        /// gives no line. BOM usage of 5 gives -2, which is stored as 2 because of Math.Abs.
        /// </summary>
        private List<EntDifference> GetCountAndBomWastage(SqlConnection bCon,int sayId,DateTime startDate,DateTime endDate)
        {
            try
            {
                List<EntDifference> list = new List<EntDifference>();
                if (bCon.State == ConnectionState.Closed) bCon.Open();
                // ZAYI is subtracted here, so a row that also appears in GetCountLoss is not
                // counted twice: in the example above, loss is 1 and wastage starts from 3.
                string query = "select STOKIND,BIRIMID,[ENVANTER_ORG]-([SAYIM]+[ZAYI]) as usedByCount,SAYIM,MALIYET,ENVANTER_ORG from SayimDetay where [ENVANTER_ORG]-([SAYIM]+[ZAYI])>0 and SayimId=" + sayId;
              

                SqlDataAdapter adap1 = new SqlDataAdapter(query, bCon);
                DataTable table = new DataTable();
                adap1.Fill(table);

                foreach (DataRow item in table.Rows)
                {
                    // usedByCount is already positive here; Abs only guards the sign.
                    decimal countUsed = Math.Abs(Convert.ToDecimal(item["usedByCount"]));
                    decimal bomUsed = GetUsedBomAndBomOptionsQuantity(bCon, Convert.ToInt32(item["STOKIND"]), startDate, endDate);
                    decimal miktar = countUsed - bomUsed;

                    // Nets of 0.01 or less in either direction produce no line.
                    if (Math.Abs(miktar) > 0.01m)
                    {
                        EntDifference ent=new EntDifference();
                        ent.StokId = Convert.ToInt32(item["STOKIND"]);
                        ent.BirimId = Convert.ToInt32(item["BIRIMID"]);
                        ent.Miktar = Math.Abs(miktar);
                        ent.Sayim = Convert.ToDecimal(item["SAYIM"]);
                        // A NULL cost is sent as 0.
                        ent.Maliyet = item["MALIYET"] == DBNull.Value ? 0 : Convert.ToDecimal(item["MALIYET"]);
                        ent.Envanter = Convert.ToDecimal(item["ENVANTER_ORG"]);
                        list.Add(ent);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetCountAndBomWastage");
            }
        }

        /// <summary>
        /// Mirror of GetCountAndBomWastage for surplus rows, where usedByCount is negative. With
        /// ENVANTER_ORG 5, SAYIM 8 and ZAYI 0, the value -3 becomes 3, and BOM usage of 1 leaves
        /// Miktar 2.
        /// </summary>
        private List<EntDifference> GetCountAndBomSurplus(SqlConnection bCon, int sayId, DateTime startDate, DateTime endDate)
        {
            try
            {
                List<EntDifference> list = new List<EntDifference>();

                if (bCon.State == ConnectionState.Closed) bCon.Open();
                string query = "select STOKIND,BIRIMID,[ENVANTER_ORG]-([SAYIM]+[ZAYI]) as usedByCount,SAYIM,MALIYET,ENVANTER_ORG from SayimDetay where [ENVANTER_ORG]-([SAYIM]+[ZAYI])<0 and SayimId=" + sayId;
               
                SqlDataAdapter adap1 = new SqlDataAdapter(query, bCon);
                DataTable table = new DataTable();
                adap1.Fill(table);

                foreach (DataRow item in table.Rows)
                {
                    decimal countUsed = Math.Abs(Convert.ToDecimal(item["usedByCount"]));
                    decimal bomUsed = GetUsedBomAndBomOptionsQuantity(bCon, Convert.ToInt32(item["STOKIND"]), startDate, endDate);
                    decimal miktar = countUsed - bomUsed;

                    if (Math.Abs(miktar) > 0.01m)
                    {
                        EntDifference ent = new EntDifference();
                        ent.StokId = Convert.ToInt32(item["STOKIND"]);
                        ent.BirimId = Convert.ToInt32(item["BIRIMID"]);
                        ent.Miktar = Math.Abs(miktar);
                        ent.Sayim = Convert.ToDecimal(item["SAYIM"]);
                        ent.Maliyet = item["MALIYET"] == DBNull.Value ? 0 : Convert.ToDecimal(item["MALIYET"]);
                        ent.Envanter = Convert.ToDecimal(item["ENVANTER_ORG"]);
                        list.Add(ent);
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetCountAndBomSurplus");
            }
        }

        /// <summary>
        /// Picks rows with positive ZAYI and no surplus, so a row with ENVANTER_ORG 10, SAYIM 12
        /// and ZAYI 1 (result -3) is left out; there, ZAYI is already part of the surplus sum. The
        /// date arguments are not used in the query.
        /// </summary>
        private List<EntDifference> GetCountLoss(SqlConnection bCon,int sayId,DateTime startDate,DateTime endDate)
        {
            try
            {
                string query = "select STOKIND,BIRIMID,ZAYI,SAYIM,MALIYET,ENVANTER_ORG from SayimDetay where [ENVANTER_ORG]-([SAYIM]+[ZAYI])>=0 AND ZAYI>0 and SayimId=" + sayId;

                if (bCon.State == ConnectionState.Closed) bCon.Open();
                SqlDataAdapter adap1 = new SqlDataAdapter(query, bCon);
                DataTable table = new DataTable();
                adap1.Fill(table);

                // Miktar is ZAYI as stored. A NULL in any other numeric column makes Convert
                // throw, and the catch below wraps that exception.
                var list = table.Rows.Cast<DataRow>().Select(x => new EntDifference { StokId = Convert.ToInt32(x["STOKIND"]), BirimId = Convert.ToInt32(x["BIRIMID"]), Miktar = Convert.ToDecimal(x["ZAYI"]), Sayim = Convert.ToDecimal(x["SAYIM"]), Maliyet = x["MALIYET"] == DBNull.Value ? 0 : Convert.ToDecimal(x["MALIYET"]), Envanter = Convert.ToDecimal(x["ENVANTER_ORG"]) }).ToList();
                return list;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetCountLoss");
            }
        }

        private List<SayimBaslik> GetClosedCountList(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem,string dbName)
        {
            try
            {
                // The returned clause is appended to the SQL as text after the parameterized
                // conditions.
                string whereDataStatus = GetDataIntegrationStatus(dbName,"SayimBaslik",startDate,endDate);
                // SayimTarihi is included from startDate and excluded at endDate, so a count dated
                // exactly at endDate falls into the next window.
                SqlDataAdapter adap1 = new SqlDataAdapter("select * from SayimBaslik where SayimSonlandi=1 AND FirmaId=@firmaId AND DonemId=@donemId AND DepoId=@depoId AND SubeId=@subeId AND KasaId=@kasaId and SayimTarihi>=@p1 AND SayimTarihi<@p2 " + whereDataStatus, bCon);
                // The ids are bound as strings, so SQL Server converts them when it compares them
                // with the columns.
                adap1.SelectCommand.Parameters.AddWithValue("@firmaId", Convert.ToString(UserSettings.Instance.FirmaId));
                adap1.SelectCommand.Parameters.AddWithValue("@donemId", Convert.ToString(UserSettings.Instance.DonemId));
                adap1.SelectCommand.Parameters.AddWithValue("@depoId", Convert.ToString(branchItem.Store.IND));
                adap1.SelectCommand.Parameters.AddWithValue("@subeId", Convert.ToString(branchItem.Branch.IND));
                adap1.SelectCommand.Parameters.AddWithValue("@kasaId", Convert.ToString(branchItem.Case.IND));
                adap1.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                adap1.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                DataTable table = new DataTable();
                adap1.Fill(table);

                // GirisBelgeNo, CikisBelgeNo and the other int columns go through Convert.ToInt32,
                // so a NULL in any of them throws InvalidCastException, which is rethrown wrapped.
                var list = table.Rows.Cast<DataRow>().Select(x => new SayimBaslik { Id = Convert.ToInt32(x["Id"]), SayimTarihi = Convert.ToDateTime(x["SayimTarihi"]), SayimSonlandi = Convert.ToBoolean(x["SayimSonlandi"]), SayimGonderildi = Convert.ToInt32(x["SayimGonderildi"]), GirisBelgeNo = Convert.ToInt32(x["GirisBelgeNo"]), CikisBelgeNo = Convert.ToInt32(x["CikisBelgeNo"]), FirmaId = Convert.ToInt32(x["FirmaId"]), DonemId = Convert.ToInt32(x["DonemId"]), DepoId = Convert.ToInt32(x["DepoId"]), SubeId = Convert.ToInt32(x["SubeId"]), KasaId = Convert.ToInt32(x["KasaId"]) }).ToList();
                return list;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetClosedCountList");
            }
        }

        /// <summary>
        /// Same company, period, store, branch and till filter as GetClosedCountList, but with no
        /// date range and no integration-status clause, taken under myLock.
        /// </summary>
        private List<SayimBaslik> GetClosedCountListWithOutDate(SqlConnection bCon,BranchDef branchItem,string dbName)
        {
            lock (myLock)
            {
                try
                {
                    SqlDataAdapter adap1 = new SqlDataAdapter("select * from SayimBaslik where SayimSonlandi=1 AND FirmaId=@firmaId AND DonemId=@donemId AND DepoId=@depoId AND SubeId=@subeId AND KasaId=@kasaId  ", bCon);
                    adap1.SelectCommand.Parameters.AddWithValue("@firmaId", Convert.ToString(UserSettings.Instance.FirmaId));
                    adap1.SelectCommand.Parameters.AddWithValue("@donemId", Convert.ToString(UserSettings.Instance.DonemId));
                    adap1.SelectCommand.Parameters.AddWithValue("@depoId", Convert.ToString(branchItem.Store.IND));
                    adap1.SelectCommand.Parameters.AddWithValue("@subeId", Convert.ToString(branchItem.Branch.IND));
                    adap1.SelectCommand.Parameters.AddWithValue("@kasaId", Convert.ToString(branchItem.Case.IND));
                    DataTable table = new DataTable();
                    adap1.Fill(table);

                    var list = table.Rows.Cast<DataRow>().Select(x => new SayimBaslik { Id = Convert.ToInt32(x["Id"]), SayimTarihi = Convert.ToDateTime(x["SayimTarihi"]), SayimSonlandi = Convert.ToBoolean(x["SayimSonlandi"]), SayimGonderildi = Convert.ToInt32(x["SayimGonderildi"]), GirisBelgeNo = Convert.ToInt32(x["GirisBelgeNo"]), CikisBelgeNo = Convert.ToInt32(x["CikisBelgeNo"]), FirmaId = Convert.ToInt32(x["FirmaId"]), DonemId = Convert.ToInt32(x["DonemId"]), DepoId = Convert.ToInt32(x["DepoId"]), SubeId = Convert.ToInt32(x["SubeId"]), KasaId = Convert.ToInt32(x["KasaId"]) }).ToList();
                    return list;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString() + " GetClosedCountListWithOutDate");
                }
            }
        }

        /// <summary>
        /// Loads every detail row of the count with stock and unit details. When isUpdate is true,
        /// ENVANTER_ORG is replaced by the current store inventory from the ERP instead of the
        /// stored value.
        /// </summary>
        public List<SayimDetay> GetCountProduct(SqlConnection bCon, BranchDef branchItem, int sayId, bool isUpdate=false)
        {
            try
            {
                List<SayimDetay> products = new List<SayimDetay>();

                string query = "select * from SayimDetay where SayimId=" + sayId;
                if (bCon.State == ConnectionState.Closed) bCon.Open();
                using (SqlCommand cmd = new SqlCommand(query, bCon))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            SayimDetay product = new SayimDetay();

                            product.STOKID = Convert.ToInt32(reader["STOKIND"]);
                            product.SAYIM = reader["SAYIM"].ToString() ?? "";

                            if (isUpdate)
                            {
                                //Envanter bilgileri güncellenecekse ilgili kaleminin stok bilgisi ve depo bilgisine göre stok bilgisinden çekilecek.
                                if (con.vegaConnection.State == ConnectionState.Closed) con.vegaConnection.Open();
                                // The table name joins FirmaPrefix and DonemPrefix, while the
                                // stock lookup below uses companyPrefix.
                                string queryEnv = "SELECT SUM(ENVANTER) as ENV FROM [" + UserSettings.Instance.FirmaPrefix + UserSettings.Instance.DonemPrefix + "TBLDEPOENVANTER]";
                                // Grouping by a single stock and store returns at most one row, so
                                // ExecuteScalar gets that row's sum.
                                queryEnv += " Where STOKNO IN ({0}) AND DEPO={1} GROUP BY STOKNO,DEPO";
                                queryEnv = string.Format(queryEnv, product.STOKID, branchItem.Store.IND);
                                SqlCommand cmdVega = new SqlCommand(queryEnv, con.vegaConnection);
                                object envValue = cmdVega.ExecuteScalar();
                                // With no inventory row, ExecuteScalar returns null, which is
                                // turned into 0 here.
                                Decimal ENV = envValue == null || envValue == DBNull.Value ? 0 : Convert.ToDecimal(envValue);
                                product.ENVANTER_ORG = ENV.ToString();
                            }
                            else
                            {
                                product.ENVANTER_ORG = reader["ENVANTER_ORG"].ToString() ?? "";
                            }

                            product.ZAYI = reader["ZAYI"].ToString() ?? "";
                            product.ALISFIYATI = reader["ALISFIYATI"].ToString() ?? "";
                            product.KAYNAK = Convert.ToInt32(reader["KAYNAK"]);
                            product.MALIYET = reader.IsDBNull(reader.GetOrdinal("MALIYET")) ? 0 : Convert.ToDecimal(reader["MALIYET"]);
                            product.BIRIMID = Convert.ToInt32(reader["BIRIMID"]);

                            if (con.vegaConnection.State == ConnectionState.Closed) con.vegaConnection.Open();
                            // Same stock and unit lookup as GetCountProductByDifference, with the
                            // same index and STATUS filter.
                            string query1 = "select b.IND BIRIMID,s.IND STOKID, b.BARCODE, s.STOKKODU,s.MALINCINSI,b.BIRIMADI,s.MALIYET from " + companyPrefix + "TBLSTOKLAR s join " + companyPrefix + "TBLBIRIMLEREX b on s.IND=b.STOKNO where 1=1 and s.IND>=100 AND ISNULL(STATUS,0) NOT IN (2)";
                       
                            query1 += "  AND s.IND = {0} AND b.IND={1}";
                            // Like the lookup above, this uses ordinal 2 of the SELECT * row as
                            // the stock index.
                            query1 = string.Format(query1, reader.GetInt32(2), product.BIRIMID);

                            using (SqlCommand cmdVega = new SqlCommand(query1, con.vegaConnection))
                            {
                                using (SqlDataReader readerVega = cmdVega.ExecuteReader())
                                {
                                    if (readerVega.Read())
                                    {
                                        product.BIRIMID = readerVega.GetInt32(0);
                                        product.BARCODE = readerVega["BARCODE"] != DBNull.Value ? readerVega.GetString(2) : "";
                                        product.STOKKODU = readerVega["STOKKODU"] != DBNull.Value ? readerVega.GetString(3) : "";
                                        product.MALINCINSI = readerVega["MALINCINSI"] != DBNull.Value ? readerVega.GetString(4) : "";                                       
                                        // Only this method fills BIRIMADI;
                                        // GetCountProductByDifference leaves it unset.
                                        product.BIRIMADI = readerVega["BIRIMADI"] != DBNull.Value ? readerVega.GetString(5) : "";
                                    }
                                }
                            }
                            products.Add(product);
                        }
                    }
                }
                return products;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString()+ " GetCountProduct");
            }
        }

    }
}
