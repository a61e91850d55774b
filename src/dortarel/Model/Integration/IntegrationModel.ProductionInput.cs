/*
 * Turns sold bill lines into production-input stock documents, cancels them, and keeps the related
 * SQL bookkeeping. SendInputProduction reads grouped sale rows from GetProductionInputHeaderList.
 * For each row it resolves product and option equivalents and bill-of-materials costs through
 * sefim, then writes a document through VegaBelgeWrapper and records integration rows for the
 * header ids that GetProductionInputIdList returns. CancelSentInputProduction walks the same
 * headers and ids and deletes each recorded document and its integration row; both take myLock, so
 * they cannot overlap on the same lock object. The remaining helpers update count rows, set a
 * count header's sent flag, and total stock used through bill-of-materials; each opens the passed
 * connection when needed and leaves it open for the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Vega.Belge.Wrapper;
using lordetra.Production.Utility;
using dortarel.Model.Count;

namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        /// <summary>
        /// Writes the counted, purchase-price, waste and original-inventory values of one count
        /// detail row, found by its stock id together with the count id. Convert.ToDecimal turns a
        /// null value into 0, so a missing value is stored as zero rather than rejected.
        /// </summary>
        public void UpdateCountProduct(SqlConnection bCon, SayimDetay sayimDetay, int sayimId)
        {
            try
            {
                // The connection is opened here when needed and is not closed on return; the
                // caller owns its lifetime.
                if (!(bCon.State == ConnectionState.Open))
                {
                    bCon.Open();
                }
                // The STOKIND column is matched against the STOKID property. The affected-row
                // count is ignored, so if no row matches, the call does nothing and reports no
                // error.
                var cmdString = "update SayimDetay set SAYIM=@p1,ALISFIYATI=@p2,ZAYI=@p3,ENVANTER_ORG=@p4 where STOKIND=@p5 and sayimId=@p6";
                var sqlCommand = new SqlCommand(cmdString, bCon);
                sqlCommand.Parameters.AddWithValue("@p1", Convert.ToDecimal(sayimDetay.SAYIM));
                sqlCommand.Parameters.AddWithValue("@p2", Convert.ToDecimal(sayimDetay.ALISFIYATI));
                sqlCommand.Parameters.AddWithValue("@p3", Convert.ToDecimal(sayimDetay.ZAYI));
                sqlCommand.Parameters.AddWithValue("@p4", Convert.ToDecimal(sayimDetay.ENVANTER_ORG));
                sqlCommand.Parameters.AddWithValue("@p5", sayimDetay.STOKID);
                sqlCommand.Parameters.AddWithValue("@p6", sayimId);
                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The original exception's full text, stack included, becomes the message with the
                // method name appended; the original is not attached as an inner exception.
                throw new Exception(ex.ToString() + " UpdateCountProduct");
            }
        }
        
        /// <summary>
        /// Totals how much of one stock item bills in the half-open range [startDate, endDate)
        /// consumed, first through plain bill-of-materials rows and then through option rows. Bills
        /// whose header is already listed in the integration database's Integration table under
        /// BillHeader/Id are left out. The method is static, so dbEntegrasyon, which names that
        /// database in the SQL text, must be static too.
        /// </summary>
        public static decimal GetUsedBomAndBomOptionsQuantity(SqlConnection bCon, int stokId, DateTime startDate, DateTime endDate)
        {
            try
            {
                // Stays 0 when neither query finds anything, so a stock item with no usage returns
                // 0 rather than failing.
                decimal quantity = 0;
                
                if (!(bCon.State == ConnectionState.Open))
                    bCon.Open();
                // Because the WHERE clause filters on Bill columns, bom rows with no matching bill
                // drop out, and the left join behaves like an inner join. Example: Bom.Quantity
                // 0.2 with two bills of quantity 3 and 2 gives 0.2*3 + 0.2*2 = 1.0.
                string sqlBom = " SELECT SUM(Bom.Quantity*Bill.Quantity) as Quantity FROM Bom " +
                        " left join Bill  on Bill.ProductName=Bom.ProductName" +
                        " WHERE Bill.Date>=@p1 and Bill.Date<@p2 AND Bom.StokID=@p3" +
                        " and Bill.HeaderId not in (Select Distinct pKeyValue from " + dbEntegrasyon + ".dbo.Integration where TableName='BillHeader' and pKeyName='Id')";

                SqlCommand cmdB= new SqlCommand(sqlBom, bCon);
                cmdB.Parameters.AddWithValue("@p1", startDate);
                cmdB.Parameters.AddWithValue("@p2", endDate);
                cmdB.Parameters.AddWithValue("@p3", stokId);
                var valB= cmdB.ExecuteScalar();
                // SUM over no rows yields NULL, which ExecuteScalar returns as DBNull; that case
                // adds nothing.
                if (valB != DBNull.Value)
                {
                    quantity += Convert.ToDecimal( valB);
                }
                
                // Lists the raw Options text of every bill whose product has an option row for
                // this stock item, where the bill's options contain that option name.
                string sqlOptions = "SELECT Options FROM Bill " +
                        " left join BomOptions on BomOptions.ProductName=Bill.ProductName and  Bill.Options like '%'+BomOptions.OptionsName+'%'" +
                        " WHERE Bill.Date>=@p1 and Bill.Date<@p2 AND BomOptions.StokID=@p3" +
                        " and Bill.HeaderId not in (Select Distinct pKeyValue from " + dbEntegrasyon + ".dbo.Integration where TableName='BillHeader' and pKeyName='Id')";
             
                var adapterB = new SqlDataAdapter(sqlOptions, bCon);
                adapterB.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                adapterB.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                adapterB.SelectCommand.Parameters.AddWithValue("@p3", stokId);
     
                var dataTableB = new DataTable();
                adapterB.Fill(dataTableB);
                // Builds a distinct list of trimmed option names. Example: rows "Cheese, Ketchup"
                // and "Cheese" give Cheese and Ketchup once each, so each name is queried only
                // once below.
                List<string> options = new List<string>();
                foreach (DataRow row in dataTableB.Rows)
                {
                    // A NULL Options value converts to an empty string here and is skipped.
                    if (!string.IsNullOrEmpty(row[0].ToString()))
                    {
                        string[] opt = row[0].ToString().Split(',');
                        foreach (var item in opt)
                        {
                            if (options.IndexOf(item.Trim()) < 0)
                            {
                                options.Add(item.Trim());
                            }
                        }
                    }
                }
                foreach (string optName in options)
                {
                    // The LIKE match means an option whose name contains another's is counted
                    // under both names, and only bills whose options contain the name are summed.
                    string sqlOption = "SELECT SUM(BomOptions.Quantity*Bill.Quantity) FROM Bill " +
                        " left join BomOptions on BomOptions.ProductName=Bill.ProductName" +
                        " WHERE " +
                            " Bill.Date>=@p1 and Bill.Date<@p2 and " +
                            " BomOptions.StokId=@p3 and BomOptions.OptionsName like '%'+@p4+'%' and Bill.Options like '%'+@p4+'%'" +
                            " and Bill.HeaderId not in (Select Distinct pKeyValue from "+dbEntegrasyon+".dbo.Integration where TableName='BillHeader' and pKeyName= 'Id')";

                    // One scalar query runs per distinct option name, and each non-NULL sum is
                    // added to the running total.
                    SqlCommand cmdOption = new SqlCommand(sqlOption, bCon);
                    cmdOption.Parameters.AddWithValue("@p1", startDate);
                    cmdOption.Parameters.AddWithValue("@p2", endDate);
                    cmdOption.Parameters.AddWithValue("@p3", stokId);
                    cmdOption.Parameters.AddWithValue("@p4", optName);
                    var valOption = cmdOption.ExecuteScalar();
                    if (valOption != DBNull.Value)
                    {
                        quantity +=  Convert.ToDecimal(valOption);
                    }
                }

   
                return quantity;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetUsedBomAndBomOptionsQuantity");
            }
        }



	    
        /// <summary>
        /// Sets the count header's SayimGonderildi flag. isNotSend takes precedence over pullBack:
        /// isNotSend true gives 2, otherwise pullBack true gives 0, and both false gives 1. With
        /// both true, the value is 2.
        /// </summary>
        private void UpdateCountSentStatus(SqlConnection bCon, int sayId, bool isNotSend, bool pullBack)
        {
            try
            {
                // Unlike the other helpers, this one opens the connection only when its state is
                // exactly Closed.
                if (bCon.State == ConnectionState.Closed)
                    bCon.Open();

                var cmdString = "";

                if (isNotSend)
                    cmdString = "update SayimBaslik set SayimGonderildi=2 where Id=@id";
                else if (pullBack)
                    cmdString = "update SayimBaslik set SayimGonderildi=0 where Id=@id";
                else
                    cmdString = "update SayimBaslik set SayimGonderildi=1 where Id=@id";

                var sqlCommand = new SqlCommand(cmdString, bCon);
                sqlCommand.Parameters.AddWithValue("@id", sayId);
                sqlCommand.ExecuteNonQuery();


            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " UpdateCountSentStatus");
            }
        }

        /// <summary>
        /// Builds one production-input document for each grouped sale row and returns status
        /// messages. The document is saved only when at least one line was added. If an error
        /// occurs, the current row is reported and skipped, and the loop goes on with the next row.
        /// hataMsjVer chooses between a message box and a log-file line for failures.
        /// </summary>
        private  List<string> SendInputProduction(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, DateTime endTimeOfDay, bool hataMsjVer)
        {
            lock (myLock)
            {
                string tableName = "ProductionInput";
                string headerKey = "Id";
                List<string> infoList = new List<string>();
                // Set to true whenever a line is added to the current document; it decides whether
                // BelgeKaydet is called.
                bool check = false;
                var productionInputHeaderList = GetProductionInputHeaderList(bCon, startDate, endDate, branchItem, dbName);
                foreach (var item in productionInputHeaderList)
                {
                    try
                    {
                        // A fresh wrapper is created and disposed for every row, so each row's
                        // document work happens on its own wrapper instance.
                        using (var vBelge = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                        {
                            // Both lookups use the product name as sold, before any equivalent
                            // rename below.
                            var EquPro = sefim.getEquProductByName(item.ProductName);
                            var dsOptionEqu = sefim.getOptionEqu(item.ProductName);
   
                            var qty = item.Quantity;
                            // The multiplier defaults to 1 and a configured 0 is also treated as
                            // 1, so an equivalent with multiplier 0 never zeroes the quantity.
                            var multi = 1M;
                            if (EquPro != null)
                            {
                                // From here on, the row carries the equivalent product's name; the
                                // sold name is put back after a successful save.
                                item.ProductName = EquPro.EquProductName;
                                multi = EquPro.Multiplier;
                            }
                            if (multi == 0)
                                multi = 1;

                            var baslik = new VegaBelgeBaslik();
                            baslik.CariNo = 0;
                            baslik.BelgeAlSat = VegaBelgeHareketTipi.Cikis;
                            baslik.Izahat = URETIMGIRIS;
                            baslik.DepoNo = branchItem.Store.IND;
                            // The header date is the start of the requested range, not the bill's
                            // own date.
                            baslik.Tarih = startDate.Date;
                            baslik.OzelKod1 = branchItem.Branch.SUBEADI;
                            baslik.OzelKod2 = branchItem.Case.KASAADI;
                            baslik.KdvDahil = 1;
                            baslik.HareketDeposu = branchItem.Store.IND;
                            baslik.OzelKod5 = "SEFIM";


                            // Reset for each row so that one row's lines cannot trigger saving
                            // another row's document.
                            check = false;
                            // Looks up a document already recorded for this bill header. A
                            // positive number means the header is written onto that existing
                            // document instead of adding a new one, and later no new integration
                            // rows are inserted.
                            var inputDocNum = GetDocNum(dbName, tableName, headerKey, item.HeaderId.ToString(),URETIMGIRIS);
                            if (inputDocNum > 0)
                            {
                                baslik.BaslikInd = inputDocNum;
                                vBelge.setBelgeBaslik(baslik);
                            }
                            else
                            {
                                vBelge.BelgeEkle(baslik);
                            }
                            // Bill-of-materials for the product itself, using the renamed product
                            // when an equivalent applied; it is used only when the row has no
                            // options.
                            var dsBom = sefim.getBomEqu(item.ProductName, UserSettings.Instance.LinkedVega + UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, baslik.Tarih, branchItem.Store.IND, branchItem.MaliyetHesapSekli);
               

                            string[] opt;
                            if (!string.IsNullOrEmpty(item.Options))
                            {
                                 // Option entries in this row are separated by '|'.
                                 opt = item.Options.Split('|');


                                // options holds the equivalent product of the most recent option
                                // found in the option-equivalent table. It is not cleared between
                                // options, so it stays empty only if no option matched; in that
                                // case the product's own line is added after the loop.
                                var options = "";
                                string totalOpt = "";
          
                                foreach (string optName in opt)
                                {
                                    // Only the first '#' and the first '*' are removed, because
                                    // Remove(index, 1) deletes a single character.
                                    string optN = optName.Trim();
                                    var tOpt = optN.IndexOf("#");
                                    if (tOpt > -1)  optN = optN.Remove(tOpt, 1);
                                    tOpt = optN.IndexOf("*");
                                    if (tOpt > -1) optN = optN.Remove(tOpt, 1);
                                    // A lowercase x is searched first, and an uppercase X is used
                                    // only when no lowercase x exists. Example: "2xCheese" gives a
                                    // prefix of "2" and a name of "Cheese".
                                    tOpt = optN.IndexOf("x");
                                    if (tOpt < 0) tOpt= optN.IndexOf("X");
                                    // Length after the removals, used to take everything after the
                                    // x as the option name.
                                    var chr = optN.Count();
                             
                                    // An option written as "2x Name" means two portions: the text
                                    // before the first x or X is taken as the count and the rest
                                    // as the option name. If the prefix is not an integer, the
                                    // catch keeps the whole trimmed option (with # and * removed)
                                    // and clears the count.
                                    if (tOpt > -1)
                                    {
                                        totalOpt = optN.Substring(0, tOpt);
                                        try
                                        {
                                            int.Parse(totalOpt);
                                            optN = optN.Substring(tOpt+ 1, chr - (tOpt + 1));
                                        }
                                        catch (Exception)
                                        {
                                            totalOpt = "";
                                        }
                                    }
               
                                    // The filter compares the Options column for exact equality.
                                    // Single quotes in the name are doubled so the name stays
                                    // inside the filter's string literal.
                                    if (dsOptionEqu.Tables[0].Rows.Count !=0 && dsOptionEqu.Tables[0].Select("Options='" + optN.Replace("'", "''") + "'").Length != 0)
                                    {
                                        var retParent = dsOptionEqu.Tables[0].Select("Options='" + optN.Replace("'", "''") + "'");


                                        if (retParent.Length != 0)
                                        {
                               
                                           // A matched option switches the line to the equivalent
                                           // product, and its Miktar replaces the multiplier. A
                                           // non-numeric Miktar makes decimal.Parse throw, which
                                           // skips the whole row through the outer catch.
                                           options = retParent[0]["EquProduct"].ToString();
                                           multi = decimal.Parse(retParent[0]["Miktar"].ToString());

                                           // Unit cost is the sum of Maliyet times Quantity over
                                           // the equivalent's bill-of-materials rows. Example:
                                           // rows 4.00×0.25 and 10.00×0.1 give 1.00 + 1.00 = 2.00.
                                           DataSet dsBom2 = sefim.getBomEqu(options, UserSettings.Instance.LinkedVega + UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, baslik.Tarih, branchItem.Store.IND, branchItem.MaliyetHesapSekli);
                                            if (options != "" && dsBom2.Tables[0].Rows.Count > 0)
                                            {
                                                decimal mcost2 = 0;
                                                foreach (DataRow row1 in dsBom2.Tables[0].Rows)
                                                {
                                                    mcost2 += decimal.Parse(row1["Maliyet"].ToString()) * decimal.Parse(row1["Quantity"].ToString());
                                                }

                                                int q = 1;
 
                                                // The returned text holds the stock number and unit
                                                // number separated by ';'. This call passes 1 where
                                                // the main-product lines pass item.VatRate.
                                                var arr1 = SaveOrGetProduct(options, 1, false, branchItem);  // Eğer ürün vega da yoksa yeni kayıt oluşturuyoruz
                                                string[] stk1 = arr1.Split(';');
 

                                                if (!string.IsNullOrEmpty(options))
                                                {
                                                    var vHareket1 = new VegaBelgeHareket();
                                                    vHareket1.StokNo = Convert.ToInt32(stk1[0]);
                                                    vHareket1.BirimNo = Convert.ToInt32(stk1[1]);
                                                    vHareket1.DepoNo = branchItem.Store.IND;

                                                    // With a count prefix the line quantity is count
                                                    // times the bill quantity times the equivalent's
                                                    // Miktar. Example: "2xCheese" with Miktar 0.5 and
                                                    // qty 1 gives 1; with no prefix and qty 3 it
                                                    // gives 3*0.5 = 1.5.
                                                    if (totalOpt != "")
                                                        vHareket1.Miktar = Convert.ToDecimal((decimal)(int.Parse(totalOpt) * q) * qty * multi);
                                                    else
                                                        vHareket1.Miktar = Convert.ToDecimal(qty * q * multi);

                                                    // Each line uses a unit quantity of 1; the whole
                                                    // amount goes into Miktar.
                                                    vHareket1.BirimMiktar = 1;

                                                    // Fiyat is the unit cost computed above; it is not
                                                    // multiplied by the line quantity.
                                                    vHareket1.Fiyat = Convert.ToDecimal(mcost2);
                                                    vHareket1.Kdv = item.VatRate;
                                                    // Option lines carry the bill's own date, while the
                                                    // no-option line carries the range start date.
                                                    vHareket1.Tarih = item.Date;
                                                    vHareket1.StokKodu = options;
                                                    vHareket1.MalinCinsi = options;
                                                    vBelge.SatirEkle(vHareket1);
                                                    check = true;
                                                }

                                            }

                                            else if (options != "" && dsBom2.Tables[0].Rows.Count == 0)
                                            {

                                                // When the equivalent product has no
                                                // bill-of-materials of its own, its cost comes from
                                                // the option bill-of-materials of the current
                                                // product name paired with the equivalent name.
                                                DataSet dsBom3 = sefim.getBomOptionsEqu(item.ProductName, options, UserSettings.Instance.LinkedVega + UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, baslik.Tarih, branchItem.Store.IND, branchItem.MaliyetHesapSekli);

                                                if (dsBom3.Tables[0].Rows.Count > 0)
                                                {
                                                    decimal mcost2 = 0;
                                                    foreach (DataRow row2 in dsBom3.Tables[0].Rows)
                                                    {
                                                        mcost2 += decimal.Parse(row2["Maliyet"].ToString()) * decimal.Parse(row2["Quantity"].ToString());
                                                    }

                                                    int q = 1;
                                                    var arrV2 = SaveOrGetProduct(options, 1, false, branchItem);  // Eğer ürün vega da yoksa yeni kayıt oluşturuyoruz
                                                    string[] stk2 = arrV2.Split(';');

                                                    if (!string.IsNullOrEmpty(options))
                                                    {
                                                        var vHareket1 = new VegaBelgeHareket();
                                                        vHareket1.StokNo = Convert.ToInt32(stk2[0]);
                                                        vHareket1.BirimNo = Convert.ToInt32(stk2[1]);
                                                        vHareket1.DepoNo = branchItem.Store.IND;

                                                        if (totalOpt != "")
                                                            vHareket1.Miktar = Convert.ToDecimal((decimal)(int.Parse(totalOpt) * q) * qty * multi);
                                                        else
                                                            vHareket1.Miktar = Convert.ToDecimal(qty * q * multi);

                                                        vHareket1.BirimMiktar = 1;

                                                        vHareket1.Fiyat = Convert.ToDecimal(mcost2);
                                                        vHareket1.Kdv = item.VatRate;
                                                        vHareket1.Tarih = item.Date;
                                                        vHareket1.StokKodu = options;
                                                        vHareket1.MalinCinsi = options;
                                                        vBelge.SatirEkle(vHareket1);
                                                        check = true;
                                                    }
                                                }

                                            }

                                        }
                                    }
                                    else
                                    {
                                        // Options with no equivalent are costed from the product's
                                        // option bill-of-materials under the cleaned option name.
                                        // Their quantity leaves out the multiplier: "2xCheese" on
                                        // a row of quantity 3 gives 6.
                                        DataSet dsBom3 = sefim.getBomOptionsEqu(item.ProductName, optN, UserSettings.Instance.LinkedVega + UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, baslik.Tarih, branchItem.Store.IND, branchItem.MaliyetHesapSekli);

                                        if (dsBom3.Tables[0].Rows.Count > 0)
                                        {
                                            decimal mcost2 = 0;
                                            foreach (DataRow row2 in dsBom3.Tables[0].Rows)
                                            {
                                                mcost2 += decimal.Parse(row2["Maliyet"].ToString()) * decimal.Parse(row2["Quantity"].ToString());
                                            }

                                            int q = 1;
                                            // The stock line is created or found under the
                                            // option's own name, not the product's.
                                            var arrV2 = SaveOrGetProduct(optN, 1, false, branchItem);  // Eğer ürün vega da yoksa yeni kayıt oluşturuyoruz
                                            string[] stk2 = arrV2.Split(';');

                                            if (!string.IsNullOrEmpty(optN))
                                            {
                                                var vHareket1 = new VegaBelgeHareket();
                                                vHareket1.StokNo = Convert.ToInt32(stk2[0]);
                                                vHareket1.BirimNo = Convert.ToInt32(stk2[1]);
                                                vHareket1.DepoNo = branchItem.Store.IND;
                                                if (totalOpt != "")
                                                    vHareket1.Miktar = Convert.ToDecimal((decimal)(int.Parse(totalOpt) * q) * qty);
                                                else
                                                    vHareket1.Miktar = Convert.ToDecimal(qty * q);
                                                vHareket1.BirimMiktar = 1;
                                                vHareket1.Fiyat = Convert.ToDecimal(mcost2);
                                                vHareket1.Kdv = item.VatRate;
                                                vHareket1.Tarih = item.Date;
                                                vHareket1.StokKodu = optN;
                                                vHareket1.MalinCinsi = optN;
                                                vBelge.SatirEkle(vHareket1);
                                                check = true;
                                            }
                          
                                        }
                                    }
                                
                                }


                                // Runs only when no option matched the equivalent table. It adds a
                                // line for the product's own bill-of-materials, using the same
                                // lookup as dsBom.
                                if (options == "")
                                {
                                    DataSet dsBom2 = sefim.getBomEqu(item.ProductName, UserSettings.Instance.LinkedVega + UserSettings.Instance.VegaDB, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, baslik.Tarih, branchItem.Store.IND, branchItem.MaliyetHesapSekli);
                                    if (dsBom2.Tables[0].Rows.Count > 0)
                                    {
                                        decimal mcost = 0;
                                        foreach (DataRow row1 in dsBom2.Tables[0].Rows)
                                        {
                                            mcost += decimal.Parse(row1["Maliyet"].ToString()) * decimal.Parse(row1["Quantity"].ToString());
                                        }

                                        int q = 1;
                                        var vHareket1 = new VegaBelgeHareket();
                                        
                                        var arr1 = SaveOrGetProduct(item.ProductName, item.VatRate, false, branchItem);  // Eğer ürün vega da yoksa yeni kayıt oluşturuyoruz
                                        string[] stk1 = arr1.Split(';');
                                        vHareket1.StokNo = Convert.ToInt32(stk1[0]);
                                        vHareket1.BirimNo = Convert.ToInt32(stk1[1]);
                                        vHareket1.DepoNo = branchItem.Store.IND;
                                        // multi here is still the product-equivalent multiplier,
                                        // because no option overwrote it. Example: qty 4 with
                                        // multiplier 0.5 gives 2.
                                        vHareket1.Miktar = Convert.ToDecimal(qty * q * multi);
                                        vHareket1.BirimMiktar = 1;
                                        vHareket1.Fiyat = Convert.ToDecimal(mcost);
                                        vHareket1.Kdv = item.VatRate;
                                        vHareket1.StokKodu = item.ProductName;
                                        vHareket1.MalinCinsi = item.ProductName;
                                        vHareket1.Tarih = item.Date;
                                        vBelge.SatirEkle(vHareket1);
                                        check = true;
                                    }

                                }
                            }
                            else if (dsBom != null && dsBom.Tables[0].Rows.Count > 0)
                            {
                                decimal mcost = 0;
                                foreach (DataRow row in dsBom.Tables[0].Rows)
                                {
                                    mcost += decimal.Parse(row["Maliyet"].ToString()) * decimal.Parse(row["Quantity"].ToString());
                                }

                                int q = 1;
                                var arr = SaveOrGetProduct(item.ProductName, item.VatRate, false, branchItem);
                                string[] stk = arr.Split(';');
                                var vHareket = new VegaBelgeHareket();
                                vHareket.StokNo = Convert.ToInt32(stk[0]);
                                vHareket.BirimNo = Convert.ToInt32(stk[1]);
                                vHareket.DepoNo = branchItem.Store.IND;
                                vHareket.Miktar = Convert.ToDecimal(qty * q * multi);
                                vHareket.BirimMiktar = 1;
                                vHareket.Fiyat = Convert.ToDecimal(mcost);
                                vHareket.Kdv = item.VatRate;
                                vHareket.MalinCinsi = item.ProductName;
                                vHareket.StokKodu = item.ProductName;
                                // This line is dated with the start of the range, matching the
                                // header.
                                vHareket.Tarih = startDate.Date;
                                vBelge.SatirEkle(vHareket);
                                check = true;
                            }

                            if (check)
                            {
                                // Saves the document and returns its number, which is recorded
                                // against each bill header below.
                                int inDocNo = vBelge.BelgeKaydet();
                           
                                // Restores the sold name, because GetProductionInputIdList matches
                                // bills by the name they were sold under.
                                if (EquPro != null)
                                    item.ProductName = EquPro.ProductName;


                                // Only a newly created document gets integration rows, one for
                                // each paid bill header that sold this product in the range; all
                                // of them receive the same document number and the same input date
                                // for both date arguments.
                                if (inputDocNum == 0)
                                {
                                    var inputIdList = GetProductionInputIdList(bCon, startDate, endDate, dbName, item.ProductName);
                                    var inputDate = GetProductionInputDate(bCon, startDate, endDate, dbName, inputIdList);
                                    var ids = inputIdList.Split(',');
                               
                                    foreach (var id in ids)
                                    {
                                        int recordInt = InsertIntegrationData(dbName, tableName, headerKey, id, inDocNo,URETIMGIRIS, inputDate, inputDate, 0);

                                        if (recordInt > 0)
                                        {
                                            // One message is added for each inserted integration
                                            // row, so the list can hold several identical entries.
                                            infoList.Add("Üretim Giriş İşlendi");
                                        }
                                    }
                                }
                                else
                                    infoList.Add("Üretim Giriş İşlendi");

                            }
                        }
                    }
                    catch (Exception ex)
                    {


                        // The log line written in the non-interactive case records only the time
                        // and the failure text, not the exception.
                        if (hataMsjVer)
                            MessageBox.Show("Üretim Giriş Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                        else
                            WriteToFile(DateTime.Now + ">>>Üretim Giriş Belgesi Oluşturulamadı");
                        continue;
                    }

                }
                return infoList;
            }
        }


        /// <summary>
        /// Deletes the production-input documents recorded for the range and removes their
        /// integration rows. It returns null when it finishes, or a message at the first document
        /// that cannot be deleted; documents after that one are left untouched. Other errors are
        /// rethrown wrapped.
        /// </summary>
        private string CancelSentInputProduction(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, DateTime endTimeOfDay)
        {
            lock (myLock)
            {
                try
                {
                    string tableName = "ProductionInput";
                    string headerKey = "Id";
                    // Keeps only rows dated on or before the end date's day; the time of day is
                    // ignored on both sides.
                    var product = GetProductionInputHeaderList(bCon, startDate, endDate, branchItem, dbName).Where(x => x.Date.Date <= endDate.Date).ToList();

                    foreach (var item in product)
                    {
                        // Uses the same name-based header-id lookup as sending, so cancellation
                        // finds the same bill headers that were recorded.
                        var inputIdList = GetProductionInputIdList(bCon, startDate, endDate, dbName, item.ProductName);

                        var ids = inputIdList.Split(',');
                        foreach (var id in ids)
                        {
                            // Only ids with a recorded document number (greater than 0) are
                            // cancelled; other ids are skipped.
                            var docNum = GetDocNum(dbName, tableName, headerKey, id, URETIMGIRIS);
                            if (docNum > 0)
                            {
                                using (var vBelge = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                                {
                                    var recordSuccess = vBelge.BelgeSil(docNum, URETIMGIRIS);
                                    if (!recordSuccess)
                                    {
                                        return "Belge İptal Edilemedi";
                                    }
                                }

                                // The integration row is removed only after the document was
                                // deleted, so a failed deletion keeps its record.
                                DeleteIntegrationData(dbName, tableName, headerKey, id, docNum, URETIMGIRIS);
                            }
                        }

                    }

                    return null;
                }
                catch (Exception ex)
                {
                    // The appended label is CancelSentProduction, not the method's own name.
                    throw new Exception(ex.ToString() + " CancelSentProduction");
                }
            }
        }


        /// <summary>
        /// Returns sold lines in [startDate, endDate) grouped by product name, VAT rate, day, bill
        /// header and options. Each grouped row becomes one EntProductionInput, and its Id is a row
        /// number ordered by product name.
        /// </summary>
        private List<EntProductionInput> GetProductionInputHeaderList(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchDef, string dbName)
        {
            try
            {
                if (!(bCon.State == ConnectionState.Open))
                    bCon.Open();
                // The text returned here is appended after "where 1=1", so it must be empty or
                // begin with a connective such as "and" for the SQL to stay valid.
                var sss = GetDataIntegrationStatus(dbName, "ProductionInput", startDate, endDate);
                // Only bills with a Payment row for their header are counted, so unpaid bills
                // produce no input. A header with several Payment rows is still counted once.
                string sqlCount = BranchManager.getFullCTEs() + @",
                pb as (select* from BillWithHeaderx bwh where bwh.Date >= @p1 AND bwh.Date < @p2),
                base as (SELECT PaidBill.ProductName,PaidBill.Id,PaidBill.Date,PaidBill.Quantity,'' Opt,PaidBill.ProductId,PaidBill.Options,PaidBill.Price,PaidBill.VatRate, PaidBill.HeaderId FROM pb PaidBill WHERE ISNULL(PaidBill.Options,'')<> ''),
                base_with_optqty as (SELECT base.ProductName, base.Id as BillId,base.Date,base.Quantity,base.ProductId as OptId,base.Options as bOpt,CASE WHEN CHARINDEX('x', base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,1,CHARINDEX('x', base.Opt) - 1) ELSE    '1' END AS OptQty,CASE WHEN CHARINDEX('x', base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,CHARINDEX('x', base.Opt) + 1,100)	ELSE base.Opt END AS Opt,base.Price as Prc,base.VatRate as VatR, base.HeaderId FROM base),
                satislar as (SELECT PaidBill.Id BillId,Date,Quantity,ProductName,ProductId,Options,Price,VatRate, PaidBill.HeaderId FROM pb PaidBill WHERE EXISTS (SELECT 1 FROM Payment WHERE Payment.HeaderId = PaidBill.HeaderId)),
                birlitkestislar as (SELECT satislar.BillId,satislar.ProductName,satislar.ProductId,satislar.Options,SUM(satislar.Quantity) AS Quantity, satislar.Price,satislar.VatRate,satislar.Date, satislar.HeaderId FROM satislar GROUP BY satislar.ProductName,satislar.ProductId,satislar.Options,satislar.Price,satislar.VatRate,satislar.BillId,satislar.Date, satislar.HeaderId )

			    SELECT ROW_NUMBER() over(order by satislar.ProductName) as Id, satislar.ProductName, SUM(satislar.Quantity) as Quantity, case when AVG(Cost1.Price)!= 0 then ISNULL(AVG(Cost1.Price), AVG(satislar.Price)) else ISNULL(AVG(Cost.Price), AVG(satislar.Price))end as Price  ,satislar.VatRate,Convert(varchar(10), satislar.Date, 126) as Date, satislar.HeaderId, satislar.Options FROM birlitkestislar satislar
                LEFT JOIN Product ON Product.Id = satislar.ProductId and Product.ProductName = satislar.ProductName
				left join (select ProductName, AVG(Cost) as Price from Cost where Options=''  and CountId=(select top(1)CountId from Cost order by CountId desc) group by Cost.ProductName) as Cost on Cost.ProductName=satislar.ProductName
				left join (select ProductName, AVG(Cost) as Price from Cost where Options!=''  AND CountId=(select top(1)CountId from Cost order by CountId desc)group by Cost.ProductName) as Cost1 on Cost1.ProductName=satislar.ProductName
	            where 1=1 "+sss+ " group by satislar.ProductName,satislar.VatRate,Convert(varchar(10),satislar.Date,126), satislar.HeaderId, satislar.Options";
                // Cost averages read only the highest CountId present in Cost; rows with and
                // without options are averaged separately.
                var adapter = new SqlDataAdapter(sqlCount, bCon);
                adapter.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                adapter.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                var numTable = new DataTable();
                adapter.Fill(numTable);

                // Price is taken from getProductMaliyet, one call per row with the product name
                // and header id. A NULL VatRate becomes 10. The date was formatted with SQL Server
                // style 126 (yyyy-mm-dd), so it parses back as midnight of that day.
                var productionInput = numTable.Rows.Cast<DataRow>().Select(f => new EntProductionInput
                {
                    Id = Convert.ToInt32(f["Id"]),
                    ProductName = f["ProductName"].ToString(),
                    Options = f["Options"].ToString(), 
                    Quantity = Convert.ToDecimal(f["Quantity"]),
                    Price = getProductMaliyet(bCon, startDate, endDate, f["ProductName"].ToString(),Convert.ToInt32(f["HeaderId"])),
                    VatRate =Convert.ToInt32( f["VatRate"] == DBNull.Value  ? "10"  : f["VatRate"]),
                    Date = Convert.ToDateTime(f["Date"]),
                    HeaderId = Convert.ToInt32(f["HeaderId"])
                }).ToList();

                return productionInput;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetProductionInputHeaderList");
            }
        }

   
        /// <summary>
        /// Returns, as comma-separated text, the distinct header ids of paid bills in [startDate,
        /// endDate) where pName appears either as the sold product or as one of the bill's
        /// comma-separated options. For option entries, an integer prefix before x multiplies the
        /// quantity. The inner join on Payment keeps only headers that have a payment, and grouping
        /// on HeaderId removes duplicates.
        /// </summary>
        private string GetProductionInputIdList(SqlConnection bCon, DateTime startDate, DateTime endDate, string dbName, string pName)
        {
            try
            {
                if (!(bCon.State == ConnectionState.Open))
                    bCon.Open();
                var sss = GetDataIntegrationStatus(dbName, "ProductionInput", startDate, endDate);
                string sqlCount = BranchManager.getFullCTEs() + @",
                pb as (select * from BillWithHeaderx bwh where bwh.Date>=@p1 AND bwh.Date < @p2),
                base as (SELECT	PaidBill.HeaderId, PaidBill.Id,PaidBill.Date,PaidBill.Quantity,LTRIM(RTRIM(split.s)) AS Opt,PaidBill.ProductId,PaidBill.Options,PaidBill.Price,PaidBill.VatRate FROM pb PaidBill CROSS APPLY dbo.SplitString(',',PaidBill.Options)  as split WHERE ISNULL(PaidBill.Options,'')<>''),
                base_with_optqty as (SELECT base.HeaderId, base.Id as BillId,base.Date,base.Quantity,base.ProductId as OptId,base.Options as bOpt,CASE WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1) ELSE	'1'	END AS OptQty,CASE	WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,CHARINDEX('x',base.Opt)+1,100)	ELSE base.Opt END AS Opt,base.Price as Prc,base.VatRate as VatR FROM base),
                satislar as (SELECT HeaderId,BillId,Date,Quantity * (CASE WHEN ISNUMERIC(OptQty) = 1 THEN CAST(OptQty AS INT) ELSE 1 END ) AS Quantity,	Opt as ProductName, OptId as ProductId, bOpt as Options,Prc as Price,VatR as VatRate from base_with_optqty where 1=1 UNION ALL SELECT HeaderId,	Id,Date,Quantity,ProductName,ProductId,Options,Price,VatRate FROM pb PaidBill),
                birlitkestislar as (SELECT	satislar.HeaderId,satislar.BillId,satislar.ProductName,satislar.ProductId,satislar.Options,SUM(satislar.Quantity) AS Quantity, satislar.Price,satislar.VatRate FROM satislar GROUP BY satislar.ProductName,satislar.ProductId,satislar.Options,satislar.Price,satislar.VatRate,satislar.BillId, satislar.HeaderId)
                SELECT satislar.HeaderId FROM birlitkestislar satislar
                LEFT JOIN Product ON Product.ProductName = satislar.ProductName
                Inner join Payment on Payment.HeaderId = satislar.HeaderId
                where satislar.ProductName=@p3  group by satislar.HeaderId ";
                // Each id is followed by a comma and the last one is trimmed off. Example: headers
                // 12 and 15 give "12,15", and no rows give an empty string.
                var resultProductKeys = "";
                var adapter = new SqlDataAdapter(sqlCount, bCon);
                adapter.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                adapter.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                // A null name is sent as SQL NULL; the equality test then matches no rows and the
                // result is empty.
                adapter.SelectCommand.Parameters.AddWithValue("@p3", (object)pName ?? DBNull.Value);
               
                var numTable = new DataTable();
                adapter.Fill(numTable);

                foreach (DataRow row in numTable.Rows)
                {
                    resultProductKeys += row[0] + ",";
                }
                return resultProductKeys.TrimEnd(',');
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetProductionInputIdList");
            }
        }
 
    }
}
