/*
 * Reads sales from a branch database over a caller-supplied SqlConnection, keeping only bills with
 * no discount and no debit. Take-away bills (BillType 2 with a phone-order deliverer) are read in
 * two modes chosen by isOkcClosed. When it is false, closed bills (BillState 1) reach their
 * payments by header id; when it is true, open bills (BillState 0) reach deliverer-level payments
 * stored with HeaderId 0. The header query groups these sales per day, e-invoice type, invoice
 * number and customer, and the id queries return matching bill header ids for a single day. The
 * line queries sum item and option quantities per day, either for an id list or for a date window.
 * All queries except the id-list line query append the SQL fragment from GetDataIntegrationStatus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        /// <summary>
        /// Returns one EntSoldHeader per distinct bill type, day, discount, debit, e-invoice type,
        /// invoice number, customer id and, unless checkCommonCustomer, customer name and address.
        /// Only take-away bills with a deliverer, zero discount and debit, and a payment in the
        /// range qualify. Style 126 cut to 10 characters keeps only the day, so payments at
        /// different times of one day share a row. UUID, Alias, STATUS and integrationfolder are
        /// SELECT constants, so each header comes back with empty UUID and Alias and with status
        /// and folder -1.
        /// </summary>
        private List<EntSoldHeader> GetSoldHeaderListBatchTakeAwayWithoutDiscountAndDebit(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, bool isOkcClosed, bool checkCommonCustomer)
        {
            List<EntSoldHeader> list = new List<EntSoldHeader>();
            try
            {
                // Opens the connection only when needed and never closes it, so bCon stays owned
                // and open for the caller after the fill.
                if (bCon.State != ConnectionState.Open)
                    bCon.Open();
                string getTotalQuantity;
                // The returned text is concatenated into the WHERE clause just before GROUP BY, so
                // it must be empty or a fragment that can follow the last condition, such as one
                // starting with AND.
                getTotalQuantity = GetDataIntegrationStatus(dbName, "BillHeader", startDate, endDate);

                SqlDataAdapter da;
                // Open-bill mode pairs a phone order with a deliverer payment by deliverer name
                // and by the order's assign day matching the payment day, both reduced to
                // yyyy-mm-dd text.
                if (isOkcClosed)
                {
                    // With checkCommonCustomer the name and address are empty literals kept out of
                    // GROUP BY, so all customers of one day fold together and split only by
                    // customer id, invoice number and e-invoice type.
                    if (checkCommonCustomer)
                    {
                        // The PaymentTime range test sits on a left-joined table, so a bill with
                        // no matching payment drops out because NULL fails both comparisons.
                        da = new SqlDataAdapter(@"SELECT bh.BillType,
                        '' as Customer,
                        '' as Address,
                        ISNULL(P.Discount,0) + ISNULL(PO.Discount,0) as Discount, 
                        ISNULL(P.Debit,0) as Debit,
                        Convert(varchar(10),P.PaymentTime,126) as Date,
                        ISNULL(P.EFaturaTipi,0) EFatura, null UUID, P.InvoiceNo, null Alias, -1 STATUS, -1 integrationfolder, ISNULL(C.Id, 0) CustomerId 
                        FROM BillHeader bh 
                        left join Bill b on b.HeaderId = bh.Id 
                        left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                        left join Payment P on P.Deliverer = PO.Deliverer and P.HeaderId=0 and Convert(varchar(10),PO.AssignDate,126)=Convert(varchar(10),P.PaymentTime,126)
                        left join Customer C on C.CustomerName = P.CustomerName 
                        where ((bh.BillState=0 AND bh.BillType=2 AND ISNULL(PO.Deliverer,'')<>'')) and b.Quantity>=0
                        and ISNULL(P.Discount,0)=0 and ISNULL(PO.Discount,0)=0  and ISNULL(P.Debit,0)=0 and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + getTotalQuantity + @" group by bh.BillState,bh.BillType,
                        ISNULL(P.Discount,0) + ISNULL(PO.Discount,0),
                        P.Debit,ISNULL(P.EFaturaTipi,0), P.InvoiceNo, ISNULL(C.Id, 0),
                        Convert(varchar(10),P.PaymentTime,126)", bCon);
                    }
                    else
                    {
                        // Customer prefers the payment's name and falls back to the phone order's;
                        // Address prefers the matched Customer.Address1 and falls back to the
                        // phone order's address. The same CASE expressions are repeated in GROUP
                        // BY because SQL Server requires selected non-aggregate expressions to be
                        // grouped.
                        da = new SqlDataAdapter(@"SELECT bh.BillType,
                        case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end as Customer,
				        case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end as Address,
                        ISNULL(P.Discount,0) + ISNULL(PO.Discount,0) as Discount, 
                        ISNULL(P.Debit,0) as Debit,
                        Convert(varchar(10),P.PaymentTime,126) as Date,
                        ISNULL(P.EFaturaTipi,0) EFatura, null UUID, P.InvoiceNo, null Alias, -1 STATUS, -1 integrationfolder, ISNULL(C.Id, 0) CustomerId 
                        FROM BillHeader bh 
                        left join Bill b on b.HeaderId = bh.Id 
                        left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                        left join Payment P on P.Deliverer = PO.Deliverer and P.HeaderId=0 and Convert(varchar(10),PO.AssignDate,126)=Convert(varchar(10),P.PaymentTime,126)
                        left join Customer C on C.CustomerName = P.CustomerName 
                        where ((bh.BillState=0 AND bh.BillType=2 AND ISNULL(PO.Deliverer,'')<>'')) and b.Quantity>=0
                        and ISNULL(P.Discount,0)=0 and ISNULL(PO.Discount,0)=0  and ISNULL(P.Debit,0)=0 and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + getTotalQuantity + @" group by bh.BillState,bh.BillType,
                        case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end,
				        case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end,
                        ISNULL(P.Discount,0) + ISNULL(PO.Discount,0),
                        P.Debit,ISNULL(P.EFaturaTipi,0), P.InvoiceNo, ISNULL(C.Id, 0),
                        Convert(varchar(10),P.PaymentTime,126)", bCon);
                    }
                }
                else
                {
                    if (checkCommonCustomer)
                    {
                        // Closed-bill mode: payments join on their own HeaderId, so no assign-day
                        // pairing is needed, and the filters otherwise match the open-bill query.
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
                        where (bh.BillState=1 AND bh.BillType=2 AND ISNULL(PO.Deliverer,'')<>'') and b.Quantity>=0
                        and ISNULL(P.Discount,0)=0 and ISNULL(PO.Discount,0)=0  and ISNULL(P.Debit,0)=0 and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + getTotalQuantity + @" group by bh.BillState,bh.BillType,
                        ISNULL(P.Discount,0) + ISNULL(PO.Discount,0),
                        P.Debit,ISNULL(P.EFaturaTipi,0), P.InvoiceNo, ISNULL(C.Id, 0),
                        Convert(varchar(10),P.PaymentTime,126)", bCon);
                    }
                    else
                    {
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
                        where (bh.BillState=1 AND bh.BillType=2 AND ISNULL(PO.Deliverer,'')<>'') and b.Quantity>=0
                        and ISNULL(P.Discount,0)=0 and ISNULL(PO.Discount,0)=0  and ISNULL(P.Debit,0)=0 and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + getTotalQuantity + @" group by bh.BillState,bh.BillType,
                        case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end,
				        case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end,
                        ISNULL(P.Discount,0) + ISNULL(PO.Discount,0),
                        P.Debit,ISNULL(P.EFaturaTipi,0), P.InvoiceNo, ISNULL(C.Id, 0),
                        Convert(varchar(10),P.PaymentTime,126)", bCon);
                    }
                }

                // The range is half-open, @p1 inclusive and @p2 exclusive, so two consecutive
                // ranges sharing a boundary never both count the same payment.
                da.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                da.SelectCommand.Parameters.AddWithValue("@p2", endDate);

                DataTable dt = new DataTable();
                da.Fill(dt);

                // Date parses the yyyy-mm-dd text into a midnight DateTime. EFatura is false when
                // ISNULL supplied 0 for a missing e-invoice type, and CustomerId is 0 when no
                // Customer row carries the payment's name.
                list = dt.Rows.Cast<DataRow>().Select(f => new EntSoldHeader()
                {
                    Date = Convert.ToDateTime(f["Date"]),
                    CustomerName = f["Customer"].ToString(),
                    CustomerAddress = f["Address"].ToString(),
                    Discount = Convert.ToDecimal(f["Discount"]),
                    Debit = Convert.ToDecimal(f["Debit"]),
                    BillType = Convert.ToInt32(f["BillType"]),
                    EFatura = Convert.ToBoolean(f["EFatura"]),
                    UUID = f["UUID"].ToString(),
                    InvoiceNo = f["InvoiceNo"].ToString(),
                    Alias = f["Alias"].ToString(),
                    Status = Convert.ToInt32(f["STATUS"]),
                    integrationfolder = Convert.ToInt32(f["integrationfolder"]),
                    CustomerId = Convert.ToInt32(f["CustomerId"])
                }).ToList();

            }
            catch (Exception Ex) { throw new Exception(Ex.ToString() + " GetSoldHeaderListBatchWithoutDiscountAndDebit"); }
            return list;
        }

        /// <summary>
        /// Returns distinct ids of closed bills of any bill type for the single day currentDate.
        /// Without checkCommonCustomer it keeps bills whose payment and phone-order names are both
        /// empty and whose discount and debit are zero. With checkCommonCustomer it keeps bills
        /// whose name equals currentName and whose customer or phone-order address equals
        /// currentAddress.
        /// </summary>
        private List<int> GetSoldHeaderIdListBactchRestWithoutDiscountAndDebit(SqlConnection bCon, DateTime startDate, DateTime endDate, DateTime currentDate, string currentName, string currentAddress, BranchDef branchItem, string dbName, bool isOkcClosed, bool checkCommonCustomer)
        {
            List<int> list = new List<int>();
            try
            {
                string x = "";
                if (bCon.State != ConnectionState.Open)
                    bCon.Open();
                string getTotalQuantity;
                getTotalQuantity = GetDataIntegrationStatus(dbName, "BillHeader", startDate, endDate);

                if (!checkCommonCustomer)
                {
                    x = @"SELECT distinct bh.Id
                    FROM BillHeader bh
                    left join Bill b on b.HeaderId = bh.Id
                    left join Payment P on P.HeaderId = bh.Id
                    left join Customer C on C.CustomerName = P.CustomerName
                    left join PhoneOrderHeader PO on PO.HeaderId = bh.Id
                    where(bh.BillState = 1) and b.Quantity >= 0 
                    and (ISNULL(P.CustomerName,'')='') and ISNULL(PO.CustomerName,'')='' 
                    and ISNULL(P.Discount,0)=0 and ISNULL(PO.Discount,0)=0  and ISNULL(P.Debit,0)=0 " + getTotalQuantity;
                    // Day window: on endDate's day, payments of that day before endDate are taken.
                    // On an earlier day not before startDate, payments of that day from the
                    // sGunSonuSaati time onward are taken. For a day before startDate nothing is
                    // appended and @p1 is never added, so ids are limited only by the name filter
                    // and the getTotalQuantity fragment.
                    if (endDate.Date == currentDate.Date)
                    {
                        // Style 23 renders the payment as yyyy-mm-dd text, which SQL Server
                        // converts to datetime to compare with @p2, so the day match only hits
                        // when currentDate has no time of day.
                        x += " and P.PaymentTime < @p1 and Convert(varchar,P.PaymentTime,23) = @p2";

                    }
                    else
                    {
                        if (currentDate.Date >= startDate.Date)
                        {
                            x += " and P.PaymentTime >= @p1 and Convert(varchar,P.PaymentTime,23) = @p2";
                        }
                    }

                    SqlDataAdapter da = new SqlDataAdapter(x, bCon);
                    // @p1 must be added under the same conditions that built the SQL. If
                    // sGunSonuSaati held "06:00:00", the text becomes currentDate in d.M.yyyy form
                    // plus " 06:00:00" and parses to that day at 06:00. A value that does not fit
                    // HH:mm:ss.FFFFFFF makes ParseExact throw FormatException.
                    if (endDate.Date == currentDate.Date)
                        da.SelectCommand.Parameters.AddWithValue("@p1", endDate);
                    else if (currentDate.Date >= startDate.Date)
                        da.SelectCommand.Parameters.AddWithValue("@p1", DateTime.ParseExact(currentDate.ToString("d.M.yyyy") + " " + sGunSonuSaati, "d.M.yyyy HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
                    // @p2 is added even when no date clause refers to it, which SQL Server
                    // accepts.
                    da.SelectCommand.Parameters.AddWithValue("@p2", currentDate);

                    DataTable dt = new DataTable();
                    da.Fill(dt);

                    foreach (var row in dt.Rows)
                    {
                        list.Add(Convert.ToInt32(((DataRow)row)[0].ToString()));
                    }

                }
                else
                {
                    // The name may match the payment, or the phone order only when one exists
                    // (PO.Id > 0), so an empty currentName cannot match through the phone-order
                    // side of bills without an order. The address may match the customer row or
                    // the phone order.
                    x = @"SELECT distinct bh.Id
                    FROM BillHeader bh
                    left join Bill b on b.HeaderId = bh.Id
                    left join Payment P on P.HeaderId = bh.Id
                    left join Customer C on C.CustomerName = P.CustomerName
                    left join PhoneOrderHeader PO on PO.HeaderId = bh.Id
                    where(bh.BillState = 1) and b.Quantity >= 0 and (ISNULL(P.CustomerName,'')=@p2 or (ISNULL(PO.CustomerName,'')=@p2 and ISNULL(PO.Id,0)> 0 )) and (ISNULL(C.Address1,'')=@p3 or ISNULL(PO.Address,'')=@p3)
                  " + getTotalQuantity;
                    // Same day window as the branch above, with the day bound to @p4 because @p2
                    // and @p3 now carry the name and address.
                    if (endDate.Date == currentDate.Date)
                    {
                        x += " and P.PaymentTime < @p1 and Convert(varchar,P.PaymentTime,23) = @p4";

                    }
                    else
                    {
                        if (currentDate.Date >= startDate.Date)
                        {
                            x += " and P.PaymentTime >= @p1 and Convert(varchar,P.PaymentTime,23) = @p4";
                        }
                    }
                    SqlDataAdapter da = new SqlDataAdapter(x, bCon);
                    if (endDate.Date == currentDate.Date)
                        da.SelectCommand.Parameters.AddWithValue("@p1", endDate);
                    else if (currentDate.Date >= startDate.Date)
                        da.SelectCommand.Parameters.AddWithValue("@p1", DateTime.ParseExact(currentDate.ToString("d.M.yyyy") + " " + sGunSonuSaati, "d.M.yyyy HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
                    // @p2 and @p3 each appear twice in the SQL, and one parameter value serves
                    // both places.
                    da.SelectCommand.Parameters.AddWithValue("@p2", currentName);
                    da.SelectCommand.Parameters.AddWithValue("@p3", currentAddress);
                    da.SelectCommand.Parameters.AddWithValue("@p4", currentDate);

                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    
                    foreach (var row in dt.Rows)
                    {
                        list.Add(Convert.ToInt32(((DataRow)row)[0].ToString()));
                    }
                }
                
                return list;
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Returns header ids of take-away bills with the same modes and zero discount and debit
        /// filter as GetSoldHeaderListBatchTakeAwayWithoutDiscountAndDebit, narrowed to the single
        /// day currentDate. Unless checkCommonCustomer is set, results are also narrowed to one
        /// customer name and address. An empty match gives an empty list.
        /// </summary>
        private List<int> GetSoldHeaderIdListBactchTakeAwayWithoutDiscountAndDebit(SqlConnection bCon, DateTime startDate, DateTime endDate, DateTime currentDate, string currentName, string currentAddress, BranchDef branchItem, string dbName, bool isOkcClosed, bool checkCommonCustomer)
        {
            List<int> list = new List<int>();
            try
            {
                if (bCon.State != ConnectionState.Open)
                    bCon.Open();
                string getTotalQuantity;
                getTotalQuantity = GetDataIntegrationStatus(dbName, "BillHeader", startDate, endDate);
                SqlDataAdapter da;
                string x = "";
                if (isOkcClosed)
                {
                    // Open-bill mode: deliverer payments with HeaderId 0 are joined without the
                    // assign-day pairing the header query uses, and the day window tests the bill
                    // line date B.Date instead of the payment time.
                    if (checkCommonCustomer)
                    {
                        x = @"SELECT bh.Id
                        FROM BillHeader bh 
                        left join Bill b on b.HeaderId = bh.Id 
                        left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                        left join Payment P on P.Deliverer=PO.Deliverer and P.HeaderId=0
                        left join Customer C on C.CustomerName = P.CustomerName 
                        where ((bh.BillState=0 AND bh.BillType=2 AND ISNULL(PO.Deliverer,'')<>'')) and b.Quantity>=0 
                        and ISNULL(P.Discount,0)=0 and ISNULL(PO.Discount,0)=0  and ISNULL(P.Debit,0)=0 " + getTotalQuantity;
                        // Same day-window rules as the rest-id query: before endDate on endDate's
                        // day, from the sGunSonuSaati time on earlier days, and no clause for days
                        // before startDate.
                        if (endDate.Date == currentDate.Date)
                        {
                            x += " and B.Date < @p1 and Convert(varchar,B.Date,23) = @p2";

                        }
                        else
                        {
                            if (currentDate.Date >= startDate.Date)
                            {
                                x += " and B.Date >= @p1 and Convert(varchar,B.Date,23) = @p2";
                            }
                        }
                        // GROUP BY bh.Id collapses the join's one row per bill line and matching
                        // payment into one id per bill header.
                        x += " group by bh.Id";
                        da = new SqlDataAdapter(x, bCon);
                        if (endDate.Date == currentDate.Date)
                            da.SelectCommand.Parameters.AddWithValue("@p1", endDate);
                        else if (currentDate.Date >= startDate.Date)
                            da.SelectCommand.Parameters.AddWithValue("@p1", DateTime.ParseExact(currentDate.ToString("d.M.yyyy") + " " + sGunSonuSaati, "d.M.yyyy HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
                        da.SelectCommand.Parameters.AddWithValue("@p2", currentDate);
                    }
                    else
                    {
                        // currentName may match the payment's or the phone order's name, and
                        // currentAddress either Customer.Address1 or the phone order's address.
                        // These are the columns the header query combines into Customer and
                        // Address.
                        x = @"SELECT bh.Id
                        FROM BillHeader bh 
                        left join Bill b on b.HeaderId = bh.Id 
                        left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                        left join Payment P on P.Deliverer=PO.Deliverer and P.HeaderId=0
                        left join Customer C on C.CustomerName = P.CustomerName 
                        where ((bh.BillState=0 AND bh.BillType=2 AND ISNULL(PO.Deliverer,'')<>'')) and b.Quantity>=0 
                        and (ISNULL(P.CustomerName,'')=@p2 or ISNULL(PO.CustomerName,'')=@p2) and (ISNULL(C.Address1,'')=@p3 or ISNULL(PO.Address,'')=@p3)
                        and ISNULL(P.Discount,0)=0 and ISNULL(PO.Discount,0)=0  and ISNULL(P.Debit,0)=0 " + getTotalQuantity;
                        if (endDate.Date == currentDate.Date)
                        {
                            x += " and B.Date < @p1 and Convert(varchar,B.Date,23) = @p4";

                        }
                        else
                        {
                            if (currentDate.Date >= startDate.Date)
                            {
                                x += " and B.Date >= @p1 and Convert(varchar,B.Date,23) = @p4";
                            }
                        }
                        x += " group by bh.Id";
                        da = new SqlDataAdapter(x, bCon);
                        if (endDate.Date == currentDate.Date)
                            da.SelectCommand.Parameters.AddWithValue("@p1", endDate);
                        else if (currentDate.Date >= startDate.Date)
                            da.SelectCommand.Parameters.AddWithValue("@p1", DateTime.ParseExact(currentDate.ToString("d.M.yyyy") + " " + sGunSonuSaati, "d.M.yyyy HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
                        da.SelectCommand.Parameters.AddWithValue("@p2", currentName);
                        da.SelectCommand.Parameters.AddWithValue("@p3", currentAddress);
                        da.SelectCommand.Parameters.AddWithValue("@p4", currentDate);
                    }
                }
                else
                {
                    // Closed-bill mode: payments join on HeaderId and the day window tests
                    // PaymentTime, as in the closed-bill header query.
                    if (checkCommonCustomer)
                    {
                        x = @"SELECT bh.Id
                        FROM BillHeader bh 
                        left join Bill b on b.HeaderId = bh.Id 
                        left join Payment P on P.HeaderId = bh.Id
                        left join Customer C on C.CustomerName = P.CustomerName 
                        left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                        where (bh.BillState=1 AND bh.BillType=2 AND ISNULL(PO.Deliverer,'')<>'') and b.Quantity>=0 
                         and ISNULL(P.Discount,0)=0 and ISNULL(PO.Discount,0)=0  and ISNULL(P.Debit,0)=0 " + getTotalQuantity;
                        if (endDate.Date == currentDate.Date)
                        {
                            x += " and P.PaymentTime < @p1 and Convert(varchar,P.PaymentTime,23) = @p2";

                        }
                        else
                        {
                            if (currentDate.Date >= startDate.Date)
                            {
                                x += " and P.PaymentTime >= @p1 and Convert(varchar,P.PaymentTime,23) = @p2";
                            }
                        }
                        x += " group by bh.Id";
                        da = new SqlDataAdapter(x, bCon);
                        if (endDate.Date == currentDate.Date)
                            da.SelectCommand.Parameters.AddWithValue("@p1", endDate);
                        else if (currentDate.Date >= startDate.Date)
                            da.SelectCommand.Parameters.AddWithValue("@p1", DateTime.ParseExact(currentDate.ToString("d.M.yyyy") + " " + sGunSonuSaati, "d.M.yyyy HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
                        da.SelectCommand.Parameters.AddWithValue("@p2", currentDate);
                    }
                    else
                    {
                        x = @"SELECT bh.Id
                        FROM BillHeader bh
                        left join Bill b on b.HeaderId = bh.Id
                        left join Payment P on P.HeaderId = bh.Id
                        left join Customer C on C.CustomerName = P.CustomerName
                        left join PhoneOrderHeader PO on PO.HeaderId = bh.Id
                        where(bh.BillState = 1 AND bh.BillType = 2 AND ISNULL(PO.Deliverer, '') <> '') and b.Quantity >= 0
                        and(ISNULL(P.CustomerName, '') = @p2 or ISNULL(PO.CustomerName, '') = @p2) and(ISNULL(C.Address1, '') = @p3 or ISNULL(PO.Address, '') = @p3)
                        and ISNULL(P.Discount,0)= 0 and ISNULL(PO.Discount,0)= 0  and ISNULL(P.Debit,0)= 0 " + getTotalQuantity;
                        if (endDate.Date == currentDate.Date)
                        {
                            x += " and P.PaymentTime < @p1 and Convert(varchar,P.PaymentTime,23) = @p4";

                        }
                        else
                        {
                            if (currentDate.Date >= startDate.Date)
                            {
                                x += " and P.PaymentTime >= @p1 and Convert(varchar,P.PaymentTime,23) = @p4";
                            }
                        }
                        x += " group by bh.Id";
                        da = new SqlDataAdapter(x, bCon);
                        if (endDate.Date == currentDate.Date)
                            da.SelectCommand.Parameters.AddWithValue("@p1", endDate);
                        else if (currentDate.Date >= startDate.Date)
                            da.SelectCommand.Parameters.AddWithValue("@p1", DateTime.ParseExact(currentDate.ToString("d.M.yyyy") + " " + sGunSonuSaati, "d.M.yyyy HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
                        da.SelectCommand.Parameters.AddWithValue("@p2", currentName);
                        da.SelectCommand.Parameters.AddWithValue("@p3", currentAddress);
                        da.SelectCommand.Parameters.AddWithValue("@p4", currentDate);
                    }
                }
                // Each of the four branches builds its own SQL, adapter and parameters, so da is
                // always assigned before this shared fill.
                DataTable dt = new DataTable();
                da.Fill(dt);

                foreach (var row in dt.Rows)
                {
                    list.Add(Convert.ToInt32(((DataRow)row)[0].ToString()));
                }

                return list;
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Returns item and option totals for the given bill header ids: one row per product name,
        /// price, VAT rate and day, plus one row per option text and day. The day is the header's
        /// latest payment time, or the bill line's own date when the header has no payment.
        /// </summary>
        private List<EntSold> GetSoldListBatchWithOutDiscountAndDebit(SqlConnection bCon, List<int> HeaderIdList, bool isOkcClosed)
        {
            try
            {

                // The ids are joined with commas inside IN (...): for ids 12 and 15 the text is
                // "12,15". An empty list gives IN (), which SQL Server rejects, so the call throws
                // the wrapped exception.
                string headerId = string.Join(",", (HeaderIdList.Select(x => x.ToString())).ToArray());
                headerId = headerId.TrimEnd(',');
                if (bCon.State != ConnectionState.Open)
                    bCon.Open();

                // The Pay subquery keeps one row per header with its latest PaymentTime, so
                // several payments do not multiply a header's lines. Option rows have an empty
                // product name, price 0 and VAT 0, but are still grouped by line price and VAT
                // rate, so one option sold on items at two prices gives two rows. For example, two
                // lines of one product at one price on one day with quantities 2 and 3 give one
                // row with quantity 5.
                var sql = @"select B.ProductName, '' Options, B.Price,Sum(Quantity) as Quantity,P.VatRate,ISNULL(Convert(varchar,Pay.PaymentTime,23),Convert(varchar,B.Date,23)) as PaymentTime from Bill B 
                       left join Product P on B.ProductId=P.Id
                       left join (select HeaderId, max(PaymentTime) PaymentTime from Payment group by HeaderId) Pay on Pay.HeaderId = B.HeaderId
                       where B.HeaderId in (" + headerId + @") group by B.ProductName,B.Price,P.VatRate,ISNULL(Convert(varchar,Pay.PaymentTime,23),Convert(varchar,B.Date,23)) 
                       UNION ALL
                       select '' ProductName,  B.Options, 0 Price,Sum(Quantity) as Quantity,0 VatRate,ISNULL(Convert(varchar,Pay.PaymentTime,23),Convert(varchar,B.Date,23)) as PaymentTime from Bill B
                       left join Product P on B.ProductId=P.Id
                       left join (select HeaderId, max(PaymentTime) PaymentTime from Payment group by HeaderId) Pay on Pay.HeaderId = B.HeaderId
                       where B.HeaderId in (" + headerId + @") and ISNULL(B.Options,'') <> ''  group by B.Options,B.Price,P.VatRate,ISNULL(Convert(varchar,Pay.PaymentTime,23),Convert(varchar,B.Date,23)) ";

                SqlDataAdapter da = new SqlDataAdapter(sql, bCon);

                DataTable dt = new DataTable();
                da.Fill(dt);

                // A product row missing from the join leaves VatRate null, which becomes 10;
                // option rows carry a literal 0 and keep it. Date parses the yyyy-mm-dd day text.
                List<EntSold> list = dt.Rows.Cast<DataRow>().Select(f => new EntSold()
                {
                    ProductName = f["ProductName"].ToString(),
                    Options = f["Options"].ToString(),
                    Price = Convert.ToDecimal(f["Price"]),
                    Quantity = Convert.ToDecimal(f["Quantity"]),
                    VatRate = Convert.ToInt32(f["VatRate"] == DBNull.Value ? "10" : f["VatRate"]),
                    Date = Convert.ToDateTime(f["PaymentTime"])
                }).ToList();

                return list;
            }
            catch (Exception Ex) { throw new Exception(Ex.ToString() + " GetSoldListBatch"); }
        }

        /// <summary>
        /// Returns the same item and option totals as GetSoldListBatchWithOutDiscountAndDebit, but
        /// selects bill lines by query instead of by id list. It keeps closed bills, non-negative
        /// quantities, the day window on the header's latest payment and the getTotalQuantity
        /// fragment.
        /// </summary>
        private List<EntSold> GetSoldListBatchWithOutDiscountAndDebit2(SqlConnection bCon, DateTime startDate, DateTime endDate, DateTime currentDate, string currentName, string currentAddress, BranchDef branchItem, string dbName, bool checkCommonCustomer, bool isOkcClosed)
        {
            try
            {
                if (bCon.State != ConnectionState.Open)
                    bCon.Open();

                string billDateQuery = "";
                // The window tests Pay, a left join. When a window applies, lines of headers
                // without payments drop out; they reach the B.Date fallback only when currentDate
                // is before startDate and no window is added.
                if (endDate.Date == currentDate.Date)
                {
                    billDateQuery = " and Pay.PaymentTime < @p1 and Convert(varchar,Pay.PaymentTime,23) = @p2";
                }
                else
                {
                    if (currentDate.Date >= startDate.Date)
                    {
                        billDateQuery = " and Pay.PaymentTime >= @p1 and Convert(varchar,Pay.PaymentTime,23) = @p2";
                    }
                }


                string getTotalQuantity;
                getTotalQuantity = "";
                // Both the window and this fragment are pasted into each half of the UNION, so the
                // fragment must be valid in both WHERE clauses.
                getTotalQuantity = GetDataIntegrationStatus(dbName, "BillHeader", startDate, endDate);

                // Filtering on bh.BillState through a left-joined BillHeader also drops lines
                // whose header row is missing.
                var sql = @"select B.ProductName, '' Options, B.Price,Sum(Quantity) as Quantity,P.VatRate,ISNULL(Convert(varchar,Pay.PaymentTime,23),Convert(varchar,B.Date,23)) as PaymentTime from Bill B 
                       left join Product P on B.ProductId=P.Id
                       left join BillHeader bh on bh.Id=b.HeaderId
                       left join (select HeaderId, max(PaymentTime) PaymentTime from Payment group by HeaderId) Pay on Pay.HeaderId = B.HeaderId
                       where (bh.BillState = 1) and b.Quantity >= 0 
                       " + billDateQuery + @" 
                       " + getTotalQuantity + @" 
                       group by B.ProductName,B.Price,P.VatRate,ISNULL(Convert(varchar,Pay.PaymentTime,23),Convert(varchar,B.Date,23))

                       UNION ALL
                       select '' ProductName,  B.Options, 0 Price,Sum(Quantity) as Quantity,0 VatRate,ISNULL(Convert(varchar,Pay.PaymentTime,23),Convert(varchar,B.Date,23)) as PaymentTime from Bill B
                       left join Product P on B.ProductId=P.Id
                       left join BillHeader bh on bh.Id=b.HeaderId
                       left join (select HeaderId, max(PaymentTime) PaymentTime from Payment group by HeaderId) Pay on Pay.HeaderId = B.HeaderId
                       where (bh.BillState = 1) and b.Quantity >= 0 
                       " + billDateQuery + @"
                       " + getTotalQuantity + @"
                       and ISNULL(B.Options,'') <> ''  
                       group by B.Options,B.Price,P.VatRate,ISNULL(Convert(varchar,Pay.PaymentTime,23),Convert(varchar,B.Date,23)) ";

                SqlDataAdapter da = new SqlDataAdapter(sql, bCon);

                // @p1 follows the same conditions that chose billDateQuery; @p2 is added even when
                // no window refers to it.
                if (endDate.Date == currentDate.Date)
                    da.SelectCommand.Parameters.AddWithValue("@p1", endDate);
                else if (currentDate.Date >= startDate.Date)
                    da.SelectCommand.Parameters.AddWithValue("@p1", DateTime.ParseExact(currentDate.ToString("d.M.yyyy") + " " + sGunSonuSaati, "d.M.yyyy HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
                da.SelectCommand.Parameters.AddWithValue("@p2", currentDate);

                DataTable dt = new DataTable();
                da.Fill(dt);

                // The mapping matches the id-list variant, including the fallback VAT rate of 10
                // when a product row is missing.
                List<EntSold> list = dt.Rows.Cast<DataRow>().Select(f => new EntSold()
                {
                    ProductName = f["ProductName"].ToString(),
                    Options = f["Options"].ToString(),
                    Price = Convert.ToDecimal(f["Price"]),
                    Quantity = Convert.ToDecimal(f["Quantity"]),
                    VatRate = Convert.ToInt32(f["VatRate"] == DBNull.Value ? "10" : f["VatRate"]),
                    Date = Convert.ToDateTime(f["PaymentTime"])
                }).ToList();

                return list;
            }
            catch (Exception Ex) { throw new Exception(Ex.ToString() + " GetSoldListBatch"); }
        }
    }
}
