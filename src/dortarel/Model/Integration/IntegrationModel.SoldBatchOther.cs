/*
 * Builds sale header and sale line records from SQL Server tables (BillHeader, Bill, Payment,
 * Customer, PhoneOrderHeader, Product) through a connection that the caller supplies. The header
 * method runs six parameterised SELECTs over the same payment-time window: three for ordinary
 * bills and three for bills whose phone order has a deliverer, with the phone variants chosen by a
 * flag. Every result row is mapped to EntSoldHeader in the same way, and the six lists are joined
 * into one. The line method takes one BillHeader Id and returns its products with summed
 * quantities, a VAT rate and a date. Both methods open the connection if it is not open, never
 * close it, and rewrap any failure in a new Exception tagged with the method name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        /// <summary>
        /// Returns sale headers whose payment time falls in [startDate, endDate). Bills are split
        /// into three buckets by discount and debit: discount with debit, discount without debit,
        /// and debit without discount. Each bucket is queried once for ordinary bills and once for
        /// phone-order bills. A header with neither a discount nor a debit matches none of the six
        /// queries and is left out.
        /// </summary>
        private List<EntSoldHeader> GetSoldHeaderListBacthOther(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem,string dbName, bool isOkcClosed)
        {
            // These start empty and are each replaced by the mapped result of one query before the
            // final concatenation.
            var solidHeaderList = new List<EntSoldHeader>();
            var solidHeaderListCredit = new List<EntSoldHeader>();
            var solidHeaderListEsm = new List<EntSoldHeader>();
            var solidHeaderListPhone = new List<EntSoldHeader>();
            var solidHeaderListCreditPhone = new List<EntSoldHeader>();
            var solidHeaderListEsmPhone = new List<EntSoldHeader>();

            try
            {
                // The connection is opened only when it is not already open, and it is not closed
                // here, so it stays open for the caller after return or failure.
                if (bCon.State != ConnectionState.Open) bCon.Open();
                // The returned string is spliced verbatim into every one of the six queries, after
                // the PaymentTime range and before GROUP BY. It must therefore be empty or a valid
                // continuation of the WHERE clause.
                string dataCount = GetDataIntegrationStatus(dbName, "BillHeader",startDate,endDate);
                // Ordinary bills (BillState 1, BillType below 2) that have a customer name, a
                // discount from Payment or PhoneOrderHeader, and a positive debit. The WHERE tests
                // on b.Quantity and P.PaymentTime drop headers with no Bill row or no Payment row,
                // even though the joins are left joins. GROUP BY collapses the repeats caused by
                // several Bill lines into one row per header per distinct payment day, customer,
                // discount and debit. Discount is the sum of both sources: for example, P.Discount
                // 5 with PO.Discount NULL gives 5.
                SqlDataAdapter sda = new SqlDataAdapter(@"SELECT bh.Id,bh.BillType,
                case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end as Customer,
				case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end as Address,
                ISNULL(P.Discount,0) + ISNULL(PO.Discount,0) as Discount, 
                ISNULL(P.Debit,0) as Debit,
                Convert(varchar(10),P.PaymentTime,126) as Date
                FROM BillHeader bh 
                left join Bill b on b.HeaderId = bh.Id 
                left join Payment P on P.HeaderId = bh.Id 
                left join Customer C on C.CustomerName = P.CustomerName 
                left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                where (bh.BillState=1 and bh.BillType<2) and b.Quantity>=0
                and ((ISNULL(P.CustomerName,'')!='') and ((ISNULL( P.Discount,0)>0) or (ISNULL(PO.Discount,0)>0)) and (ISNULL(P.Debit,0)>0)) and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + dataCount + @" group by bh.Id,bh.BillType,
                case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end,
				case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end,
                ISNULL(P.Discount,0) + ISNULL(PO.Discount,0),
                P.Debit,
                Convert(varchar(10),P.PaymentTime,126)", bCon);
                // @p1 is compared with >= and @p2 with <, so a payment stamped exactly at endDate
                // is excluded.
                sda.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                sda.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                DataTable dt = new DataTable();
                // Fill runs the query on the already open connection and loads all rows into the
                // table at once.
                sda.Fill(dt);
                // Date comes back from SQL as a yyyy-mm-dd string (style 126 cut to 10
                // characters), so the time of day is dropped before parsing. The same mapping
                // block is repeated for every query, so a new column has to be added to all six
                // SELECTs and all six mappings.
                solidHeaderList = dt.Rows.Cast<DataRow>().Select(f => new EntSoldHeader
                {
                    Id = Convert.ToInt32(f["Id"]),
                    Date = Convert.ToDateTime(f["Date"] ?? DateTime.Now.Date),
                    CustomerName = f["Customer"].ToString(),
                    CustomerAddress = f["Address"].ToString(),
                    Discount = Convert.ToDecimal(f["Discount"]),
                    Debit = Convert.ToDecimal(f["Debit"]),
                    BillType = Convert.ToInt32(f["BillType"]),
                }).ToList();

                // Ordinary bills with a discount but a Payment debit of zero, or a NULL debit
                // because of ISNULL. Unlike the first query, this one does not require a customer
                // name, so the Customer column may come from PhoneOrderHeader or be empty.
                SqlDataAdapter sdaEsm = new SqlDataAdapter(
                @"SELECT bh.Id,bh.BillType,
                case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end as Customer,
				case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end as Address,
                ISNULL(P.Discount,0) + ISNULL(PO.Discount,0) as Discount, 
                ISNULL(P.Debit,0) as Debit,
                Convert(varchar(10),P.PaymentTime,126) as Date
                FROM BillHeader bh 
                left join Bill b on b.HeaderId = bh.Id 
                left join Payment P on P.HeaderId = bh.Id 
                left join Customer C on C.CustomerName = P.CustomerName 
                left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                where (bh.BillState=1 and bh.BillType<2) and b.Quantity>=0
                and  ((ISNULL( P.Discount,0)>0) or (ISNULL(PO.Discount,0)>0)) and (ISNULL(P.Debit,0)=0) and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + dataCount + @" group by bh.Id,bh.BillType,
                case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end,
				case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end,
                ISNULL(P.Discount,0) + ISNULL(PO.Discount,0),
                P.Debit,
                Convert(varchar(10),P.PaymentTime,126)", bCon);
                sdaEsm.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                sdaEsm.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                DataTable dtEsm = new DataTable();
                sdaEsm.Fill(dtEsm);
                solidHeaderListEsm = dtEsm.Rows.Cast<DataRow>().Select(f => new EntSoldHeader
                {
                    Id = Convert.ToInt32(f["Id"]),
                    Date = Convert.ToDateTime(f["Date"] ?? DateTime.Now.Date),
                    CustomerName = f["Customer"].ToString(),
                    CustomerAddress = f["Address"].ToString(),
                    Discount = Convert.ToDecimal(f["Discount"]),
                    Debit = Convert.ToDecimal(f["Debit"]),
                    BillType = Convert.ToInt32(f["BillType"]),
                }).ToList();

                // Ordinary bills with no discount from either source and a positive debit. Because
                // the discount tests here are the exact opposite of the first two queries, these
                // rows never overlap with them.
                SqlDataAdapter sdaCredit = new SqlDataAdapter(
                @"SELECT bh.Id,bh.BillType,
                case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end as Customer,
				case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end as Address,
                ISNULL(P.Discount,0) + ISNULL(PO.Discount,0) as Discount, 
                ISNULL(P.Debit,0) as Debit,
                Convert(varchar(10),P.PaymentTime,126) as Date
                FROM BillHeader bh 
                left join Bill b on b.HeaderId = bh.Id 
                left join Payment P on P.HeaderId = bh.Id 
                left join Customer C on C.CustomerName = P.CustomerName 
                left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                where (bh.BillState=1 and bh.BillType<2) and b.Quantity>=0
                and  ((ISNULL( P.Discount,0)=0) and (ISNULL(PO.Discount,0)=0)) and (ISNULL(P.Debit,0)>0) and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + dataCount + @" group by bh.Id,bh.BillType,
                case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end,
				case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end,
                ISNULL(P.Discount,0) + ISNULL(PO.Discount,0),
                P.Debit,
                Convert(varchar(10),P.PaymentTime,126)", bCon);
                sdaCredit.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                sdaCredit.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                // The table name differs from the adapter name, but it holds the credit query
                // result that fills solidHeaderListCredit.
                DataTable dtReSold = new DataTable();
                sdaCredit.Fill(dtReSold);
                solidHeaderListCredit = dtReSold.Rows.Cast<DataRow>().Select(f => new EntSoldHeader
                {
                    Id = Convert.ToInt32(f["Id"]),
                    Date = Convert.ToDateTime(f["Date"] ?? DateTime.Now.Date),
                    CustomerName = f["Customer"].ToString(),
                    CustomerAddress = f["Address"].ToString(),
                    Discount = Convert.ToDecimal(f["Discount"]),
                    Debit = Convert.ToDecimal(f["Debit"]),
                    BillType = Convert.ToInt32(f["BillType"]),
                }).ToList();
                // All three adapters are assigned in both branches, so they are always set before
                // the shared fill code below.
                SqlDataAdapter sdaPhone, sdaPhoneCredit, sdaPhoneNormal;
                // The flag widens the phone queries. When it is true, the status condition accepts
                // BillState 1 with any BillType, or BillState 0 with BillType 2. When it is false,
                // only BillState 1 with BillType 2 is accepted. In both cases
                // PhoneOrderHeader.Deliverer must be non-empty.
                if(isOkcClosed)
                {
                    // Phone bills with a customer name, a discount and a positive debit, using the
                    // same per-header Payment join as the ordinary queries.
                    sdaPhone = new SqlDataAdapter(@"SELECT bh.Id,bh.BillType,
                    case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end as Customer,
				    case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end as Address,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0) as Discount, 
                    ISNULL(P.Debit,0) as Debit,
                    Convert(varchar(10),P.PaymentTime,126) as Date
                    FROM BillHeader bh 
                    left join Bill b on b.HeaderId = bh.Id 
                    left join Payment P on P.HeaderId = bh.Id 
                    left join Customer C on C.CustomerName = P.CustomerName 
                    left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                    where ((bh.BillState=1  AND ISNULL(PO.Deliverer,'')<>'') or (bh.BillState=0 AND bh.BillType=2 AND ISNULL(PO.Deliverer,'')<>'')) and b.Quantity>=0
                    and ((ISNULL(P.CustomerName,'')!='') and ((ISNULL( P.Discount,0)>0) or (ISNULL(PO.Discount,0)>0)) and (ISNULL(P.Debit,0)>0)) and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + dataCount + @" group by bh.Id,bh.BillType,
                    case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end,
				    case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0),
                    P.Debit,
                    Convert(varchar(10),P.PaymentTime,126)", bCon);
                    // Joins Payment differently from every other query. It matches on the same
                    // deliverer, on Payment.HeaderId 0, and on the same calendar day as
                    // PhoneOrderHeader.AssignDate, instead of on the bill's own header. The
                    // customer address is looked up by the phone order's customer name. Rows need
                    // a phone-order discount and Paid = 1, and no debit condition is applied.
                    // Because a deliverer's day-level payment can match several orders, each such
                    // order gets a row with that payment's debit.
                    sdaPhoneCredit = new SqlDataAdapter(@"SELECT bh.Id,bh.BillType,
                    case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end as Customer,
				    case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end as Address,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0) as Discount, 
                    ISNULL(P.Debit,0) as Debit,
                    Convert(varchar(10),P.PaymentTime,126) as Date
                    FROM BillHeader bh 
                    left join Bill b on b.HeaderId = bh.Id 
                    left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                    left join Customer C on C.CustomerName = PO.CustomerName
                    left join Payment P on P.Deliverer=PO.Deliverer and P.HeaderId=0 and Convert(varchar(10),PO.AssignDate,126)=Convert(varchar(10),P.PaymentTime,126)
                    where ((bh.BillState=1  AND ISNULL(PO.Deliverer,'')<>'') or (bh.BillState=0 AND bh.BillType=2 AND ISNULL(PO.Deliverer,'')<>'')) and b.Quantity>=0
                    and ISNULL(PO.Discount,0)>0 and PO.Paid=1 and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + dataCount + @" group by bh.Id, bh.BillState,bh.BillType,
                    case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end,
				    case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0),
                    P.Debit,
                    Convert(varchar(10),P.PaymentTime,126)", bCon);
                    // Phone bills with no discount from either source and a positive debit. Its
                    // rows feed the list named solidHeaderListEsmPhone.
                    sdaPhoneNormal = new SqlDataAdapter(@"SELECT bh.Id,bh.BillType,
                    case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end as Customer,
				    case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end as Address,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0) as Discount, 
                    ISNULL(P.Debit,0) as Debit,
                    Convert(varchar(10),P.PaymentTime,126) as Date
                    FROM BillHeader bh 
                    left join Bill b on b.HeaderId = bh.Id 
                    left join Payment P on P.HeaderId = bh.Id 
                    left join Customer C on C.CustomerName = P.CustomerName 
                    left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                    where ((bh.BillState=1  AND ISNULL(PO.Deliverer,'')<>'') or (bh.BillState=0 AND bh.BillType=2 AND ISNULL(PO.Deliverer,'')<>'')) and b.Quantity>=0
                    and  ((ISNULL( P.Discount,0)=0) and (ISNULL(PO.Discount,0)=0)) and (ISNULL(P.Debit,0)>0) and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + dataCount + @" group by bh.Id,bh.BillType,
                    case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end,
				    case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0),
                    P.Debit,
                    Convert(varchar(10),P.PaymentTime,126)", bCon);
                }else
                {
                    // Flag-off version of the discount-with-debit phone query, limited to settled
                    // BillType 2 bills that have a deliverer. Because BillType 2 is excluded from
                    // the ordinary queries, these rows cannot repeat them.
                    sdaPhone = new SqlDataAdapter(@"SELECT bh.Id,bh.BillType,
                    case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end as Customer,
				    case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end as Address,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0) as Discount, 
                    ISNULL(P.Debit,0) as Debit,
                    Convert(varchar(10),P.PaymentTime,126) as Date
                    FROM BillHeader bh 
                    left join Bill b on b.HeaderId = bh.Id 
                    left join Payment P on P.HeaderId = bh.Id 
                    left join Customer C on C.CustomerName = P.CustomerName 
                    left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                    where (bh.BillState=1 AND bh.BillType=2 AND ISNULL(PO.Deliverer,'')<>'') and b.Quantity>=0
                    and ((ISNULL(P.CustomerName,'')!='') and ((ISNULL( P.Discount,0)>0) or (ISNULL(PO.Discount,0)>0)) and (ISNULL(P.Debit,0)>0)) and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + dataCount + @" group by bh.Id,bh.BillType,
                    case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end,
				    case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0),
                    P.Debit,
                    Convert(varchar(10),P.PaymentTime,126)", bCon);
                    // Flag-off version with a discount and a zero or NULL debit. It uses the
                    // per-header Payment join, unlike the flag-on query assigned to the same
                    // variable.
                    sdaPhoneCredit = new SqlDataAdapter(@"SELECT bh.Id,bh.BillType,
                    case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end as Customer,
				    case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end as Address,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0) as Discount, 
                    ISNULL(P.Debit,0) as Debit,
                    Convert(varchar(10),P.PaymentTime,126) as Date
                    FROM BillHeader bh 
                    left join Bill b on b.HeaderId = bh.Id 
                    left join Payment P on P.HeaderId = bh.Id 
                    left join Customer C on C.CustomerName = P.CustomerName 
                    left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                    where (bh.BillState=1 AND bh.BillType=2 AND ISNULL(PO.Deliverer,'')<>'') and b.Quantity>=0
                    and  ((ISNULL( P.Discount,0)>0) or (ISNULL(PO.Discount,0)>0)) and (ISNULL(P.Debit,0)=0) and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + dataCount + @" group by bh.Id,bh.BillType,
                    case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end,
				    case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0),
                    P.Debit,
                    Convert(varchar(10),P.PaymentTime,126)", bCon);
                    // Flag-off version with no discount and a positive debit. Only the status
                    // condition differs from the flag-on version.
                    sdaPhoneNormal = new SqlDataAdapter(@"SELECT bh.Id,bh.BillType,
                    case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end as Customer,
				    case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end as Address,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0) as Discount, 
                    ISNULL(P.Debit,0) as Debit,
                    Convert(varchar(10),P.PaymentTime,126) as Date
                    FROM BillHeader bh 
                    left join Bill b on b.HeaderId = bh.Id 
                    left join Payment P on P.HeaderId = bh.Id 
                    left join Customer C on C.CustomerName = P.CustomerName 
                    left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                    where (bh.BillState=1 AND bh.BillType=2 AND ISNULL(PO.Deliverer,'')<>'') and b.Quantity>=0
                    and  ((ISNULL( P.Discount,0)=0) and (ISNULL(PO.Discount,0)=0)) and (ISNULL(P.Debit,0)>0) and P.PaymentTime >= @p1 AND P.PaymentTime < @p2 " + dataCount + @" group by bh.Id,bh.BillType,
                    case when ISNULL(P.CustomerName,'')!= '' then P.CustomerName else ISNULL(PO.CustomerName,'') end,
				    case when ISNULL(C.Address1,'')!= '' then C.Address1 else ISNULL(PO.Address,'') end,
                    ISNULL(P.Discount,0) + ISNULL(PO.Discount,0),
                    P.Debit,
                    Convert(varchar(10),P.PaymentTime,126)", bCon);
                }
                // Parameters are added after the branch because every branch's SQL uses the same
                // @p1 and @p2 names.
                sdaPhone.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                sdaPhone.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                DataTable dtPhone = new DataTable();
                sdaPhone.Fill(dtPhone);
                solidHeaderListPhone = dtPhone.Rows.Cast<DataRow>().Select(f => new EntSoldHeader
                {
                    Id = Convert.ToInt32(f["Id"]),
                    Date = Convert.ToDateTime(f["Date"] ?? DateTime.Now.Date),
                    CustomerName = f["Customer"].ToString(),
                    CustomerAddress = f["Address"].ToString(),
                    Discount = Convert.ToDecimal(f["Discount"]),
                    Debit = Convert.ToDecimal(f["Debit"]),
                    BillType = Convert.ToInt32(f["BillType"]),
                }).ToList();
                // The result is stored in solidHeaderListCreditPhone regardless of which branch
                // built the adapter.
                sdaPhoneCredit.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                sdaPhoneCredit.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                DataTable dtPhoneCredit = new DataTable();
                sdaPhoneCredit.Fill(dtPhoneCredit);
                solidHeaderListCreditPhone = dtPhoneCredit.Rows.Cast<DataRow>().Select(f => new EntSoldHeader
                {
                    Id = Convert.ToInt32(f["Id"]),
                    Date = Convert.ToDateTime(f["Date"] ?? DateTime.Now.Date),
                    CustomerName = f["Customer"].ToString(),
                    CustomerAddress = f["Address"].ToString(),
                    Discount = Convert.ToDecimal(f["Discount"]),
                    Debit = Convert.ToDecimal(f["Debit"]),
                    BillType = Convert.ToInt32(f["BillType"]),
                }).ToList();
                // The adapter named Normal fills the table and list named Esm. The concatenation
                // below relies on this pairing for its order.
                sdaPhoneNormal.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                sdaPhoneNormal.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                DataTable dtEsmPhone = new DataTable();
                sdaPhoneNormal.Fill(dtEsmPhone);
                solidHeaderListEsmPhone = dtEsmPhone.Rows.Cast<DataRow>().Select(f => new EntSoldHeader
                {
                    Id = Convert.ToInt32(f["Id"]),
                    Date = Convert.ToDateTime(f["Date"] ?? DateTime.Now.Date),
                    CustomerName = f["Customer"].ToString(),
                    CustomerAddress = f["Address"].ToString(),
                    Discount = Convert.ToDecimal(f["Discount"]),
                    Debit = Convert.ToDecimal(f["Debit"]),
                    BillType = Convert.ToInt32(f["BillType"]),
                }).ToList();

                // Concat keeps duplicates and does not merge by Id, so a header returned by two
                // queries appears twice. This can happen with two payment days in one query, or
                // when the flag is on and an ordinary bill also has a deliverer.
                var soldHeaderListAll = solidHeaderList.Concat(solidHeaderListEsm).Concat(solidHeaderListCredit).ToList();
                var soldHeaderListAllPhone = solidHeaderListPhone.Concat(solidHeaderListCreditPhone).Concat(solidHeaderListEsmPhone).ToList();
                // The final order is ordinary discount-with-debit, discount-without-debit,
                // debit-only, then the phone lists in the order phone, credit phone, esm phone.
                var soldHeaderListList = soldHeaderListAll.Concat(soldHeaderListAllPhone).ToList();
                return soldHeaderListList;

            }
            catch (Exception ex)
            {
                // The original exception is flattened into the message text, including its stack
                // trace, and is not kept as InnerException. Callers therefore cannot catch
                // SqlException or other specific types from this method.
                throw new Exception( ex.ToString() +  " GetSoldHeaderListBatchOther" );
            }
        }
        /// <summary>
        /// Returns the products of one BillHeader, one row per distinct product name, options,
        /// price, VAT rate and date, with quantities summed.
        /// </summary>
        private List<EntSold> GetSoldListBatchOther(SqlConnection bCon,int headerId, bool isOkcClosed)
        {
            try
            {
                // The connection is reused as given, and it is opened only when it is not open. As
                // in the header method, it is left open for the caller.
                if (bCon.State != ConnectionState.Open) bCon.Open();
                // The derived table takes the earliest PaymentTime per header, so every line of a
                // paid header gets the same date. Bill.Date is used only when the header has no
                // payment. Style 23 produces yyyy-mm-dd. Unlike the header queries, negative
                // quantities are not filtered out, so they reduce the sum. For example, Bill rows
                // for the same product, options and price with quantities 3, 2 and -1 become one
                // row with quantity 4.
                SqlDataAdapter sda = new SqlDataAdapter(@"select B.ProductName,Options,B.Price,Sum(Quantity) as Quantity,P.VatRate,ISNULL(Convert(varchar,Pay.PaymentTime,23),Convert(varchar,B.Date,23)) as PaymentTime from Bill B 
                     left join Product P on B.ProductId=P.Id
                     left join (select HeaderId, Min(PaymentTime) as PaymentTime from Payment group by HeaderId) Pay on Pay.HeaderId = B.HeaderId
                     where B.HeaderId = @headerId group by B.ProductName,Options,B.Price,P.VatRate,ISNULL(Convert(varchar,Pay.PaymentTime,23),Convert(varchar,B.Date,23))", bCon);
                // headerId is bound as a parameter, and the query reads only Bill rows with that
                // header Id.
                sda.SelectCommand.Parameters.AddWithValue("@headerId", headerId);
                DataTable dt = new DataTable();
                sda.Fill(dt);
                // VatRate falls back to the string "10", converted to the integer 10, when no
                // Product row matches B.ProductId or the product's VatRate is NULL. Date is parsed
                // from the yyyy-mm-dd string, so it carries no time of day.
                var soldList = dt.Rows.Cast<DataRow>().Select(f => new EntSold
                {
                    ProductName = f["ProductName"].ToString(),
                    Options = f["Options"].ToString(),
                    Price = Convert.ToDecimal(f["Price"]),
                    Quantity = Convert.ToDecimal(f["Quantity"]),
                    VatRate = Convert.ToInt32((f["VatRate"] == DBNull.Value) ? "10" : f["VatRate"]),
                    Date = Convert.ToDateTime(f["PaymentTime"])
                }).ToList();
                // The list is empty when the header has no Bill rows.
                return soldList;
            }
            catch (Exception ex)
            {
                // Same wrapping as the header method: the original type and InnerException are
                // lost, and the method name is appended to the text.
                throw new Exception( ex.ToString() +  " GetSoldListBatchOther" );
            }
        }
    }
}
