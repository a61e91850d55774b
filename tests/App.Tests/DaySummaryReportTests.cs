/*
 * Builds one day of payments, bill lines, account payments and cash transactions, then checks how
 * DaySummaryReport splits them over a one-day range. The checks cover payment totals, the debit
 * and discount lists, top products, free, zayi and returned lines, account payments, direct
 * transactions and employee statistics. A transaction placed on the next day checks the end of the
 * range.
 */
using System;
using System.Data;
using dortarel.Reports;
using lordetra.Data;
using Xunit;

namespace App.Tests
{
    [Collection("database")]
    public class DaySummaryReportTests
    {
        private readonly DatabaseFixture fx;

        public DaySummaryReportTests(DatabaseFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void DaySummaryReportSplitsThePaidLinesOfItsRange()
        {
            // A day of its own, so that the other tests' rows stay outside the range.
            DateTime day = new DateTime(2001, 5, 5);
            // Every row is stamped at noon of that day, well inside the range.
            DateTime t = day.AddHours(12);
            int headerId = DataService.getInt(fx.Db.getSqlValue("insert into BillHeader (BillType, TableNumber) values (0, 'R1'); select @@IDENTITY"), 0);
            // One payment: 20 cash plus 5 discount with Debit 25, linked to the header and
            // received by Admin.
            fx.Db.executeSql("insert into Payment (TableNo, CashPayment, Discount, Debit, CustomerName, PaymentTime, ReceivedByUserName, HeaderId) values ('R1', 20, 5, 25, 'Rapor', @par1, 'Admin', @par2)", t, headerId);
            string line = "insert into Bill ([Date], UserName, ProductName, Price, Quantity, HeaderId, OriginalPrice, Zayi, Ikram) values (@par1, 'Admin', @par2, @par3, @par4, @par5, @par6, @par7, @par8)";
            // The ordinary line: 3 × 10 = 30, the only normal sale.
            fx.Db.executeSql(line, t, "Çay", 10m, 3m, headerId, 10m, false, false);
            // An Ikram line priced 0.01 with OriginalPrice 20; it is the one free item.
            fx.Db.executeSql(line, t, "Kahve", 0.01m, 1m, headerId, 20m, false, true);
            // A Zayi line; its zayi total of 5 means it is valued at OriginalPrice 5 × 1, not at
            // the 0.01 price.
            fx.Db.executeSql(line, t, "Su", 0.01m, 1m, headerId, 5m, true, false);
            // A negative quantity marks a return: 15 × -1, which the report lists with Total 15.
            fx.Db.executeSql(line, t, "Tost", 15m, -1m, headerId, 15m, false, false);
            fx.Db.executeSql("insert into DebitPayment (CustomerName, [Date], CashPayment) values ('Rapor', @par1, 7)", t);
            fx.Db.executeSql("insert into DirectTransaction (Name, [Date], Total) values ('Gider', @par1, -3)", t);
            // The next day is outside the range.
            fx.Db.executeSql("insert into DirectTransaction (Name, [Date], Total) values ('Gider', @par1, -4)", t.AddDays(1));

            DaySummaryReport report = new DaySummaryReport();
            report.setStartTime(day);
            // The range ends one second before the next midnight, so the -4 transaction at noon
            // the next day falls outside.
            report.setEndTime(day.AddDays(1).AddSeconds(-1));

            DataTable payments = report.getPayments().Tables[0];
            // The single payment gives a count of 1 and Debit 25.
            Assert.Equal(1, DataService.getInt(payments.Rows[0]["TotalPaymentCount"], 0));
            Assert.Equal(25m, DataService.getDecimal(payments.Rows[0]["Debit"]));
            Assert.Equal("Rapor", report.getDebitList().Tables[0].Rows[0]["CustomerName"]);
            Assert.Equal(5m, DataService.getDecimal(report.getDiscountList().Tables[0].Rows[0]["Discount"]));

            // getTopProducts(1) returns one row, and the normal sale Çay at 3 × 10 = 30 is the one
            // kept.
            DataTable top = report.getTopProducts(1).Tables[0];
            Assert.Single(top.Rows);
            Assert.Equal("Çay", top.Rows[0]["ProductName"]);
            Assert.Equal(30m, DataService.getDecimal(top.Rows[0]["Total"]));

            DataTable free = report.getFreeItems().Tables[0];
            Assert.Single(free.Rows);
            Assert.Equal("Kahve", free.Rows[0]["ProductName"]);
            DataTable zayi = report.getzayiItems().Tables[0];
            Assert.Single(zayi.Rows);
            Assert.Equal(5m, DataService.getDecimal(zayi.Rows[0]["Total"]));
            DataTable returns = report.getReturnItems().Tables[0];
            Assert.Single(returns.Rows);
            Assert.Equal(15m, DataService.getDecimal(returns.Rows[0]["Total"]));

            // The 7 cash account payment comes from DebitPayment.
            Assert.Equal(7m, DataService.getDecimal(report.getDebitPayments().Tables[0].Rows[0]["CashPayment"]));
            DataTable direct = report.getDirectTransaction().Tables[0];
            Assert.Single(direct.Rows);
            // Only the -3 transaction inside the range is listed.
            Assert.Equal(-3m, DataService.getDecimal(direct.Rows[0]["Total"]));
            // Every line was entered by Admin, so the statistics' first row is that user.
            Assert.Equal("Admin", report.getEmployeeStatistics().Tables[0].Rows[0]["UserName"]);
        }
    }
}
