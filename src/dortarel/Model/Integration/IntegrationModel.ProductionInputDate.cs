/*
 * Finds the earliest sale date among a given set of bill headers within a date window, using a SQL
 * query on a connection the caller supplies. The query expands each bill's comma-separated options
 * into extra product rows and sums quantities per bill and product. It keeps only headers that
 * have a Payment row and returns the first date in ascending order. Bill ids arrive as one
 * comma-separated string and are bound as separate parameters, and any failure is rethrown as a
 * new exception carrying the original text.
 */
using System;
using System.Data.SqlClient;

namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        /// <summary>
        /// Expects billId as comma-separated header ids; the window is half-open, so it includes
        /// startDate and excludes endDate.
        /// </summary>
        private DateTime GetProductionInputDate(SqlConnection bCon, DateTime startDate, DateTime endDate, string dbName, string billId)
        {
            try
            {
                // Opens the connection only when it is not already open; the method never closes
                // it, so the caller keeps ownership.
                if (!(bCon.State == System.Data.ConnectionState.Open))
                    bCon.Open();

                string dataIntegrationStatus = GetDataIntegrationStatus(dbName, "ProductionInput", startDate, endDate);

                string selectQuery = BranchManager.getFullCTEs() + @",pb as (select * from BillWithHeaderx bwh where bwh.Date>=@p1 AND bwh.Date < @p2),
                base as (SELECT	PaidBill.HeaderId, PaidBill.Id,PaidBill.Date,PaidBill.Quantity,LTRIM(RTRIM(split.s)) AS Opt,PaidBill.ProductId,PaidBill.Options,PaidBill.Price,PaidBill.VatRate FROM pb PaidBill CROSS APPLY dbo.SplitString(',',PaidBill.Options)  as split WHERE ISNULL(PaidBill.Options,'')<>''),
                base_with_optqty as (SELECT	base.HeaderId, base.Id as BillId,base.Date,base.Quantity,base.ProductId as OptId,base.Options as bOpt,CASE WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1) ELSE	'1'	END AS OptQty,CASE	WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,CHARINDEX('x',base.Opt)+1,100)	ELSE base.Opt END AS Opt,base.Price as Prc,base.VatRate as VatR FROM base),
                satislar as (SELECT HeaderId, BillId,Date,Quantity * (CASE WHEN ISNUMERIC(OptQty) = 1 THEN CAST(OptQty AS INT) ELSE 1 END ) AS Quantity,	Opt as ProductName, OptId as ProductId, bOpt as Options,Prc as Price,VatR as VatRate from base_with_optqty where 1=1 UNION ALL SELECT HeaderId,	Id,Date,Quantity,ProductName,ProductId,Options,Price,VatRate FROM pb PaidBill),
                birlitkestislar as (SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.ProductId,satislar.Options,SUM(satislar.Quantity) AS Quantity, satislar.Price,satislar.VatRate FROM satislar GROUP BY satislar.ProductName,satislar.ProductId,satislar.Options,satislar.Price,satislar.VatRate,satislar.BillId, satislar.HeaderId)
                SELECT satislar.HeaderId FROM birlitkestislar satislar
                LEFT JOIN Product ON Product.ProductName = satislar.ProductName
	            where 1=1  " + dataIntegrationStatus + " AND satislar.HeaderId in(" + billId + ")  group by satislar.Date order by satislar.Date asc ";

                // Splits the ids and drops empty entries, so "12, 15," yields "12" and " 15",
                // which are trimmed when bound; a null billId gives no ids.
                string[] billIds = (billId ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // With no ids the IN list stays "NULL", which matches no header, so the query
                // returns no row.
                string billIdParameters = "NULL";
                // Builds the placeholder list, replacing the initial "NULL" on the first pass; for
                // two ids the loop produces "@b0,@b1".
                for (int i = 0; i < billIds.Length; i++)
                    billIdParameters = (i == 0 ? "" : billIdParameters + ",") + "@b" + i;

                // In base_with_optqty an option like "2xCheese" becomes quantity 2 of "Cheese",
                // while an option with no numeric prefix before 'x' counts as 1 of itself.
                // satislar multiplies the bill quantity by that count and appends the bill's own
                // rows through UNION ALL. The inner join on Payment limits the result to headers
                // that have a payment.
                string finalSelectQuery = BranchManager.getFullCTEs() + @",pb as (select * from BillWithHeaderx bwh where bwh.Date>=@p1 AND bwh.Date < @p2),
                    base as (SELECT	PaidBill.HeaderId, PaidBill.Id,PaidBill.Date,PaidBill.Quantity,LTRIM(RTRIM(split.s)) AS Opt,PaidBill.ProductId,PaidBill.Options,PaidBill.Price,PaidBill.VatRate FROM pb PaidBill CROSS APPLY dbo.SplitString(',',PaidBill.Options)  as split WHERE ISNULL(PaidBill.Options,'')<>''),
                    base_with_optqty as (SELECT	base.HeaderId, base.Id as BillId,base.Date,base.Quantity,base.ProductId as OptId,base.Options as bOpt,CASE WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1) ELSE	'1'	END AS OptQty,CASE	WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,CHARINDEX('x',base.Opt)+1,100)	ELSE base.Opt END AS Opt,base.Price as Prc,base.VatRate as VatR FROM base),
                    satislar as (SELECT HeaderId, BillId,Date,Quantity * (CASE WHEN ISNUMERIC(OptQty) = 1 THEN CAST(OptQty AS INT) ELSE 1 END ) AS Quantity,	Opt as ProductName, OptId as ProductId, bOpt as Options,Prc as Price,VatR as VatRate from base_with_optqty where 1=1 UNION ALL SELECT HeaderId, Id,Date,Quantity,ProductName,ProductId,Options,Price,VatRate FROM pb PaidBill),
                    birlitkestislar as (SELECT satislar.HeaderId, satislar.Date,satislar.BillId,satislar.ProductName,satislar.ProductId,satislar.Options,SUM(satislar.Quantity) AS Quantity, satislar.Price,satislar.VatRate FROM satislar GROUP BY satislar.ProductName,satislar.ProductId,satislar.Options,satislar.Price,satislar.VatRate,satislar.BillId,satislar.Date, satislar.HeaderId)
                    SELECT top(1) satislar.Date FROM birlitkestislar satislar
                    LEFT JOIN Product ON Product.ProductName = satislar.ProductName
                    Inner join Payment on Payment.HeaderId = satislar.HeaderId
                    where  satislar.HeaderId in(" + billIdParameters + ")  group by satislar.Date order by satislar.Date asc ";

                SqlCommand cmd = new SqlCommand(finalSelectQuery, bCon);

                cmd.Parameters.AddWithValue("@p1", startDate);
                cmd.Parameters.AddWithValue("@p2", endDate);
                // Binds each id with its surrounding whitespace trimmed, in the same order as the
                // placeholders built above.
                for (int i = 0; i < billIds.Length; i++)
                    cmd.Parameters.AddWithValue("@b" + i, billIds[i].Trim());

                // ExecuteScalar returns null when no row matches, and unboxing that null to
                // DateTime throws, which sends control to the catch below.
                DateTime date = (DateTime)cmd.ExecuteScalar();
                return date;
            }
            catch (Exception x)
            {
                // Wraps any error in a new exception that keeps the full original text and appends
                // a fixed suffix.
                throw (new Exception(x.ToString() + " GetProductionInputIdList"));
            }
        }
    }
}
