/*
 * Takes orders at tables through the program's real forms. It logs out through reflection, types a
 * user code into the login form, picks a table, and presses buttons by their text; then it checks
 * the saved Bill rows and the queued print jobs in the database. The constructor adds the
 * products, choice and option only once per process and empties the product caches, so the forms
 * list these products. Message boxes are answered from a timer, and every test closes all open
 * forms in finally. The campaign test uses OrderModel and CampaignModel directly, without forms.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using lordetra.Controller;
using lordetra.Data;
using lordetra.Gui;
using lordetra.Model;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Order taking at a table, driven through the program's own forms from the login on (needs a
    /// display): OrderView raises the events OrderController binds.
    /// </summary>
    [Collection("database")]
    public class OrderTests
    {
        private readonly DatabaseFixture fx;
        /// <summary>
        /// xUnit builds one instance per test, so this static id marks the products as already
        /// added; 0 means not added yet.
        /// </summary>
        private static int kofteId;
        /// <summary>
        /// 3.5 s, a little longer than the 3-second poll described below.
        /// </summary>
        private const int TableCheckerPoll = 3500;

        public OrderTests(DatabaseFixture fx)
        {
            this.fx = fx;
            if (kofteId != 0) return;
            // The group list and the product list are cached from their first use.
            string product = "insert into Product (ProductName, ProductGroup, ProductCode, [Order], Price, VatRate, ProductType) values (@par1, @par2, @par3, @par4, @par5, 10, @par6); select @@IDENTITY";
            // Çay has barcode 8690001, which the barcode test types in.
            fx.Db.getSqlValue(product, "Çay", "İçecek", "8690001", 1, 10m, "Normal");
            // Köfte costs 100; the choice below adds 20 to it.
            kofteId = DataService.getInt(fx.Db.getSqlValue(product, "Köfte", "Yemek", "", 2, 100m, "Normal"), 0);
            // A custom product with price 0; its name and price are typed in when it is ordered.
            fx.Db.getSqlValue(product, "Özel Ürün", "Yemek", "", 3, 0m, Product.CUSTOM_PRODUCT_TYPE);
            // The cover charge product at 15 each, in group "$Kuver".
            fx.Db.getSqlValue(product, "KUVER", "$Kuver", "", 4, 15m, Product.FIXED_KUVER_PRODUCT_TYPE);
            fx.Db.executeSql("insert into Choice1 (ProductId, Name, Price, [Order]) values (@par1, 'Büyük', 20, 1)", kofteId);
            fx.Db.executeSql("insert into Options (ProductId, Name, Price, [Order]) values (@par1, 'Acılı', 0, 1)", kofteId);
            fx.Db.killProducts();
            // The cached lists are emptied so the forms read the products just added.
            CacheManager.clear();
            // The group list is kept from its first use, maybe by an earlier test.
            typeof(ProductGroups).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static void click(Control parent, string text)
        {
            ((Button)StartTests.find(parent, text)).PerformClick();
        }

        private static OrderView openTable(string userCode, string table)
        {
            // logOut is non-public and static, so it is called through reflection; each table then
            // starts from a fresh login.
            typeof(LoginModel).GetMethod("logOut", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            new AppController().Login();
            LoginView login = StartTests.shown<LoginView>();
            // The login form has one text box, which takes the user code.
            login.Controls.OfType<TextBox>().Single().Text = userCode;
            click(login, "Giriş");
            click(StartTests.shown<TableSelectionView>(), table);
            // Returns null when no order view is visible, for example when the table is refused.
            return Application.OpenForms.OfType<OrderView>().SingleOrDefault(f => f.Visible);
        }

        private static DataGridView grid(OrderView order, int index)
        {
            // Every grid inside the form's panels, in reverse order; the tests use index 0 for the
            // new lines and index 1 for the saved ones.
            return order.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<DataGridView>()).Reverse().ElementAt(index);
        }

        private static void closeForms()
        {
            // ToList takes a copy, because closing a form changes OpenForms during the loop.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
        }

        private DataRow[] billRows(string table)
        {
            // Only lines of bills with BillState 0 count, so closed bills of the same table are
            // left out.
            return fx.Db.getDataSet("select b.* from Bill b join BillHeader h on h.Id = b.HeaderId where h.TableNumber = @par1 and h.BillState = 0", null, table).Tables[0].Select();
        }

        private int kitchenJobs()
        {
            return DataService.getInt(fx.Db.getSqlValue("select count(*) from PrintJob where JobType = 1"), 0);
        }

        [Fact]
        public void OrderTakenAtATableIsSavedAndSentToTheKitchen()
        {
            int jobs = kitchenJobs();
            try
            {
                // The poller's first look at the occupied tables, before the order.
                TableChecker.isTableOccupied("A1");
                System.Threading.Thread.Sleep(TableCheckerPoll);
                OrderView order = openTable("1234", "A1");
                click(order, "Yemek");
                click(order, "Köfte");
                // The choice adds 20 to Köfte's 100, which gives the line "Köfte.Büyük" at 120.
                click(order, "Büyük");
                CheckedListBox options = order.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<CheckedListBox>()).Single();
                // Ticks the first option, "Acılı", which is saved in the line's Options column.
                options.SetItemChecked(0, true);
                click(order, "Tamam");
                click(order, "Özel Ürün");
                TextBox[] custom = order.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<TextBox>()).ToArray();
                custom[0].Text = "Tatlı";
                // The first text box is the custom product's name and the second its price, giving
                // "Özel Ürün.Tatlı" at 35.
                custom[1].Text = "35";
                click(order, "Ekle");
                BarcodeReadingBuffer barcode = order.Controls.OfType<BarcodeReadingBuffer>().Single();
                // The barcode is fed one key at a time and then Enter, which adds Çay at 10.
                foreach (char c in "8690001") barcode.processKeyPressEvent(new KeyPressEventArgs(c));
                barcode.ReturnKeyPressed();
                Assert.Equal(3, grid(order, 0).Rows.Count);
                click(order, "Kaydet Çık");

                DataRow[] rows = billRows("A1");
                Assert.Equal(new[] { "Köfte.Büyük", "Özel Ürün.Tatlı", "Çay" }, rows.Select(r => r["ProductName"].ToString()));
                Assert.Equal("Acılı", rows[0]["Options"]);
                Assert.Equal(new[] { 120m, 35m, 10m }, rows.Select(r => DataService.getDecimal(r["Price"])));
                // One kitchen job for the whole order, not one per line.
                Assert.Equal(jobs + 1, kitchenJobs());
                // TableChecker polls the occupied tables every 3 seconds and tells table selection.
                Control a1 = StartTests.find(StartTests.shown<TableSelectionView>(), "A1");
                // Pumps messages for up to 100 × 100 ms = 10 s until the poller marks A1 orange.
                for (int i = 0; i < 100 && a1.BackColor != System.Drawing.Color.Orange; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(100); }
                Assert.Equal(System.Drawing.Color.Orange, a1.BackColor);

                // Reopened, the table shows its saved rows; leaving it with nothing new queues no job.
                click(StartTests.shown<TableSelectionView>(), "A1");
                order = StartTests.shown<OrderView>();
                Assert.Equal(3, grid(order, 1).Rows.Count);
                click(order, "Kaydet Çık");
                Assert.Equal(jobs + 1, kitchenJobs());
                Assert.Equal(3, billRows("A1").Length);
            }
            finally
            {
                closeForms();
            }
        }
        [Fact]
        public void PeopleCountGivesTheCoverChargeLine()
        {
            try
            {
                OrderView order = openTable("1234", "A16");
                // Three people give a KUVER line with quantity 3 at 15 each.
                order.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<NumericUpDown>()).First().Value = 3;
                click(order, "İçecek");
                click(order, "Çay");
                click(order, "Kaydet Çık");

                DataRow kuver = billRows("A16").Single(r => r["ProductName"].ToString() == "KUVER");
                Assert.Equal(3m, DataService.getDecimal(kuver["Quantity"]));
                Assert.Equal(15m, DataService.getDecimal(kuver["Price"]));
            }
            finally
            {
                closeForms();
            }
        }

        [Fact]
        public void PeopleCountTypedWithoutEnterIsSaved()
        {
            try
            {
                OrderView order = openTable("1234", "A17");
                NumericUpDown kisi = order.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<NumericUpDown>()).First();
                // The number is typed into the control's inner text box with no Enter, so the
                // value is never committed by the control itself.
                kisi.Controls.OfType<TextBox>().Single().Text = "2";
                click(order, "İçecek");
                click(order, "Çay");
                click(order, "Kaydet Çık");

                Assert.Equal(2, DataService.getInt(fx.Db.getSqlValue("select Persons from BillHeader where TableNumber='A17' and BillState=0"), 0));
                Assert.Equal(2m, DataService.getDecimal(billRows("A17").Single(r => r["ProductName"].ToString() == "KUVER")["Quantity"]));
            }
            finally
            {
                closeForms();
            }
        }

        /// <summary>
        /// Runs action, answering the message box it shows; returns the message.
        /// </summary>
        private static string answerMessage(Action action)
        {
            string text = null;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Closes at most one box per tick; if several boxes appear, the text of the last
                // one read is kept.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null) return;
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            return text;
        }

        [Fact]
        public void TableLockedByAnotherTerminalIsRefused()
        {
            // A waiter user with code 9137, who opens the locked table below.
            fx.Db.executeSql("insert into [User] (UserName, Password, Role, Deleted) values ('Garson', '9137', 'Garson', 0)");
            int headerId = DataService.getInt(fx.Db.getSqlValue("insert into BillHeader (BillType, BillState, TableNumber, Persons) values (0, 0, 'A3', 0); select @@IDENTITY"), 0);
            fx.Db.executeSql("insert into Bill (HeaderId, [Date], ProductName, Price, Quantity) values (@par1, @par2, 'Çay', 10, 1)", headerId, DateTime.Now);
            // The table is locked for another user, and its pending bill already has a line of
            // Çay.
            fx.Db.executeSql("insert into TableLock (TableNumber, UserName, Locked) values ('A3', 'Kasa2', 1)");
            try
            {
                OrderView order = null;
                string message = answerMessage(() => order = openTable("9137", "A3"));
                Assert.Equal("Masa 'Kasa2' kullanıcısı tarafından kilitlendi.", message);
                // The order screen never opens, and the user stays on table selection.
                Assert.Null(order);
                Assert.True(StartTests.shown<TableSelectionView>().Visible);
            }
            finally
            {
                closeForms();
            }
        }
        /// <summary>
        /// The order screen itself never calls ProcessCampaign; the handheld order (JsonHandler,
        /// Feature.ShowCampaignPage) runs it on an OrderModel filled as here.
        /// </summary>
        [Fact]
        public void CampaignGivesTheFreeProductOfItsRule()
        {
            int campaignId = DataService.getInt(fx.Db.getSqlValue("insert into Campaign (CampaignName, StartDate) values ('Köfteye çay', @par1); select @@IDENTITY", DateTime.Today), 0);
            // The rule: one sold item gives one free item.
            int detailId = DataService.getInt(fx.Db.getSqlValue("insert into CampaignDetail (CampaignId, SoldQuantity, FreeQuantity) values (@par1, 1, 1); select @@IDENTITY", campaignId), 0);
            int cayId = DataService.getInt(fx.Db.getSqlValue("select Id from Product where ProductName='Çay' and ProductCode='8690001'"), 0);
            // IsFree 0 marks Köfte as the product to buy, and IsFree 1 marks Çay as the free one.
            fx.Db.executeSql("insert into CampaignProduct (CampaignDetailId, ProductId, IsFree) values (@par1, @par2, 0)", detailId, kofteId);
            fx.Db.executeSql("insert into CampaignProduct (CampaignDetailId, ProductId, IsFree) values (@par1, @par2, 1)", detailId, cayId);
            try
            {
                OrderModel order = new OrderModel();
                order.setTableNo("A4");
                order.Add(0, 0, kofteId, -1, -1, new string[0]);
                DataRow cay = order.Add(0, 0, cayId, -1, -1, new string[0]);
                // Runs on the order's own table of lines, so the Çay row read above sees the
                // changes.
                new dortarel.Model.Campaign.CampaignModel().ProcessCampaign(order.getData(false).Tables[0], null, null);

                Assert.True(DataService.getBoolean(cay["CampaignFree"]));
                Assert.Equal(0m, DataService.getDecimal(cay["Price"]));
                Assert.Equal(detailId, DataService.getInt(cay["CampaignDetailId"], 0));
                // Köfte 100 plus the free Çay at 0 gives 100.
                Assert.Equal(100m, order.getTotal());
            }
            finally
            {
                fx.Db.executeSql("delete from Campaign where Id=@par1", campaignId);
            }
        }
    }
}
