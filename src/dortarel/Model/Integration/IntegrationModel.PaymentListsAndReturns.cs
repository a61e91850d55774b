/*
 * Reads payment records from the Payment and PaymentDetails tables over a caller-supplied
 * SqlConnection, turns returned payments into documents through VegaBelgeWrapper, and deletes
 * documents that were sent earlier. The query helpers select payments in the half-open window from
 * startDate up to but not including endDate, add the SQL fragment returned by
 * GetDataIntegrationStatus, and map the rows into EntPaymentHeader or EntPayment objects.
 * SendReturnedPayment builds one document for each returned payment and records the link with
 * InsertIntegrationData. The two cancel methods find that link with GetDocNum, delete the document
 * and then delete the link. The three top-level methods serialize on the shared myLock, and every
 * helper except GetBankOrCustomerAcoount opens the connection itself when it is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using Vega.Belge.Wrapper;
using lordetra.Production.Utility;


namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        /// <summary>
        /// Deletes the TAHSILAT documents recorded for payments in the window. It returns null when
        /// it has nothing to do, when all deletions succeed, or when an exception has already been
        /// shown in a message box. It returns the error text as soon as one deletion fails, so the
        /// payments later in the list are left untouched.
        /// </summary>
        private string CancelSentPayment(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, DateTime endTimeOfDay)
        {
            // Holding myLock stops this method from interleaving with SendReturnedPayment and
            // CancelSentReturnedPayment on the same integration records.
            lock (myLock)
            {
                var PrimaryKeyField_ = "Payment";
                // The table name "Payment" and its key column name together form the lookup key
                // for GetDocNum and DeleteIntegrationData.
                var PrimaryKeyField = GetPrimaryKeyName(bCon, PrimaryKeyField_);
                var sentCols = new List<string>();

                // Passing true selects the cancel query, which drops the detail-count and sum
                // checks, so every payment with a positive amount in the window is a candidate.
                // The extra filter then keeps only rows whose calendar day is not after endDate's
                // day.
                var dList = GetPaymentList(bCon, startDate, endDate, branchItem, dbName, true).Where(x => x.PaymentTime.Date <= endDate.Date).ToList();
                if (dList.Count > 0)
                {
                    try
                    {

                        foreach (var pItem in dList)
                        {
                            // A document number of 0 or less means no document is recorded for
                            // this payment, so the payment is skipped.
                            int belgeNo = GetDocNum(dbName, PrimaryKeyField_, PrimaryKeyField, pItem.Id.ToString(), TAHSILAT);
                            if (belgeNo>0)
                            {
                                // A new wrapper is created and disposed for each document, so a
                                // failure on one payment cannot leave a wrapper open for the next.
                                using (VegaBelgeWrapper w = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                                {
                                    // When the delete reports false, the method returns before
                                    // DeleteIntegrationData runs, so the link stays in place and a
                                    // later cancel can retry. Payments already handled in this
                                    // loop stay deleted.
                                    var result = w.BelgeSil(belgeNo, TAHSILAT);
                                    if (!result)
                                    {
                                        return "Belge İptal Edilemedi";
                                    }
                                }

                                // The link is removed only after the document delete has
                                // succeeded. If the order were reversed, a failed delete would
                                // leave a document that GetDocNum could no longer find.
                                DeleteIntegrationData(dbName, PrimaryKeyField_, PrimaryKeyField, pItem.Id.ToString(), belgeNo, TAHSILAT);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Ödeme Belgesi İptal Edilemedi\n" + ex, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                    }
                }
                // The try sits inside the Count check, so this null is also returned after an
                // exception has been reported.
                return null;
            }
          
        }
        /// <summary>
        /// Returns payment headers in the window, together with the method and detail of their
        /// joined PaymentDetails row. With bIptalSorgusu false, a payment is kept only if it has
        /// exactly one detail row and that row's Amount equals the header total. For example, cash
        /// 80 plus discount 20 matches a single detail row of 100. With bIptalSorgusu true, the
        /// left join returns one row for each detail row, so a payment with several details appears
        /// several times.
        /// </summary>
        private List<EntPaymentHeader> GetPaymentList(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, bool bIptalSorgusu = false)
        {
            try
            {
                // A closed connection is opened here and left open for the caller.
                if (bCon.State != ConnectionState.Open) { bCon.Open(); }
                // The returned string is appended directly after the time condition, so it must be
                // empty or a complete SQL condition that starts with AND or a similar connector.
                string dataIntegrationStatus = GetDataIntegrationStatus(dbName, "Payment", startDate, endDate);
                
                SqlDataAdapter adapter =new SqlDataAdapter();
                // The amount columns are wrapped in ISNULL, so the Convert.ToDecimal calls below
                // receive 0 rather than DBNull for empty amounts.
                if(!bIptalSorgusu)
                    adapter = new SqlDataAdapter(@"select P.Id,ISNULL(P.CashPayment,0) as CashPayment,ISNULL(P.CreditPayment,0) as CreditPayment,ISNULL(P.TicketPayment,0) as TicketPayment,ISNULL(P.OnlinePayment,0) as OnlinePayment,ISNULL(P.Discount,0) as Discount,P.TableNo,P.CustomerName,
                PD.PaymentMethod, PD.PaymentDetail, P.FastSale,P.PaymentTime from Payment P
                left join PaymentDetails PD on P.Id = PD.PaymentId
                Where 1=1 AND (P.CashPayment > 0 OR P.CreditPayment > 0 OR P.TicketPayment > 0 OR P.OnlinePayment > 0 OR P.Discount > 0) 
                AND (select Count(Id) from PaymentDetails where PaymentId=P.Id)  = 1
                AND (ISNULL(P.CashPayment,0)+ISNULL(P.CreditPayment,0) +ISNULL(P.TicketPayment,0) +ISNULL(P.OnlinePayment,0) +ISNULL(P.Discount,0)) =  (select SUM(Amount) from PaymentDetails where PaymentId=P.Id)
			    AND P.PaymentTime>=@p1 AND P.PaymentTime<@p2 " + dataIntegrationStatus, bCon);
                else
                    adapter = new SqlDataAdapter(@"select P.Id,ISNULL(P.CashPayment,0) as CashPayment,ISNULL(P.CreditPayment,0) as CreditPayment,ISNULL(P.TicketPayment,0) as TicketPayment,ISNULL(P.OnlinePayment,0) as OnlinePayment,ISNULL(P.Discount,0) as Discount,P.TableNo,P.CustomerName,
                PD.PaymentMethod, PD.PaymentDetail, P.FastSale,P.PaymentTime from Payment P
                left join PaymentDetails PD on P.Id = PD.PaymentId
                Where 1=1 AND (P.CashPayment > 0 OR P.CreditPayment > 0 OR P.TicketPayment > 0 OR P.OnlinePayment > 0 OR P.Discount > 0) 
                AND P.PaymentTime>=@p1 AND P.PaymentTime<@p2 " + dataIntegrationStatus, bCon);
                 
                // @p1 is inclusive and @p2 is exclusive, so a payment stamped exactly at endDate
                // belongs to the next window.
                adapter.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                adapter.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                // A timeout of 0 lets the fill run without a time limit.
                adapter.SelectCommand.CommandTimeout = 0;
                DataTable dTable = new DataTable();
                adapter.Fill(dTable);
                    // PaymentMethod and PaymentDetail come from the left join. A payment with no
                    // detail row therefore gets empty strings from DBNull.ToString().
                    return (from DataRow f in dTable.Rows
                            select new EntPaymentHeader
                            {
                                Id = Convert.ToInt32(f["Id"]),
                                CashPayment = Convert.ToDecimal(f["CashPayment"]),
                                CreditPayment = Convert.ToDecimal(f["CreditPayment"]),
                                TicketPayment = Convert.ToDecimal(f["TicketPayment"]),
                                OnlinePayment = Convert.ToDecimal(f["OnlinePayment"]),
                                Discount = Convert.ToDecimal(f["Discount"]),
                                CustomerName = f["CustomerName"].ToString(),
                                TableNo = f["TableNo"].ToString(),
                                PaymentMethod = f["PaymentMethod"].ToString(),
                                PaymentDetail = f["PaymentDetail"].ToString(),
                                FastSale = Convert.ToInt32(f["FastSale"]),
                                PaymentTime = Convert.ToDateTime(f["PaymentTime"])
                            }).ToList();
              
                
            }
            catch (Exception e)
            {
                // The original exception text, including its stack trace, is kept in the message,
                // and the method name is appended so callers can tell which query failed.
                throw new Exception(e.ToString() + " GetPaymentList");
            }
        }
        /// <summary>
        /// Returns the distinct customer names of payments whose TableNo is 'DEBIT' and which have
        /// a positive cash, credit or ticket amount in the window. Online amounts are not part of
        /// this filter.
        /// </summary>
        private List<String> GetDebitPaymentCustomer(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName)
        {
            try
            {
                List<String> cList = new List<String>();
                if (bCon.State != ConnectionState.Open) bCon.Open();
                string dataIntegrationStatus = GetDataIntegrationStatus(dbName, "Payment", startDate, endDate);
                // The GROUP BY collapses repeated customer names, so each name appears once in the
                // list.
                SqlDataAdapter adapter = new SqlDataAdapter(@"select CustomerName from Payment P Where 1=1 AND (P.CashPayment>0 OR P.CreditPayment>0 OR P.TicketPayment>0) AND P.TableNo='DEBIT' AND P.PaymentTime>=@p1 AND P.PaymentTime<@p2 " + dataIntegrationStatus + " group by P.CustomerName ", bCon);
                adapter.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                adapter.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                DataTable dTable = new DataTable();
                adapter.Fill(dTable);
                foreach (DataRow row in dTable.Rows)
                {
                    cList.Add(row["CustomerName"].ToString());
                }
                return cList;
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString() + " GetDebitPaymentCustomer");
            }
        }
        /// <summary>
        /// Returns the distinct names of customers on fast-sale payments that are not 'DEBIT' and
        /// have a positive cash, credit, ticket or online amount in the window.
        /// </summary>
        private List<String> GetPaymentCustomer(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName)
        {
            try
            {
                List<String> cList = new List<String>();
                if (bCon.State != ConnectionState.Open) bCon.Open();
                string dataIntegrationStatus = GetDataIntegrationStatus(dbName, "Payment", startDate, endDate);
                // FastSale is compared with the string '1', which SQL Server converts for the
                // comparison. Grouping by CustomerName keeps one entry per name.
                SqlDataAdapter adapter = new SqlDataAdapter(@"select CustomerName from Payment P Where 1=1 AND (P.CashPayment>0 OR P.CreditPayment>0 OR P.TicketPayment>0 OR P.OnlinePayment>0) AND P.TableNo!='DEBIT' AND P.FastSale='1' AND (CustomerName!='' OR CustomerName!=null) AND P.PaymentTime>=@p1 AND P.PaymentTime<@p2 " + dataIntegrationStatus + " group by P.CustomerName ", bCon);
                adapter.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                adapter.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                DataTable dTable = new DataTable();
                adapter.Fill(dTable);
                foreach (DataRow row in dTable.Rows)
                {
                    cList.Add(row["CustomerName"].ToString());
                }
                return cList;
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString() + " GetPaymentCustomer");
            }
        }
        /// <summary>
        /// Returns one date for each calendar day in the window that has a non-debit payment with a
        /// positive amount. For example, payments at 09:15 and 21:40 on the same day give a single
        /// entry at midnight of that day.
        /// </summary>
        private List<DateTime> GetPaymentDateGroup(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName)
        {
            try
            {
                List<DateTime> dList = new List<DateTime>();
                if (bCon.State != ConnectionState.Open) bCon.Open();
                string dataIntegrationStatus = GetDataIntegrationStatus(dbName, "Payment", startDate, endDate);
                // Style 126 formats PaymentTime in ISO 8601, and VARCHAR(10) cuts it to the
                // year-month-day part. Grouping on that text merges all times of one day.
                SqlDataAdapter adapter = new SqlDataAdapter(@"select CONVERT(VARCHAR(10), P.PaymentTime, 126) as PaymentTime from Payment P Where Debit = 0 AND(P.CashPayment > 0 OR P.CreditPayment > 0 OR P.TicketPayment > 0 or P.OnlinePayment > 0) AND P.PaymentTime >= @p1 AND P.PaymentTime < @p2  " + dataIntegrationStatus + " group by CONVERT(VARCHAR(10), P.PaymentTime, 126) ", bCon);
                adapter.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                adapter.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                DataTable dTable = new DataTable();
                adapter.Fill(dTable);
                foreach (DataRow row in dTable.Rows)
                {
                    // The day text is parsed back into a DateTime whose time part is midnight.
                    dList.Add(Convert.ToDateTime(row["PaymentTime"]));
                }
                return dList;
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString() + " GetPaymentDateGroup");
            }
        }
        /// <summary>
        /// Looks up the PaymentAccount configured for a payment method name and returns 0 when no
        /// row matches. SendReturnedPayment treats 0 as a signal to fall back to the branch bank.
        /// </summary>
        private int GetBankOrCustomerAcoount(SqlConnection bCon, string payDetail, int payId)
        {
            try
            {
                // This method does not open bCon, so the caller must pass a connection that is
                // already open.
                var sqlCommand = new SqlCommand("select PaymentAccount from PaymentMethods WHERE  PaymentMethod=@p1 ", bCon);
                sqlCommand.Parameters.AddWithValue("@p1", payDetail ?? string.Empty);
                var result = sqlCommand.ExecuteScalar();
                // ExecuteScalar returns null when no row matches, and that case maps to 0.
                if (result != null)
                {
                    return Convert.ToInt32(result);
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString() + " GetBankOrCustomerAccount");
            }
        }
        /// <summary>
        /// Sets LN to 1 and KARTADI to bankName on the rows of a table whose name is built from
        /// companyPrefix and periodPrefix, for the rows whose EVRAKNO equals belgeNo. A null
        /// bankName is written as an empty string.
        /// </summary>
        private void UpdateVisaGiris(SqlConnection bCon, int belgeNo, string bankName)
        {
            try
            {
                if (bCon.State != ConnectionState.Open) { bCon.Open(); }
                // Only the table name is concatenated. The values are passed as parameters.
                SqlCommand command = new SqlCommand(@"UPDATE " + companyPrefix + periodPrefix + "TBLVISAGIRIS SET LN=1 ,KARTADI=@p1 WHERE EVRAKNO=@p2", bCon);
                command.Parameters.AddWithValue("@p1", bankName ?? string.Empty);
                command.Parameters.AddWithValue("@p2", belgeNo);
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString() + " UpdateVisaGiris");
            }
        }
        /// <summary>
        /// Returns BLOKEGUN from the first agreement row for the bank whose date range includes
        /// vade, or 0 when no range covers it.
        /// </summary>
        private int VadeSuresiGetir(SqlConnection bCon, int bankId, DateTime vade)
        {
            try
            {
                if (bCon.State != ConnectionState.Open) { bCon.Open(); }
                // This table name uses only companyPrefix, without periodPrefix. Both ends of the
                // date range are inclusive because @p2 is compared with <= and >=.
                var comm = new SqlCommand(@"SELECT TOP(1) BLOKEGUN FROM " + companyPrefix + @"TBLBNKKARTANLASMAHAREKET WHERE BANKANO=@p1 AND BASLANGICTARIHI<=@p2 AND BITISTARIHI>=@p2", bCon);
                comm.Parameters.AddWithValue("@p1", bankId);
                comm.Parameters.AddWithValue("@p2", vade);
                var result = comm.ExecuteScalar();
                // A missing row yields null from ExecuteScalar and maps to 0 days.
                if (result != null)
                {
                    return Convert.ToInt32(result);
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString() + " VadeSuresiGetir");
            }
        }
        /// <summary>
        /// Returns the PaymentTime of one payment by Id.
        /// </summary>
        private DateTime GetPaymentDate(SqlConnection bCon, int payId)
        {
            try
            {
                if (bCon.State != ConnectionState.Open) bCon.Open();
                SqlCommand command = new SqlCommand("select PaymentTime from Payment ", bCon);
                // payId is an int, so the text added here can only be digits and an optional minus
                // sign.
                command.CommandText += " where Id= " + payId + " order by Id desc ";
                // When no row exists, ExecuteScalar returns null and the cast throws. The catch
                // below wraps that exception like any other.
                return (DateTime)(command.ExecuteScalar());
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString() + " GetSoldDate");
            }
        }

        /// <summary>
        /// Returns payment headers that are split across more than one detail row. The inner join
        /// on the grouped PaymentDetails keeps only PaymentIds with a count above 1. Unlike
        /// GetPaymentList, the sum check here includes Debit. For example, cash 60 plus credit 40
        /// plus debit 0 matches two detail rows of 60 and 40.
        /// </summary>
        private List<EntPaymentHeader> GetPartialPaymentList(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName)
        {
            try
            {
                if (bCon.State != ConnectionState.Open) bCon.Open();
                string dataIntegrationStatus = GetDataIntegrationStatus(dbName, "Payment", startDate, endDate);
                
                // The query selects no PaymentMethod or PaymentDetail, because those differ per
                // detail row. The mapping below leaves them at their defaults.
                SqlDataAdapter adapter = new SqlDataAdapter(@"select P.Id,ISNULL(P.CashPayment,0) as CashPayment,ISNULL(P.CreditPayment,0) as CreditPayment,ISNULL(P.TicketPayment,0) as TicketPayment,ISNULL(P.OnlinePayment,0) as OnlinePayment,ISNULL(P.Discount,0) as Discount,P.TableNo,P.CustomerName,
            P.FastSale,P.PaymentTime from Payment P
            JOIN (
                SELECT PaymentId, COUNT(Id) AS DetailCount, SUM(Amount) AS TotalAmount
                FROM PaymentDetails 
                GROUP BY PaymentId
                HAVING COUNT(Id) > 1
            ) PD ON P.Id = PD.PaymentId
            Where 1=1 --and  (select Count(Id) from PaymentDetails where PaymentId=P.Id) > 1
            AND ((ISNULL(P.CashPayment,0)> 0) or (ISNULL(P.CreditPayment,0)> 0) or (ISNULL(P.TicketPayment,0)> 0) or (ISNULL(P.OnlinePayment,0)> 0) or (ISNULL(P.Discount,0) > 0))
            AND (ISNULL(P.CashPayment,0)+ISNULL(P.CreditPayment,0) +ISNULL(P.TicketPayment,0) +ISNULL(P.OnlinePayment,0) +ISNULL(P.Discount,0)+ ISNULL(P.Debit,0)) =  (select SUM(Amount) from PaymentDetails where PaymentId=P.Id)
			AND P.PaymentTime>=@p1 AND P.PaymentTime<@p2 " + dataIntegrationStatus, bCon);
                
                adapter.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                adapter.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                DataTable dTable = new DataTable();
                adapter.Fill(dTable);
       
                    // Each payment appears once here, because the joined subquery has one row per
                    // PaymentId.
                    return (from DataRow f in dTable.Rows
                            select new EntPaymentHeader
                            {
                                Id = Convert.ToInt32(f["Id"]),
                                CashPayment = Convert.ToDecimal(f["CashPayment"]),
                                CreditPayment = Convert.ToDecimal(f["CreditPayment"]),
                                TicketPayment = Convert.ToDecimal(f["TicketPayment"]),
                                OnlinePayment = Convert.ToDecimal(f["OnlinePayment"]),
                                Discount = Convert.ToDecimal(f["Discount"]),
                                CustomerName = f["CustomerName"].ToString(),
                                TableNo = f["TableNo"].ToString(),
                                FastSale = Convert.ToInt32(f["FastSale"]),
                                PaymentTime = Convert.ToDateTime(f["PaymentTime"])
                            }).ToList();

                
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString() + " GetPaymentList");
            }
        }
        /// <summary>
        /// Loads every detail row of one payment, including its PaymentTime. Amount is made
        /// positive with Math.Abs, so a return row of -25 is read as 25.
        /// </summary>
        private List<EntPayment> GetPaymentDetailList(SqlConnection bCon, int PaymentId)
        {
            try
            {
                if (bCon.State != ConnectionState.Open) bCon.Open();

                SqlDataAdapter adapter = new SqlDataAdapter(@"select * from PaymentDetails where PaymentId= " + PaymentId, bCon);
                DataTable dTable = new DataTable();
                adapter.Fill(dTable);
                // Math.Abs makes the amounts usable as document row prices without a sign check by
                // the caller.
                return (from DataRow f in dTable.Rows
                        select new EntPayment
                        {
                            Id = Convert.ToInt32(f["Id"]),
                            PaymentId = Convert.ToInt32(f["PaymentId"]),
                            PaymentMethod = f["PaymentMethod"].ToString(),
                            PaymentDetail = f["PaymentDetail"].ToString(),
                            Amount = Math.Abs(Convert.ToDecimal(f["Amount"])),
                            PaymentTime = Convert.ToDateTime(f["PaymentTime"])
                        }).ToList();
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString() + " GetReturnedPaymentList");
            }
        }

        /// <summary>
        /// Creates one document for each returned payment in the window and records the link for
        /// it. The method returns one message for each document whose link was stored. A failure
        /// inside the try is reported for that payment only, and the loop goes on to the next
        /// payment.
        /// </summary>
        private List<String> SendReturnedPayment(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, DateTime endTimeOfDay, bool checkCommonCustomer,
           bool hataMsjVer)
        {
            // The lock covers the whole loop, so the two cancel methods cannot run while documents
            // are being created.
            lock (myLock)
            {
                var PrimaryKeyField_ = "Payment";
                var PrimaryKeyField = GetPrimaryKeyName(bCon, PrimaryKeyField_);
                var sentCols = new List<string>();
                // Returned payments are those with a negative amount in the window. Their amounts
                // arrive as positive values.
                var dList = GetReturnedPaymentHeaderList(bCon, startDate, endDate, branchItem, dbName);
                foreach (var pItem in dList)
                {
                    // This list is used only to check that the payment has detail rows. Payments
                    // without any are skipped before a wrapper is created.
                    var pList = GetReturnedPaymentList(bCon, pItem.Id);
                    if (pList.Count > 0)
                    {
                        try
                        {
                            using (VegaBelgeWrapper w = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                // The header and every row are added to the same wrapper and saved
                                // together by BelgeKaydet further down.
                                VegaBelgeBaslik b = new VegaBelgeBaslik();
                                // Customer choice: a non-empty name goes through
                                // SaveOrGetCustomer. An empty name maps to PaketCustomer when
                                // checkCommonCustomer is set and to SefCustomer otherwise, because
                                // the inner else branch is reached only when checkCommonCustomer
                                // is false.
                                if (string.IsNullOrEmpty(pItem.CustomerName) & checkCommonCustomer)
                                    b.CariNo = branchItem.PaketCustomer.IND;
                                else
                                    if (!string.IsNullOrEmpty(pItem.CustomerName))
                                    b.CariNo = SaveOrGetCustomer(pItem.CustomerName, "", branchItem);
                                else
                                {
                                    if (checkCommonCustomer)
                                        b.CariNo = branchItem.PaketCustomer.IND;
                                    else
                                        b.CariNo = branchItem.SefCustomer.IND;
                                }
                                // TAHSILATIADE is also the type passed to InsertIntegrationData
                                // and later to GetDocNum, which lets CancelSentReturnedPayment
                                // find this document.
                                b.Izahat = TAHSILATIADE;
                                // The comparison uses only the time of day. With startDate at
                                // 06:00, a payment at 02:30 is dated at startDate, while a payment
                                // at 14:00 keeps its own time.
                                if (startDate.TimeOfDay > pItem.PaymentTime.TimeOfDay)
                                    b.Tarih = startDate;
                                else
                                    b.Tarih = pItem.PaymentTime;
                                b.AltNot = "";
                                b.OzelKod1 = branchItem.Branch.SUBEADI;
                                b.OzelKod2 = branchItem.Case.KASAADI;
                                b.OzelKod3 = "";
                                b.OzelKod4 = "";
                                b.OzelKod5 = "SEFIM";
                                b.OzelKod6 = "";
                                b.BelgeAlSat = VegaBelgeHareketTipi.SATIS;
                                w.BelgeEkle(b);
                                // The rows are read again with PaymentTime here. They are still
                                // matched to pItem.Id.
                                var payList = GetPaymentDetailList(bCon, pItem.Id);

                                // Rows whose method matches none of the branches below add no line
                                // to the document.
                                foreach (var pay in payList)
                                {
                                    VegaBelgeHareket h = new VegaBelgeHareket();
                                    h.Aciklama = pay.PaymentDetail ?? "YOK";
                                    h.Fiyat = pay.Amount;
                                    h.Kur = 1;
                                    h.ParaBirimi = "TL";
                                    // Each row uses the same date rule as the header, so the rows
                                    // and the header get the same date.
                                    if (startDate.TimeOfDay > pItem.PaymentTime.TimeOfDay)
                                        h.Tarih = startDate;
                                    else
                                        h.Tarih = pItem.PaymentTime;
                                    h.Vade = 0;
                                    // Methods are matched by exact string, so any difference in
                                    // spelling or case falls through to the skip case.
                                    if (pay.PaymentMethod == "Nakit")
                                    {
                                        h.Izahat = Nakit;
                                        w.SatirEkle(h);
                                    }
                                    else if (pay.PaymentMethod == "Kredi Kartı")
                                    {
                                        var paymentAccount = 0;
                                        // A detail that is empty or "YOK" goes straight to the
                                        // branch bank. Otherwise the method's configured account
                                        // is used, and the branch bank is the fallback when that
                                        // lookup returns 0.
                                        if (!string.IsNullOrEmpty(pay.PaymentDetail) && pay.PaymentDetail != "YOK")
                                        {
                                            paymentAccount = GetBankOrCustomerAcoount(bCon, pay.PaymentDetail, pay.PaymentId);
                                            if (paymentAccount <= 0)
                                            {
                                                paymentAccount = branchItem.Bank.IND;
                                            }
                                        }
                                        else
                                        {
                                            paymentAccount = branchItem.Bank.IND;
                                        }
                                        h.Izahat = Visa;
                                        h.BankaId = paymentAccount;
                                        w.SatirEkle(h);
                                    }
                                    else if (pay.PaymentMethod == "Yemek Kartı" || pay.PaymentMethod == "Yemek Çeki")
                                    {
                                        // Meal-card and meal-voucher rows share the same Izahat
                                        // value.
                                        h.Izahat = YemekKarti;
                                        w.SatirEkle(h);
                                    }
                                    else if (pay.PaymentMethod == "Online")
                                    {
                                        // Online rows are posted with the same Izahat value as
                                        // meal cards.
                                        h.Izahat = YemekKarti;
                                        w.SatirEkle(h);
                                    }
                                    else if (pay.PaymentMethod == "İndirim")
                                    {
                                        h.Izahat = YemekKarti;
                                        h.Aciklama = "İndirim";
                                    }
                                }
                                // The value returned by the save is stored as the document number
                                // that the cancel methods later read back through GetDocNum.
                                var receiptId = w.BelgeKaydet();
                                // The header date is passed twice and the amount is passed as 0.
                                // The link is keyed by table name, key column and payment Id.
                                var ret = InsertIntegrationData(dbName, PrimaryKeyField_, PrimaryKeyField, pItem.Id.ToString(), receiptId, TAHSILATIADE, b.Tarih, b.Tarih, 0.0M);
                                if (ret > 0)
                                {
                                    // The same message text is added once for each stored link, so
                                    // the list's Count equals the number of documents recorded in
                                    // this run.
                                    sentCols.Add("Ödemeler İşlendi");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // hataMsjVer chooses between an interactive message box and a line
                            // written with WriteToFile. Either way, the exception does not leave
                            // this method.
                            if (hataMsjVer)
                                MessageBox.Show("Ödeme İade Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme İade Belgesi Oluşturulamadı");
                        }
                    }

                }
                // An empty list means no link was stored, either because there were no returned
                // payments or because every one of them failed.
                return sentCols;
            }
        }

        /// <summary>
        /// Deletes the TAHSILATIADE documents recorded for returned payments in the window. It
        /// returns null on success and the error text on the first failed delete. Any exception is
        /// rethrown wrapped, and leaving the lock block releases myLock.
        /// </summary>
        private string CancelSentReturnedPayment(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, DateTime endTimeOfDay)
        {
            lock (myLock)
            {
                try
                {
                    var PrimaryKeyField_ = "Payment";
                    var PrimaryKeyField = GetPrimaryKeyName(bCon, PrimaryKeyField_);
                    var sentCols = new List<string>();
                    // The same header query as SendReturnedPayment is used, so only payments that
                    // are still returns in this window are looked up.
                    var dList = GetReturnedPaymentHeaderList(bCon, startDate, endDate, branchItem, dbName);


                    foreach (var pItem in dList)
                    {

                        // GetDocNum is given the same key and type that SendReturnedPayment
                        // stored, and a result of 0 or less means nothing was sent for this
                        // payment.
                        int belgeNo = GetDocNum(dbName, PrimaryKeyField_, PrimaryKeyField, pItem.Id.ToString(), TAHSILATIADE);
                        if (belgeNo > 0)
                        {
                            using (VegaBelgeWrapper w = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                // When the delete reports false, the method returns before
                                // removing the link, so that link can be found again by a later
                                // run.
                                var result = w.BelgeSil(belgeNo, TAHSILATIADE);
                                if (!result)
                                {
                                    return "Belge İptal Edilemedi";
                                }
                            }

                            // The link is removed only after the document has been deleted.
                            DeleteIntegrationData(dbName, PrimaryKeyField_, PrimaryKeyField, pItem.Id.ToString(), belgeNo, TAHSILATIADE);
                        }

                    }
                    return null;
                }
                catch (Exception e)
                {
                    // Unlike CancelSentPayment, the error is passed to the caller instead of being
                    // shown here.
                    throw new Exception(e.ToString() + " CancelSentReturnedPayment");
                }
            }
        }
        /// <summary>
        /// Selects non-debit payments in the window that have a negative amount. Fast sales take
        /// the customer name from Payment and the address from Customer, matched by name. Other
        /// payments take both from PhoneOrderHeader through HeaderId.
        /// </summary>
        private List<EntPaymentHeader> GetReturnedPaymentHeaderList(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName)
        {
            try
            {
                if (bCon.State != ConnectionState.Open) bCon.Open();
                // The fragment is appended after the time condition, like in the other header
                // queries.
                string dataIntegrationStatus = GetDataIntegrationStatus(dbName, "Payment", startDate, endDate);
                // The amount columns are read with ISNULL here, so a NULL amount is read as 0.
                SqlDataAdapter adapter = new SqlDataAdapter(@"select P.Id,ISNULL(P.CashPayment,0) as CashPayment,ISNULL(P.CreditPayment,0) as CreditPayment,ISNULL(P.TicketPayment,0) as TicketPayment,ISNULL(P.OnlinePayment,0) as OnlinePayment,ISNULL(P.Discount,0) as Discount,P.PaymentTime,
                                                    case when P.FastSale=1 then P.CustomerName else PO.CustomerName end as CustomerName,
                                                    case when P.FastSale=1 then C.Address1 else PO.Address end as CustomerAddress from Payment P 
                                                    left join PhoneOrderHeader PO on PO.HeaderId=P.HeaderId
                                                    left join Customer C on C.CustomerName=P.CustomerName Where Debit=0 AND (P.CashPayment<0 OR P.CreditPayment<0 OR P.TicketPayment<0 OR P.OnlinePayment<0 OR P.Discount<0) AND PaymentTime>=@p1 AND PaymentTime<@p2 " + dataIntegrationStatus, bCon);
                adapter.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                adapter.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                DataTable dTable = new DataTable();
                adapter.Fill(dTable);

                // The four payment amounts are turned positive with Math.Abs. For example, a
                // CashPayment of -40 becomes 40.
                return (from DataRow f in dTable.Rows
                        select new EntPaymentHeader
                        {
                            Id = Convert.ToInt32(f["Id"]),
                            CashPayment = Math.Abs(Convert.ToDecimal(f["CashPayment"])),
                            CreditPayment = Math.Abs(Convert.ToDecimal(f["CreditPayment"])),
                            TicketPayment = Math.Abs(Convert.ToDecimal(f["TicketPayment"])),
                            OnlinePayment = Math.Abs(Convert.ToDecimal(f["OnlinePayment"])),
                            Discount = Convert.ToDecimal(f["Discount"]),
                            CustomerName = f["CustomerName"].ToString(),
                            CustomerAddress = f["CustomerAddress"].ToString(),
                            PaymentTime = Convert.ToDateTime(f["PaymentTime"])
                        }).ToList();

            }
            catch (Exception e)
            {
                throw new Exception(e.ToString() + " GetReturnedPaymentHeaderList");
            }
        }

        /// <summary>
        /// Loads the detail rows of one payment with positive amounts but without PaymentTime.
        /// SendReturnedPayment uses it only to test whether any rows exist.
        /// </summary>
        private List<EntPayment> GetReturnedPaymentList(SqlConnection bCon, int PaymentId)
        {
            try
            {
                if (bCon.State != ConnectionState.Open) bCon.Open();

                SqlDataAdapter adapter = new SqlDataAdapter(@"select * from PaymentDetails where PaymentId= " + PaymentId + " ", bCon);
                DataTable dTable = new DataTable();
                adapter.Fill(dTable);
                // A payment with no detail rows gives an empty list, not null.
                return (from DataRow f in dTable.Rows
                        select new EntPayment
                        {
                            Id = Convert.ToInt32(f["Id"]),
                            PaymentId = Convert.ToInt32(f["PaymentId"]),
                            PaymentMethod = f["PaymentMethod"].ToString(),
                            PaymentDetail = f["PaymentDetail"].ToString(),
                            Amount = Math.Abs(Convert.ToDecimal(f["Amount"]))

                        }).ToList();
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString() + " GetReturnedPaymentList");
            }
        }
        /// <summary>
        /// Returns the PaymentTime of a returned payment by Id, using the same query as
        /// GetPaymentDate.
        /// </summary>
        private DateTime GetReturnedPaymentDate(SqlConnection bCon, int payId)
        {
            try
            {
                if (bCon.State != ConnectionState.Open) bCon.Open();
                SqlCommand command = new SqlCommand("select PaymentTime from Payment ", bCon);
                command.CommandText += " where Id= " + payId + " order by Id desc ";
                // When no payment has this Id, the null result fails the cast and is rethrown
                // below with this method's name appended.
                return (DateTime)(command.ExecuteScalar());
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString() + " GetReturnedPaymentDate");
            }
        }
    }
}
