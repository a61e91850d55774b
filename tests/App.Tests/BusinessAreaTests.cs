/*
 * Runs model and data-layer calls against the shared test database and checks the rows and values
 * they produce: login records, reservations, direct cash transactions, account balances, daily
 * bill numbers, the JSON dispatcher and the account card summary. Most tests insert their own rows
 * with raw SQL through fx.Db. New identity values are read back with select @@IDENTITY. The
 * assertions then compare what the program's own methods return. The database is shared with the
 * other "database" classes, so balances and lists are looked up by customer names that only one
 * test uses.
 */
using System;
using System.Data;
using System.Reflection;
using lordetra.Data;
using lordetra.Model;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The collection attribute makes xUnit hand this class the single DatabaseFixture shared with
    /// the other "database" classes, and run those classes one at a time rather than in parallel.
    /// </summary>
    [Collection("database")]
    public class BusinessAreaTests
    {
        private readonly DatabaseFixture fx;

        public BusinessAreaTests(DatabaseFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void LoginAcceptsTheAdminCodeRecordsTheMachineAndRefusesAWrongCode()
        {
            // Removes any earlier Admin login record, so the null check below starts from a clean
            // state even after other tests have logged in.
            fx.Db.delUserLogin("Admin");
            LoginModel login = new LoginModel();

            // A wrong code must fail and must leave no login record behind.
            Assert.False(login.Authenticate("9999", "Sefim"));
            Assert.Null(fx.Db.GetUserLoginCheck("Admin"));

            Assert.True(login.Authenticate("1234", "Sefim"));
            Assert.Equal("Admin", LoginModel.getUserName());
            // A successful login stores a machine record for the user; the test only requires the
            // stored text to end with a closing parenthesis.
            Assert.EndsWith(")", fx.Db.GetUserLoginCheck("Admin"));
            // The same machine logs in again without a second record.
            Assert.True(login.Authenticate("1234", "Sefim"));
            // Exactly one UserLogin row proves that the repeated login from the same machine
            // reused the record; a missing count reads as the default 0 and fails too.
            Assert.Equal(1, DataService.getInt(fx.Db.getSqlValue("select count(*) from UserLogin where UserName='Admin'"), 0));
        }

        [Fact]
        public void ReservationIsListedReadAndClosed()
        {
            // Inserts a reservation for today from 19:30 to 21:00 and reads back its new id;
            // getInt gives 0 if the batch returns nothing.
            int id = DataService.getInt(fx.Db.getSqlValue(@"insert into ReservationList (ReservationName, NumberOfPersons, [Date], StartTime, EndTime, TableNumber)
                values (@par1, 4, @par2, '19:30', '21:00', 'A5'); select @@IDENTITY", "Yılmaz", DateTime.Today), 0);

            // fillReservationTableList writes into the caller's table, so the TableNumber and
            // ReservationId columns are created first.
            DataTable list = new DataTable();
            list.Columns.Add("TableNumber");
            list.Columns.Add("ReservationId", typeof(int));
            fx.Db.fillReservationTableList(list, "R-");
            // Each listed reservation is expected as prefix + name + " #" + id; for example,
            // prefix "R-" and id 7 give "R-<name> #7".
            Assert.Contains(list.Select(), r => (int)r["ReservationId"] == id && (string)r["TableNumber"] == "R-Yılmaz #" + id);

            var res = fx.Db.getReservationById(id);
            Assert.Equal(4, res.ReservationPersonNumber);
            // StartTime '19:30' on today's date comes back as today plus 19.5 hours.
            Assert.Equal(DateTime.Today.AddHours(19.5), res.ReservationStartTime);
            Assert.Equal("A5", res.ReservationTable);

            fx.Db.deleteReservation(id, true);
            // Clearing first means the second fill shows only reservations still open after
            // deleteReservation.
            list.Clear();
            fx.Db.fillReservationTableList(list, "R-");
            Assert.DoesNotContain(list.Select(), r => (int)r["ReservationId"] == id);
        }

        [Fact]
        public void DirectTransactionNeedsAUserAndIsListedForToday()
        {
            // logOut is non-public and static, so it is invoked by reflection to leave nobody
            // logged in.
            typeof(LoginModel).GetMethod("logOut", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // With no user, Transaction must throw InvalidOperationException instead of writing a
            // row.
            Assert.Throws<InvalidOperationException>(() => new DirectTransactionModel().Transaction("Tüp gaz", -250m, "", 0));

            // Logging in supplies the user whose name the transaction row carries, as row["Name"]
            // checks below.
            Assert.True(new LoginModel().Authenticate("1234"));
            new DirectTransactionModel().Transaction("Tüp gaz", -250m, "", 0);

            DataTable today = new DirectTransactionModel().getLastTransactions().Tables[0];
            DataRow row = today.Select("Description='Tüp gaz'")[0];
            // An expense is stored as a negative Total, here -250.
            Assert.Equal(-250m, DataService.getDecimal(row["Total"]));
            Assert.Equal("Admin", row["Name"]);
        }

        [Fact]
        public void AccountBalanceIsDebitSalesLessPayments()
        {
            // Balance trace: the sale adds Debit 300, the row with TableNo 'DEBIT' pays 50 cash,
            // and the DebitPayment row pays 100 credit plus a 10 discount, so 300 - 50 - 100 - 10
            // = 140.
            fx.Db.executeSql("insert into Payment (TableNo, CustomerName, Debit, CashPayment, CreditPayment, TicketPayment, Discount) values ('A1', @par1, 300, 0, 0, 0, 0)", "Ahmet Usta");
            fx.Db.executeSql("insert into Payment (TableNo, CustomerName, Debit, CashPayment, CreditPayment, TicketPayment, Discount) values ('DEBIT', @par1, 0, 50, 0, 0, 0)", "Ahmet Usta");
            fx.Db.executeSql("insert into DebitPayment (CustomerName, [Date], CashPayment, CreditPayment, TicketPayment, Discount) values (@par1, @par2, 0, 100, 0, 10)", "Ahmet Usta", DateTime.Now);

            Assert.Equal(140m, fx.Db.getAccountBalance("Ahmet Usta"));
            // A customer with no rows at all gets 0, not an error.
            Assert.Equal(0m, fx.Db.getAccountBalance("Kimse"));
        }

        [Fact]
        public void DailyBillNumberFollowsTodaysHighestNumber()
        {
            // Header numbered 9041 whose bill line is dated now, so it counts as today's.
            int headerId = DataService.getInt(fx.Db.getSqlValue(@"insert into BillHeader (BillType, BillState, TableNumber, DailyBillNumber)
                values (0, 0, 'A9', 9041); select @@IDENTITY"), 0);
            fx.Db.executeSql("insert into Bill (HeaderId, [Date], ProductName, Price, Quantity) values (@par1, @par2, 'Çay', 5, 1)", headerId, DateTime.Now);
            // A higher number whose lines are from yesterday does not count.
            int yesterdayId = DataService.getInt(fx.Db.getSqlValue(@"insert into BillHeader (BillType, BillState, TableNumber, DailyBillNumber)
                values (0, 0, 'A8', 9500); select @@IDENTITY"), 0);
            // Dating this line one day back keeps the larger 9500 out of today's numbers.
            fx.Db.executeSql("insert into Bill (HeaderId, [Date], ProductName, Price, Quantity) values (@par1, @par2, 'Çay', 5, 1)", yesterdayId, DateTime.Now.AddDays(-1));

            Assert.Equal(9041, fx.Db.getDailyBillNo(headerId));
            // The next number is today's highest plus one: 9041 + 1 = 9042, with 9500 ignored
            // because its line is from yesterday.
            Assert.Equal(9042, fx.Db.getDailyBillNumber());
        }

        [Fact]
        public void JsonRequestGoesToTheHandlerAndAnUnknownMethodComesBackAsError()
        {
            string method = null;
            Exception err = null;
            // json reads methodName from the request, hands it back through method and any failure
            // through err, and returns the reply text.
            string reply = fx.Db.json("{\"methodName\":\"getTableGroups\"}", ref method, ref err);
            Assert.Null(err);
            Assert.Equal("getTableGroups", method);
            // The reply for getTableGroups is expected to include the group named Salon from the
            // database.
            Assert.Contains("Salon", reply);

            reply = fx.Db.json("{\"methodName\":\"noSuchMethod\"}", ref method, ref err);
            // An unknown method is not thrown to the caller; it comes back in err, and the reply
            // text names the method.
            Assert.NotNull(err);
            Assert.Contains("noSuchMethod", reply);
        }
    
        [Fact]
        public void DebitCardSummaryAddsUpSalesAndPayments()
        {
            // A sale of 80 on the account and a 30 cash account payment; the summary keeps them
            // apart as debit 80 and payments 30.
            fx.Db.executeSql("insert into Payment (TableNo, CustomerName, Debit, Discount, PaymentTime, HeaderId) values ('A3', @par1, 80, 0, @par2, 0)", "Veli Bey", DateTime.Now);
            fx.Db.executeSql("insert into DebitPayment (CustomerName, [Date], CashPayment, CreditPayment, TicketPayment, Discount) values (@par1, @par2, 30, 0, 0, 0)", "Veli Bey", DateTime.Now);
            lordetra.Model.Debit.DebitCardModel card = new lordetra.Model.Debit.DebitCardModel();
            // The summary is built for the customer given to setCustomer; only its name is set
            // here.
            card.setCustomer(new Customer { CustomerName = "Veli Bey" });

            lordetra.Model.Debit.DebitSummaryInfo info = card.getSummaryInfo();
            Assert.Equal(80m, info.debit);
            Assert.Equal(30m, info.payments);
        }
    }
}
