/*
 * Reads returned lines (negative quantity) of point-of-sale bills for a date range and posts each
 * such bill as a sales-return document through VegaBelgeWrapper, or deletes documents posted that
 * way. Both SendReturnedSold and CancelSentReturnedSold take myLock and start from
 * GetReturnedSoldHeaderList, so they walk the same set of bills for the same range. Sending builds
 * lines from GetReturnedSoldList and the header date from GetReturnedSoldDate, then records the
 * bill-to-document link with InsertIntegrationData. Cancelling finds that link with GetDocNum,
 * deletes the document and then the link. The readers open bCon when it is not open and never
 * close it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Vega.Belge.Wrapper;
using System.Windows.Forms;

namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        #region SATIŞ İADE EKLEME METODLARI
        /// <summary>
        /// Builds one document per bill: a header with customer, store, date, branch and case
        /// codes, discount and e-invoice fields, then one line per returned item and one extra line
        /// per option of that item. A failure inside one bill is caught in the loop and shown or
        /// logged according to hataMsjVer, and the loop moves on to the next bill. The result holds
        /// one message per bill whose InsertIntegrationData result was positive, and is empty when
        /// nothing was posted.
        /// </summary>
        private List<string> SendReturnedSold(SqlConnection bCon,DateTime startDate,DateTime endDate,BranchDef branchItem,string dbName, DateTime endTimeOfDay,bool isOkcClosed,bool checkCommonCustomer,bool hataMsjVer)
        {
            // CancelSentReturnedSold takes the same lock, so on one instance sending and
            // cancelling never overlap.
            lock (myLock)
            {
                try
                {
                    string entaTbl = "BillHeader";
                    // The key field name is read once and passed with each bill id, so the stored
                    // link can be found later by GetDocNum.
                    string entafield = GetPrimaryKeyName(bCon, entaTbl);
                    List<string> msgs = new List<string>();
                    List<EntSoldHeader> headerList = GetReturnedSoldHeaderList(bCon,startDate, endDate,branchItem,dbName);

                    foreach (EntSoldHeader headerItem in headerList)
                    {
                        // A bill with no negative lines gets no document and no message.
                        List<EntSold> soldList = GetReturnedSoldList(bCon,headerItem.Id);
                        if (soldList.Count > 0)
                        {
                            try
                            {
                                using (VegaBelgeWrapper document = new VegaBelgeWrapper(conStr, lordetra.Production.Utility.UserSettings.Instance.FirmaPrefix, lordetra.Production.Utility.UserSettings.Instance.DonemPrefix, 100))
                                {
                                    VegaBelgeBaslik title = new VegaBelgeBaslik();
                                    // For BillType 2 the named customer is used only when
                                    // isOkcClosed and checkCommonCustomer are both false; in every
                                    // other case the branch's PaketCustomer is the account.
                                    if (headerItem.BillType == 2)//PakeServis
                                    {
                                        if (!string.IsNullOrEmpty(headerItem.CustomerName) && !isOkcClosed && !checkCommonCustomer)
                                            title.CariNo = SaveOrGetCustomer(headerItem.CustomerName, headerItem.CustomerAddress, branchItem);
                                        else
                                            title.CariNo = branchItem.PaketCustomer.IND;
                                    }
                                    else//Sefim
                                    {
                                        // Any other bill type uses the named customer whenever a
                                        // name is present, else the branch's SefCustomer.
                                        if (!string.IsNullOrEmpty(headerItem.CustomerName))
                                            title.CariNo = SaveOrGetCustomer(headerItem.CustomerName, headerItem.CustomerAddress, branchItem);
                                        else
                                            title.CariNo = branchItem.SefCustomer.IND;
                                    }
                                    title.BelgeAlSat = VegaBelgeHareketTipi.Satis;
                                    // IADE is also the description stored by InsertIntegrationData
                                    // and the key GetDocNum and BelgeSil use when cancelling.
                                    title.Izahat = IADE;

                                    title.DepoNo = branchItem.Store.IND;
                                    // Only the time of day is compared, but the whole value is
                                    // assigned. Example: startDate 06:00 and the first return line
                                    // at 03:00 gives title.Tarih = startDate, date included; a
                                    // return at 14:00 keeps that line's own date and time.
                                    DateTime soldedate = GetReturnedSoldDate(bCon, headerItem.Id);
                                    //Ödeme alındığı zamanki saat dilimi sonsuz olduğu için saat dilimi sonsuz olan dökümanın zaman saati baz alınıyor
                                    if (startDate.TimeOfDay > soldedate.TimeOfDay)
                                        title.Tarih = startDate;
                                    else
                                        title.Tarih = soldedate;
                                    title.OzelKod1 = branchItem.Branch.SUBEADI;
                                    title.OzelKod2 = branchItem.Case.KASAADI;
                                    // The discount is stored as a positive amount whatever its
                                    // sign in the bill data; a null discount arrives here as 0.
                                    title.Iskonto = Math.Abs(Convert.ToDecimal(headerItem.Discount));
                                    title.HareketDeposu = branchItem.Store.IND;
                                    title.KdvDahil = 1; //kdv'li
                                    title.OzelKod5 = "SEFIM"; //sıralama kolaylığı
                                    // Only BillType 0 is tagged SEFSATIS; every other type, 2
                                    // included, is tagged PAKETSERVIS.
                                    title.OzelKod6 = headerItem.BillType == 0 ? "SEFSATIS" : "PAKETSERVIS";//sıralama kolaylığı
                                    if (headerItem.EFatura)
                                        title.EFatura = VegaEfatura.E_FATURA;
                                    else
                                        title.EFatura = VegaEfatura.E_FISE_BAGLI_DEGIL;
                                    title.EFaturaUUID = headerItem.UUID;
                                    title.EFaturaNumber = headerItem.InvoiceNo;
                                    title.EFaturaAlias = headerItem.Alias;
                                    title.SentStatus = headerItem.Status;
                                    title.IntegrationFolder = headerItem.integrationfolder;

                                    // The header goes in before any line is added, and BelgeKaydet
                                    // runs only after every line and option line.
                                    document.BelgeEkle(title);

                                    foreach (EntSold sold in soldList)
                                    {
                                        VegaBelgeHareket detail = new VegaBelgeHareket();
                                        // SaveOrGetProduct answers with "stock;unit"; a part that
                                        // is missing or not an integer throws and drops this bill
                                        // through the catch below.
                                        string stokBirim = SaveOrGetProduct(sold.ProductName, sold.VatRate, false,branchItem);
                                        string[] array = stokBirim.Split(';');
                                        detail.StokNo = Convert.ToInt32(array[0]);
                                        detail.BirimNo = Convert.ToInt32(array[1]);
                                        detail.DepoNo = branchItem.Store.IND;
                                        // Quantity and price were made positive when read, so the
                                        // document carries return amounts.
                                        detail.Miktar = Convert.ToDecimal(sold.Quantity); //adet
                                        detail.Fiyat = Convert.ToDecimal(sold.Price);
                                        detail.Kdv = sold.VatRate;
                                        detail.Tarih = sold.Date;
                                        detail.StokKodu = sold.ProductName;
                                        detail.MalinCinsi = sold.ProductName;
                                        document.SatirEkle(detail);
                                        // optCount is reset for each item, and each option sets it
                                        // again before its line is built.
                                        decimal optCount=0;
                                        if (!string.IsNullOrEmpty(sold.Options))
                                        {
                                            // Options are split on '|'. Example: " 2x Ketçap " is
                                            // trimmed to "2x Ketçap"; 'x' sits at index 1 and "2"
                                            // is numeric, so optCount is 2 and proName becomes "
                                            // Ketçap", keeping the space after 'x'.
                                            string[] options = sold.Options.Split('|');
                                            foreach (string opt in options)
                                            {
                                                string proName = opt.TrimStart(' ');
                                                proName = proName.TrimEnd(' ');
                                                // 'x' at index 0, or no 'x' at all, means a count of
                                                // 1; so does text before 'x' that is not numeric, as
                                                // in "Extra".
                                                if (proName.IndexOf('x') > 0)
                                                {
                                                    if (IsNumeric(proName.Substring(0, proName.IndexOf('x')).Trim()))
                                                    {
                                                        string qVal = proName.Substring(0, proName.IndexOf('x'));
                                                        proName = proName.Substring(qVal.Length + 1);
                                                        // Convert.ToInt32 parses the untrimmed prefix;
                                                        // leading and trailing spaces are allowed there, so
                                                        // "2 " still gives 2.
                                                        optCount = Convert.ToInt32(qVal);
                                                    }
                                                    else
                                                    {
                                                        optCount = 1;
                                                    }
                                                }
                                                else
                                                {
                                                    optCount = 1;
                                                }
                                                VegaBelgeHareket detail2 = new VegaBelgeHareket();
                                                // The product lookup receives the option text as
                                                // split, with its count prefix and spaces, while
                                                // StokKodu and MalinCinsi below get proName.
                                                string stkBirim = SaveOrGetProduct(opt, sold.VatRate, true,branchItem);
                                                string[] stkBirimArray = stkBirim.Split(';');
                                                detail2.StokNo = Convert.ToInt32(stkBirimArray[0]);
                                                detail2.BirimNo = Convert.ToInt32(stkBirimArray[1]);
                                                detail2.DepoNo = branchItem.Store.IND;
                                                // The option count is posted as is, not multiplied
                                                // by the item's Quantity.
                                                detail2.Miktar = optCount;
                                                detail2.Fiyat = 0;// adisyon dipler fiyatını gönderme
                                                detail2.Kdv = sold.VatRate;
                                                detail2.StokKodu = proName;
                                                detail2.MalinCinsi = proName;
                                                detail2.Tarih = sold.Date;
                                                document.SatirEkle(detail2);
                                            }
                                        }
                                    }

                                    // The number returned by BelgeKaydet is what GetDocNum gives
                                    // back when the bill is cancelled.
                                    int a = document.BelgeKaydet();
                                    int b = InsertIntegrationData(dbName, entaTbl, entafield, headerItem.Id.ToString(), a, title.Izahat, title.Tarih, title.Tarih, 0);
                                    // The document is already saved at this point; when the link
                                    // insert returns 0 or less, the only effect is that no message
                                    // is added.
                                    if (b > 0)
                                    {
                                        msgs.Add("İade İşlendi");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                if (hataMsjVer)
                                    MessageBox.Show("Satış İade Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                                else
                                    WriteToFile(DateTime.Now + ">>>Satış İade Belgesi Oluşturulamadı");
                            }
                        }
                    }
                    
                    // Bills that failed inside the loop add nothing here, so the caller sees only
                    // the successful ones.
                    return msgs;
                }
                catch (Exception ex)
                {
                    // The original exception text is kept, with the method name appended, but its
                    // type is not.
                    throw new Exception(ex.ToString() + " SendReturnedSold");
                }
            }
        }
        /// <summary>
        /// Deletes the document of each bill that GetDocNum links to IADE and then deletes the link
        /// itself. At the first BelgeSil that fails it returns "Belge İptal Edilemedi" at once:
        /// earlier bills stay cancelled, and that bill and later bills keep their documents and
        /// links. When every delete works, or no bill was found, it returns null.
        /// </summary>
        private string CancelSentReturnedSold(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem,string dbName,DateTime endTimeOfDay)
        {
            lock (myLock)
            {
                try
                {
                    string entaTbl = "BillHeader";
                    string entafield = GetPrimaryKeyName(bCon, entaTbl);
                    List<string> msgs = new List<string>();
                    List<EntSoldHeader> headerList = GetReturnedSoldHeaderList(bCon, startDate, endDate, branchItem,dbName);
                    foreach (EntSoldHeader headerItem in headerList)
                    {
                        // A result of 0 or less means no link was found, so the bill is skipped.
                        int docNum = GetDocNum(dbName, entaTbl, entafield, headerItem.Id.ToString(), IADE);
                        if (docNum > 0)
                        {
                            using (VegaBelgeWrapper document = new VegaBelgeWrapper(conStr, lordetra.Production.Utility.UserSettings.Instance.FirmaPrefix, lordetra.Production.Utility.UserSettings.Instance.DonemPrefix, 100))
                            {
                                bool a = document.BelgeSil(docNum, IADE);

                                if (!a)
                                {
                                    return "Belge İptal Edilemedi";
                                }
                            }
                            // The link is removed only after BelgeSil returned true, so a failed
                            // delete leaves it in place for a later try.
                            DeleteIntegrationData(dbName, entaTbl, entafield, headerItem.Id.ToString(), docNum, IADE);
                        }
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString() + " CancelSentReturnedSold");
                }
            }
        }
        /// <summary>
        /// Selects bills with BillState 1 that have at least one line with negative quantity dated
        /// in [startDate, endDate). The text from GetDataIntegrationStatus is appended straight
        /// into the WHERE clause. The grouping includes payment, customer and phone-order columns,
        /// so a bill yields one header for each distinct combination of those values. Customer
        /// comes only from the payment; the address comes from Customer.Address1 or else the phone
        /// order, and only when the payment or phone-order name is not empty. The discount comes
        /// from the payment or else the phone order.
        /// </summary>
        private List<EntSoldHeader> GetReturnedSoldHeaderList(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem,string dbName)
        {
            try
            {
                if (bCon.State != ConnectionState.Open)
                    bCon.Open();
                string sqlQuery1 = GetDataIntegrationStatus(dbName, "BillHeader", startDate, endDate);
                // The left join to Bill with b.Quantity<0 in WHERE keeps only bills that have a
                // returned line in range.
                SqlDataAdapter sqlda = new SqlDataAdapter("SELECT bh.Id,bh.BillType,ISNULL(P.CustomerName,'') as Customer, \r\n                                                 case when ISNULL(P.CustomerName,PO.CustomerName)!= '' then ISNULL(C.Address1,PO.Address) else '' end as Address,\r\n                                                 ISNULL(P.Discount,PO.Discount) as Discount\r\n                                                 FROM BillHeader bh \r\n                                                 left join Bill b on b.HeaderId = bh.Id \r\n                                                 left join Payment P on P.HeaderId = bh.Id \r\n                                                 left join Customer C on C.CustomerName = P.CustomerName \r\n\t\t\t\t\t\t\t\t\t\t\t\t left join PhoneOrderHeader PO on PO.HeaderId=bh.Id\r\n\t\t\t\t\t\t\t\t\t\t\t\t where bh.BillState=1 AND b.Quantity<0 AND b.Date >= @p1 AND b.Date < @p2 " + sqlQuery1 + "\r\n                                                 group by bh.Id,bh.BillState,bh.BillType,P.CustomerName,P.Discount,C.Address1,PO.CustomerName,PO.Address,PO.Discount", bCon);
                sqlda.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                sqlda.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                DataTable dt = new DataTable();
                sqlda.Fill(dt);

                // A null Discount becomes 0; the e-invoice fields read by SendReturnedSold are not
                // set here.
                return dt.Rows.Cast<DataRow>().Select(f => new EntSoldHeader
                {
                    Id = Convert.ToInt32(f["Id"]),
                    CustomerName = f["Customer"].ToString(),
                    CustomerAddress = f["Address"].ToString(),
                    Discount = f["Discount"] == DBNull.Value ? 0 : Convert.ToDecimal(f["Discount"]),
                    BillType = Convert.ToInt32(f["BillType"])
                }).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetReturnedSoldHeaderList");
            }
        }
        /// <summary>
        /// All negative lines of the bill are read, with no date filter, so a line outside the
        /// range of its header is still posted.
        /// </summary>
        private List<EntSold> GetReturnedSoldList(SqlConnection bCon, int HeaderId)
        {
            try
            {
                if (bCon.State != ConnectionState.Open)
                    bCon.Open();
                // This reads only the negative lines of the bill. Price and quantity are made
                // positive below, so each returned line is posted as a return amount.
                SqlDataAdapter sqlda = new SqlDataAdapter("select B.Id,B.ProductName,Options,B.Price,Quantity,P.VatRate,B.Date from Bill B left join Product P on B.ProductId=P.Id where B.HeaderId= @HeaderId and B.Quantity<0 ", bCon);
                sqlda.SelectCommand.Parameters.AddWithValue("@HeaderId", HeaderId);
                DataTable dt = new DataTable();
                sqlda.Fill(dt);

                return dt.Rows.Cast<DataRow>().Select(f => new EntSold
                {
                    Id = Convert.ToInt32(f["Id"]),
                    ProductName = f["ProductName"].ToString(),
                    Options = f["Options"].ToString(),
                    Price = Math.Abs(Convert.ToDecimal(f["Price"])),
                    Quantity = Math.Abs(Convert.ToDecimal(f["Quantity"])),
                    VatRate = Convert.ToInt32(f["VatRate"] == DBNull.Value ? "10" : f["VatRate"]),
                    Date = Convert.ToDateTime(f["Date"])
                }).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetReturnedSoldList");
            }
        }
        /// <summary>
        /// The returned line found here is not limited to the date range, so its time can come from
        /// outside it.
        /// </summary>
        private DateTime GetReturnedSoldDate(SqlConnection bCon, int HeaderId)
        {
            try
            {
                if (bCon.State != ConnectionState.Open)
                    bCon.Open();
                // This takes the date of the lowest-id returned line. ExecuteScalar returns null
                // when the bill has no such line, and then the cast throws.
                SqlCommand cmd = new SqlCommand("select Date from Bill  where HeaderId= @HeaderId and Quantity<0 order by Id asc ", bCon);
                cmd.Parameters.AddWithValue("@HeaderId", HeaderId);
                return (DateTime)cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                // The exception text is kept with the method name appended, matching the other
                // readers.
                throw new Exception(ex.ToString() + " GetReturnedSoldDate");
            }
        }
        #endregion 
    }
}
