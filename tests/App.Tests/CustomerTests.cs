/*
 * Drives the program's real WinForms dialogs to search, create, select and delete customers,
 * refuse to delete one with a balance, pay debt, print from the account card and enter cash income
 * and expenses. The test calls a blocking entry point that shows a modal dialog. Meanwhile a
 * Driver's timer runs queued steps inside that dialog's message loop. Each step looks for the form
 * it needs on top and returns false to be retried on the next tick, so steps wait for forms to
 * open and close. top, messageBox and find locate forms and controls; click posts presses so a
 * dialog a press opens does not block its step.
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
using lordetra.Gui.Debit;
using lordetra.Model;
using lordetra.Model.Debit;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Customers, their account card and direct cash transactions, through the program's own forms
    /// (needs a display). The forms are modal, so each test queues its steps on a timer that runs
    /// inside the dialog's message loop.
    /// </summary>
    [Collection("database")]
    public class CustomerTests
    {
        private readonly DatabaseFixture fx;

        public CustomerTests(DatabaseFixture fx)
        {
            this.fx = fx;
            // xUnit builds a new instance for each test, so every test starts logged in as Admin;
            // the cash test logs out and back in through the login form.
            Assert.True(new LoginModel().Authenticate("1234"));
        }

        private static T top<T>() where T : Form
        {
            // Gives the last visible form of type T in Application.OpenForms, or null when none is
            // visible.
            return Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible);
        }

        /// <summary>
        /// MsgBox shows a message box (MessageView).
        /// </summary>
        private static Form messageBox()
        {
            // Matches on the type's name string rather than the type, and takes the first visible
            // one; null when no message box is showing.
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");
        }

        private static Control find(Control parent, string text)
        {
            // Depth-first search of the whole control tree comparing both Text and Name; the first
            // match wins, the parent itself is never compared, and null means no match.
            foreach (Control c in parent.Controls)
            {
                if (c.Text == text || c.Name == text) return c;
                Control found = find(c, text);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Posts the click, so a dialog it opens runs in its own loop and the steps go on.
        /// </summary>
        private static void click(Form f, string text)
        {
            // A control that is found but is not a Button makes this cast throw before anything is
            // posted.
            Button b = (Button)find(f, text);
            // BeginInvoke queues the click on the form's message loop and returns at once, so the
            // step can return true even when the click opens a modal dialog.
            f.BeginInvoke((Action)(() => b.PerformClick()));
        }

        /// <summary>
        /// Runs each step on a timer tick until it returns true, then the next one. After 30
        /// seconds it closes every form shown, so a dialog nothing closes ends the test, which then fails.
        /// </summary>
        private sealed class Driver : IDisposable
        {
            /// <summary>
            /// Public so tests can assert it is empty once the blocking call returns; a step left
            /// in it never succeeded.
            /// </summary>
            public readonly Queue<Func<bool>> Steps;
            /// <summary>
            /// A WinForms timer ticks on the UI thread in whichever message loop is running,
            /// including a modal dialog's, so steps can act while the dialog blocks the test.
            /// </summary>
            private readonly Timer timer = new Timer { Interval = 100 };

            public Driver(Func<bool>[] steps)
            {
                Steps = new Queue<Func<bool>>(steps);
                // The deadline is fixed when the Driver is built, so the 30 seconds cover all
                // steps together, not each one.
                DateTime end = DateTime.Now.AddSeconds(30);
                timer.Tick += (s, e) =>
                {
                    // At most one step runs per tick; a step returning false stays at the head and
                    // is called again 100 ms later.
                    if (Steps.Count > 0 && Steps.Peek()()) Steps.Dequeue();
                    // Ticks go on after the queue is empty; only the deadline or Dispose ends
                    // them.
                    if (DateTime.Now < end) return;
                    timer.Stop();
                    // The visible forms are copied to a list before closing, since closing changes
                    // Application.OpenForms; Reverse closes them from the end of that list.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible).Reverse().ToList()) f.Close();
                };
                timer.Start();
            }

            public void Dispose()
            {
                // Disposing stops the timer, so a finished Driver no longer ticks and cannot reach
                // its deadline and close forms while later code runs.
                timer.Dispose();
            }
        }

        private static Driver drive(params Func<bool>[] steps)
        {
            // Tests create the Driver before the blocking call, so the timer is already running
            // when the modal loop starts.
            return new Driver(steps);
        }

        /// <summary>
        /// A step: once the customer list is on top, types the search text and presses the button.
        /// </summary>
        private static Func<bool> onList(string search, string button)
        {
            return () =>
            {
                CustomersView v = top<CustomersView>();
                // Waits while a card or message box is open over the list, so it never types into
                // or clicks a covered list.
                if (v == null || top<DebitCardView>() != null || messageBox() != null) return false;
                // A null search leaves the search box as it is; the closing "Kapat" steps use
                // this.
                if (search != null) find(v, "araText").Text = search;
                click(v, button);
                return true;
            };
        }

        [Fact]
        public void CustomerIsCreatedFoundAndSelectedForTheBillThenDeleted()
        {
            // The list opened by selectCustomer is searched and "Yeni Kart" pressed, the card that
            // opens is closed, then a lower-case search and "Seç" end the dialog with a selection.
            using (Driver d = drive(
                onList("Deniz Kaptan", "Yeni Kart"),
                () =>
                {
                    // The new card opens on the saved customer; it is closed as it is.
                    DebitCardView card = top<DebitCardView>();
                    if (card == null) return false;
                    card.Close();
                    return true;
                },
                onList("deniz", "Seç")))
            {
                string name = "";
                decimal discount = 0;
                Customer customer = null;
                // Blocks until the customer list closes while the steps run on the Driver's timer;
                // true and the filled name show the selection came back, and the lower-case search
                // found the customer.
                Assert.True(CustomersController.selectCustomer(ref name, ref discount, 100m, "A1", ref customer));
                Assert.Empty(d.Steps);
                Assert.Equal("Deniz Kaptan", name);
                // The new customer was saved, since it has a database id above 0.
                Assert.True(customer.Id > 0);
            }

            // The list is opened again to press "Sil" on the found customer and then "Kapat"; no
            // message box is expected, or the second step would wait until the deadline.
            using (Driver d = drive(onList("Deniz Kaptan", "Sil"), onList(null, "Kapat")))
            {
                CustomersController.showCustomers();
                Assert.Empty(d.Steps);
            }
            // After the dialog closes, the customer is gone from the database.
            Assert.Null(new CustomerModel().Get("Deniz Kaptan"));
        }

        [Fact]
        public void CustomerWithABalanceIsNotDeleted()
        {
            CustomerModel customers = new CustomerModel();
            customers.add(new Customer { CustomerName = "Borçlu Bey" });
            // saveData writes the added customer; the Payment row below then gives it a balance of
            // 75.
            customers.saveData();
            fx.Db.executeSql("insert into Payment (TableNo, CustomerName, Debit, Discount, PaymentTime, HeaderId) values ('A4', @par1, 75, 0, @par2, 0)", "Borçlu Bey", DateTime.Now);

            using (Driver d = drive(
                onList("Borçlu Bey", "Sil"),
                () =>
                {
                    // The delete is refused with a message box; this step closes it, and the next
                    // step waits until it is gone.
                    Form m = messageBox();
                    if (m == null) return false;
                    m.Close();
                    return true;
                },
                onList(null, "Kapat")))
            {
                CustomersController.showCustomers();
                Assert.Empty(d.Steps);
            }
            // The customer is still there after the refused delete.
            Assert.NotNull(new CustomerModel().Get("Borçlu Bey"));
        }

        [Fact]
        public void DebtPaymentIsSavedAndTheBalanceFalls()
        {
            CustomerModel customers = new CustomerModel();
            customers.add(new Customer { CustomerName = "Kemal Bey" });
            customers.saveData();
            fx.Db.executeSql("insert into Payment (TableNo, CustomerName, Debit, Discount, PaymentTime, HeaderId) values ('A2', @par1, 140, 0, @par2, 0)", "Kemal Bey", DateTime.Now);
            // The customer is read back after saving, and this same object is handed to the card
            // and checked again below.
            Customer kemal = new CustomerModel().Get("Kemal Bey");
            DebitCardModel card = new DebitCardModel();
            card.setCustomer(kemal);
            // The balance starts at the unpaid sale of 140.
            Assert.Equal(140m, card.getSummaryInfo().getBalance());

            // payDebit is private, so it is invoked by reflection; the nine values must match its
            // parameter list in order and type, and the first, 50, ends up as CashPayment.
            typeof(DebitCardModel).GetMethod("payDebit", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(card, new object[] { 50m, 0m, 0m, 0m, 0m, "Ödeme", 0, null, null });

            // 140 - 50 = 90, seen both in a fresh summary and through the Customer object given to
            // setCustomer.
            Assert.Equal(90m, card.getSummaryInfo().getBalance());
            Assert.Equal(90m, kemal.getBalance());
            // getPayments is private too; Single() requires exactly one payment row for this
            // customer, the one just made.
            DataRow payment = ((DataSet)typeof(DebitCardModel).GetMethod("getPayments", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(card, null)).Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(50m, DataService.getDecimal(payment["CashPayment"]));
        }

        [Fact]
        public void AccountCardPrintsThePaymentSlipTheStatementAndTheBill()
        {
            CustomerModel customers = new CustomerModel();
            customers.add(new Customer { CustomerName = "Yazıcı Bey" });
            customers.saveData();
            // A bill of two Simit at 12, recorded as a 24 sale on the account linked to that
            // header, plus a 10 cash account payment described as 'Kapora'.
            int headerId = DataService.getInt(fx.Db.getSqlValue("insert into BillHeader (BillType, BillState, TableNumber) values (0, 1, 'A5'); select @@IDENTITY"), 0);
            fx.Db.executeSql("insert into Bill (HeaderId, [Date], ProductName, Price, Quantity, UserName) values (@par1, @par2, 'Simit', 12, 2, 'Admin')", headerId, DateTime.Now);
            fx.Db.executeSql("insert into Payment (TableNo, CustomerName, Debit, Discount, PaymentTime, HeaderId) values ('A5', @par1, 24, 0, @par2, @par3)", "Yazıcı Bey", DateTime.Now, headerId);
            fx.Db.executeSql("insert into DebitPayment (CustomerName, [Date], CashPayment, Description) values (@par1, @par2, 10, 'Kapora')", "Yazıcı Bey", DateTime.Now);
            // The print step chooses the printer named KartYazici, and the test reads what was
            // printed from this file; it is deleted first so only this run's output is checked.
            string printout = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Printouts", "KartYazici.txt");
            System.IO.File.Delete(printout);
            // A step: presses a button of the card once no dialog is over it; then one that answers the print dialog.
            Func<string, Func<bool>> onCard = button => () =>
            {
                DebitCardView card = top<DebitCardView>();
                // Waits while a print dialog or report filter form is on top, so a button is
                // pressed only on an uncovered card.
                if (card == null || top<dortarel.Printing.PrintDialog>() != null || top<dortarel.Gui.ReportFilterForm>() != null) return false;
                click(card, button);
                return true;
            };
            Func<bool> onPrint = () =>
            {
                dortarel.Printing.PrintDialog p = top<dortarel.Printing.PrintDialog>();
                if (p == null) return false;
                // The printer name goes into the last ComboBox inside the dialog's first child
                // control.
                p.Controls[0].Controls.OfType<ComboBox>().Last().Text = "KartYazici";
                click(p, "Tamam");
                return true;
            };
            // Order: open the card from the list, print the payment slip, print the customer card
            // through the filter form, select the sale and print its bill, close the card, close
            // the list; each print is answered by onPrint.
            using (Driver d = drive(
                onList("Yazıcı Bey", "Hesap Kartı"), onCard("Ödeme Fişi Yazdır"), onPrint,
                onCard("Müşteri Kartını Yazdır"), () => { dortarel.Gui.ReportFilterForm f = top<dortarel.Gui.ReportFilterForm>(); if (f != null) click(f, "Tamam"); return f != null; }, onPrint,
                () =>
                {
                    // The sale is clicked, which shows its lines, then they are printed.
                    DebitCardView card = top<DebitCardView>();
                    if (card == null || top<dortarel.Printing.PrintDialog>() != null) return false;
                    // OnCellMouseClick is protected on DataGridView, so it is invoked by
                    // reflection with a left click on column 0, row 0 of gridDebit; if the
                    // "Yazdır" press cannot happen yet, the next tick clicks the row again.
                    typeof(DataGridView).GetMethod("OnCellMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(find(card, "gridDebit"), new object[] { new DataGridViewCellMouseEventArgs(0, 0, 1, 1, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)) });
                    return onCard("Yazdır")();
                },
                onPrint, () =>
                {
                    DebitCardView card = top<DebitCardView>();
                    if (card == null || top<dortarel.Printing.PrintDialog>() != null) return false;
                    card.Close();
                    return true;
                },
                onList(null, "Kapat")))
            {
                CustomersController.showCustomers();
                Assert.Empty(d.Steps);
            }
            string text = System.IO.File.ReadAllText(printout);
            // One entry is expected for each printed report: payment ticket, account card and
            // bill, each with default.frx.
            Assert.Contains("Report: DebitCardPaymentTicket (default.frx)", text);
            Assert.Contains("Report: DebitCard (default.frx)", text);
            Assert.Contains("Report: DebitCardBill (default.frx)", text);
            // 'Kapora' comes from the account payment's description and 'Simit' from the bill
            // line.
            Assert.Contains("Kapora", text);
            Assert.Contains("Simit", text);
        }

        [Fact]
        public void CashIncomeAndExpenseFromTableSelectionAreSavedAndListed()
        {
            // Logs out by reflection so the login form really asks for a code.
            typeof(LoginModel).GetMethod("logOut", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            try
            {
                // Login() returns with the login form open, since the next lines find it and type
                // into it directly.
                new AppController().Login();
                LoginView login = top<LoginView>();
                // The login form must hold exactly one TextBox, or Single() throws.
                login.Controls.OfType<TextBox>().Single().Text = "1234";
                ((Button)find(login, "Giriş")).PerformClick();
                // The table selection form is expected on top once the login click has run.
                TableSelectionView tables = top<TableSelectionView>();

                using (Driver d = drive(
                    () =>
                    {
                        DirectTransactionView v = top<DirectTransactionView>();
                        // Nothing happens until the cash dialog has opened.
                        if (v == null) return false;
                        find(v, "aciklamaText").Text = "Bozuk para";
                        find(v, "tutarText").Text = "100";
                        click(v, "Gelir");
                        return true;
                    },
                    () =>
                    {
                        DirectTransactionView v = top<DirectTransactionView>();
                        // The amount box is empty again once a transaction has been saved, which
                        // is taken as the signal that the previous entry finished.
                        if (find(v, "tutarText").Text != "") return false;
                        find(v, "aciklamaText").Text = "Ekmekçi";
                        find(v, "tutarText").Text = "250";
                        click(v, "Gider");
                        return true;
                    },
                    () =>
                    {
                        DirectTransactionView v = top<DirectTransactionView>();
                        if (find(v, "tutarText").Text != "") return false;
                        // Closing the dialog ends the blocking click on "Kasa İşlemi".
                        click(v, "Kapat");
                        return true;
                    }))
                {
                    ((Button)find(tables, "Kasa İşlemi")).PerformClick();
                    Assert.Empty(d.Steps);
                }

                DataTable today = new DirectTransactionModel().getLastTransactions().Tables[0];
                // Income is stored positive and expense negative, 100 and -250; Single() also
                // checks each was saved once.
                Assert.Equal(100m, DataService.getDecimal(today.Select("Description='Bozuk para'").Single()["Total"]));
                Assert.Equal(-250m, DataService.getDecimal(today.Select("Description='Ekmekçi'").Single()["Total"]));
            }
            finally
            {
                // Runs even on failure and closes the table selection form and anything else left
                // visible, so later tests do not find them with top.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList()) f.Close();
            }
        }
    }
}
