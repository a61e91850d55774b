/*
 * Turns closed, paid bills read through bCon into sale documents built with VegaBelgeWrapper, and
 * can delete them again. For each bill header from GetSoldHeaderList, SendSold picks a customer
 * and fills a document header. It adds one line per sold item plus a zero-priced line per option,
 * saves the document, and records the bill-to-document link with InsertIntegrationData.
 * CancelSentSold finds that link with GetDocNum and deletes the document. Stock cards are resolved
 * or created by SaveOrGetProduct on con.vegaConnection. It returns a semicolon-joined string built
 * by GetProductStokBilgi, which callers split by position. Both entry methods run under myLock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Vega.Belge.Wrapper;
using lordetra.Production.Utility;

namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        #region SATIŞ EKLEME METODLARI
        /// <summary>
        /// Sends every sold bill paid within [startDate, endDate) as a sale document of its own and
        /// links the bill header to it. A failed bill is reported and skipped. The returned list
        /// holds one message per linked bill.
        /// </summary>
        private List<string> SendSold(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, DateTime endTimeOfDay, bool isOkcClosed, bool checkCommonCustomer, bool checkBatchTransfer, bool hataMsjVer)
        {
            // Holding myLock keeps this run from overlapping any other code that takes the same
            // lock, such as CancelSentSold.
            lock (myLock)
            {
                try
                {
                    int bId;
                    string pkName = "BillHeader";
                    // The key name of BillHeader is sent with the table name to
                    // InsertIntegrationData, so the link row records which bill key it refers to.
                    string fkName = GetPrimaryKeyName(bCon, pkName);
                    List<string> returnList = new List<string>();

                    List<EntSoldHeader> soldHeaderList = GetSoldHeaderList(bCon, startDate, endDate, dbName);
                    foreach (var item in soldHeaderList)
                    {
                        // Errors are caught per bill, so one failing bill is reported and the loop
                        // moves on. Its document is never saved because BelgeKaydet is not
                        // reached.
                        try
                        {
                            // A new wrapper is made for each bill and disposed at the end of that
                            // bill, so each bill becomes its own document.
                            using (VegaBelgeWrapper belgeWrapper = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                VegaBelgeBaslik bBaslik = new VegaBelgeBaslik();
                                // Customer choice, first match wins. A name with Debit > 0 always
                                // gets its own customer. A name with no debit gets its own
                                // customer only when checkCommonCustomer is false. Otherwise
                                // BillType 2 uses the package customer and any other type uses the
                                // Sef customer. For example, Debit 0, a name, checkCommonCustomer
                                // true and BillType 0 give SefCustomer.
                                if (item.Debit > 0 && !string.IsNullOrEmpty(item.CustomerName))
                                    bBaslik.CariNo = SaveOrGetCustomer(item.CustomerName, item.CustomerAddress, branchItem);
                                else if (!string.IsNullOrEmpty(item.CustomerName) && !checkCommonCustomer)
                                    bBaslik.CariNo = SaveOrGetCustomer(item.CustomerName, item.CustomerAddress, branchItem);
                                else if (item.BillType == 2)
                                    bBaslik.CariNo = branchItem.PaketCustomer.IND;
                                else
                                    bBaslik.CariNo = branchItem.SefCustomer.IND;

                                bBaslik.BelgeAlSat = VegaBelgeHareketTipi.SATIS;
                                bBaslik.Izahat = SATIS;
                                bBaslik.DepoNo = branchItem.Store.IND;
                                // Only the time of day is compared. With startDate at 08:00, a
                                // last payment at 07:30 gives startDate, and one at 12:15 gives
                                // the payment time.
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
                                // The sign of the discount is dropped, so -5 and 5 both give 5.
                                bBaslik.Iskonto = Math.Abs(Convert.ToDecimal(item.Discount));
                                bBaslik.HareketDeposu = branchItem.Store.IND;
                                bBaslik.KdvDahil = 1;
                                bBaslik.OzelKod5 = "SEFIM";
                                // Only BillType 0 is marked SEFSATIS. Every other type, including
                                // 2, is marked PAKETSERVIS.
                                bBaslik.OzelKod6 = item.BillType == 0 ? "SEFSATIS" : "PAKETSERVIS";
                                bBaslik.EFatura = item.EFatura ? VegaEfatura._efatura : VegaEfatura._earsiv;
                                bBaslik.EFaturaUUID = item.UUID;
                                bBaslik.EFaturaNumber = item.InvoiceNo;
                                bBaslik.EFaturaAlias = item.Alias;
                                // Status and IntegrationFolder carry the -1 that GetSoldHeaderList
                                // sets on every header.
                                bBaslik.SentStatus = item.Status;
                                bBaslik.IntegrationFolder = item.integrationfolder;
                                belgeWrapper.BelgeEkle(bBaslik);

                                // ok turns true once any line is added. A bill with no sold lines
                                // is neither saved nor linked.
                                bool ok = false;
                                List<EntSold> soldList = GetSoldListBatchOther(bCon, item.Id, isOkcClosed);
                                foreach (var lItem in soldList)
                                {
                                    VegaBelgeHareket hareket = new VegaBelgeHareket();
                                    // The split fields are 0 stock number, 1 unit number, 2 cost
                                    // and 3 unit multiplier. Sales use fields 0, 1 and 3.
                                    string[] stokbilgi = SaveOrGetProduct(lItem.ProductName, lItem.VatRate, false, branchItem).Split(';');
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

                                    //opsiyon için
                                    if (!string.IsNullOrEmpty(lItem.Options))
                                    {
                                        // Options are '|'-separated. A leading integer before 'x'
                                        // is the quantity, otherwise the quantity is 1. For
                                        // example, "2x Ketchup | Mayo" gives Ketchup ×2 and Mayo
                                        // ×1. In "Extra cheese" the text before 'x' is "E", which
                                        // is not numeric, so the whole name is kept with quantity
                                        // 1. A name starting with 'x' is kept whole, since IndexOf
                                        // must be above 0.
                                        foreach (var quantity in lItem.Options.Split('|'))
                                        {
                                            var str = quantity.Trim();
                                            bId = 1;
                                            if (str.IndexOf('x') > 0 && IsNumeric(str.Substring(0, str.IndexOf('x')).Trim()))
                                            {
                                                var bValue = str.Substring(0, str.IndexOf('x'));
                                                str = str.Substring(bValue.Length + 1).Trim();
                                                bId = Convert.ToInt32(bValue);
                                            }
                                            VegaBelgeHareket hareket2 = new VegaBelgeHareket();
                                            string[] stokbilgi2 = SaveOrGetProduct(str, lItem.VatRate, true, branchItem).Split(';');
                                            hareket2.StokNo = Convert.ToInt32(stokbilgi2[0]);
                                            hareket2.BirimNo = Convert.ToInt32(stokbilgi2[1]);
                                            hareket2.DepoNo = branchItem.Store.IND;
                                            hareket2.Miktar = bId;
                                            // Option lines are priced 0 and add no amount. Their
                                            // card is created with VAT 0, while the line itself
                                            // carries the product's VAT rate.
                                            hareket2.Fiyat = 0;
                                            hareket2.Kdv = (decimal)lItem.VatRate;
                                            hareket2.StokKodu = str;
                                            hareket2.MalinCinsi = str;
                                            hareket2.Tarih = lItem.Date;
                                            belgeWrapper.SatirEkle(hareket2);
                                        }
                                    }
                                }

                                if (ok)
                                {
                                    int belgeNoA = belgeWrapper.BelgeKaydet();
                                    // Only an invoice number of exactly 16 characters replaces the
                                    // saved document's number. Any other length keeps the number
                                    // given at save.
                                    if (!string.IsNullOrEmpty(item.InvoiceNo) && item.InvoiceNo.Length == 16)
                                        BelgeNoGuncelle(belgeNoA, item.InvoiceNo);
                                    // The link row ties this bill's id to the saved document. A
                                    // message is added only when the insert returns above 0, so
                                    // the list can count fewer bills than were saved.
                                    var backValue = InsertIntegrationData(dbName, pkName, fkName, item.Id.ToString(), belgeNoA, bBaslik.Izahat, bBaslik.Tarih, bBaslik.Tarih, 0);
                                    if (backValue > 0)
                                        returnList.Add("Satış İşlendi");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // With hataMsjVer the full exception is shown in a topmost box.
                            // Otherwise only a fixed line is appended to the log, without
                            // exception details.
                            if (hataMsjVer)
                                MessageBox.Show("Satış Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)MB_TOPMOST);
                            else
                                WriteToFile(DateTime.Now + ">>>" + "Satış Belgesi Oluşturulamadı");
                        }
                    }
                    return returnList;
                }
                catch (Exception exp)
                {
                    // Errors outside the per-bill loop, such as the key name or header query, end
                    // the whole run. They are rethrown with the method name appended.
                    throw new Exception(exp.ToString() + " SendSold");
                }
            }
        }

        /// <summary>
        /// Deletes the sale documents of the bills paid within [startDate, endDate) that were sent
        /// (by SendSold or SendSoldBatch) and removes their links. Stops at the first document that
        /// cannot be deleted; null means nothing failed.
        /// </summary>
        private string CancelSentSold(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, DateTime endTimeOfDay, bool isOkcClosed)
        {
            // The same lock as SendSold, so sending and cancelling never run at once.
            lock (myLock)
            {
                try
                {
                    string pkName = "BillHeader";
                    string fkName = GetPrimaryKeyName(bCon, pkName);
                    List<EntSoldHeader> headerList = GetSoldHeaderList(bCon, startDate, endDate, dbName);
                    foreach (EntSoldHeader headerItem in headerList)
                    {
                        // A batch document links several bills; the first of them deletes the
                        // document and every link to it, so the others find no number any more.
                        int docNum = GetDocNum(dbName, pkName, fkName, headerItem.Id.ToString(), SATIS);
                        // A number above 0 means the bill is still linked to a sale document.
                        if (docNum > 0)
                        {
                            using (VegaBelgeWrapper document = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                // On the first failed delete the method returns at once. Bills
                                // handled before it stay deleted and unlinked, and later bills are
                                // left untouched.
                                if (!document.BelgeSil(docNum, SATIS))
                                    return "Belge İptal Edilemedi";
                            }
                            // The link is removed only after the document was deleted, so a failed
                            // delete leaves the bill still marked as sent.
                            DeleteIntegrationData(dbName, pkName, fkName, headerItem.Id.ToString(), docNum, SATIS);
                        }
                    }
                    // Null means no delete failed, which includes the case where no bill was
                    // linked at all.
                    return null;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString() + " CancelSentSold");
                }
            }
        }

        /// <summary>
        /// One header per closed bill with sold lines and a payment within [startDate, endDate),
        /// filtered by the integration status (not yet sent, or sent when cancelling).
        /// </summary>
        private List<EntSoldHeader> GetSoldHeaderList(SqlConnection bCon, DateTime startDate, DateTime endDate, string dbName)
        {
            try
            {
                // The connection is opened when needed and left open for later calls on bCon.
                if (bCon.State != ConnectionState.Open)
                    bCon.Open();
                // The returned filter text is appended to the SQL as is. It decides whether unsent
                // or sent bills are listed.
                string integrationFilter = GetDataIntegrationStatus(dbName, "BillHeader", startDate, endDate);
                // The joins give one row per bill line, payment and phone order. Grouping with MAX
                // folds them to one row per bill. The payment's customer name wins over the phone
                // order's. The address comes from the Customer row matching the payment's name,
                // else from the phone order. Discount is the largest payment discount plus the
                // largest order discount, so 3 and 2 give 5. The WHERE on P and b drops bills
                // without a payment in the window or without a line of quantity 0 or more.
                SqlDataAdapter da = new SqlDataAdapter(@"SELECT bh.Id,bh.BillType,
                    MAX(case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end) as Customer,
                    MAX(case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end) as Address,
                    MAX(ISNULL(P.Discount,0)) + MAX(ISNULL(PO.Discount,0)) as Discount,
                    MAX(ISNULL(P.Debit,0)) as Debit,
                    MAX(ISNULL(P.EFaturaTipi,0)) EFatura, MAX(P.InvoiceNo) InvoiceNo
                    FROM BillHeader bh 
                    left join Bill b on b.HeaderId = bh.Id 
                    left join Payment P on P.HeaderId = bh.Id 
                    left join Customer C on C.CustomerName = P.CustomerName 
                    left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                    where bh.BillState=1 and b.Quantity>=0 and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + integrationFilter + @"
                    group by bh.Id,bh.BillType", bCon);
                da.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                da.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                DataTable dt = new DataTable();
                da.Fill(dt);

                // A non-zero EFatura becomes true. A null InvoiceNo becomes "" through ToString.
                return dt.Rows.Cast<DataRow>().Select(row => new EntSoldHeader
                {
                    Id = Convert.ToInt32(row["Id"]),
                    CustomerName = row["Customer"].ToString(),
                    CustomerAddress = row["Address"].ToString(),
                    Discount = Convert.ToDecimal(row["Discount"]),
                    Debit = Convert.ToDecimal(row["Debit"]),
                    BillType = Convert.ToInt32(row["BillType"]),
                    EFatura = Convert.ToBoolean(row["EFatura"]),
                    InvoiceNo = row["InvoiceNo"].ToString(),
                    Status = -1,
                    integrationfolder = -1
                }).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetSoldHeaderList");
            }
        }

        /// <summary>
        /// The time of the bill's last payment.
        /// </summary>
        private DateTime GetSoldDate(SqlConnection bCon, int HeaderId)
        {
            try
            {
                if (bCon.State != ConnectionState.Open)
                    bCon.Open();
                // ExecuteScalar takes the first row, so the payment with the highest Id is used.
                SqlCommand cmd = new SqlCommand("select PaymentTime from Payment where HeaderId=@HeaderId order by Id desc ", bCon);
                cmd.Parameters.AddWithValue("@HeaderId", HeaderId);
                return (DateTime)cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetSoldDate");
            }
        }

        /// <summary>
        /// Gives the saved sale document the invoice number as its document number.
        /// </summary>
        private void BelgeNoGuncelle(int belgeNo, string invoiceNo)
        {
            try
            {
                if (con.vegaConnection.State != ConnectionState.Open) con.vegaConnection.Open();
                // The table name is built from the firm and period prefixes. The update runs on
                // con.vegaConnection, not on bCon.
                SqlCommand cmd = new SqlCommand("UPDATE " + UserSettings.Instance.FirmaPrefix + UserSettings.Instance.DonemPrefix + "TBLALFATBASLIK SET BELGENO=@p1 WHERE IND=@p2", con.vegaConnection);
                cmd.Parameters.AddWithValue("@p1", invoiceNo);
                cmd.Parameters.AddWithValue("@p2", belgeNo);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex) { throw new Exception(ex.ToString() + " BelgeNoGuncelle"); }
        }
        #endregion

        #region STOK KARTI
        /// <summary>
        /// Finds the stock card of a product (by name as code, or by name with
        /// checkEntegrasyonStokAdi) and creates the card with its unit row when it is missing.
        /// Options are created with VAT 0, as SaveProduct does. Returns
        /// "stockNo;unitNo;cost;unitQuantity".
        /// </summary>
        private string SaveOrGetProduct(string productName, int vatRate, bool isOption, BranchDef branchItem)
        {
            try
            {
                if (con.vegaConnection.State != ConnectionState.Open) con.vegaConnection.Open();
                // Apostrophes are removed and the name trimmed before lookup and insert, so
                // "Chef's Burger " is searched and stored as "Chefs Burger".
                productName = productName.Replace("'", "").Trim();
                SqlCommand cmd;
                // By default the name must equal STOKKODU. With checkEntegrasyonStokAdi it is
                // matched on MALINCINSI, taking the first row when several match.
                if (!checkEntegrasyonStokAdi)
                    cmd = new SqlCommand("select IND from " + UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR where STOKKODU=@productName ", con.vegaConnection);
                else
                    cmd = new SqlCommand("select TOP 1 IND from " + UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR where MALINCINSI=@productName ", con.vegaConnection);
                cmd.Parameters.AddWithValue("@productName", productName);
                object stokInd = cmd.ExecuteScalar();

                if (stokInd == null)
                {
                    int kdv = isOption ? 0 : vatRate;
                    // New cards use the name as both code and name, cost 0, STOKTIPI '19', and get
                    // their IND back through OUTPUT.
                    SqlCommand cmdInsertStok = new SqlCommand("INSERT INTO " + UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR " +
                        "(MALINCINSI,STOKKODU,DEPO,STOKTIPI,ALISKDVORANI,MALIYET,STATUS) " +
                        "OUTPUT INSERTED.IND " +
                        "values(@productName,@productName,@depo,'19',@kdv,'0','1')", con.vegaConnection);
                    cmdInsertStok.Parameters.AddWithValue("@productName", productName);
                    cmdInsertStok.Parameters.AddWithValue("@depo", branchItem.Store.IND);
                    cmdInsertStok.Parameters.AddWithValue("@kdv", kdv);
                    int ind = (int)cmdInsertStok.ExecuteScalar();

                    // The number of PB-prefixed columns in the unit table picks the insert. More
                    // than 3 fills PB1 to PB6, otherwise PB1 to PB3.
                    SqlCommand cmdPriceGetValue = new SqlCommand("SELECT  COUNT(name) FROM sys.columns WHERE OBJECT_NAME(object_id) = @tableName AND name like 'PB%'", con.vegaConnection);
                    cmdPriceGetValue.Parameters.AddWithValue("@tableName", UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX");
                    int priceCount = (int)cmdPriceGetValue.ExecuteScalar();
                    SqlCommand cmdInsertPrice = priceCount > 3 ? new SqlCommand("INSERT INTO " + UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX " +
                        "(BIRIMADI,CARPAN,BARCODESTD,SATISFIYATI1,ACIKLAMA,KDV,KDVDAHIL,PB1,PB2,PB3,PB4,PB5,PB6,STOKNO,BARCODE) " +
                        "OUTPUT INSERTED.IND " +
                        "values('ADET','1','0','0','FIYAT',@kdv,'0','TL','TL','TL','TL','TL','TL',@stokInd,'')", con.vegaConnection) :
                        new SqlCommand("INSERT INTO " + UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX " +
                        "(BIRIMADI,CARPAN,BARCODESTD,SATISFIYATI1,ACIKLAMA,KDV,KDVDAHIL,PB1,PB2,PB3,STOKNO,BARCODE) " +
                        "OUTPUT INSERTED.IND " +
                        "values('ADET','1','0','0','FIYAT',@kdv,'0','TL','TL','TL',@stokInd,'')", con.vegaConnection);
                    cmdInsertPrice.Parameters.AddWithValue("@kdv", kdv);
                    cmdInsertPrice.Parameters.AddWithValue("@stokInd", ind);
                    int priceInd = (int)cmdInsertPrice.ExecuteScalar();

                    // The card needs the unit row's IND and the unit row needs the card's IND. The
                    // card is therefore inserted first, then the unit, and then the card is
                    // pointed at it.
                    SqlCommand cmdUpdate = new SqlCommand("UPDATE " + UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR SET ANABIRIM=@priceInd, BIRIMEX=@priceInd WHERE IND=@stokInd ", con.vegaConnection);
                    cmdUpdate.Parameters.AddWithValue("@priceInd", priceInd);
                    cmdUpdate.Parameters.AddWithValue("@stokInd", ind);
                    cmdUpdate.ExecuteNonQuery();
                    // The new unit is marked as main and default unit of the card.
                    SqlCommand cmdUpdatePrice = new SqlCommand("UPDATE " + UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX SET ANABIRIM=1, VARSAYILAN=1 WHERE IND=@priceInd", con.vegaConnection);
                    cmdUpdatePrice.Parameters.AddWithValue("@priceInd", priceInd);
                    cmdUpdatePrice.ExecuteNonQuery();
                    stokInd = ind;
                }
                // Both found and new cards are reported through GetProductStokBilgi, so the string
                // format is the same either way.
                return GetProductStokBilgi(Convert.ToInt32(stokInd));
            }
            catch (Exception ex) { throw new Exception(ex.ToString() + " SaveOrGetProduct"); }
        }

        /// <summary>
        /// Same result as SaveOrGetProduct for a recipe material: the stock card with the given id
        /// when it exists, otherwise the card found or created by name. The cost field is the
        /// card's MALIYET.
        /// </summary>
        private string SaveOrGetProductMaliyet(string productName, int stokId, int vatRate, bool isOption, BranchDef branchItem)
        {
            try
            {
                if (con.vegaConnection.State != ConnectionState.Open) con.vegaConnection.Open();
                // An existing card id wins. If stokId is missing, the card is found or created by
                // name through SaveOrGetProduct.
                SqlCommand cmd = new SqlCommand("select IND from " + UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR where IND=@stokId ", con.vegaConnection);
                cmd.Parameters.AddWithValue("@stokId", stokId);
                if (cmd.ExecuteScalar() != null)
                    return GetProductStokBilgi(stokId);
                return SaveOrGetProduct(productName, vatRate, isOption, branchItem);
            }
            catch (Exception ex) { throw new Exception(ex.ToString() + " SaveOrGetProductMaliyet"); }
        }

        /// <summary>
        /// "stockNo;unitNo;cost;unitQuantity" of a stock card: its main unit row and that unit's
        /// multiplier.
        /// </summary>
        private string GetProductStokBilgi(int stokInd)
        {
            // The left join keeps cards without a unit row. A missing BIRIMEX gives 0, a missing
            // multiplier gives 1 and a missing cost gives 0, as in "57;0;0;1".
            SqlCommand cmd = new SqlCommand("select S.IND, ISNULL(S.BIRIMEX,0) BIRIMEX, ISNULL(S.MALIYET,0) MALIYET, ISNULL(BR.CARPAN,1) CARPAN from " + UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR S " +
                "left join " + UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX BR on BR.IND=S.BIRIMEX where S.IND=@stokInd ", con.vegaConnection);
            cmd.Parameters.AddWithValue("@stokInd", stokInd);
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                reader.Read();
                // Decimals are turned into text with the current culture. The Convert.ToDecimal
                // calls that read the fields back use the same culture.
                return reader["IND"] + ";" + reader["BIRIMEX"] + ";" + Convert.ToDecimal(reader["MALIYET"]) + ";" + Convert.ToDecimal(reader["CARPAN"]);
            }
        }
        #endregion
    }
}
