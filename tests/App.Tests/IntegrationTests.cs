/*
 * Runs the accounting integration service's command-line entry against three databases made per
 * test: a branch POS database filled by closing bills through the POS models, an accounting
 * database built from a script, and an integration database holding the settings and the branch.
 * The constructor creates all three under a unique suffix. MakeDay fills one business day, Service
 * runs one mode for today to tomorrow, and Vega, Count and Sent query the accounting database and
 * the integration database's Integration table. DataService holds one current database for the
 * whole process, so every step that switches it puts the fixture's database back, inside finally
 * where a failure could otherwise leave it switched.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using dortarel.Model.Integration;
using dortarel.server;
using lordetra;
using lordetra.Data;
using lordetra.Model;
using lordetra.Production.Utility;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The accounting integration service from its start (App.exe entegrasyon ...): a branch's POS
    /// database whose bills were closed by the POS models, the accounting database of
    /// stubs/Vega/vega.sql, and the integration database the start creates.
    /// </summary>
    [Collection("database")]
    public class IntegrationTests : IDisposable
    {
        readonly DatabaseFixture fx;
        /// <summary>
        /// Port of the SQL Server under test; taken from SQLSERVER_PORT, or 1433 if that variable
        /// is not set.
        /// </summary>
        readonly string port = Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "1433";
        /// <summary>
        /// Clock ticks, so each test instance gets new names for its three databases.
        /// </summary>
        readonly string suffix = DateTime.Now.Ticks.ToString();
        readonly string posConnection, vegaConnection, integrationConnection;
        readonly SqlData pos;
        /// <summary>
        /// Read when the test starts and put back in Dispose.
        /// </summary>
        readonly string[] counters = PrintingTests.readCounters();
        /// <summary>
        /// The cash and card totals that MakeDay closes, checked later against the accounting
        /// database.
        /// </summary>
        decimal cash, card;
        readonly string datFile = DataService.getAppDir() + "entegrasyon.dat";
        /// <summary>
        /// The service is asked for the range from today to tomorrow, written yyyy-MM-dd.
        /// </summary>
        readonly string today = DateTime.Today.ToString("yyyy-MM-dd"), tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");

        public IntegrationTests(DatabaseFixture fx)
        {
            this.fx = fx;
            // Removed first so that no file left by an earlier run is seen by this test's service
            // runs.
            File.Delete(datFile);

            posConnection = Connection("sube" + suffix);
            vegaConnection = Connection("vega" + suffix);
            integrationConnection = Connection("ent" + suffix);
            // The branch database is created the way its program's start creates it, with the POS
            // schema.
            pos = Create(posConnection, false);
            using (SqlConnection master = new SqlConnection(Connection("master")))
            {
                master.Open();
                // The accounting database is created empty through master and then filled from the
                // script below.
                new SqlCommand("CREATE DATABASE [vega" + suffix + "]", master).ExecuteNonQuery();
            }
            using (SqlConnection vega = new SqlConnection(vegaConnection))
            {
                vega.Open();
                // GO separates batches for client tools and is not T-SQL, so the script is split
                // on lines that start with GO and each batch runs as its own command; blank
                // batches are skipped.
                foreach (string batch in File.ReadAllText(Path.Combine(DataService.getAppDir(), "..", "..", "..", "..", "stubs", "Vega", "vega.sql")).Split(new[] { "\nGO" }, StringSplitOptions.RemoveEmptyEntries))
                    if (batch.Trim().Length > 0)
                        new SqlCommand(batch, vega).ExecuteNonQuery();
            }

            // The integration database as the start creates it, with the settings and the branch
            // the integration form would save.
            DataService.set(Create(integrationConnection, true));
            // The accounting connection string is stored as Base64 of its UTF-8 bytes.
            DataService.get().setNamedValue("VEGADB", Convert.ToBase64String(Encoding.UTF8.GetBytes(vegaConnection)), true);
            DataService.get().setNamedValue("LinkedVega", "VEGA" + suffix, true);
            DataService.get().setNamedValue("FirmaPrefix", "F0001", true);
            UserSettings.Instance.Initialize();
            IntegrationModel model = new IntegrationModel();
            // The branch points at the POS database through the same server and port.
            model.SaveBranch(Branch(model, "sube" + suffix, "127.0.0.1," + port));
            // The fixture's database becomes current again before any test code runs.
            DataService.set(fx.Db);
        }

        public void Dispose()
        {
            DataService.set(fx.Db);
            File.Delete(datFile);
            PrintingTests.restoreCounters(counters);
            CacheManager.setDirty("products");
            dortarel.server.ConnectionStringEditor.Answer = null;
            UserSettings.Instance.Initialize();
        }

        /// <summary>
        /// A database created as its program's start creates it. The start reads its schema script
        /// once per process, so the script read for the fixture's database is dropped first.
        /// </summary>
        static SqlData Create(string connection, bool integration)
        {
            // The schema script is cached in the static field embeddedScript; emptying it makes
            // createSqlData read the script that fits this kind of database.
            FieldInfo script = typeof(SqlDatabaseConnector).GetField("embeddedScript", BindingFlags.NonPublic | BindingFlags.Static);
            script.SetValue(null, "");
            try
            {
                return SqlDataFactory.createSqlData(connection, integration);
            }
            finally
            {
                // Emptied again in finally, so the next database creation reads its own script
                // even if this one failed.
                script.SetValue(null, "");
            }
        }

        string Connection(string db)
        {
            return "Data Source=127.0.0.1," + port + ";Initial Catalog=" + db + ";User ID=sa;Password=x;";
        }

        BranchDef Branch(IntegrationModel model, string db, string server)
        {
            // GetDb takes the database id, so it is looked up by name in master..sysdatabases.
            int dbId = Convert.ToInt32(fx.Db.getSqlValue("select dbid from master..sysdatabases where name=@par1", db));
            // Each accounting lookup uses id 1 from the script's data. Company "F0001" matches
            // FirmaPrefix and the F0001 prefix of the accounting tables queried below.
            return new BranchDef
            {
                Server = server, UserName = "sa", Password = "x",
                Db = dortarel.Utils.GetData.GetDb(dbId, server, "sa", "x"),
                SefCustomer = dortarel.Utils.GetData.GetCustomer(1), PaketCustomer = dortarel.Utils.GetData.GetCustomer(1),
                Store = dortarel.Utils.GetData.GetStore(1), Bank = dortarel.Utils.GetData.GetBank(1),
                Branch = dortarel.Utils.GetData.GetBranch(1, 1), Case = dortarel.Utils.GetData.GetCase(1, 1),
                EndTime = new DateTime(1900, 1, 1), Company = "F0001",
                Firma = dortarel.Utils.GetData.GetFirma(1), Donem = dortarel.Utils.GetData.GetDonem(1),
            };
        }

        /// <summary>
        /// One line of the product ordered at the table (a negative quantity as a returned
        /// product), and the bill closed as the payment form closes it.
        /// </summary>
        decimal CloseBill(string table, int productId, int quantity, bool card)
        {
            OrderModel order = new OrderModel();
            order.setTableNo(table);
            // Always one unit of the product; only the sign of quantity is used, and a negative
            // value turns the line into a returned product.
            DataRow line = order.Add(0, 0, productId, -1, -1, new string[0]);
            if (quantity < 0)
                order.returnProduct(line);
            order.SaveOrder();
            BillModel bill = new BillModel();
            bill.setTableNumber(table);
            // The bill is loaded before getTotal, which reads the loaded lines.
            bill.getData();
            Payment payment = new Payment();
            decimal total = bill.getTotal();
            if (card)
            {
                // KrediKarti names the payment method whose PaymentAccount MakeDay may set.
                payment.Credit = total;
                payment.KrediKarti = "Kredi Kartı";
            }
            else
                payment.Cash = total;
            // closeBill returns a positive value when the bill was closed.
            Assert.True(bill.closeBill(payment) > 0);
            return total;
        }

        void MakeDay(bool paymentAccount = true, string productName = "Adana Kebap")
        {
            DataService.set(pos);
            Assert.True(new LoginModel().Authenticate("1234"));
            // Price 150 and VAT rate 10. The name is passed as a parameter, so names with an
            // apostrophe such as "Kuzu'nun Şişi" can be stored.
            int productId = DataService.getInt(pos.getSqlValue("insert into Product (ProductName, Price, ProductGroup, VatRate) values (@par1, 150, N'Izgara', 10); select @@IDENTITY", productName), 0);
            // The product lists are cached for the whole process: read them from this database.
            CacheManager.setDirty("products");
            // A1 is paid 150 in cash, A2 is paid 150 by card, and A3 returns one unit, which gives
            // two sales and one return for the day.
            cash = CloseBill("A1", productId, 1, false);
            card = CloseBill("A2", productId, 1, true);
            CloseBill("A3", productId, -1, false);
            // An expense of 40 taken from the till, expected as GIDER 40 in the accounting cash
            // movements.
            new DirectTransactionModel().Transaction("Market", -40, "", 0);
            // The card payment's bank account in the accounting system (bank 1 of vega.sql).
            if (paymentAccount)
                pos.executeSql("update PaymentMethods set PaymentAccount=1 where PaymentMethod=N'Kredi Kartı'");
            DataService.set(fx.Db);
        }

        void Service(string mode, params string[] flags)
        {
            try
            {
                // Argument order: "entegrasyon", the mode, the start and end dates, any extra
                // flags, then checkBatchTransfer followed by the integration connection string.
                IntegrationService.Run(new[] { "entegrasyon", mode, today, tomorrow }.Concat(flags).Concat(new[] { "checkBatchTransfer", integrationConnection }).ToArray());
            }
            finally
            {
                DataService.set(fx.Db);
            }
        }

        /// <summary>
        /// Each query opens its own connection to the accounting database and returns the first
        /// column of the first row.
        /// </summary>
        object Vega(string sql)
        {
            using (SqlConnection vega = new SqlConnection(vegaConnection))
            {
                vega.Open();
                return new SqlCommand(sql, vega).ExecuteScalar();
            }
        }

        int Count(string sql)
        {
            return Convert.ToInt32(Vega(sql));
        }

        int Sent()
        {
            using (SqlConnection con = new SqlConnection(integrationConnection))
            {
                con.Open();
                // Counts the rows in the integration database's Integration table, used here as
                // the number of records the service has sent.
                return Convert.ToInt32(new SqlCommand("select count(*) from Integration", con).ExecuteScalar());
            }
        }

        /// <summary>The day's documents: sales, return, cash and card collections, the expense.</summary>
        void AssertDaySent()
        {
            Assert.Equal(1, Count("select count(*) from F0001D0001TBLALFATBASLIK where BELGETIPI=21 and IADE=0"));
            // Two kebabs sold, one each on A1 and A2; the returned unit is on the separate return
            // document.
            Assert.Equal(2m, Convert.ToDecimal(Vega("select sum(h.MIKTAR) from F0001D0001TBLALFATHAREKET h join F0001D0001TBLALFATBASLIK b on b.IND=h.EVRAKNO where b.BELGETIPI=21")));
            Assert.Equal(1, Count("select count(*) from F0001D0001TBLALFATBASLIK where BELGETIPI=22 and IADE=1"));
            // BANKAID 0 holds the cash collections, which must add up to A1's total, and the card
            // collection goes to bank 1.
            Assert.Equal(cash, Convert.ToDecimal(Vega("select sum(AFIYATI) from F0001D0001TBLTAHSILATHAREKET where BANKAID=0")));
            Assert.Equal(card, Convert.ToDecimal(Vega("select sum(TUTAR) from F0001D0001TBLVISAGIRIS where BANKAID=1")));
            Assert.Equal(40m, Convert.ToDecimal(Vega("select sum(GIDER) from F0001D0001TBLKASAHAREKET")));
        }

        [Fact]
        public void DayIsSentOnceAndNotTwice()
        {
            MakeDay();
            Service("gonder");
            AssertDaySent();
            int sent = Sent();

            // A second run over the same day has to leave the accounting documents and the
            // integration rows as they were.
            Service("gonder");
            AssertDaySent();
            Assert.Equal(sent, Sent());
        }

        [Fact]
        public void ABillPaidInTwoPaymentsIsSentOnceWithItsProductNamed()
        {
            MakeDay(true, "Kuzu'nun Şişi");
            // The first table's cash taken in two payments: 100 and the rest.
            string columns = "TableNo, CreditPayment, TicketPayment, OnlinePayment, Discount, Debit, CustomerName, PaymentTime, ReceivedByUserName, HeaderId, KrediKarti, FastSale";
            // Copies A1's payment row with 100 less cash and every other column unchanged, so both
            // rows belong to the same bill header.
            pos.executeSql("insert into Payment (CashPayment, " + columns + ") select CashPayment - 100, " + columns + " from Payment where TableNo='A1'");
            // The older row is set to 100, so A1's 150 becomes two payments of 100 and 50.
            pos.executeSql("update Payment set CashPayment=100 where TableNo='A1' and Id=(select min(Id) from Payment where TableNo='A1')");
            Service("gonder");
            // Still two kebabs, so the bill with two payments is not counted twice.
            Assert.Equal(2m, Convert.ToDecimal(Vega("select sum(h.MIKTAR) from F0001D0001TBLALFATHAREKET h join F0001D0001TBLALFATBASLIK b on b.IND=h.EVRAKNO where b.BELGETIPI=21")));
        }

        [Fact]
        public void UnknownModeOrOptionEndsWithTheUsageAndSendsNothing()
        {
            MakeDay();
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                // An unknown mode and then an unknown option, each run through Service with the
                // usual trailing arguments.
                Service("lsite");
                Service("gonder", "checkBachTransfer");
                // No mode, one date, a date not written yyyy-MM-dd.
                IntegrationService.Run(new[] { "entegrasyon" });
                IntegrationService.Run(new[] { "entegrasyon", "gonder", today });
                IntegrationService.Run(new[] { "entegrasyon", "gonder", today, DateTime.Today.ToString("dd.MM.yyyy") });
            }
            finally
            {
                Console.SetOut(console);
            }
            // Five bad calls give five usage lines; [|] matches a literal pipe in the pattern.
            Assert.Equal(5, Regex.Matches(output.ToString(), "Kullanım: App.exe entegrasyon gonder[|]iptal[|]liste").Count);
            Assert.Equal(0, Sent());
        }

        [Fact]
        public void CardPaymentOfTheShippedMethodGoesToTheBranchBank()
        {
            // The card method gets no PaymentAccount, and the collection is still expected under
            // bank 1.
            MakeDay(false);
            Service("gonder");
            AssertDaySent();
        }

        [Fact]
        public void CancelRemovesTheSentDayAndItIsSentAgain()
        {
            MakeDay();
            Service("gonder");
            Service("iptal");
            // Cancelling empties the accounting invoices, collections and cash movements, and the
            // Integration rows; the day can then be sent again in full.
            Assert.Equal(0, Count("select count(*) from F0001D0001TBLALFATBASLIK"));
            Assert.Equal(0, Count("select count(*) from F0001D0001TBLTAHSILATBASLIK"));
            Assert.Equal(0, Count("select count(*) from F0001D0001TBLKASAHAREKET"));
            Assert.Equal(0, Sent());

            Service("gonder");
            AssertDaySent();
        }

        [Fact]
        public void ListShowsTheDayUnsentThenSent()
        {
            MakeDay();
            // The service log for today: the date in Turkish short format, with any slashes
            // replaced by underscores.
            string log = AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\ServiceLog_" + DateTime.Now.Date.ToString("d", new CultureInfo("tr-TR")).Replace('/', '_') + ".txt";
            string line = "sube" + suffix + " Satış: ";
            Service("liste");
            // Before sending, both sales bills count as not yet transferred.
            Assert.Contains(line + "Aktarılan 0, Aktarılmayan 2", File.ReadAllText(log));
            Service("gonder");
            Service("liste");
            Assert.Contains(line + "Aktarılan 2, Aktarılmayan 0", File.ReadAllText(log));
        }

        [Fact]
        public void SoldProductGetsItsStockCard()
        {
            MakeDay();
            Service("gonder");
            // The stock card is found by code and name, both equal to the product name, and by VAT
            // rate 10; Count returns its IND.
            int card = Count("select IND from F0001TBLSTOKLAR where STOKKODU=N'Adana Kebap' and MALINCINSI=N'Adana Kebap' and ALISKDVORANI=10");
            Assert.Equal("ADET", Vega("select b.BIRIMADI from F0001TBLSTOKLAR s join F0001TBLBIRIMLEREX b on b.IND=s.BIRIMEX and b.STOKNO=s.IND where s.IND=" + card));
            // Exactly one distinct STOKNO on the sales lines, and it is this card.
            Assert.Equal(card, Count("select distinct STOKNO from F0001D0001TBLALFATHAREKET"));
        }

        [Fact]
        public void ClosedCountAndDaysProductionAreSentOnce()
        {
            MakeDay();
            // A raw material in the accounting system, the sold product's recipe, and two closed
            // counts (with the count check on, production input waits for two).
            int meat = Convert.ToInt32(Vega("insert into F0001TBLSTOKLAR (MALINCINSI, STOKKODU, STOKTIPI, MALIYET, STATUS) values (N'Kıyma', N'KIYMA', 0, 10, 1); select @@IDENTITY"));
            // Unit KG with factor 1, set as the main unit of the raw material.
            int kg = Convert.ToInt32(Vega("insert into F0001TBLBIRIMLEREX (STOKNO, BIRIMADI, CARPAN, ANABIRIM) values (" + meat + ", N'KG', 1, 1); select @@IDENTITY"));
            DataService.set(pos);
            int productId = DataService.getInt(pos.getSqlValue("select Id from Product where ProductName=N'Adana Kebap'"), 0);
            // The recipe takes 0.2 kg of meat per kebab; the quantity is written with a comma as
            // the decimal sign.
            new dortarel.Model.BomBom.BomBomModel().CreateBom(new System.Collections.Generic.List<dortarel.Model.BomBom.BomBom> {
                new dortarel.Model.BomBom.BomBom { MALINCINSI = "Kıyma", Quantity = "0,2", BIRIMADI = "KG", STOKID = meat } }, productId, "Adana Kebap");
            var count = new dortarel.Model.Count.SayimModel();
            // Two counts, one from two days ago and one from now; each is made and then closed by
            // setting SayimSonlandi and saving.
            foreach (DateTime day in new[] { DateTime.Today.AddDays(-2), DateTime.Now })
            {
                count.CreateCount(new dortarel.Model.Count.SayimBaslik { SayimTarihi = day, FirmaId = 1, DonemId = 1, DepoId = 1, SubeId = 1, KasaId = 1 });
                count.AddCountProduct(new System.Collections.Generic.List<dortarel.Model.Count.SayimDetay> {
                    new dortarel.Model.Count.SayimDetay { STOKID = meat, BIRIMID = kg, SAYIM = "3", ENVANTER_ORG = "5", ZAYI = "1", ALISFIYATI = "10", MALIYET = 10, KAYNAK = 0 } }, 1, 1, 1, 1, 1);
                dortarel.Model.Count.SayimBaslik open = count.GetCount(1, 1, 1, 1, 1);
                open.SayimSonlandi = true;
                count.UpdateCount(open);
            }
            DataService.set(fx.Db);

            // The second run has to give the same sums, so nothing is sent twice.
            for (int run = 0; run < 2; run++)
            {
                Service("gonder", "isCountChecked");
                Assert.Equal(1m, Convert.ToDecimal(Vega("select sum(h.MIKTAR) from F0001D0001TBLSAYIMGIRISHAREKET h join F0001D0001TBLSAYIMGIRISBASLIK b on b.IND=h.EVRAKNO where b.BELGETIPI=94 and b.OZELKOD5=N'ZAYI' and h.STOKNO=" + meat)));
                // Production in: the kebab sold twice and returned once; out: its meat.
                Assert.Equal(1m, Convert.ToDecimal(Vega("select sum(h.MIKTAR) from F0001D0001TBLSTKGIRHAREKET h join F0001D0001TBLSTKGIRBASLIK b on b.IND=h.EVRAKNO where b.BELGETIPI=96 and h.MALINCINSI=N'Adana Kebap'")));
                Assert.Equal(0.2m, Convert.ToDecimal(Vega("select sum(h.MIKTAR) from F0001D0001TBLSTKGIRHAREKET h join F0001D0001TBLSTKGIRBASLIK b on b.IND=h.EVRAKNO where b.BELGETIPI=97 and h.STOKNO=" + meat)));
            }
        }
    }
}
