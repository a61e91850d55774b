/*
 * Pays bills and cancels bill lines through the fiscal register and POS terminal code, then checks
 * what arrived: the register's journal, the bytes on a serial line, or a sale file on disk. Each
 * test writes its bill straight into the shared database with bill() and then calls the same entry
 * points the payment screen uses. withSettings swaps local settings for one test and clears the
 * cached PosFactory instance before and after, so the terminal is built again from the new
 * settings. messages() keeps modal message boxes from blocking the run and returns their texts, so
 * a test can assert on errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using dortarel.Pos;
using dortarel.Pos.Fiscal;
using lordetra.Data;
using lordetra.Model;
using lordetra.Pos;
using PBTFrontOfficeProject;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// A paid bill on the fiscal register (CashReg) and on the POS terminal (PosFactory), called as
    /// PaymentController calls them, on the device stand-ins. The serial terminal needs socat and
    /// libptyserial.so preloaded, as test.sh runs the tests.
    /// </summary>
    [Collection("database")]
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// Shared with every class in the "database" collection; xUnit runs the tests of one
        /// collection one at a time, so they never touch this database at once.
        /// </summary>
        private readonly DatabaseFixture fx;

        public DeviceTests(DatabaseFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>The products read for the register are read again by the next screen.</summary>
        public void Dispose()
        {
            // xUnit builds one instance per test and disposes it afterwards, so this runs after
            // every test in the class.
            fx.Db.killProducts();
            CacheManager.setDirty("products");
        }

        /// <summary>A pending bill on the table: each line a product (name, price, quantity, PLU).</summary>
        private BillModel bill(string table, params (string name, decimal price, decimal qty, string plu)[] lines)
        {
            // The insert and select @@IDENTITY run in one batch, so the new header's id comes back
            // in the same call; getInt gives 0 if it cannot be read.
            int header = DataService.getInt(fx.Db.getSqlValue("insert into BillHeader (BillType, BillState, TableNumber) values (@par1, @par2, @par3); select @@IDENTITY",
                DataService.BILL_TYPE_NORMAL, DataService.BILL_STATE_PENDING, table), 0);
            foreach (var l in lines)
            {
                // Each line gets a new Product row, so two lines with the same name become two
                // products. The PLU turns into the register's department: ("Adana Kebap", 120, 1,
                // "3") is expected in the journal as "dep3".
                int product = DataService.getInt(fx.Db.getSqlValue("insert into Product (ProductName, Price, Plu) values (@par1, @par2, @par3); select @@IDENTITY", l.name, l.price, l.plu), 0);
                // Choice ids 0 and empty Options make a plain line with no choices or options.
                fx.Db.executeSql("insert into Bill (ProductName, ProductId, Choice1Id, Choice2Id, Options, Price, Quantity, HeaderId) values (@par1, @par2, 0, 0, '', @par3, @par4, @par5)",
                    l.name, product, l.price, l.qty, header);
            }
            // Only the table number is handed over, so the BillModel has to reach the lines
            // written above through their header's table.
            BillModel b = new BillModel();
            b.setTableNumber(table);
            return b;
        }

        private static Payment payment(string table, decimal cash, decimal credit)
        {
            Payment p = new Payment();
            p.setTableNumber(table);
            // Only cash and credit are set and the other four amounts are zero; the tests pass
            // amounts that add up to the bill, for example 30 + 100 for 5×2 + 120×1 = 130.
            p.setPaymentInfo(cash, credit, 0, 0, 0, 0);
            return p;
        }

        /// <summary>Runs the action, closing each message box it shows; returns their texts.</summary>
        private static List<string> messages(Action action)
        {
            var shown = new List<string>();
            // This is a WinForms timer, so it only ticks while a message loop runs. A modal
            // message box runs its own loop, so the tick fires while action() is still blocked
            // inside it.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // ToList takes a copy first, because closing a form changes Application.OpenForms
                // while the loop walks it.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    // The box's text is read from its non-public field msgbox_text through
                    // reflection.
                    shown.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                    f.Close();
                }
            };
            timer.Start();
            try
            {
                action();
                // Runs pending messages once after the action, so a tick that is already queued
                // can still run before the timer is disposed.
                Application.DoEvents();
            }
            finally
            {
                // Disposing the timer in finally stops it from closing boxes in later tests, even
                // when the action throws.
                timer.Dispose();
            }
            return shown;
        }

        /// <summary>Sets local settings for the action and puts the old values back.</summary>
        private static void withSettings(Dictionary<string, string> values, Action action)
        {
            // Keys that had no value are recorded as null and are set back to null in finally.
            var old = values.Keys.ToDictionary(k => k, k => DataService.getLocalSettings().getValue(k, null));
            // PosFactory keeps its terminal in the static field "instance". Setting it to null
            // makes the next call build a terminal from the settings set here, and clearing it
            // again afterwards keeps later tests from reusing this one.
            var pos = typeof(PosFactory).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                foreach (var v in values) DataService.getLocalSettings().setValue(v.Key, v.Value);
                pos.SetValue(null, null);
                action();
            }
            finally
            {
                foreach (var v in old) DataService.getLocalSettings().setValue(v.Key, v.Value);
                pos.SetValue(null, null);
                // Drops the register that onPbt made current, so the next test starts without one.
                CashReg.setCr(null);
            }
        }

        /// <summary>The PBT 990 as the register, as FPUPort sets it up (without the open-check timer).</summary>
        private static void onPbt(Action action)
        {
            withSettings(new Dictionary<string, string> { { "IzbirakDevredisi", "1" } }, () =>
            {
                // The register's texts name the user logged in.
                new LoginModel().Authenticate("1234");
                // The register is started before it is made current, so the action only ever sees
                // a started register.
                ICashReg cr = new PBT990CashReg();
                cr.start();
                CashReg.setCr(cr);
                action();
            });
        }

        [Fact]
        public void Pbt990ReceiptHasTheBillLinesAndTheSplitPayment()
        {
            onPbt(() =>
            {
                // Total 5×2 + 120×1 = 130, which the payment below covers exactly with 30 cash and
                // 100 credit.
                BillModel b = bill("DV1", ("Çay", 5m, 2m, "1"), ("Adana Kebap", 120m, 1m, "3"));
                // The count before the sale lets the test prove that exactly one receipt was
                // added.
                int before = FPUFuctions.Instance.Journal.Count;

                bool sent = false;
                // The result is captured in the closure because messages() returns the box texts;
                // an empty list means tryToSend showed no error.
                Assert.Empty(messages(() => sent = CashReg.tryToSend(b, payment("DV1", 30m, 100m), false, (dortarel.Gui.BaseForm)null)));
                Assert.True(sent);

                FPUReceipt r = FPUFuctions.Instance.Journal.Last();
                Assert.Equal(before + 1, FPUFuctions.Instance.Journal.Count);
                Assert.False(r.Cancelled);
                // Formatted with the invariant culture so decimals use a dot; quantity 2 is
                // written as "2.000" and price 5 as "5.00".
                Assert.Equal(new[] { "Çay 5.00x2.000 dep1", "Adana Kebap 120.00x1.000 dep3" },
                    r.Lines.Select(l => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1:0.00}x{2:0.000} dep{3}", l.Description, l.Price, l.Quantity, l.DepartmentCode)));
                // Index 0 holds the cash amount and index 1 the credit amount.
                Assert.Equal(30m, r.Payments[0]);
                Assert.Equal(100m, r.Payments[1]);
                Assert.StartsWith("Masa:DV1", r.Texts.Single());
            });
        }

        [Fact]
        public void Pbt990CancelsAReceiptLeftOpenAndRefusesTheSale()
        {
            onPbt(() =>
            {
                BillModel b = bill("DV2", ("Ayran", 15m, 1m, "1"));
                // Another sale left a receipt open on the register.
                FPUFuctions.Instance.OpenFiscalReceipt(1, -1, "0000", "", "", 0);

                // Starts as true, so Assert.False below proves that tryToSend set it.
                bool sent = true;
                var shown = messages(() => sent = CashReg.tryToSend(b, payment("DV2", 15m, 0), false, (dortarel.Gui.BaseForm)null));

                Assert.False(sent);
                // The error box carries the register's code for the refused sale.
                Assert.Contains(shown, m => m.Contains("Code:91"));
                // Nothing is left open, and the newest journal entry is the receipt that was left
                // open, now cancelled.
                Assert.Empty(FPUFuctions.Instance.CheckOpenOperations());
                Assert.True(FPUFuctions.Instance.Journal.Last().Cancelled);
            });
        }

        [Fact]
        public void CancellingALineVoidsItOnTheRegister()
        {
            onPbt(() =>
            {
                // Three teas on one line; one unit is cancelled below.
                BillModel b = bill("DV5", ("Çay", 5m, 3m, "1"));

                // Cancels against the first row of the loaded bill, with the reason that the
                // register receipt carries as its text.
                Assert.Empty(messages(() => b.cancelOrder(b.getData(false).Tables[0].Rows[0], "Yanlış sipariş", false)));

                FPUReceipt r = FPUFuctions.Instance.Journal.Last();
                Assert.True(r.Cancelled);
                // The voided line on the register has quantity 1, and the bill line keeps the
                // other 2 (3 − 1).
                Assert.Equal(1m, r.Lines.Single().Quantity);
                Assert.Contains("Gerekce:Yanlış sipariş", r.Texts.Single());
                // getData is read again, so the 2 is the quantity now stored in the database.
                Assert.Equal(2m, DataService.getDecimal(b.getData(false).Tables[0].Rows[0]["Quantity"]));
            });
        }

        [Fact]
        public void GenericPosSendsEachSaleLineOnTheSerialPort()
        {
            // A fresh directory per run, so a port link or file left by an earlier run cannot be
            // read.
            string dir = Path.Combine(Path.GetTempPath(), "pos" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string port = Path.Combine(dir, "ttyPOS"), line = Path.Combine(dir, "line.bin");
            // socat creates a pseudo-terminal linked at "port" and copies everything written to it
            // into line.bin. With raw and echo=0 the bytes pass through unchanged, and creat makes
            // the file.
            var socat = Process.Start(new ProcessStartInfo("socat", "pty,link=" + port + ",raw,echo=0,ignoreeof OPEN:" + line + ",creat") { UseShellExecute = false });
            try
            {
                // Waits up to 50 × 100 ms = 5 s for socat to create the link.
                for (int i = 0; i < 50 && !File.Exists(port); i++) System.Threading.Thread.Sleep(100);
                withSettings(new Dictionary<string, string> { { "PosModel", PosFactory.POSNAMEs_GENERIC }, { "PosParam", port } }, () =>
                {
                    BillModel b = bill("DV3", ("Su", 10m, 2.5m, "8690123"));
                    Assert.Empty(messages(() => PosFactory.sendToDefaultPos(b, payment("DV3", 25m, 0))));
                });
                // Gives socat time to copy the written bytes into the file before it is read.
                System.Threading.Thread.Sleep(300);
                // Barcode, quantity 2.50 as 00250, EAN check digit.
                Assert.Equal("8690123002504\r", File.ReadAllText(line));
            }
            finally
            {
                // socat is killed before the directory is deleted, because it still holds the port
                // link and the file.
                if (!socat.HasExited) socat.Kill();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void HuginPosWritesTheSaleFileIntoPosGenel()
        {
            string dir = Path.Combine(Path.GetTempPath(), "posgenel" + Guid.NewGuid().ToString("N"));
            // PosParam names the directory, and the sale file is expected in its data subfolder,
            // so that folder has to exist beforehand.
            Directory.CreateDirectory(Path.Combine(dir, "data"));
            try
            {
                withSettings(new Dictionary<string, string> { { "PosModel", PosFactory.POSNAMEs_Hugin_POS }, { "PosParam", dir } }, () =>
                {
                    BillModel b = bill("DV4", ("Çay", 5m, 2m, "1"), ("Adana Kebap", 120m, 1m, "3"));
                    Assert.Empty(messages(() => PosFactory.sendToDefaultPos(b, payment("DV4", 30m, 100m))));
                });
                // The whole file is compared as text: four records, each ending in a carriage
                // return.
                Assert.Equal("1,00000,04,SAT,02.000000001,010000000500\r" +
                             "1,00001,04,SAT,01.000000003,010000012000\r" +
                             "1,00004,09,NAK,            ,  0000003000\r" +
                             "1,00005,10,KRD,00        01,  0000010000\r",
                    File.ReadAllText(Path.Combine(dir, "data", "sip00010001.dat")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SocketRegisterIsRefusedByTheLicenceCheck()
        {
            bool started = true;
            // Needs no settings or register of its own; start() returns false and reports the
            // licence server it could not reach.
            var shown = messages(() => started = new SocketCashReg().start());

            Assert.False(started);
            Assert.Equal(new[] { "ÖKC Lisans:\n Lisans sunucusuna ulaşılamadı." }, shown);
        }
    }
}
