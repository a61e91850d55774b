/*
 * UI tests that drive the bill, payment and order screens against a shared test database, then
 * check the rows those screens write. Each test seeds an open bill with direct SQL (order), opens
 * a screen through a controller or the table selection form, and presses buttons found by their
 * captions. PerformClick runs synchronously, so a click that opens a modal dialog returns only
 * after the Dialogs timer, ticking inside that dialog's modal loop, has answered it. The database,
 * the local settings and the cached product groups are shared between tests. Each test therefore
 * restores what it changes in its finally block and closes every open form there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using lordetra.Controller;
using lordetra.Data;
using lordetra.Gui;
using lordetra.Model;
using lordetra.View;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Bill and payment screens driven as the user drives them: table selection's "Ödeme" opens
    /// the payment form, the bill form is opened by BillController; message boxes and reason
    /// prompts are answered by a timer (needs a display).
    /// </summary>
    [Collection("database")]
    public class BillPaymentTests : IDisposable
    {
        /// <summary>
        /// The shared fixture; its Db runs the seeding and checking SQL directly, bypassing the
        /// screens.
        /// </summary>
        private readonly DatabaseFixture fx;
        /// <summary>
        /// The highest PrintJob Id before the test, or 0 when the table is empty (ISNULL). Dispose
        /// removes only the jobs above it.
        /// </summary>
        private readonly int lastJob;

        /// <summary>
        /// xUnit builds a new instance for each test, so the login and the PrintJob snapshot are
        /// taken again before every test.
        /// </summary>
        public BillPaymentTests(DatabaseFixture fx)
        {
            this.fx = fx;
            // Logs in with the same code that orderScreen later types into the login form.
            new LoginModel().Authenticate("1234", "Sefim");
            // getInt returns its fallback 0 when the value cannot be read as a number.
            lastJob = DataService.getInt(fx.Db.getSqlValue("select ISNULL(max(Id), 0) from PrintJob"), 0);
        }

        /// <summary>
        /// The print jobs a test queued leave the queue (the printing tests print what waits).
        /// </summary>
        public void Dispose()
        {
            // Jobs queued before the test stay, so a count of jobs in a later test sees only that
            // test's own jobs.
            fx.Db.executeSql("delete from PrintJob where Id > @par1", lastJob);
        }

        /// <summary>
        /// Answers the dialogs that open while it lives: message boxes with their first button
        /// (kept in Messages), reason prompts with Reason.
        /// </summary>
        private class Dialogs : IDisposable
        {
            /// <summary>
            /// Text of each message box, in the order the boxes appeared; tests compare it as a
            /// whole sequence.
            /// </summary>
            public readonly List<string> Messages = new List<string>();
            public string Reason = "Müşteri vazgeçti";
            /// <summary>
            /// Counts the reason prompts that were answered; the cancel test expects exactly one.
            /// </summary>
            public int ReasonsAsked;
            /// <summary>
            /// Whatever the invoice form's first box held when save was pressed, whether it was
            /// typed or pre-filled.
            /// </summary>
            public string InvoiceNo;
            // What is typed into the invoice's number, customer and identity boxes, when set.
            public string[] Typed;
            /// <summary>
            /// A WinForms timer whose ticks are handled on the UI thread, including inside the
            /// modal loop of a dialog the test is blocked on.
            /// </summary>
            private readonly Timer timer = new Timer { Interval = 50 };
            /// <summary>
            /// Forms already handled; it stops a form from being answered again on the next tick
            /// while its posted click is still pending.
            /// </summary>
            private readonly HashSet<Form> answered = new HashSet<Form>();

            public Dialogs()
            {
                timer.Tick += (s, e) =>
                {
                    // Takes a copy first, because answering or closing forms changes OpenForms
                    // while it is being iterated.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // Only visible modal forms are answered; a non-modal screen such as the
                        // bill view is left for the test to drive.
                        if (!f.Visible || !f.Modal || answered.Contains(f)) continue;
                        answered.Add(f);
                        if (f.GetType().Name == "MessageBoxForm")
                        {
                            // The box's text is read from its private msgbox_text field by
                            // reflection.
                            Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                            // Setting DialogResult on a modal form ends its ShowDialog loop, so
                            // the blocked click in the test returns with Yes.
                            f.DialogResult = DialogResult.Yes;
                        }
                        else if (f is dortarel.Gui.InvoiceView)
                        {
                            // Single throws unless the form has exactly one FlowLayoutPanel; the
                            // boxes are taken in control order.
                            TextBox[] boxes = f.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<TextBox>().ToArray();
                            // With Typed null the boxes keep what the form filled in. Otherwise
                            // only the first Typed.Length boxes are overwritten, and more entries
                            // than boxes would throw.
                            for (int i = 0; Typed != null && i < Typed.Length; i++) boxes[i].Text = Typed[i];
                            InvoiceNo = boxes[0].Text;
                            Button save = (Button)find(f, "Kaydet ve Yazdır");
                            press(f, save);
                        }
                        else if (f is ReasonQueryView)
                        {
                            ReasonsAsked++;
                            // Single throws unless the prompt has exactly one text box directly on
                            // the form.
                            f.Controls.OfType<TextBox>().Single().Text = Reason;
                            Button ok = (Button)find(f, "Tamam");
                            press(f, ok);
                        }
                    }
                };
                timer.Start();
            }

            /// <summary>
            /// Clicks once the handler has returned and the form can take the click; a form that
            /// stays open after it (the invoice, when its printout fails) is closed.
            /// </summary>
            private void press(Form f, Button b)
            {
                // BeginInvoke posts the click to the form's message queue, so it runs after the
                // Tick handler has returned.
                f.BeginInvoke((Action)(() =>
                {
                    // A button that cannot take focus yet, for example one not yet shown, is not
                    // clicked. Removing the form from answered makes a later tick try it again.
                    if (!b.CanSelect) { answered.Remove(f); return; }
                    b.PerformClick();
                    // Closing a form that is still visible ends its modal loop, so the test's
                    // blocked click can return.
                    if (f.Visible) f.Close();
                }));
            }

            public void Dispose()
            {
                // Once disposed, no further ticks run, and dialogs that open later are left
                // unanswered.
                timer.Dispose();
            }
        }

        private static T shown<T>() where T : Form
        {
            return StartTests.shown<T>();
        }

        private static Control find(Control parent, string text)
        {
            return StartTests.find(parent, text);
        }

        /// <summary>
        /// The control found must be a Button, or the cast throws. The call blocks until any dialog
        /// the click opens has been closed.
        /// </summary>
        private static void click(Control form, string text)
        {
            ((Button)find(form, text)).PerformClick();
        }

        private static void closeForms()
        {
            // Copies the list before closing, because each Close removes a form from OpenForms.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
        }

        /// <summary>
        /// An open bill of the table with one line per product (name, price), as the order screen
        /// saves it. (Written directly: the order model's price lookup opens connectionstring.txt
        /// beside the running exe, which the test runner does not have.)
        /// </summary>
        private void order(string tableNo, params object[] lines)
        {
            // Reuses the table's open header when getBillHeader returns a positive id; otherwise a
            // main bill (BillType 0, BillState 0) is inserted and its identity is read back.
            int headerId = fx.Db.getBillHeader(tableNo);
            if (headerId <= 0)
                headerId = DataService.getInt(fx.Db.getSqlValue("insert into BillHeader (BillType, BillState, TableNumber) values (0, 0, @par1); select @@IDENTITY", tableNo), 0);
            // lines holds name and price pairs. order("A1", "Çay", 15m, "Kahve", 25m, "Tost", 40m)
            // runs with i = 0, 2 and 4, making three products and three bill rows. An odd count
            // throws on lines[i + 1].
            for (int i = 0; i < lines.Length; i += 2)
            {
                // A new product row is made for every line on every call, so products with the
                // same name in different tests are separate rows.
                int productId = DataService.getInt(fx.Db.getSqlValue("insert into Product (ProductName, ProductGroup, Price, VatRate) values (@par1, 'Test', @par2, 10); select @@IDENTITY", lines[i], lines[i + 1]), 0);
                // Price and OriginalPrice both take the product's price; each row has quantity 1
                // and every flag set to 0.
                fx.Db.executeSql(@"insert into Bill (HeaderId, [Date], ProductId, ProductName, Price, OriginalPrice, Quantity, UserName, OrderState, Canceling, Zayi, Ikram, CampaignFree, CampaignSold, VatRate)
                    values (@par1, @par2, @par3, @par4, @par5, @par5, 1, 'Admin', 0, 0, 0, 0, 0, 0, 10)", headerId, DateTime.Now, productId, lines[i], lines[i + 1]);
            }
        }

        private static BillModel bill(string tableNo)
        {
            BillModel b = new BillModel();
            b.setTableNumber(tableNo);
            return b;
        }

        private static BillView openBill(string tableNo)
        {
            // The bill screen is opened the way a table number entry opens it; the null is passed
            // as the sender.
            BillController c = new BillController(bill(tableNo));
            c.setTableNumber(new TableNumberEnteredArgs(tableNo, "", "", 0), null);
            c.View(true);
            return shown<BillView>();
        }

        private static DataGridView grid(Control form, int index)
        {
            // Index counts DataGridViews in the depth-first order of allControls; 0 is the first
            // grid found.
            return allControls(form).OfType<DataGridView>().ElementAt(index);
        }

        /// <summary>
        /// Pre-order walk: each control is yielded before its children, at any depth.
        /// </summary>
        private static IEnumerable<Control> allControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in allControls(c)) yield return d;
            }
        }

        /// <summary>
        /// Makes the first row whose bound ProductName equals the name the current row; buttons
        /// such as İptal or İkram then act on that row.
        /// </summary>
        private static void select(DataGridView g, string productName)
        {
            foreach (DataGridViewRow r in g.Rows)
                if (((DataRowView)r.DataBoundItem).Row["ProductName"].ToString() == productName)
                {
                    g.CurrentCell = r.Cells[0];
                    return;
                }
            // Thrown when no row has that product, so a wrong name fails the test here rather than
            // at a later step.
            throw new InvalidOperationException(productName + " yok");
        }

        private static string text(Control form, string startsWith)
        {
            // Returns the first label whose text starts with the prefix and throws when there is
            // none. For example, text(pay, "0,00") only proves that such a label exists.
            return allControls(form).OfType<Label>().Select(l => l.Text).First(t => t.StartsWith(startsWith));
        }

        private static TableSelectionView tableSelection()
        {
            new TableSelectionController().View(true);
            return shown<TableSelectionView>();
        }

        /// <summary>
        /// Types into the payment form's box at index: cash, card, ticket, online, discount,
        /// open account, customer.
        /// </summary>
        private static void enter(Control form, int index, string amount)
        {
            // Single throws unless the form has exactly one TableLayoutPanel; index counts only
            // its TextBoxes, in control order.
            form.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<TextBox>().ElementAt(index).Text = amount;
        }

        private static PaymentView openPayment(string tableNo)
        {
            // Payment is reached the way the user reaches it: the table number is typed into the
            // selection form, then Ödeme is pressed.
            TableSelectionView tables = tableSelection();
            tableNoBox(tables).Text = tableNo;
            click(tables, "Ödeme");
            return shown<PaymentView>();
        }

        private static TextBox tableNoBox(TableSelectionView tables)
        {
            // Single: across all FlowLayoutPanels there must be exactly one text box, the table
            // number entry.
            return tables.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<TextBox>()).Single();
        }

        private static TableSelectionView picker()
        {
            // The picker that a move opens is told apart from the main table selection by its
            // VAZGEÇ control. Last takes the latest match in OpenForms order.
            return Application.OpenForms.OfType<TableSelectionView>().Last(f => f.Visible && find(f, "VAZGEÇ") != null);
        }

        private DataRow payment(int headerId)
        {
            // Single fails unless exactly one payment row belongs to the header.
            return fx.Db.getDataTableDirectly("select * from Payment where HeaderId=@par1", headerId).Rows.Cast<DataRow>().Single();
        }

        private int header(string tableNo, int billType)
        {
            // The open header of the given type, or 0 when there is none. The tests use 0 for the
            // main bill and 1 for a sub-bill.
            return DataService.getInt(fx.Db.getSqlValue("select Id from BillHeader where TableNumber=@par1 and BillType=@par2 and BillState=0", tableNo, billType), 0);
        }

        [Fact]
        public void SplitPaymentWithEarlyPaymentAndDiscountClosesTheBillAndFreesTheTable()
        {
            // Total 15 + 25 + 40 = 80. After the 15 early payment, discount 5 + cash 35 + card 25
            // cover the remaining 65, and the stored cash becomes 15 + 35 = 50.
            order("A1", "Çay", 15m, "Kahve", 25m, "Tost", 40m);
            int headerId = header("A1", 0);
            // The try is the body of the using, so closeForms in finally runs while the timer is
            // still answering dialogs, and Dialogs is disposed after that.
            using (Dialogs d = new Dialogs())
            try
            {
                PaymentView pay = openPayment("A1");
                Assert.Equal(3, grid(pay, 0).Rows.Count);
                // An early payment for the first row, in cash.
                grid(pay, 0).Rows[0].Selected = true;
                enter(pay, 0, "15");
                click(pay, "Erken Ödeme");
                click(pay, "Erken Ödemeyi Kaydet");
                Assert.Equal(15m, fx.Db.getPrePaymentTotal("A1"));
                // The rest: a discount, cash and card.
                enter(pay, 4, "5");
                enter(pay, 0, "35");
                enter(pay, 1, "25");
                // Checks that a label showing the amount left starts with 0,00 once the entries
                // cover the bill.
                Assert.Equal("0,00", text(pay, "0,00"));
                click(pay, "Öde");

                Assert.Empty(d.Messages);
                DataRow p = payment(headerId);
                Assert.Equal(50m, p["CashPayment"]);
                Assert.Equal(25m, p["CreditPayment"]);
                Assert.Equal(5m, p["Discount"]);
                Assert.Equal("Kredi Kartı", p["KrediKarti"]);
                Assert.True(fx.Db.isTableClosed("A1"));
                // After payment the table's bill model returns no rows.
                Assert.Equal(0, bill("A1").getData(false).Tables[0].Rows.Count);
            }
            finally
            {
                closeForms();
            }
        }

        [Fact]
        public void AnAmountThatDoesNotCoverTheBillIsRefused()
        {
            // 10 against a 50 bill: the test expects one refusal message, no payment row and the
            // table still open.
            order("A9", "Pasta", 50m);
            using (Dialogs d = new Dialogs())
            try
            {
                PaymentView pay = openPayment("A9");
                enter(pay, 0, "10");
                click(pay, "Öde");
                Assert.Equal(new[] { "Ödeme alınmadı. (Eksik ödeme)" }, d.Messages);
                Assert.Equal(0, fx.Db.getDataTableDirectly("select * from Payment where TableNo='A9'").Rows.Count);
                Assert.False(fx.Db.isTableClosed("A9"));
            }
            finally
            {
                closeForms();
            }
        }

        [Fact]
        public void AllBillsPaidWithoutSendingToTheCashRegisterCloseEachBill()
        {
            // Çay and Kahve each get their own sub-bill and Tost stays on the main bill; 80 = 15 +
            // 25 + 40 covers all three.
            order("A21", "Çay", 15m, "Kahve", 25m, "Tost", 40m);
            using (Dialogs d = new Dialogs())
            try
            {
                BillView v = openBill("A21");
                foreach (string product in new[] { "Çay", "Kahve" })
                {
                    click(v, "Yeni Alt Pusula");
                    select(grid(v, 0), product);
                    click(v, "Alt Pusulaya >");
                }
                // The bill screen is closed before table selection opens payment for the same
                // table.
                v.Close();
                PaymentView pay = openPayment("A21");
                click(pay, "Tüm Hesaplar");
                enter(pay, 0, "80");
                ((IPaymentViewListener)typeof(PaymentView).GetField("listener", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pay))
                    .DoPayment(false, null, "", "", "", false);
                Assert.Empty(d.Messages);
                Assert.Equal(80m, DataService.getDecimal(fx.Db.getSqlValue("select sum(CashPayment) from Payment where TableNo='A21'")));
                Assert.True(fx.Db.isTableClosed("A21"));
            }
            finally
            {
                closeForms();
            }
        }

        [Fact]
        public void SubBillIsMadeAndPaidOnTheBillScreen()
        {
            order("A2", "Çay", 15m, "Kahve", 25m);
            using (Dialogs d = new Dialogs())
            try
            {
                BillView v = openBill("A2");
                Assert.Equal(2, grid(v, 0).Rows.Count);
                // 15 + 25; after Çay moves to the sub-bill, the sub-bill shows 15 and the main
                // total shows 25.
                Assert.Equal("Toplam: 40,00", text(v, "Toplam"));
                click(v, "Yeni Alt Pusula");
                select(grid(v, 0), "Çay");
                click(v, "Alt Pusulaya >");
                Assert.Equal("Alt Pusula: 15,00", text(v, "Alt Pusula"));
                Assert.Equal("Toplam: 25,00", text(v, "Toplam"));
                int subId = header("A2", 1);

                click(v, "Alt Pusula Öde");
                Assert.Equal(new[] { "15,00 nakit  ile tahsil edildi." }, d.Messages);
                Assert.Equal(15m, payment(subId)["CashPayment"]);
                // Once the sub-bill is paid, the table has no open sub-bill header left, and the
                // main bill still totals 25.
                Assert.Equal(0, header("A2", 1));
                Assert.Equal(25m, bill("A2").getTotal());
            }
            finally
            {
                closeForms();
            }
        }

        [Fact]
        public void ItemsAreMadeFreeAndWasteOnTheBillScreen()
        {
            order("A10", "Kahve", 25m, "Su", 5m);
            using (Dialogs d = new Dialogs())
            try
            {
                BillView v = openBill("A10");
                select(grid(v, 0), "Kahve");
                click(v, "İkram");
                select(grid(v, 0), "Su");
                click(v, "1 Adet Zayi");
                // The expected total after the free and waste changes; the row checks below show
                // how the lines were split.
                Assert.Equal("Toplam: 0,02", text(v, "Toplam"));
                DataRow[] rows = bill("A10").getData(false).Tables[0].Select();
                Assert.Contains(rows, r => (string)r["ProductName"] == "Kahve" && (bool)r["Ikram"] && (decimal)r["Price"] == 0.01m);
                Assert.Contains(rows, r => (string)r["ProductName"] == "Su" && (bool)r["Zayi"] && (decimal)r["Quantity"] == 1m);
                // Making one Su waste leaves two rows: a waste row with quantity 1 and a non-waste
                // row with quantity 0.
                Assert.Contains(rows, r => (string)r["ProductName"] == "Su" && !(bool)r["Zayi"] && (decimal)r["Quantity"] == 0m);
            }
            finally
            {
                closeForms();
            }
        }

        [Fact]
        public void CancelledLineAsksTheReasonStoresItAndQueuesTheCancelPrint()
        {
            order("A11", "Tost", 40m, "Çay", 15m);
            // Turns on the reason prompt for deletes; finally sets it back to null, whatever value
            // it had before.
            DataService.getLocalSettings().setValue("Feature.ReasonQuery.Delete", "1");
            using (Dialogs d = new Dialogs { Reason = "Müşteri vazgeçti" })
            try
            {
                BillView v = openBill("A11");
                select(grid(v, 0), "Tost");
                click(v, "İptal");
                Assert.Equal(1, d.ReasonsAsked);
                Assert.Equal("Toplam: 15,00", text(v, "Toplam"));
                Assert.Equal("Müşteri vazgeçti", fx.Db.getSqlValue("select DeleteReason from DeletedBill where ProductName='Tost' and TableNumber='A11'"));
                // Counts every job of that type in the queue, which holds only this test's jobs
                // because Dispose removed the others.
                Assert.Equal(1, DataService.getInt(fx.Db.getSqlValue("select count(*) from PrintJob where JobType=3"), 0));
            }
            finally
            {
                DataService.getLocalSettings().setValue("Feature.ReasonQuery.Delete", null);
                closeForms();
            }
        }

        [Fact]
        public void TableContentAndASubBillMoveToOtherTables()
        {
            order("A3", "Çay", 15m, "Kahve", 25m);
            int headerId = header("A3", 0);
            using (Dialogs d = new Dialogs())
            try
            {
                BillView v = openBill("A3");
                click(v, "Yeni Alt Pusula");
                select(grid(v, 0), "Çay");
                click(v, "Alt Pusulaya >");
                // First the sub-bill with Çay moves to A6, then the rest of A3 moves to A4. The
                // messages are expected in that order.
                click(v, "Alt Pusula Masa Değiştir");
                click(picker(), "A6");
                Assert.Equal(15m, DataService.getDecimal(fx.Db.getSqlValue("select Price from BillWithHeader where TableNumber='A6' and BillType=1 and BillState=0")));

                click(v, "Masa Değiştir");
                click(picker(), "A4");
                // The move keeps the main header's id and changes only its table, so A3 has no
                // open main bill afterwards.
                Assert.Equal(headerId, header("A4", 0));
                Assert.Equal(0, header("A3", 0));
                Assert.Equal(new[] { "A3 masasından 15,00  tutarında bir alt pusula, A6 nolu masaya aktarıldı.", "A3 masasına ait siparişler A4 masasına aktarıldı." }, d.Messages);
            }
            finally
            {
                closeForms();
            }
        }

        [Fact]
        public void InvoiceOfAPaidBillTakesItsNumberFromInvoiceNumbers()
        {
            order("A7", "Çay", 15m, "Kahve", 25m);
            int headerId = header("A7", 0);
            fx.Db.executeSql("insert into Customer (CustomerName, TaxNumber, FullName) values ('Fatura Ltd', '1234567890', 'Fatura Limited')");
            // Reading the next number does not take it up: the invoice form is expected to offer
            // this same number. Only after saving does newNumber return a different one.
            string number = InvoiceNumbers.newNumber(false);
            using (Dialogs d = new Dialogs())
            try
            {
                PaymentView pay = openPayment("A7");
                enter(pay, 0, "40");
                // Index 6 is the customer box; the invoice's identity number is expected to come
                // from that customer's tax number.
                enter(pay, 6, "Fatura Ltd");
                click(pay, "Öde");
                click(pay, "Fatura");
                Assert.Equal(number, d.InvoiceNo);
                Assert.Equal(number, payment(headerId)["InvoiceNo"]);
                Assert.Equal("1234567890", payment(headerId)["IdentificationNo"]);
                // The number is taken: the next invoice gets the following one.
                Assert.NotEqual(number, InvoiceNumbers.newNumber(false));
            }
            finally
            {
                closeForms();
            }
        }

        [Fact]
        public void RefusedInvoiceNumberWritesNothingAndTheInvoicePrintsWhatIsTypedAndSaved()
        {
            order("A18", "Çorba", 30m);
            int headerId = header("A18", 0);
            // The invoice printer setting is saved here and restored in finally, even if its old
            // value was null.
            string printer = DataService.getLocalSettings().getValue("FaturaYazicisi", null);
            DataService.getLocalSettings().setValue("FaturaYazicisi", "Resmi Fatura");
            // Where the winspool.drv stand-in writes the invoice printer's output.
            string printout = System.IO.Path.Combine(Environment.GetEnvironmentVariable("WINSPOOL_PRINT_DIR") ?? "Printouts", "Resmi Fatura.txt");
            using (Dialogs d = new Dialogs())
            try
            {
                PaymentView pay = openPayment("A18");
                enter(pay, 0, "30");
                click(pay, "Öde");
                // No customer: the number shown is refused on saving, and nothing is written.
                d.Typed = new[] { "GECERSIZ VERGI NO", "Ali Veli", "12345678901" };
                click(pay, "Fatura");
                Assert.Contains("Gecersiz fatura no:GECERSIZ VERGI NO", d.Messages);
                Assert.Equal("", DataService.getString(payment(headerId)["InvoiceNo"]));
                Assert.Equal("", DataService.getString(payment(headerId)["CustomerName"]));

                string number = InvoiceNumbers.newNumber(false);
                // The other typed values stay, so the second save sends the same customer and
                // identity with a valid number.
                d.Typed[0] = number;
                // The printout file grows with each print; reading from this offset checks only
                // what this invoice added.
                int from = System.IO.File.Exists(printout) ? System.IO.File.ReadAllText(printout).Length : 0;
                click(pay, "Fatura");
                Assert.Equal(number, payment(headerId)["InvoiceNo"]);
                string printed = System.IO.File.ReadAllText(printout).Substring(from);
                Assert.Contains(number, printed);
                Assert.Contains("Ali Veli", printed);
                Assert.Contains("12345678901", printed);
            }
            finally
            {
                DataService.getLocalSettings().setValue("FaturaYazicisi", printer);
                closeForms();
            }
        }

        [Fact]
        public void BillAndFormalBillFromTableSelectionQueueTheirPrintJobs()
        {
            order("A8", "Su", 5m);
            int headerId = header("A8", 0);
            // No Dialogs is created here, so these two buttons must not open a modal form, or the
            // test would hang.
            try
            {
                TableSelectionView t = tableSelection();
                tableNoBox(t).Text = "A8";
                click(t, "Hesap Pusulası");
                click(t, "Resmi Adisyon");
                Assert.Equal(1, DataService.getInt(fx.Db.getSqlValue("select count(*) from PrintJob where JobType=2 and BillHeaderId=@par1", headerId), 0));
                Assert.Equal(1, DataService.getInt(fx.Db.getSqlValue("select count(*) from PrintJob where JobType=4 and BillHeaderId=@par1", headerId), 0));
            }
            finally
            {
                closeForms();
            }
        }
    
        /// <summary>
        /// Logs in and opens the table's order screen from table selection, then adds the product
        /// of the breakfast group. The product groups are read once and kept (ProductGroups), so
        /// they are read again with the new products, and again after the test (forgetGroups).
        /// </summary>
        private OrderView orderScreen(string tableNo, string productName)
        {
            // The breakfast products are added only when the group is empty, so the database keeps
            // one copy across tests.
            if (DataService.getInt(fx.Db.getSqlValue("select count(*) from Product where ProductGroup='Kahvaltı'"), 0) == 0)
            {
                foreach (object[] p in new[] { new object[] { "Menemen", 60m }, new object[] { "Omlet", 45m } })
                    fx.Db.executeSql("insert into Product (ProductName, ProductGroup, [Order], Price, VatRate, ProductType) values (@par1, 'Kahvaltı', 1, @par2, 10, 'Normal')", p[0], p[1]);
                fx.Db.killProducts();
            }
            // Drops the cached groups, so the order screen reads them again and sees the new
            // products.
            forgetGroups();
            // The private static logOut is invoked by reflection so that the login screen asks for
            // the code again.
            typeof(LoginModel).GetMethod("logOut", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            new AppController().Login();
            LoginView login = shown<LoginView>();
            login.Controls.OfType<TextBox>().Single().Text = "1234";
            click(login, "Giriş");
            // The table button's caption is the table number itself.
            click(shown<TableSelectionView>(), tableNo);
            OrderView o = shown<OrderView>();
            click(o, "Kahvaltı");
            click(o, productName);
            return o;
        }

        private static void forgetGroups()
        {
            // Sets the private static instance to null so that the next use builds ProductGroups
            // anew; tests call it again in finally so later tests do not keep groups read here.
            typeof(ProductGroups).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void InstantPayFromTheOrderScreenClosesTheTable()
        {
            using (Dialogs d = new Dialogs())
            try
            {
                OrderView o = orderScreen("A12", "Menemen");
                click(o, "Hızlı Ödeme");
                DataRow p = fx.Db.getDataTableDirectly("select * from Payment where TableNo='A12'").Rows.Cast<DataRow>().Single();
                // Menemen was seeded at 60, so instant pay is expected to take 60 in cash.
                Assert.Equal(60m, p["CashPayment"]);
                Assert.True(fx.Db.isTableClosed("A12"));
            }
            finally
            {
                forgetGroups();
                closeForms();
            }
        }

        [Fact]
        public void DebitInstantPayFromTheOrderScreenPutsTheBillOnTheChosenCustomer()
        {
            CustomerModel customers = new CustomerModel();
            customers.add(new Customer { CustomerName = "Cari Ali" });
            customers.saveData();
            // The customer list opens as a dialog: the customer is searched and chosen there.
            Timer pick = new Timer { Interval = 50 };
            pick.Tick += (s, e) =>
            {
                CustomersView list = Application.OpenForms.OfType<CustomersView>().LastOrDefault(f => f.Visible);
                if (list == null) return;
                pick.Stop();
                // The search text goes into the first text box found inside the list's child
                // containers.
                list.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<TextBox>()).First().Text = "Cari Ali";
                click(list, "Seç");
            };
            using (Dialogs d = new Dialogs())
            try
            {
                OrderView o = orderScreen("A15", "Menemen");
                // Single: the order screen must have exactly one ComboBox in its FlowLayoutPanels;
                // debit makes instant pay put the bill on a customer.
                o.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<ComboBox>()).Single().SelectedItem = PaymentType.debit;
                // Started just before the click that opens the customer list, so it finds nothing
                // earlier.
                pick.Start();
                click(o, "Hızlı Ödeme");
                DataRow p = fx.Db.getDataTableDirectly("select * from Payment where TableNo='A15'").Rows.Cast<DataRow>().Single();
                Assert.Equal("Cari Ali", p["CustomerName"]);
                Assert.Equal(60m, p["Debit"]);
            }
            finally
            {
                pick.Dispose();
                forgetGroups();
                closeForms();
            }
        }

        [Fact]
        public void BillFromTheOrderScreenShowsTheSavedRows()
        {
            using (Dialogs d = new Dialogs())
            try
            {
                OrderView o = orderScreen("A13", "Omlet");
                click(o, "Adisyon");
                BillView v = shown<BillView>();
                Assert.Equal("Omlet", ((DataRowView)grid(v, 0).Rows[0].DataBoundItem).Row["ProductName"]);
                // The bill opened from the order screen shows the one saved Omlet row at its
                // seeded price of 45.
                Assert.Equal("Toplam: 45,00", text(v, "Toplam"));
            }
            finally
            {
                forgetGroups();
                closeForms();
            }
        }
    
        /// <summary>
        /// Runs act with the e-bill on (Feature.EAdisyonAktifPasif), the e-invoice service's database
        /// made and its stand-in started on port 8787; act gets the file where the stand-in writes
        /// what it was sent.
        /// </summary>
        private void withEInvoiceService(Action<string> act)
        {
            // The repository root, four directories above the test output folder.
            string repo = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            // The e-invoice service's database, as its installation makes it.
            foreach (string batch in System.Text.RegularExpressions.Regex.Split(System.IO.File.ReadAllText(repo + "/stubs/EFatura/vePosFatura.sql"), @"^GO\s*$", System.Text.RegularExpressions.RegexOptions.Multiline))
                if (batch.Trim().Length > 0) fx.Db.executeSql(batch);
            // Starts empty; callers poll it until the service has written what it was sent.
            string sent = System.IO.Path.GetTempFileName();
            // Same server and credentials as the fixture, with vePosFatura as the database.
            string db = new System.Data.SqlClient.SqlConnectionStringBuilder(fx.ConnectionString) { InitialCatalog = "vePosFatura" }.ConnectionString;
            var service = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet",
                "\"" + repo + "/stubs/EFatura/bin/Release/net10.0/EFatura.dll\" --host 127.0.0.1 --port 8787 --out \"" + sent + "\" --db \"" + db + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the process prints its first line, so the service is listening before
            // any payment is made.
            service.StandardOutput.ReadLine();
            string[] keys = { "Feature.EAdisyonAktifPasif", "Feature.EFaturaServisSaglayiciVega", "Feature.EFaturaSqlServer" };
            // The old values, null included, are written back in finally.
            string[] old = keys.Select(k => DataService.getLocalSettings().getValue(k, null)).ToArray();
            // act runs inside its own Dialogs, so callers do not create another one.
            using (new Dialogs())
            try
            {
                DataService.getLocalSettings().setValue(keys[0], "1");
                DataService.getLocalSettings().setValue(keys[1], "1");
                DataService.getLocalSettings().setValue(keys[2], "127.0.0.1");
                act(sent);
            }
            finally
            {
                // Settings are restored and the process is killed even when act throws; forms are
                // closed last.
                for (int i = 0; i < keys.Length; i++) DataService.getLocalSettings().setValue(keys[i], old[i]);
                service.Kill();
                System.IO.File.Delete(sent);
                closeForms();
            }
        }

        [Fact]
        public void EBillOfThePaymentIsRegisteredAndSentToTheEInvoiceService()
        {
            order("A14", "Çay", 15m, "Kahve", 25m);
            int headerId = header("A14", 0);
            withEInvoiceService(sent =>
            {
                PaymentView pay = openPayment("A14");
                enter(pay, 0, "40");
                click(pay, "Öde");
                // The e-bill head is linked to the paid header through IND; 15 + 25 gives an
                // amount of 40 and two detail rows.
                int eBillId = DataService.getInt(fx.Db.getSqlValue("select Id from vePosFatura.dbo.BillHeads where IND=@par1", headerId), 0);
                Assert.True(eBillId > 0);
                Assert.Equal(40m, DataService.getDecimal(fx.Db.getSqlValue("select Tutar from vePosFatura.dbo.BillHeads where Id=@par1", eBillId)));
                Assert.Equal(2, DataService.getInt(fx.Db.getSqlValue("select count(*) from vePosFatura.dbo.BillDetails where BillHeadId=@par1", eBillId), 0));
                // Waits up to 50 × 100 ms, about 5 seconds, for the service's output. DoEvents
                // keeps the UI thread's message loop running while it waits.
                for (int i = 0; i < 50 && System.IO.File.ReadAllText(sent) == ""; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(100); }
                string[] document = System.IO.File.ReadAllLines(sent);
                Assert.Equal("TekAdisyonGonder ebillHeadId=" + eBillId, document[0]);
                Assert.EndsWith("Masa: A14", document[1]);
                Assert.Equal(new[] { "Çay", "Kahve" }, document.Skip(3).Take(2).Select(l => l.Trim().Split(' ')[0]));
                // The service writes the total with a dot as the decimal separator, unlike the
                // screens' comma.
                Assert.Equal("Toplam: 40.00", document.Last());
                // The bill list shows it sent; an id with no e-bill is refused.
                DataRow listed = new BillBrowserModel().getBills(DateTime.Today, DateTime.Now.AddMinutes(1)).Tables[0].Select("Id=" + headerId)[0];
                Assert.Equal("Gönderildi", listed["AdisyonStatusDurum"]);
                // An id 1000 past the real e-bill is expected to give 0. The call runs on a pool
                // thread, and the test waits for its result.
                Assert.Equal(0, System.Threading.Tasks.Task.Run(() => new vePosFaturaController().eAdisyonGonder(eBillId + 1000)).Result);
            });
        }

        [Fact]
        public void EBillIsRegisteredOnlyForTheSubBillThatWasPaid()
        {
            order("A19", "Çay", 15m, "Kahve", 25m);
            int headerId = header("A19", 0);
            withEInvoiceService(sent =>
            {
                BillView v = openBill("A19");
                click(v, "Yeni Alt Pusula");
                select(grid(v, 0), "Çay");
                click(v, "Alt Pusulaya >");
                int subId = header("A19", 1);
                v.Close();
                PaymentView pay = openPayment("A19");
                // Refused: 10 does not cover the main bill's 25.
                enter(pay, 0, "10");
                click(pay, "Öde");
                ListBox subBills = allControls(pay).OfType<ListBox>().Single();
                subBills.SelectedIndex = 0;
                // Control.OnClick is protected, so reflection raises the list's Click as a mouse
                // click would, after the first sub-bill is selected.
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(subBills, new object[] { EventArgs.Empty });
                enter(pay, 0, "15");
                click(pay, "Öde");
                Assert.Equal(15m, payment(subId)["CashPayment"]);
                // Only the paid 15 sub-bill gets an e-bill; the unpaid main bill's header has
                // none.
                Assert.Equal(0, DataService.getInt(fx.Db.getSqlValue("select count(*) from vePosFatura.dbo.BillHeads where IND=@par1", headerId), 0));
                Assert.Equal(15m, DataService.getDecimal(fx.Db.getSqlValue("select Tutar from vePosFatura.dbo.BillHeads where IND=@par1", subId)));
            });
        }
    }
}
