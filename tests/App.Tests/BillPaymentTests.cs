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
    public class BillPaymentTests
    {
        private readonly DatabaseFixture fx;

        public BillPaymentTests(DatabaseFixture fx)
        {
            this.fx = fx;
            new LoginModel().Authenticate("1234", "Sefim");
        }

        /// <summary>
        /// Answers the dialogs that open while it lives: message boxes with their first button
        /// (kept in Messages), reason prompts with Reason.
        /// </summary>
        private class Dialogs : IDisposable
        {
            public readonly List<string> Messages = new List<string>();
            public string Reason = "Müşteri vazgeçti";
            public int ReasonsAsked;
            private readonly Timer timer = new Timer { Interval = 50 };

            public Dialogs()
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (!f.Visible || !f.Modal) continue;
                        if (f.GetType().Name == "MessageBoxForm")
                        {
                            Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                            f.DialogResult = DialogResult.Yes;
                        }
                        else if (f is ReasonQueryView)
                        {
                            ReasonsAsked++;
                            f.Controls.OfType<TextBox>().Single().Text = Reason;
                            ((Button)find(f, "Tamam")).PerformClick();
                        }
                    }
                };
                timer.Start();
            }

            public void Dispose()
            {
                timer.Dispose();
            }
        }

        private static T shown<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().Last(f => f.Visible);
        }

        private static Control find(Control parent, string text)
        {
            foreach (Control c in parent.Controls)
            {
                if (c.Text == text) return c;
                Control found = find(c, text);
                if (found != null) return found;
            }
            return null;
        }

        private static void click(Control form, string text)
        {
            ((Button)find(form, text)).PerformClick();
        }

        private static void closeForms()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
        }

        /// <summary>
        /// An open bill of the table with one line per product (name, price), as the order screen
        /// saves it. (Written directly: the order model's price lookup opens connectionstring.txt
        /// beside the running exe, which the test runner does not have.)
        /// </summary>
        private void order(string tableNo, params object[] lines)
        {
            int headerId = fx.Db.getBillHeader(tableNo);
            if (headerId <= 0)
                headerId = DataService.getInt(fx.Db.getSqlValue("insert into BillHeader (BillType, BillState, TableNumber) values (0, 0, @par1); select @@IDENTITY", tableNo), 0);
            for (int i = 0; i < lines.Length; i += 2)
            {
                int productId = DataService.getInt(fx.Db.getSqlValue("insert into Product (ProductName, ProductGroup, Price, VatRate) values (@par1, 'Test', @par2, 10); select @@IDENTITY", lines[i], lines[i + 1]), 0);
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

        private static TableSelectionView tableSelection()
        {
            new TableSelectionController().View(true);
            return shown<TableSelectionView>();
        }

        private static PaymentView openPayment(string tableNo)
        {
            TableSelectionView tables = tableSelection();
            tables.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<TextBox>()).Single().Text = tableNo;
            click(tables, "Ödeme");
            return shown<PaymentView>();
        }

        private static void enter(Control form, int index, string amount)
        {
            form.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<TextBox>().ElementAt(index).Text = amount;
        }

        [Fact]
        public void CashPaymentFromTableSelectionClosesTheBillAndFreesTheTable()
        {
            order("A1", "Çay", 15m, "Kahve", 15m);
            using (Dialogs d = new Dialogs())
            try
            {
                PaymentView pay = openPayment("A1");
                enter(pay, 0, "30");
                click(pay, "Öde");
                Assert.Empty(d.Messages);
                DataTable p = fx.Db.getDataTableDirectly("select * from Payment where TableNo='A1'");
                Assert.Equal(30m, DataService.getDecimal(p.Rows[0]["CashPayment"]));
                Assert.False(pay.Visible);
                Assert.Equal(0, bill("A1").getData(false).Tables[0].Rows.Count);
                Assert.True(fx.Db.isTableClosed("A1"));
            }
            finally
            {
                closeForms();
            }
        }
    }
}
