using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using lordetra.Data;
using lordetra.Model;
using lordetra.Printing;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Jobs through the PrintJob queue as the server program prints it (PrintJobRunner), read back
    /// from the files the winspool.drv stand-in writes for each printer.
    /// </summary>
    [Collection("database")]
    public class PrintingTests : IDisposable
    {
        /// <summary>
        /// Static, so every instance in the process uses the same folder; the Guid keeps separate
        /// runs apart.
        /// </summary>
        private static readonly string printouts = Path.Combine(Path.GetTempPath(), "printouts-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// xUnit builds a new instance for each test, so only a static flag makes the routing
        /// inserts run once.
        /// </summary>
        private static bool printersSet;
        private readonly DatabaseFixture fx;
        /// <summary>
        /// Read when the instance is built, before the test saves or prints anything.
        /// </summary>
        private readonly string[] counters = readCounters();

        public PrintingTests(DatabaseFixture fx)
        {
            this.fx = fx;
            // Set for every test; the path is the same static value each time.
            Environment.SetEnvironmentVariable("WINSPOOL_PRINT_DIR", printouts);
            // PrintQueue queues under the logged-in user, as at the POS program.
            new LoginModel().Authenticate("1234", "");
            if (printersSet) return;
            // Set once, before the adapters read (and keep) the printer settings.
            fx.Db.executeSql("insert into OrderPrinter (UserName, ProductGroup, ProductName, PrinterName) values ('*', 'Izgara', '*', 'Mutfak')");
            fx.Db.executeSql("insert into OrderPrinter (UserName, ProductGroup, ProductName, PrinterName) values ('*', 'Soguk', '*', 'Bar')");
            fx.Db.executeSql("insert into BillPrinter (UserName, ComputerName, PrinterName) values ('*', '*', 'Kasa')");
            fx.Db.executeSql("insert into FormalBillPrinter (UserName, ComputerName, PrinterName) values ('*', '*', 'Fatura')");
            printersSet = true;
        }

        public void Dispose()
        {
            restoreCounters(counters);
            // After the folder is deleted, length returns 0 for every printer, so the next test
            // reads its printer file from the start.
            if (Directory.Exists(printouts)) Directory.Delete(printouts, true);
        }

        /// <summary>
        /// Looks the product up by name only and inserts it with VAT rate 8 when missing; a product
        /// that exists already keeps its first group and price.
        /// </summary>
        private int productId(string name, string group, decimal price)
        {
            int id = DataService.getInt(fx.Db.getSqlValue("select Id from Product where ProductName=@par1", name), 0);
            if (id == 0)
                id = DataService.getInt(fx.Db.getSqlValue("insert into Product (ProductName, ProductGroup, Price, VatRate) values (@par1, @par2, @par3, 8); select @@IDENTITY", name, group, price), 0);
            return id;
        }

        /// <summary>An order of 2 Adana Kebap (Izgara, 150) and 1 Salgam (Soguk, 30) on the table, saved as the program saves one.</summary>
        private int saveOrder(string table)
        {
            // Lines carry -1 for both choices and are added in Order's own table layout; the total
            // is 2 × 150 + 1 × 30 = 330, the TOPLAM the bill tests expect.
            Order order = new Order();
            order.setTableNo(table);
            DataTable lines = order.getData().Tables[0];
            foreach (object[] l in new[] { new object[] { "Adana Kebap", "Izgara", 150m, 2m }, new object[] { "Salgam", "Soguk", 30m, 1m } })
            {
                DataRow line = lines.NewRow();
                line["Date"] = DateTime.Now;
                line["UserName"] = "Admin";
                line["TableNumber"] = table;
                line["ProductName"] = l[0];
                line["ProductId"] = productId((string)l[0], (string)l[1], (decimal)l[2]);
                line["Choice1Id"] = -1;
                line["Choice2Id"] = -1;
                line["Options"] = "";
                line["Price"] = l[2];
                line["Quantity"] = l[3];
                line["Comment"] = "";
                line["OrderState"] = Order.ORDER_STATE_NORMAL;
                line["Ikram"] = false;
                lines.Rows.Add(line);
            }
            // Each save gets a new Guid key; the returned Id is what
            // KitchenOrderGoesToThePrinterItsProductsAreRoutedTo queues.
            return fx.Db.saveOrder(order, Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// 0 for a file that doesn't exist yet, so a printer that has not printed is read from its
        /// first byte.
        /// </summary>
        private static long length(string printer)
        {
            string file = Path.Combine(printouts, printer + ".txt");
            return File.Exists(file) ? new FileInfo(file).Length : 0;
        }

        /// <summary>What the printer got since it had the given length.</summary>
        private static string printed(string printer, long from)
        {
            byte[] all = File.ReadAllBytes(Path.Combine(printouts, printer + ".txt"));
            // Decoded with the single-byte IBM857 code page, so the byte offset from length is
            // also the character offset.
            return Encoding.GetEncoding("ibm857").GetString(all, (int)from, all.Length - (int)from);
        }

        /// <summary>The local settings the code counts bills and slips in (shared registry); each test puts them back.</summary>
        internal static readonly string[] Counters = { "RestOrderNumber", "RestOrderDate", "OrderSerialNumber." + DateTime.Today.ToShortDateString() };

        /// <summary>
        /// Shared with ServerTests, which saves and restores the same counters.
        /// </summary>
        internal static string[] readCounters()
        {
            return Counters.Select(k => DataService.getLocalSettings().getValue(k, null)).ToArray();
        }

        internal static void restoreCounters(string[] values)
        {
            for (int i = 0; i < Counters.Length; i++)
                DataService.getLocalSettings().setValue(Counters[i], values[i]);
        }

        private int waiting(int jobType)
        {
            // A job counts as waiting when its Status is null or 0.
            return DataService.getInt(fx.Db.getSqlValue("select count(*) from PrintJob where JobType=@par1 and ISNULL(Status,0)=0", jobType), 0);
        }

        [Fact]
        public void KitchenOrderGoesToThePrinterItsProductsAreRoutedTo()
        {
            // Izgara is routed to Mutfak and Soguk to Bar, so the order splits over two printers.
            int orderId = saveOrder("P1");
            long kitchen = length("Mutfak"), bar = length("Bar");

            PrintQueue.addOrder(orderId, "Admin");
            PrintJobRunner.printWaitingJobs();

            string kitchenSlip = printed("Mutfak", kitchen);
            // The slip starts with the table number followed by a space.
            Assert.StartsWith("P1 ", kitchenSlip);
            Assert.Contains("2 X Adana Kebap", kitchenSlip);
            Assert.DoesNotContain("Salgam", kitchenSlip);
            string barSlip = printed("Bar", bar);
            Assert.Contains("Salgam", barSlip);
            Assert.DoesNotContain("Adana", barSlip);
            Assert.Equal(0, waiting(PrintQueue.ORDER));
        }

        [Fact]
        public void BillPrintsItsLinesAndTotal()
        {
            saveOrder("P2");
            int headerId = DataService.getInt(fx.Db.getPendingBill("P2").Tables[0].Rows[0]["HeaderId"], 0);
            long from = length("Kasa");

            PrintQueue.addBill(headerId);
            PrintJobRunner.printWaitingJobs();

            string slip = printed("Kasa", from);
            Assert.StartsWith("P2 ", slip);
            // DataService.Format gives the amount as printed, 2 × 150 = 300; its dots are escaped
            // for the regex, " +" allows any padding, and CRLF ends the line.
            Assert.Matches(@"2 X Adana Kebap +" + DataService.Format(300m).Replace(".", @"\.") + "\r\n", slip);
            Assert.Matches(@"Salgam +" + DataService.Format(30m).Replace(".", @"\.") + "\r\n", slip);
            Assert.Matches(@"TOPLAM +" + DataService.Format(330m).Replace(".", @"\.") + "\r\n", slip);
            Assert.Equal(0, waiting(PrintQueue.BILL));
        }

        [Fact]
        public void FormalBillPrintsItsLinesAndTotalOnTheFormalBillPrinter()
        {
            saveOrder("P3");
            int headerId = DataService.getInt(fx.Db.getPendingBill("P3").Tables[0].Rows[0]["HeaderId"], 0);
            long from = length("Fatura");

            PrintQueue.addFormalBillPrint(headerId);
            PrintJobRunner.printWaitingJobs();

            string slip = printed("Fatura", from);
            Assert.StartsWith("P3 ", slip);
            Assert.Contains("2 X Adana Kebap", slip);
            Assert.Matches(@"TOPLAM +" + DataService.Format(330m).Replace(".", @"\.") + "\r\n", slip);
            Assert.Equal(0, waiting(PrintQueue.FORMAL_BILL));
        }

        [Fact]
        public void FormalBillIsPaddedToWholeFormLengths()
        {
            saveOrder("P5");
            int headerId = DataService.getInt(fx.Db.getPendingBill("P5").Tables[0].Rows[0]["HeaderId"], 0);
            long from = length("Fatura");
            // Set after the order is saved and before printing, and cleared in finally even if
            // printing throws.
            DataService.getLocalSettings().setValue("FormalBill.FormLineCount", "40");
            try
            {
                PrintQueue.addFormalBillPrint(headerId);
                PrintJobRunner.printWaitingJobs();
            }
            finally
            {
                DataService.getLocalSettings().setValue("FormalBill.FormLineCount", null);
            }

            string slip = printed("Fatura", from);
            // Counting the pieces of a split on '\n' minus one gives the number of line ends,
            // which must fill one 40-line form.
            Assert.Equal(40, slip.Split('\n').Length - 1);
        }

        [Fact]
        public void JobWhoseBillIsGoneLeavesTheQueueAndTheNextJobStillPrints()
        {
            saveOrder("P4");
            int headerId = DataService.getInt(fx.Db.getPendingBill("P4").Tables[0].Rows[0]["HeaderId"], 0);
            long from = length("Kasa");

            // No bill exists for 999999; it is queued ahead of the real one, and the runner must
            // drop it and still print P4.
            PrintQueue.addBill(999999);
            PrintQueue.addBill(headerId);
            PrintJobRunner.printWaitingJobs();

            Assert.StartsWith("P4 ", printed("Kasa", from));
            Assert.Equal(0, waiting(PrintQueue.BILL));
        }
    }
}
