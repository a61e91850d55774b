/*
 * Drives the phone-order forms end to end against the shared test database. The constructor seeds
 * package products, a choice and a deliverer when none exist, clears the product caches and logs
 * in; Dispose removes queued phone-order print jobs, stops the message closer and writes the saved
 * local settings back. Each test opens the order list through openList, then arms whenShown
 * callbacks before clicking the button that opens a modal dialog, because that click returns only
 * once the dialog closes. Exceptions raised in a dialog step, and the text of any message box, are
 * kept in the static failure field, and throwFailure rethrows them on the test's own path after
 * the click returns.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using lordetra.Controller.PhoneOrder;
using lordetra.Data;
using lordetra.Gui.PhoneOrder;
using lordetra.Model;
using lordetra.Model.PhoneOrder;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Drives the phone-order program's forms (PaketServisi) as a user would, from the order list
    /// on, logged in as Admin (needs a display). The order and collecting screens are dialogs, so
    /// each step runs once its dialog is shown.
    /// </summary>
    [Collection("database")]
    public class PhoneOrderTests : IDisposable
    {
        /// <summary>
        /// Local settings that saving a phone order writes (OrderNoGenerator, SqlData.savePhoneOrder2).
        /// </summary>
        private static readonly string[] settings = { "LastOrderNo", "PhoneOrderNumber", "PhoneOrderDate" };
        /// <summary>
        /// Values of the names in settings, read before the test and kept in the same order so
        /// Dispose can restore them by position; an entry is null where getValue found nothing.
        /// </summary>
        private readonly string[] savedSettings;
        private readonly DatabaseFixture fx;

        public PhoneOrderTests(DatabaseFixture fx)
        {
            this.fx = fx;
            // Read first, before anything in the test can save an order and change these settings.
            savedSettings = settings.Select(n => DataService.getLocalSettings().getValue(n, null)).ToArray();
            // The database is shared by every test class in the "database" collection, so the rows
            // are added only while no 'Paket' product exists, and later constructors reuse them
            // instead of inserting them again.
            if (DataService.getInt(fx.Db.getSqlValue("select count(*) from Product where ProductGroup=@par1", "Paket"), 0) == 0)
            {
                fx.Db.executeSql("insert into Product (ProductName, ProductGroup, Price, VatRate, ProductType) values ('Pizza', 'Paket', 100, 8, 'Normal')");
                fx.Db.executeSql("insert into Product (ProductName, ProductGroup, Price, VatRate, ProductType) values ('Kola', 'Paket', 10, 8, 'Normal')");
                // The choice takes the Pizza row's Id, so it belongs to that product; at 120 it is
                // the "Büyük" that newOrder picks, saved as the line "Pizza.Büyük".
                fx.Db.executeSql("insert into Choice1 (ProductId, Name, Price) select Id, 'Büyük', 120 from Product where ProductName='Pizza'");
                // Ali is the deliverer that CollectingFromTheDelivererTotalsCashAndCard assigns
                // its orders to.
                fx.Db.executeSql("insert into Deliverer (Name) values ('Ali')");
            }
            // The product lists are kept (CacheManager, SqlData, ProductGroups) until a save
            // clears them; the rows above went in by SQL.
            CacheManager.clear();
            fx.Db.killProducts();
            resetProductGroups();
            new LoginModel().Authenticate("1234");
        }

        /// <summary>
        /// Looks the control up by its text through StartTests.find and casts it to Button, so a
        /// control with that text that is not a button throws InvalidCastException, while a missing
        /// one fails the assertion with the parent's name. PerformClick raises Click synchronously:
        /// for a button that opens a modal dialog it returns only after that dialog has closed.
        /// </summary>
        private static void click(Control parent, string text)
        {
            Button button = (Button)StartTests.find(parent, text);
            Assert.True(button != null, text + " not on " + parent.Name);
            button.PerformClick();
        }

        /// <summary>
        /// The product groups are kept for the process (ProductGroups); each test that adds
        /// products starts them again.
        /// </summary>
        private static void resetProductGroups()
        {
            // Clears the class's private static instance field by reflection, so the next use of
            // ProductGroups builds it again from the products now in the database.
            typeof(ProductGroups).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Runs after every test, even one that failed, so the queue, the cached groups, the
        /// message closer and the settings are put back for the next test.
        /// </summary>
        public void Dispose()
        {
            // The phone-order slips queued here leave the queue, so no later test prints them.
            fx.Db.executeSql("delete from PrintJob where JobType=@par1", lordetra.Printing.PrintQueue.PHONE_ORDER);
            // Groups built during this test may hold the seeded products; the next test starts
            // them again.
            resetProductGroups();
            // The message closer stops with the test, so later tests see their own message boxes.
            if (messageTimer != null)
                messageTimer.Dispose();
            // Set to null so a later closeMessages or Dispose does not dispose the same timer once
            // more.
            messageTimer = null;
            // Each saved value goes back under its own name, null included, by its position in
            // settings.
            for (int i = 0; i < settings.Length; i++)
                DataService.getLocalSettings().setValue(settings[i], savedSettings[i]);
        }

        private static T field<T>(object form, string name)
        {
            // Reads a private instance field declared on the form's runtime class; private fields
            // of base classes are not found this way. A wrong name makes GetField return null and
            // the call throw NullReferenceException, and a wrong T throws InvalidCastException.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// A message box (MsgBox) is closed and its text taken as the failure of the step that
        /// showed it.
        /// </summary>
        private static System.Windows.Forms.Timer messageTimer;

        /// <summary>
        /// Replaces any earlier closer with a 100 ms WinForms timer. Its ticks run on the UI
        /// thread, also inside the message loop of a modal dialog, so a message box raised from a
        /// dialog is closed too. Every visible form whose type name contains "MessageBox" is
        /// closed; the first message becomes the failure and later ones are only closed.
        /// </summary>
        private static void closeMessages()
        {
            if (messageTimer != null)
                messageTimer.Dispose();
            System.Windows.Forms.Timer timer = messageTimer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (s, e) =>
            {
                // ToList takes a copy first, because Close removes the form from OpenForms while
                // the loop is still running.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name.Contains("MessageBox")).ToList())
                {
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    // The text comes from the box's msgbox_text field when its class has one,
                    // otherwise from its title; ?? keeps the earliest failure.
                    failure = failure ?? new Exception(text == null ? f.Text : (string)text.GetValue(f));
                    f.Close();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Runs act on the dialog T once it is shown (in the dialog's own message loop).
        /// </summary>
        private static Exception failure;

        /// <summary>
        /// Polls every 50 ms for a visible form of type T, so it has to be armed before the click
        /// that shows the dialog, since that click blocks. When the form is found, act runs once,
        /// any exception it throws is kept in failure, and the dialog is closed if act left it
        /// open, which lets the blocked click return. newOrder nests a second call inside act to
        /// reach the product dialog opened from the order dialog.
        /// </summary>
        private static void whenShown<T>(Action<T> act) where T : Form
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                // OpenForms lists forms in opening order, so LastOrDefault takes the newest
                // visible T.
                T form = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible);
                if (form == null) return;
                // Stopped before act runs: act clicks buttons that open nested dialogs, and a
                // timer still running would tick inside their loops and run act on the same form
                // again.
                timer.Stop();
                try { act(form); }
                catch (Exception ex) { failure = failure ?? ex; }
                finally { if (form.Visible) form.Close(); }
            };
            // A WinForms timer ticks only while a message loop runs, such as the loop of the
            // dialog the following click opens.
            timer.Start();
        }

        /// <summary>
        /// Arms the message closer first, so message boxes are caught for the whole test, then
        /// shows the list. The controller gets a named mutex, created without ownership, under
        /// OrderNoGenerator.MUTEX_NAME. DoEvents lets the list's pending messages run before tests
        /// read its fields.
        /// </summary>
        private static PhoneOrderView openList()
        {
            closeMessages();
            new PhoneOrderController(new Mutex(false, OrderNoGenerator.MUTEX_NAME)).View(true);
            PhoneOrderView list = StartTests.shown<PhoneOrderView>();
            Application.DoEvents();
            return list;
        }

        /// <summary>
        /// A new order from the list: caller's details, a large pizza (a choice) and a cola, saved.
        /// </summary>
        private static void newOrder(PhoneOrderView list, string phone, string customer)
        {
            // The phone number goes into the list before "Yeni Sipariş" is clicked, so the order
            // dialog opens for this caller.
            field<TextBox>(list, "telefonText").Text = phone;
            whenShown<NewPhoneOrderView>(order =>
            {
                // With null, the name and address fields are left as the dialog opened them.
                if (customer != null)
                {
                    field<TextBox>(order, "musteriAdiText").Text = customer;
                    field<TextBox>(order, "adres1Text").Text = "Çiçek Sok. 5";
                }
                // WithoutTheRegisterOptionTheCollectionIsRecordedOnItsOrder reads this note back
                // from PhoneOrderHeader.PaymentNote.
                field<TextBox>(order, "odemeNotuText").Text = "Nakit";
                // Armed before "Ürünler" is clicked, because that click blocks until the product
                // dialog closes.
                whenShown<PhoneOrderProductSelectionView>(items =>
                {
                    // The group opens first, then Pizza, its choice Büyük and Kola; the order
                    // total is 120 + 10 = 130, the amount the collecting tests enter.
                    click(items, "Paket");
                    click(items, "Pizza");
                    click(items, "Büyük");
                    click(items, "Kola");
                    click(items, "Tamam");
                });
                click(order, "Ürünler");
                // Saves the order once the product dialog has returned; whenShown then closes the
                // dialog only if saving left it open.
                click(order, "Kaydet");
            });
            // Blocks until the order dialog closes; throwFailure then raises anything a nested
            // step recorded.
            click(list, "Yeni Sipariş");
            throwFailure();
        }

        /// <summary>
        /// Takes and clears the shared field before throwing, so one failure is reported once and
        /// does not fail the next test as well. The dialog's exception becomes the InnerException.
        /// </summary>
        private static void throwFailure()
        {
            Exception ex = failure;
            failure = null;
            if (ex != null)
                throw new Exception("in a dialog", ex);
        }

        [Fact]
        public void NewOrderIsSavedWithItsOrderNumberAndPrinted()
        {
            // Worked out from the stored last order number before the test saves, so it is the
            // number the new order should get.
            string expected = OrderNoGenerator.increase(fx.Db.get_LastOrderNo_());
            try
            {
                PhoneOrderView list = openList();
                newOrder(list, "5320000001", "Ayşe");

                DataRow header = fx.Db.getDataTableDirectly("select * from PhoneOrderHeader where PhoneNumber=@par1", new object[] { "5320000001" }).Rows[0];
                Assert.Equal(expected, header["OrderNo"].ToString());
                int headerId = DataService.getInt(header["HeaderId"], 0);
                // The lines come back in the order they were picked, with the choice joined to its
                // product's name.
                Assert.Equal(new[] { "Pizza.Büyük", "Kola" }, fx.Db.getOrderLines(headerId).Rows.Cast<DataRow>().Select(r => r["ProductName"].ToString()).ToArray());
                // A print job of type 7 must exist for the new header; Dispose deletes the
                // phone-order jobs afterwards.
                Assert.NotNull(fx.Db.getSqlValue("select Id from PrintJob where JobType=7 and BillHeaderId=@par1", headerId));
                // The list's grid must show the new order after the dialog closes.
                DataTable shownOrders = (DataTable)field<DataGridView>(list, "siparisGrid").DataSource;
                Assert.Contains(shownOrders.Rows.Cast<DataRow>(), r => r["OrderNo"].ToString() == expected);
            }
            finally
            {
                // Closing every form in finally keeps a failed assertion from leaving the list
                // open for the next test.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
            }
            // Called after the forms close, so a dialog or message-box failure still fails a test
            // whose assertions passed.
            throwFailure();
        }

        [Fact]
        public void NewCallerIsAddedToTheDictionaryAndFoundOnTheNextOrder()
        {
            try
            {
                PhoneOrderView list = openList();
                // The number must be unknown before the first order, so the later lookup proves
                // the save added it.
                Assert.Null(PhoneDictonary.getInstance().find("5320000002"));
                newOrder(list, "5320000002", "Mehmet");
                Assert.Equal("Mehmet", PhoneDictonary.getInstance().find("5320000002")["CustomerName"].ToString());

                string foundName = null, foundAddress = null;
                field<TextBox>(list, "telefonText").Text = "5320000002";
                // This act only reads the fields; whenShown's finally closes the dialog without
                // saving a second order.
                whenShown<NewPhoneOrderView>(order =>
                {
                    foundName = field<TextBox>(order, "musteriAdiText").Text;
                    foundAddress = field<TextBox>(order, "adres1Text").Text;
                });
                click(list, "Yeni Sipariş");
                throwFailure();
                Assert.Equal("Mehmet", foundName);
                // The address is the one newOrder typed for the first order.
                Assert.Equal("Çiçek Sok. 5", foundAddress);
            }
            finally
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
            }
            throwFailure();
        }

        [Fact]
        public void PrintBoxAndDiscountButtonAreBothVisible()
        {
            try
            {
                PhoneOrderView list = openList();
                field<TextBox>(list, "telefonText").Text = "5320000005";
                whenShown<NewPhoneOrderView>(order =>
                {
                    // Both controls must be clear of every other direct child of the dialog;
                    // order.Controls lists only top-level controls, whose Bounds share the
                    // dialog's client coordinates.
                    foreach (Control c in new[] { field<CheckBox>(order, "yazdirCheck"), StartTests.find(order, "İndirim Uygula") })
                        Assert.DoesNotContain(order.Controls.Cast<Control>(), o => o != c && o.Bounds.IntersectsWith(c.Bounds));
                });
                // Nothing is saved: the dialog is only inspected and then closed by whenShown.
                click(list, "Yeni Sipariş");
            }
            finally
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
            }
            throwFailure();
        }

        [Fact]
        public void DelivererSavedInTheListIsOfferedForAssignment()
        {
            try
            {
                PhoneOrderView list = openList();
                DataGridView grid = field<DataGridView>(list, "paketciGrid");
                // Each name is typed into the list's new row, then saved.
                foreach (string name in new[] { "Veli", "Can" })
                {
                    // NewRowIndex is the grid's empty append row; BeginEdit(true) creates the
                    // editing control, and its text is typed the way a user would, still
                    // uncommitted when the save button is clicked.
                    grid.CurrentCell = grid.Rows[grid.NewRowIndex].Cells[0];
                    grid.BeginEdit(true);
                    grid.EditingControl.Text = name;
                    click(list, "Paketçileri Kaydet");
                    // The combo of deliverers must offer the name right after the save.
                    Assert.Contains(name, field<ComboBox>(list, "paketciCombo").Items.Cast<string>());
                    // Exactly one row for the name just saved.
                    Assert.Equal(1, DataService.getInt(fx.Db.getSqlValue("select count(*) from Deliverer where Name=@par1", name), 0));
                }
                // The grid's empty new row must not be saved as a deliverer with no name.
                Assert.Equal(0, DataService.getInt(fx.Db.getSqlValue("select count(*) from Deliverer where Name is null"), 0));
            }
            finally
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
            }
            throwFailure();
        }

        /// <summary>The list's orders of these phone numbers are assigned to the deliverer.</summary>
        private static void assign(PhoneOrderView list, string deliverer, params string[] phones)
        {
            // Selects the deliverer once, then for each number makes its order row current and
            // clicks "Paketçi Ata". First throws InvalidOperationException if no row has the
            // number.
            DataGridView orders = field<DataGridView>(list, "siparisGrid");
            field<ComboBox>(list, "paketciCombo").SelectedItem = deliverer;
            foreach (string phone in phones)
            {
                orders.CurrentCell = orders.Rows.Cast<DataGridViewRow>().First(r => r.Cells["PhoneNumber"].Value.ToString() == phone).Cells[0];
                click(list, "Paketçi Ata");
            }
        }

        /// <summary>On the collecting form: the order of the phone number, the amount typed in the box, "Tahsil Et".</summary>
        private static void collectFrom(CollectingView collect, string phone, string box, string amount)
        {
            DataGridView grid = field<DataGridView>(collect, "siparisGrid");
            // box names the TextBox field the amount goes into, such as "nakitText" or
            // "krediText".
            grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells["PhoneNumber"].Value.ToString() == phone).Cells[0];
            field<TextBox>(collect, box).Text = amount;
            click(collect, "Tahsil Et");
        }

        [Fact]
        public void WithoutTheRegisterOptionTheCollectionIsRecordedOnItsOrder()
        {
            // A deliverer of its own: the collection counts in the deliverer's totals of the day.
            fx.Db.executeSql("insert into Deliverer (Name) values ('Oya')");
            // Switched off only for this test and set back to null in finally.
            DataService.getLocalSettings().setValue("Feature.PaketServisOKC", "0");
            try
            {
                PhoneOrderView list = openList();
                newOrder(list, "5320000005", "Ece");
                assign(list, "Oya", "5320000005");
                // max(HeaderId) takes the newest order for this number.
                int headerId = DataService.getInt(fx.Db.getSqlValue("select max(HeaderId) from PhoneOrderHeader where PhoneNumber='5320000005'"), 0);
                string answer = null;

                whenShown<CollectingView>(collect =>
                {
                    field<ListBox>(collect, "paketciList").SelectedItem = "Oya";
                    // 130 is the whole order, 120 for Pizza Büyük and 10 for Kola.
                    collectFrom(collect, "5320000005", "nakitText", "130");
                    answer = field<Label>(collect, "mesajLabel").Text;
                });
                click(list, "Tahsilat");
                throwFailure();

                Assert.Equal("Oya dan tahsilat alındı.", answer);
                Assert.Equal(130m, DataService.getDecimal(fx.Db.getSqlValue("select CashPayment from Payment where HeaderId=@par1", headerId)));
                // The payment note typed in the order dialog is unchanged after collecting.
                Assert.Equal("Nakit", fx.Db.getSqlValue("select PaymentNote from PhoneOrderHeader where HeaderId=@par1", headerId));
            }
            finally
            {
                // Put back even when an assertion fails.
                DataService.getLocalSettings().setValue("Feature.PaketServisOKC", null);
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
            }
            throwFailure();
        }

        [Fact]
        public void CollectingFromTheDelivererTotalsCashAndCard()
        {
            try
            {
                PhoneOrderView list = openList();
                newOrder(list, "5320000003", "Zeynep");
                newOrder(list, "5320000004", "Can");
                // Both orders go to Ali, the deliverer the constructor seeds.
                assign(list, "Ali", "5320000003", "5320000004");

                CollectingModel.CollectTotals totals = null;
                whenShown<CollectingView>(collect =>
                {
                    field<ListBox>(collect, "paketciList").SelectedItem = "Ali";
                    // Each order totals 130, so one is paid in cash and one by card, giving totals
                    // of 130 and 130.
                    collectFrom(collect, "5320000003", "nakitText", "130");
                    collectFrom(collect, "5320000004", "krediText", "130");
                    // The form's own totals after both collections.
                    totals = field<CollectingModel.CollectTotals>(collect, "toplamlar");
                });
                click(list, "Tahsilat");
                throwFailure();

                Assert.Equal(130m, totals.cashTotal);
                Assert.Equal(130m, totals.creditTotal);
                // Today to tomorrow covers orders saved during the test; the stored totals for Ali
                // must equal what the form showed.
                CollectingModel model = new CollectingModel(DateTime.Today, DateTime.Today.AddDays(1));
                CollectingModel.CollectTotals stored = model.getCollectInfoForDeliverer(new DelivererQueryArgs("Ali"));
                Assert.Equal(totals.cashTotal, stored.cashTotal);
                Assert.Equal(totals.creditTotal, stored.creditTotal);
            }
            finally
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
            }
            throwFailure();
        }
    }
}
