/*
 * Runs sales queries over BillWithHeaderx for a date range, either as line-level rows or summed
 * per product, optionally limited to one product group. Every query is prefixed with the common
 * table expressions from BranchManager.getFullCTEs and counts only normal, sub and phone-order
 * bill types. The Between overloads only forward to the query methods; the two-date ones are
 * virtual so a subclass can replace them.
 */
using System;
using System.Linq;
using dortarel.server;

using System.Data;
using dortarel;

namespace lordetra.Reports
{
    public class SalesReport
    {
        private SqlData data;

        public SalesReport() {
            data = Data.DataService.get();
        }

        public virtual DataSet getSalesBetween(DateTime start, DateTime end) {
            return getSales( start, end );
        }
        public virtual DataSet getSummarySalesBetween(DateTime start, DateTime end)
        {
            return getSummarySales(start, end);
        }

        public DataSet getSalesBetween(DateTime start, DateTime end, string productGroup) {
            return getSalesByGroup(start, end, productGroup);
        }

        public DataSet getSummarySalesBetween(DateTime dateTime, DateTime dateTime_2, string p)
        {
            return getSummarySalesByGroup(dateTime, dateTime_2, p);
        }

        public DataSet getSales(DateTime dateTime) {
             // Covers one whole calendar day: the time part is dropped and the upper bound is the
             // next midnight, which the query excludes.
             return getSales(dateTime.Date, dateTime.Date.AddDays(1) );
        }

        public DataSet getSales(DateTime startTime, DateTime endTime)
        {
            // Arguments after the null bind in order to @par1, @par2 and onward; the range is
            // half-open, start included and end excluded.
            DataSet dataSet = data.getDataSet(BranchManager.getFullCTEs()+@"select * from BillWithHeaderx where 
                            [Date]>=@par1 and [Date]<@par2 and (BillType = @par3 or BillType = @par4 or BillType = @par5)",
                            null, startTime, endTime, Data.DataService.BILL_TYPE_NORMAL, Data.DataService.BILL_TYPE_SUB, Data.DataService.BILL_TYPE_PHONE_ORDER);
            return dataSet;
        }

        public DataSet getSummarySales(DateTime start, DateTime end) {
            DataSet dataSet = data.getDataSet(BranchManager.getFullCTEs()+@"select ProductName, SUM(Price * Quantity) as Total, SUM(Quantity) as Quantity from BillWithHeaderx
            where [Date]>=@par1 and [Date]<@par2 and (BillType=@par3 or BillType=@par4 or BillType = @par5)
            GROUP BY ProductName",
            null, start, end, Data.DataService.BILL_TYPE_NORMAL, Data.DataService.BILL_TYPE_SUB, Data.DataService.BILL_TYPE_PHONE_ORDER);
            return dataSet;
        }


        public DataSet getSummarySalesByGroup(DateTime start, DateTime end, string productGroup)
        {
            // Total sums Price times Quantity per product name: lines of 2 at 3.50 and 1 at 3.50
            // give Total 10.50 and Quantity 3. productGroup is the fifth argument, so it binds to
            // @par5 and the phone-order type to @par6.
            DataSet dataSet = data.getDataSet(BranchManager.getFullCTEs() + @"select 
            BillWithHeaderx.ProductName, 
            SUM(BillWithHeaderx.Price * BillWithHeaderx.Quantity) as Total, 
            SUM(BillWithHeaderx.Quantity) as Quantity from BillWithHeaderx
            JOIN Product ON Product.Id=BillWithHeaderx.ProductId
            where 
            Product.ProductGroup = @par5 AND
            BillWithHeaderx.[Date]>=@par1 and 
            BillWithHeaderx.[Date]<@par2 and 

            (BillWithHeaderx.BillType=@par3 or BillWithHeaderx.BillType=@par4 or BillType = @par6)

            GROUP BY BillWithHeaderx.ProductName",
            null, start, end, Data.DataService.BILL_TYPE_NORMAL, Data.DataService.BILL_TYPE_SUB, productGroup, Data.DataService.BILL_TYPE_PHONE_ORDER);
            return dataSet;
        }

        public DataSet getSalesByGroup(DateTime start, DateTime end, string productGroup)
        {
            // Joins Product only to filter on ProductGroup; just the bill columns are returned.
            DataSet dataSet = data.getDataSet(BranchManager.getFullCTEs()+@"select BillWithHeaderx.* from BillWithHeaderx 
                            JOIN Product ON Product.Id=BillWithHeaderx.ProductId
                            where Product.ProductGroup = @par5 AND
                            [Date]>=@par1 and [Date]<@par2 and (BillType = @par3 or BillType = @par4 or BillType = @par6)",
            null, start, end, Data.DataService.BILL_TYPE_NORMAL, Data.DataService.BILL_TYPE_SUB, productGroup, Data.DataService.BILL_TYPE_PHONE_ORDER);
            return dataSet;
        }
    }
}
