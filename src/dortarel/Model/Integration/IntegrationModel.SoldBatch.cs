/*
 * Turns bills from a branch database into sales documents through VegaBelgeWrapper. It runs three
 * passes in order under one lock. The first pass handles restaurant bills that have no customer
 * name, discount or debit, grouped by day and shared attributes. The second handles take-away
 * bills in groups, and the third turns every remaining bill into its own document. Each pass reads
 * headers over bCon, fetches their sold lines and options, adds a header with BelgeEkle and lines
 * with SatirEkle, then saves with BelgeKaydet. The returned document number is written back with
 * InsertIntegrationData for every source header id, and each accepted record adds one message to
 * the returned list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Vega.Belge.Wrapper;
using lordetra.Data;
using lordetra.Production.Utility;

namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        /// <summary>
        /// Reads through bCon and writes documents through conStr. startDate and endDate bound the
        /// payment times read by the queries, and isOkcClosed and checkCommonCustomer are handed on
        /// to them. hataMsjVer chooses between a message box and the log file when a single
        /// document fails.
        /// </summary>
        private List<string> SendSoldBatch(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, DateTime endTimeOfDay, bool isOkcClosed, bool checkCommonCustomer, bool checkBatchTransfer, bool hataMsjVer)
        {
            // Calls that lock on myLock never interleave with this method's work. The lock is
            // released when the outer catch rethrows.
            lock (myLock)
            {
                try
                {
                    // bId holds the option count parsed from an "Nx" prefix in the take-away and
                    // remaining-bill passes, or 1 when there is no valid prefix.
                    int id, bId;
                    // pkName is the source table name written into every integration record.
                    // fkName is the key name GetPrimaryKeyName reports for that table over bCon.
                    // Both go unchanged to every InsertIntegrationData call.
                    string pkName = "BillHeader";
                    string fkName = GetPrimaryKeyName(bCon, pkName);
                    List<string> returnList = new List<string>();
                    // ok is shared by all three passes. Each document resets it to false before
                    // adding lines, and every added or queued line sets it, so a header with no
                    // lines is never saved and leaves no integration record.
                    bool ok = false;

                    //Restoran İndirim ve Açık Hesaplı Olmayan Toplu Satış--başl

                    List<EntSoldHeader> soldHeaderRestWithoutDebitAndDiscountList = GetSoldHeaderListBatchRestWithoutDiscountAndDebit(bCon, startDate, endDate, branchItem, dbName, isOkcClosed, checkCommonCustomer);
                    // Each row is one group of bills from the same payment day with equal bill
                    // type, discount, debit, e-invoice type, invoice number and customer id, so
                    // one document can cover many bills.
                    foreach (var item in soldHeaderRestWithoutDebitAndDiscountList)
                    {
                        // Each group has its own try block, so a failing group is reported and the
                        // loop moves on to the next one.
                        try
                        {
                            // A fresh wrapper is opened for each group with the firm and period
                            // prefixes from user settings, and it is disposed at the end of the
                            // group whether or not BelgeKaydet ran.
                            using (VegaBelgeWrapper belgeWrapper = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                VegaBelgeBaslik bBaslik = new VegaBelgeBaslik();
                                // A named customer gets an account through SaveOrGetCustomer
                                // unless checkCommonCustomer is set. Otherwise the document goes
                                // to the branch's SefCustomer.
                                if (!string.IsNullOrEmpty(item.CustomerName) && !checkCommonCustomer)
                                {
                                    bBaslik.CariNo = SaveOrGetCustomer(item.CustomerName, item.CustomerAddress, branchItem);
                                }
                                else
                                {
                                    bBaslik.CariNo = branchItem.SefCustomer.IND;
                                }
                                bBaslik.BelgeAlSat = VegaBelgeHareketTipi.SATIS;
                                // Izahat and Tarih are reused for every integration record of this
                                // document, with Tarih passed as both date arguments.
                                bBaslik.Izahat = SATIS;
                                bBaslik.DepoNo = branchItem.Store.IND;
                                // The header query returns the payment day as yyyy-mm-dd text, so
                                // the document is dated at midnight of that day.
                                bBaslik.Tarih = item.Date;
                                bBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                bBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                // The discount is stored as a positive amount whatever its sign in
                                // the source row.
                                bBaslik.Iskonto = Math.Abs(Convert.ToDecimal(item.Discount));
                                bBaslik.HareketDeposu = branchItem.Store.IND;
                                bBaslik.KdvDahil = 1;
                                bBaslik.OzelKod5 = "SEFIM";
                                // BillType 0 is tagged SEFSATIS and any other value is tagged
                                // PAKETSERVIS. Here that other value can only be 1, because the
                                // header query keeps BillType below 2.
                                bBaslik.OzelKod6 = item.BillType == 0 ? "SEFSATIS" : "PAKETSERVIS";
                                // A true EFatura flag selects _efatura and false selects _earsiv.
                                // The UUID, invoice number, alias, status and folder are copied
                                // from the header row as they are.
                                bBaslik.EFatura = item.EFatura ? VegaEfatura._efatura : VegaEfatura._earsiv;
                                bBaslik.EFaturaUUID = item.UUID;
                                bBaslik.EFaturaNumber = item.InvoiceNo;
                                bBaslik.EFaturaAlias = item.Alias;
                                bBaslik.SentStatus = item.Status;
                                bBaslik.IntegrationFolder = item.integrationfolder;
                                belgeWrapper.BelgeEkle(bBaslik);

                                ok = false;
                                // Queries again for the bill header ids of this group, matching
                                // its day, customer name and address within the same range. These
                                // ids feed both the line query and the integration records.
                                List<int> headerIdlist = GetSoldHeaderIdListBactchRestWithoutDiscountAndDebit(bCon, startDate, endDate, item.Date, item.CustomerName, item.CustomerAddress, branchItem, dbName, isOkcClosed, checkCommonCustomer);
                                // An empty id list adds no lines, so ok stays false and nothing is
                                // saved for this group.
                                if (headerIdlist.Count > 0)
                                {
                                    List<VegaBelgeHareket> lineList = new List<VegaBelgeHareket>();
                                    // The sold lines for every header in the group come back from
                                    // a single call.
                                    List<EntSold> soldList = GetSoldListBatchWithOutDiscountAndDebit(bCon, headerIdlist, isOkcClosed);
                                    foreach (var lItem in soldList)
                                    {
                                        id = lItem.Id;
                                        VegaBelgeHareket hareket = new VegaBelgeHareket();

                                        // The equivalent product and the option mapping set are
                                        // both looked up by the name as sold, before any renaming.
                                        // When an equivalent exists, the line is booked under that
                                        // product's name.
                                        EquProduct equ = sefim.getEquProductByName(lItem.ProductName);
                                        DataSet ds = sefim.getOptionEqu(lItem.ProductName);
                                        if (equ != null)
                                            lItem.ProductName = equ.EquProductName;

                                        // SaveOrGetProduct returns a ';'-separated string read by
                                        // position: 0 is StokNo, 1 is BirimNo and 3 is
                                        // BirimMiktar. The call happens before the empty-name
                                        // check below.
                                        string ilkstokbilgi = SaveOrGetProduct(lItem.ProductName, lItem.VatRate, false, branchItem);
                                        string[] stokbilgi = ilkstokbilgi.Split(';');
                                        // A sold line with an empty product name adds no product
                                        // line, but its options are still processed.
                                        if (!string.IsNullOrEmpty(lItem.ProductName))
                                        {
                                            hareket.StokNo = Convert.ToInt32(stokbilgi[0]);
                                            hareket.BirimNo = Convert.ToInt32(stokbilgi[1]);
                                            hareket.DepoNo = branchItem.Store.IND;
                                            hareket.Miktar = Convert.ToDecimal(lItem.Quantity);
                                            hareket.Fiyat = Convert.ToDecimal(lItem.Price);
                                            hareket.BirimMiktar = Convert.ToDecimal(stokbilgi[3]);
                                            hareket.Kdv = (decimal)lItem.VatRate;
                                            hareket.Tarih = lItem.Date;
                                            hareket.StokKodu = lItem.ProductName;
                                            hareket.MalinCinsi = lItem.ProductName;
                                            belgeWrapper.SatirEkle(hareket);
                                            ok = true;
                                        }

                                        if (!string.IsNullOrEmpty(lItem.Options))
                                        {
                                            // Options is a '|'-separated list, and each entry may
                                            // start with a count such as "2x".
                                            string[] quantities = lItem.Options.Split('|');
                                            foreach (var quantity in quantities)
                                            {
                                                string newOption = quantity.Trim();
                                                string carpan = "";
                                                // Only the text before the first 'x' is tried as a
                                                // count. "2xCola" gives carpan "2" and option
                                                // "Cola". "Extra" has the prefix "E", fails to
                                                // parse, and stays whole with carpan empty. An entry
                                                // that starts with 'x' has an empty prefix and also
                                                // stays whole.
                                                int xIndex = newOption.IndexOf("x");
                                                if (xIndex > -1)
                                                {
                                                    carpan = newOption.Substring(0, xIndex);
                                                    int value;
                                                    if (int.TryParse(carpan, out value))
                                                    {
                                                        newOption = newOption.Substring(xIndex + 1);
                                                    }
                                                    else
                                                    {
                                                        // Clearing carpan matters because later steps treat
                                                        // any non-empty carpan as a valid integer for
                                                        // int.Parse.
                                                        carpan = "";
                                                        newOption = quantity.Trim();
                                                    }
                                                }

                                                string equProduct = "";
                                                // When the option has a mapped product, it is sold
                                                // as that product at the menu price. The quantity is
                                                // the product quantity times the mapped quantity and
                                                // the "Nx" count: 3 items of "2xCola" with Miktar 2
                                                // give 12.
                                                if (ds.Tables[0].Rows.Count != 0)
                                                {
                                                    // Finds the mapping rows whose Options column equals
                                                    // the option name, and only the first match is used.
                                                    // Single quotes are doubled so that a name
                                                    // containing an apostrophe still forms a valid
                                                    // DataTable filter expression.
                                                    DataRow[] drEqu = ds.Tables[0].Select("Options='" + newOption.Replace("'", "''") + "'");
                                                    if (drEqu.Length != 0)
                                                    {
                                                        equProduct = drEqu[0]["EquProduct"].ToString();
                                                        if (equProduct != "")
                                                        {
                                                            // MenuFiyat and Miktar are parsed as decimals from
                                                            // their text. A value that doesn't parse throws and
                                                            // abandons the whole group in the catch below.
                                                            decimal menuPrice = decimal.Parse(drEqu[0]["MenuFiyat"].ToString());
                                                            decimal quantityOpt = decimal.Parse(drEqu[0]["Miktar"].ToString());
                                                            // The stock lookup for the mapped product passes 1
                                                            // as the VAT rate, while the line's Kdv still takes
                                                            // the sold line's VatRate.
                                                            ilkstokbilgi = SaveOrGetProduct(equProduct, 1, false, branchItem);
                                                            string[] stokbilgi2 = ilkstokbilgi.Split(';');
                                                            if (!string.IsNullOrEmpty(equProduct))
                                                            {
                                                                VegaBelgeHareket hareket3 = new VegaBelgeHareket();
                                                                hareket3.StokNo = Convert.ToInt32(stokbilgi2[0]);
                                                                hareket3.BirimNo = Convert.ToInt32(stokbilgi2[1]);
                                                                hareket3.DepoNo = branchItem.Store.IND;
                                                                hareket3.Miktar = Convert.ToDecimal(lItem.Quantity * quantityOpt) * (carpan != "" ? int.Parse(carpan) : 1);
                                                                hareket3.Fiyat = Convert.ToDecimal(menuPrice);
                                                                hareket3.BirimMiktar = Convert.ToDecimal(stokbilgi2[3]);
                                                                hareket3.Kdv = (decimal)lItem.VatRate;
                                                                hareket3.Tarih = lItem.Date;
                                                                hareket3.StokKodu = equProduct;
                                                                hareket3.MalinCinsi = equProduct;
                                                                belgeWrapper.SatirEkle(hareket3);
                                                                ok = true;
                                                            }
                                                        }
                                                    }
                                                }

                                                // An option with no mapped product becomes a
                                                // zero-priced line, merged by name across all sold
                                                // lines of the group. The first occurrence creates
                                                // the line, and later occurrences add to its Miktar.
                                                if (equProduct == "")
                                                {
                                                    // Merge example with no mapping: "2xSauce" on one
                                                    // sold line and then "Sauce" on a line with Quantity
                                                    // 3 give a single Sauce line with Miktar 2 + 3 = 5.
                                                    // A count prefix replaces the sold quantity rather
                                                    // than multiplying it.
                                                    VegaBelgeHareket hareketx = lineList.FirstOrDefault(k => k.StokKodu == newOption.Trim());
                                                    if (hareketx != null)
                                                    {
                                                        if (carpan != "")
                                                            hareketx.Miktar += int.Parse(carpan);
                                                        else
                                                            hareketx.Miktar += Convert.ToDecimal(lItem.Quantity);
                                                    }
                                                    else
                                                    {
                                                        VegaBelgeHareket hareket2x = new VegaBelgeHareket();
                                                        // The stock lookup for an unmapped option runs once
                                                        // per distinct name, because merged occurrences
                                                        // reuse the first line's stock data.
                                                        string ilkstokbilgi2 = SaveOrGetProduct(newOption, lItem.VatRate, false, branchItem);
                                                        string[] stokbilgi2 = ilkstokbilgi2.Split(';');
                                                        hareket2x.StokNo = Convert.ToInt32(stokbilgi2[0]);
                                                        hareket2x.BirimNo = Convert.ToInt32(stokbilgi2[1]);
                                                        hareket2x.DepoNo = branchItem.Store.IND;
                                                        if (carpan != "")
                                                            hareket2x.Miktar = int.Parse(carpan);
                                                        else
                                                            hareket2x.Miktar = Convert.ToDecimal(lItem.Quantity);
                                                        hareket2x.Fiyat = 0;
                                                        hareket2x.Kdv = (decimal)lItem.VatRate;
                                                        hareket2x.StokKodu = newOption;
                                                        hareket2x.MalinCinsi = newOption;
                                                        hareket2x.Tarih = lItem.Date;
                                                        // The line is queued rather than added now, so
                                                        // merges from later sold lines reach it before the
                                                        // wrapper receives it.
                                                        lineList.Add(hareket2x);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Option lines are added after all product lines, one per
                                    // distinct option name. They alone are enough to set ok and
                                    // save the document.
                                    foreach (var line in lineList)
                                    {
                                        belgeWrapper.SatirEkle(line);
                                        ok = true;
                                    }
                                }
                                if (ok)
                                {
                                    // BelgeKaydet returns the new document number. That number is
                                    // used for the invoice number call and for every integration
                                    // record.
                                    int belgeNoA = belgeWrapper.BelgeKaydet();
                                    // Only an InvoiceNo of exactly 16 characters is passed to
                                    // BelgeNoGuncelle with the document number. Empty numbers and
                                    // those of any other length skip the call.
                                    if (!string.IsNullOrEmpty(item.InvoiceNo) && item.InvoiceNo.Length == 16)
                                        BelgeNoGuncelle(belgeNoA, item.InvoiceNo);

                                    // Every header in the group is linked to the same document
                                    // number. Each record that InsertIntegrationData reports as
                                    // inserted (a return above 0) adds one message, so a group of
                                    // five bills can add five identical messages.
                                    foreach (var hItem in headerIdlist)
                                    {
                                        var backValue = InsertIntegrationData(dbName, pkName, fkName, hItem.ToString(), belgeNoA, bBaslik.Izahat, bBaslik.Tarih, bBaslik.Tarih, 0);
                                        if (backValue > 0)
                                        {
                                            returnList.Add("Restoran İndirim ve Açık Hesasp Olmayan Toplu Satış İşlendi");
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // With hataMsjVer set, the user sees a message box holding the full
                            // exception text. Otherwise WriteToFile gets a timestamped line
                            // without exception details.
                            if (hataMsjVer)
                                MessageBox.Show("Restoran İndirim ve Açık Hesasp Olmayan Toplu Satış Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>" + "Restoran İndirim ve Açık Hesasp Olmayan Toplu Satış Belgesi Oluşturulamadı");
                        }
                    }

                    //Restoran İndirim ve Açık Hesaplı Olmayan Toplu Satış--son
                    //Paket Servis İndirim ve Açık Hesaplı Olmayan Toplu Satış--başl

                    List<EntSoldHeader> soldHeaderTakeAwayWithoutDebitAndDiscountList = GetSoldHeaderListBatchTakeAwayWithoutDiscountAndDebit(bCon, startDate, endDate, branchItem, dbName, isOkcClosed, checkCommonCustomer);
                    // Take-away groups follow the restaurant pass, with these differences: the
                    // default customer is PaketCustomer, there is no equivalent product mapping or
                    // option merging, and the document time comes from startDate's hour.
                    foreach (var item in soldHeaderTakeAwayWithoutDebitAndDiscountList)
                    {
                        try
                        {
                            using (VegaBelgeWrapper belgeWrapper = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                VegaBelgeBaslik bBaslik = new VegaBelgeBaslik();
                                if (!string.IsNullOrEmpty(item.CustomerName) && !checkCommonCustomer)
                                {
                                    bBaslik.CariNo = SaveOrGetCustomer(item.CustomerName, item.CustomerAddress, branchItem);
                                }
                                else
                                {
                                    bBaslik.CariNo = branchItem.PaketCustomer.IND;
                                }
                                bBaslik.BelgeAlSat = VegaBelgeHareketTipi.SATIS;
                                bBaslik.Izahat = SATIS;
                                bBaslik.DepoNo = branchItem.Store.IND;

                                // Only startDate's hour is added to item.Date, and its minutes are
                                // dropped. With item.Date at midnight and startDate at 06:45, the
                                // document is dated 06:00 of that day.
                                var HID = startDate;
                                bBaslik.Tarih = item.Date.AddHours(HID.Hour);
                                bBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                bBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                bBaslik.Iskonto = Math.Abs(Convert.ToDecimal(item.Discount));
                                bBaslik.HareketDeposu = branchItem.Store.IND;
                                bBaslik.KdvDahil = 1;
                                bBaslik.OzelKod5 = "SEFIM";
                                bBaslik.OzelKod6 = item.BillType == 0 ? "SEFSATIS" : "PAKETSERVIS";
                                bBaslik.EFatura = item.EFatura ? VegaEfatura._efatura : VegaEfatura._earsiv;
                                bBaslik.EFaturaUUID = item.UUID;
                                bBaslik.EFaturaNumber = item.InvoiceNo;
                                bBaslik.EFaturaAlias = item.Alias;
                                bBaslik.SentStatus = item.Status;
                                bBaslik.IntegrationFolder = item.integrationfolder;
                                belgeWrapper.BelgeEkle(bBaslik);

                                ok = false;
                                // id2 collects the group's header ids as text. For ids 12 and 15
                                // it becomes "12,15,", and after the trailing comma is trimmed it
                                // is split back into "12" and "15" for the integration records.
                                string id2 = "";
                                List<int> headerIdlist = GetSoldHeaderIdListBactchTakeAwayWithoutDiscountAndDebit(bCon, startDate, endDate, item.Date, item.CustomerName, item.CustomerAddress, branchItem, dbName, isOkcClosed, checkCommonCustomer);
                                // An empty id list skips both the line reading and the save, so
                                // the group leaves no document and no record.
                                if (headerIdlist.Count > 0)
                                {
                                    foreach (var hItem in headerIdlist)
                                    {
                                        id2 += hItem + ",";
                                    }

                                    List<EntSold> soldList = GetSoldListBatchWithOutDiscountAndDebit(bCon, headerIdlist, isOkcClosed);
                                    foreach (var lItem in soldList)
                                    {
                                        // Every sold line is booked under its name as sold, with
                                        // no equivalent product mapping and no BirimMiktar, and
                                        // each one sets ok.
                                        VegaBelgeHareket hareket = new VegaBelgeHareket();
                                        string ilkstokbilgi = SaveOrGetProduct(lItem.ProductName, lItem.VatRate, false, branchItem);
                                        string[] stokbilgi = ilkstokbilgi.Split(';');
                                        hareket.StokNo = Convert.ToInt32(stokbilgi[0]);
                                        hareket.BirimNo = Convert.ToInt32(stokbilgi[1]);
                                        hareket.DepoNo = branchItem.Store.IND;
                                        hareket.Miktar = Convert.ToDecimal(lItem.Quantity);
                                        hareket.Fiyat = Convert.ToDecimal(lItem.Price);
                                        hareket.Kdv = (decimal)lItem.VatRate;
                                        hareket.Tarih = lItem.Date;
                                        hareket.StokKodu = lItem.ProductName;
                                        hareket.MalinCinsi = lItem.ProductName;
                                        belgeWrapper.SatirEkle(hareket);
                                        ok = true;

                                        if (!string.IsNullOrEmpty(lItem.Options))
                                        {
                                            // Each option becomes its own zero-priced line and is
                                            // not merged with other options of the same name.
                                            string[] quantities = lItem.Options.Split('|');
                                            foreach (var quantity in quantities)
                                            {
                                                // Only spaces are trimmed, so tabs or other
                                                // whitespace stay part of the option name.
                                                var str = quantity.TrimStart(' ');
                                                str = str.TrimEnd(' ');

                                                // A count prefix needs at least one character before
                                                // the first 'x' and must pass IsNumeric once
                                                // trimmed. If it does, "3xKetchup" gives bId 3 and
                                                // the name "Ketchup". Any other entry keeps its
                                                // whole text with bId 1.
                                                if (str.IndexOf('x') > 0)
                                                {
                                                    string p = str.Substring(0, str.IndexOf('x'));
                                                    if (IsNumeric(str.Substring(0, str.IndexOf('x')).Trim()))
                                                    {
                                                        var bValue = str.Substring(0, str.IndexOf('x'));
                                                        str = str.Substring((bValue).Length + 1);
                                                        bId = Convert.ToInt32(bValue);
                                                    }
                                                    else
                                                    {
                                                        bId = 1;
                                                    }
                                                }
                                                else
                                                {
                                                    bId = 1;
                                                }

                                                VegaBelgeHareket hareket2 = new VegaBelgeHareket();
                                                string ilkstokbilgi2 = SaveOrGetProduct(quantity.ToString(), lItem.VatRate, true, branchItem);
                                                string[] stokbilgi2 = ilkstokbilgi2.Split(';');
                                                hareket2.StokNo = Convert.ToInt32(stokbilgi2[0]);
                                                hareket2.BirimNo = Convert.ToInt32(stokbilgi2[1]);
                                                hareket2.DepoNo = branchItem.Store.IND;
                                                // The option quantity is the prefix count alone, not
                                                // multiplied by the sold line's Quantity, so
                                                // "2xKetchup" on a line of 4 books 2.
                                                hareket2.Miktar = bId;
                                                hareket2.Fiyat = 0;
                                                hareket2.Kdv = (decimal)lItem.VatRate;
                                                hareket2.StokKodu = str.ToString();
                                                hareket2.MalinCinsi = str.ToString();
                                                hareket2.Tarih = lItem.Date;
                                                belgeWrapper.SatirEkle(hareket2);
                                                ok = true;
                                            }
                                        }
                                    }
                                    id2 = id2.TrimEnd(',');
                                    if (ok)
                                    {
                                        int belgeNoA = belgeWrapper.BelgeKaydet();
                                        if (!string.IsNullOrEmpty(item.InvoiceNo) && item.InvoiceNo.Length == 16)
                                            BelgeNoGuncelle(belgeNoA, item.InvoiceNo);

                                        // One integration record is written per header id in id2,
                                        // and all of them point at the same document number.
                                        foreach (var hItem in id2.Split(','))
                                        {
                                            var backValue = InsertIntegrationData(dbName, pkName, fkName, hItem, belgeNoA, bBaslik.Izahat, bBaslik.Tarih, bBaslik.Tarih, 0);
                                            if (backValue > 0)
                                            {
                                                returnList.Add("Paket Servis İndirim ve Açık Hesasp Olmayan Toplu Satış İşlendi");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures are reported the same way as in the restaurant pass, and
                            // the loop continues with the next group.
                            if (hataMsjVer)
                                MessageBox.Show("Paket Servis İndirim ve Açık Hesasp Olmayan Toplu Satış Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>" + "Paket Servis İndirim ve Açık Hesasp Olmayan Toplu Satış Belgesi Oluşturulamadı");
                        }
                    }
                    //Paket Servis İndirim ve Açık Hesaplı Olmayan Toplu Satış--son
                    //Diğer İndirimli/Hesaplı Toplu Satış--başl

                    List<EntSoldHeader> soldHeaderOtherList = GetSoldHeaderListBacthOther(bCon, startDate, endDate, branchItem, dbName, isOkcClosed);
                    foreach (var item in soldHeaderOtherList)
                    {
                        try
                        {
                            using (VegaBelgeWrapper belgeWrapper = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                VegaBelgeBaslik bBaslik = new VegaBelgeBaslik();
                                // A bill with Debit above 0 and a customer name always gets its
                                // own customer account, even when checkCommonCustomer is set.
                                // Otherwise named bills follow checkCommonCustomer. Unnamed bills
                                // go to PaketCustomer for BillType 2 and to SefCustomer for any
                                // other type.
                                if (item.Debit > 0 && !string.IsNullOrEmpty(item.CustomerName))
                                {
                                    bBaslik.CariNo = SaveOrGetCustomer(item.CustomerName, item.CustomerAddress, branchItem);
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(item.CustomerName) && !checkCommonCustomer)
                                    {
                                        bBaslik.CariNo = SaveOrGetCustomer(item.CustomerName, item.CustomerAddress, branchItem);
                                    }
                                    else
                                    {
                                        if (item.BillType == 2)
                                            bBaslik.CariNo = branchItem.PaketCustomer.IND;
                                        else
                                            bBaslik.CariNo = branchItem.SefCustomer.IND;
                                    }
                                }
                                bBaslik.BelgeAlSat = VegaBelgeHareketTipi.SATIS;
                                bBaslik.Izahat = SATIS;
                                bBaslik.DepoNo = branchItem.Store.IND;
                                // With isOkcClosed the document takes startDate. Otherwise it
                                // takes the bill's sold date unless startDate's time of day is
                                // later, and only times of day are compared. With startDate at
                                // 06:00, a bill sold at 03:00 gets startDate, its date included,
                                // while a bill sold at 14:00 keeps its own timestamp.
                                if (isOkcClosed)
                                    bBaslik.Tarih = startDate;
                                else
                                {
                                    DateTime sDate = GetSoldDate(bCon, item.Id);
                                    if (startDate.TimeOfDay > sDate.TimeOfDay)
                                        bBaslik.Tarih = startDate;
                                    else
                                        bBaslik.Tarih = sDate;
                                }
                                bBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                bBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                bBaslik.Iskonto = Math.Abs(Convert.ToDecimal(item.Discount));
                                bBaslik.HareketDeposu = branchItem.Store.IND;
                                bBaslik.KdvDahil = 1;
                                bBaslik.OzelKod5 = "SEFIM";
                                bBaslik.OzelKod6 = item.BillType == 0 ? "SEFSATIS" : "PAKETSERVIS";
                                bBaslik.EFatura = item.EFatura ? VegaEfatura._efatura : VegaEfatura._earsiv;
                                bBaslik.EFaturaUUID = item.UUID;
                                bBaslik.EFaturaNumber = item.InvoiceNo;
                                bBaslik.EFaturaAlias = item.Alias;
                                bBaslik.SentStatus = item.Status;
                                bBaslik.IntegrationFolder = item.integrationfolder;
                                belgeWrapper.BelgeEkle(bBaslik);

                                ok = false;

                                // The lines are read for this single header id only.
                                List<EntSold> soldList = GetSoldListBatchOther(bCon, item.Id, isOkcClosed);
                                foreach (var lItem in soldList)
                                {
                                    VegaBelgeHareket hareket = new VegaBelgeHareket();
                                    string ilkstokbilgi = SaveOrGetProduct(lItem.ProductName, lItem.VatRate, false, branchItem);
                                    string[] stokbilgi = ilkstokbilgi.Split(';');
                                    hareket.StokNo = Convert.ToInt32(stokbilgi[0]);
                                    hareket.BirimNo = Convert.ToInt32(stokbilgi[1]);
                                    hareket.DepoNo = branchItem.Store.IND;
                                    hareket.Miktar = Convert.ToDecimal(lItem.Quantity);
                                    hareket.Fiyat = Convert.ToDecimal(lItem.Price);
                                    hareket.Kdv = (decimal)lItem.VatRate;
                                    hareket.Tarih = lItem.Date;
                                    hareket.StokKodu = lItem.ProductName;
                                    hareket.MalinCinsi = lItem.ProductName;
                                    belgeWrapper.SatirEkle(hareket);
                                    ok = true;

                                    //opsiyon için
                                    if (!string.IsNullOrEmpty(lItem.Options))
                                    {
                                        // Options are parsed as in the take-away pass. Each
                                        // becomes a zero-priced line whose stock lookup, code and
                                        // description all use the name without its count prefix.
                                        string[] quantities = lItem.Options.Split('|');
                                        foreach (var quantity in quantities)
                                        {
                                            var str = quantity.TrimStart(' ');
                                            str = str.TrimEnd(' ');

                                            if (str.IndexOf('x') > 0)
                                            {
                                                string p = str.Substring(0, str.IndexOf('x'));
                                                if (IsNumeric(str.Substring(0, str.IndexOf('x')).Trim()))
                                                {
                                                    var bValue = str.Substring(0, str.IndexOf('x'));
                                                    str = str.Substring((bValue).Length + 1);
                                                    bId = Convert.ToInt32(bValue);
                                                }
                                                else
                                                {
                                                    bId = 1;
                                                }
                                            }
                                            else
                                            {
                                                bId = 1;
                                            }
                                            VegaBelgeHareket hareket2 = new VegaBelgeHareket();
                                            string ilkstokbilgi2 = SaveOrGetProduct(str, lItem.VatRate, true, branchItem);
                                            string[] stokbilgi2 = ilkstokbilgi2.Split(';');
                                            hareket2.StokNo = Convert.ToInt32(stokbilgi2[0]);
                                            hareket2.BirimNo = Convert.ToInt32(stokbilgi2[1]);
                                            hareket2.DepoNo = branchItem.Store.IND;
                                            hareket2.Miktar = bId;
                                            hareket2.Fiyat = 0;
                                            hareket2.Kdv = (decimal)lItem.VatRate;
                                            hareket2.StokKodu = str.ToString();
                                            hareket2.MalinCinsi = str.ToString();
                                            hareket2.Tarih = lItem.Date;
                                            belgeWrapper.SatirEkle(hareket2);
                                            ok = true;
                                        }
                                    }
                                }

                                // A saved bill produces exactly one integration record, keyed by
                                // its own Id.
                                if (ok)
                                {
                                    int belgeNoA = belgeWrapper.BelgeKaydet();
                                    var backValue = InsertIntegrationData(dbName, pkName, fkName, item.Id.ToString(), belgeNoA, bBaslik.Izahat, bBaslik.Tarih, bBaslik.Tarih, 0);
                                    if (backValue > 0)
                                    {
                                        returnList.Add("Diğer Toplu Satış İşlendi");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The report goes to a message box or the log file, chosen by
                            // hataMsjVer, and the loop moves on to the next bill.
                            if (hataMsjVer)
                                MessageBox.Show("İndirim veya Açık Hesap Olan Toplu Satış Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>" + "İndirim veya Açık Hesap Olan Toplu Satış Belgesi Oluşturulamadı");
                        }
                    }
                    //Diğer İndirimli/Hesaplı Toplu Satış--son
                    return returnList;
                }
                catch (Exception exp)
                {
                    // An exception that escapes the per-document handlers, such as one from a
                    // header query or the key lookup, is rethrown. It becomes a plain Exception
                    // whose message is the full original text plus " SentSold".
                    throw new Exception(exp.ToString() + " SentSold");
                }
            }
        }

        /// <summary>
        /// Returns the day-level groups of bills with BillType 0 or 1 whose payment time falls in
        /// [startDate, endDate), counting only bills with no customer name, discount or debit on
        /// either Payment or PhoneOrderHeader.
        /// </summary>
        private List<EntSoldHeader> GetSoldHeaderListBatchRestWithoutDiscountAndDebit(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, bool isOkcClosed, bool checkCommonCustomer)
        {
            List<EntSoldHeader> soldHeaderList = new List<EntSoldHeader>();
            try
            {
                // Opens the shared connection only when it isn't already open, and leaves it open
                // for the caller's later queries.
                if (bCon.State != ConnectionState.Open)
                    bCon.Open();

                // The text from GetDataIntegrationStatus is pasted straight into the WHERE clause
                // before GROUP BY. It must therefore be empty or text that continues the
                // condition.
                string integrationFilter = GetDataIntegrationStatus(dbName, "BillHeader", startDate, endDate);
                SqlDataAdapter da;
                // With checkCommonCustomer, Customer and Address come back empty and are left out
                // of the grouping. Groups then differ only by day, bill type, discount, debit,
                // e-invoice type, invoice number and customer id.
                if (checkCommonCustomer)
                {
                    // Both queries keep headers with BillState 1 and BillType below 2 whose joined
                    // bill rows have a non-negative Quantity. They group by the payment day, taken
                    // as the first 10 characters of style 126 output (yyyy-mm-dd). UUID and Alias
                    // are returned as null, and STATUS and integrationfolder as -1.
                    da = new SqlDataAdapter(@"SELECT bh.BillType,
                    '' as Customer,
                    '' as Address,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0) as Discount, 
                    ISNULL(P.Debit,0) as Debit,
                    Convert(varchar(10),P.PaymentTime,126) as Date,
                    ISNULL(P.EFaturaTipi,0) EFatura, null UUID, P.InvoiceNo, null Alias, -1 STATUS, -1 integrationfolder, ISNULL(C.Id, 0) CustomerId 
                    FROM BillHeader bh 
                    left join Bill b on b.HeaderId = bh.Id 
                    left join Payment P on P.HeaderId = bh.Id 
                    left join Customer C on C.CustomerName = P.CustomerName 
                    left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                    where (bh.BillState=1 and bh.BillType<2) and b.Quantity>=0
                    and (ISNULL(P.CustomerName,'')='') and ISNULL(PO.CustomerName,'')='' and ISNULL(P.Discount,0)=0 and ISNULL(PO.Discount,0)=0  and ISNULL(P.Debit,0)=0 and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + integrationFilter + @" group by bh.BillType,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0),
                    P.Debit,ISNULL(P.EFaturaTipi,0), P.InvoiceNo,ISNULL(C.Id, 0), 
                    Convert(varchar(10),P.PaymentTime,126)", bCon);
                }
                else
                {
                    // Otherwise the name comes from Payment with PhoneOrderHeader as fallback, and
                    // the address from the Customer row with the phone order address as fallback.
                    // Both also enter the grouping.
                    da = new SqlDataAdapter(@"SELECT bh.BillType,
                    case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end as Customer,
                    case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end as Address,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0) as Discount, 
                    ISNULL(P.Debit,0) as Debit,
                    Convert(varchar(10),P.PaymentTime,126) as Date,
                    ISNULL(P.EFaturaTipi,0) EFatura, null UUID, P.InvoiceNo, null Alias, -1 STATUS, -1 integrationfolder, ISNULL(C.Id, 0) CustomerId 
                    FROM BillHeader bh 
                    left join Bill b on b.HeaderId = bh.Id 
                    left join Payment P on P.HeaderId = bh.Id 
                    left join Customer C on C.CustomerName = P.CustomerName 
                    left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                    where (bh.BillState=1 and bh.BillType<2) and b.Quantity>=0
                    and (ISNULL(P.CustomerName,'')='') and ISNULL(PO.CustomerName,'')='' 
                    and ISNULL(P.Discount,0)=0 and ISNULL(PO.Discount,0)=0  and ISNULL(P.Debit,0)=0 
                    and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + integrationFilter + @" group by bh.BillType,
                    case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end,
                    case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0),
                    P.Debit,ISNULL(P.EFaturaTipi,0), P.InvoiceNo,ISNULL(C.Id, 0),
                    Convert(varchar(10),P.PaymentTime,126)", bCon);
                }
                // @p1 is inclusive and @p2 exclusive, so back-to-back ranges never count the same
                // payment twice.
                da.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                da.SelectCommand.Parameters.AddWithValue("@p2", endDate);

                DataTable dt = new DataTable();
                da.Fill(dt);

                // Each row maps to one EntSoldHeader. The yyyy-mm-dd Date parses to midnight, the
                // null UUID and Alias become empty strings through DBNull.ToString, and the
                // constant STATUS and integrationfolder arrive as -1.
                soldHeaderList = dt.Rows.Cast<DataRow>().Select(row => new EntSoldHeader
                {
                    Date = Convert.ToDateTime(row["Date"]),
                    CustomerName = row["Customer"].ToString(),
                    CustomerAddress = row["Address"].ToString(),
                    Discount = Convert.ToDecimal(row["Discount"]),
                    Debit = Convert.ToDecimal(row["Debit"]),
                    BillType = Convert.ToInt32(row["BillType"]),
                    EFatura = Convert.ToBoolean(row["EFatura"]),
                    UUID = row["UUID"].ToString(),
                    InvoiceNo = row["InvoiceNo"].ToString(),
                    Alias = row["Alias"].ToString(),
                    Status = Convert.ToInt32(row["STATUS"]),
                    integrationfolder = Convert.ToInt32(row["integrationfolder"]),
                    CustomerId = Convert.ToInt32(row["CustomerId"])
                }).ToList();
            }
            catch (Exception ex)
            {
                // Errors are rethrown as a plain Exception carrying the full original text plus a
                // suffix naming the query.
                throw new Exception(ex.ToString() + " GetSoldHeaderListBatchWithoutDiscountAndDebit");
            }
            return soldHeaderList;
        }
    }
}
