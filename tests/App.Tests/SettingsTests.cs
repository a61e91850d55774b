/*
 * Drives the settings screen, the printer routing screen, the product editor and the price
 * templates against the shared database fixture, using real WinForms windows whose controls are
 * found by type and text and then clicked. The tests share local settings and the database, so
 * each one undoes what it writes: the constructor snapshots two local settings that Dispose writes
 * back, and finally blocks delete the rows, products and printers a test added. Modal dialogs are
 * handled by WinForms Timers, whose Tick runs inside the dialog's own message loop to record or
 * drive the window and then close it. The print adapters' static caches are cleared by reflection
 * so that a test reads the printer rows it just saved.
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
using lordetra.Printing;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Settings, printer settings and product editing, through the forms and models as the program
    /// joins them (the form tests need a display).
    /// </summary>
    [Collection("database")]
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// The database of the "database" collection, used for direct SQL checks and for cleanup.
        /// </summary>
        private readonly DatabaseFixture fx;
        // Local settings written by the jobs (registry, shared): restored after each test.
        private readonly string posParam = DataService.getLocalSettings().getValue("PosParam", null);
        private readonly string lastGroup = DataService.getLocalSettings().getValue("lastUrunGroup", null);

        public SettingsTests(DatabaseFixture fx)
        {
            this.fx = fx;
        }

        public void Dispose()
        {
            DataService.getLocalSettings().setValue("PosParam", posParam);
            DataService.getLocalSettings().setValue("lastUrunGroup", lastGroup);
            // The list is copied before closing, and closing every open form keeps a leftover
            // window from making shown<T>'s Single see two forms in the next test.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
        }

        private static T shown<T>() where T : Form
        {
            // Single throws when no visible form of type T is open, or when more than one is, so a
            // test fails at once if a click did not open the expected window.
            return Application.OpenForms.OfType<T>().Single(f => f.Visible);
        }

        private static T find<T>(Control parent, string text = null) where T : Control
        {
            // Depth first: each child's whole subtree is searched before its later siblings, the
            // first match in control order wins, and null comes back when nothing matches.
            foreach (Control c in parent.Controls)
            {
                if (c is T && (text == null || c.Text == text)) return (T)c;
                T found = find<T>(c, text);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// PerformClick works on a button of the page shown only.
        /// </summary>
        internal static void click(Form form, string text)
        {
            Button b = find<Button>(form, text);
            // Every enclosing TabPage is selected in its TabControl, innermost first, so the
            // button's page and all the pages around it are showing before the click.
            for (Control c = b.Parent; c != null; c = c.Parent)
                if (c is TabPage) ((TabControl)c.Parent).SelectedTab = (TabPage)c;
            b.PerformClick();
        }

        private static SettingsView openSettings()
        {
            // The settings window opened through its controller is then taken as the only visible
            // SettingsView.
            new SettingsController("").View(true);
            return shown<SettingsView>();
        }

        [Fact]
        public void UserAddedInSettingsLogsInWithTheGrantedPermissionOnly()
        {
            // The test logs in with the admin key first, and the finally block logs in with that
            // key again so later tests run as the same user.
            Assert.True(new LoginModel().Authenticate("1234", "Sefim"));
            try
            {
                SettingsView settings = openSettings();
                DataGridView users = find<DataGridView>(settings);
                ((DataTable)users.DataSource).Rows.Add();
                // Rows.Count - 2 selects the row just added, which the grid lists before its final
                // row.
                users.CurrentCell = users.Rows[users.Rows.Count - 2].Cells["UserName"];
                // Values are written through the bound DataRowView so they land in the DataTable
                // that saving reads.
                DataRowView row = (DataRowView)users.CurrentRow.DataBoundItem;
                row["UserName"] = "Ayşe";
                row["Password"] = "5678";
                click(settings, "Kaydet ve Çık");
                // Saving and leaving hides the settings window.
                Assert.False(settings.Visible);

                settings = openSettings();
                users = find<DataGridView>(settings);
                // After reopening, the saved user is found by name and made the current row, so
                // the permission buttons act on that user.
                users.CurrentCell = users.Rows.Cast<DataGridViewRow>().First(r => "Ayşe".Equals(r.Cells["UserName"].Value)).Cells["UserName"];
                click(settings, "Yetkileri");
                CheckedListBox permissions = find<CheckedListBox>(settings);
                // The list offers one item per value of the Permissions enum.
                Assert.Equal(PermissionModel.GetEnumValues(typeof(Permissions)).Length, permissions.Items.Count);
                // Items are shown under translated names, so the permission is located through
                // i18n of its enum name.
                permissions.SetItemChecked(permissions.Items.IndexOf(i18n.i18n.t(Permissions.KasaIslemiGiderKaydi.ToString())), true);
                click(settings, "Yetkileri Kaydet");
                click(settings, "Kaydet ve Çık");

                // Logging in with the new user's key shows that both the user row and the one
                // ticked permission were stored.
                Assert.True(new LoginModel().Authenticate("5678", "Sefim"));
                Assert.Equal("Ayşe", LoginModel.getUserName());
                Assert.True(LoginModel.getPermissonModel().hasPermissonFor(Permissions.KasaIslemiGiderKaydi));
                // A permission that was not ticked stays denied.
                Assert.False(LoginModel.getPermissonModel().hasPermissonFor(Permissions.IskontoYapma));
            }
            finally
            {
                new LoginModel().Authenticate("1234", "Sefim");
            }
        }

        [Fact]
        public void UsersSharingALoginKeyAreNotSaved()
        {
            SettingsModel model = new SettingsModel();
            // The second user is given the key 1234, which Admin already holds.
            DataRow row = model.getUsers().Tables[0].Rows.Add();
            row["UserName"] = "Mehmet";
            row["Password"] = "1234";
            try
            {
                // The save is refused with a constraint error, and Admin's row for that key is
                // left as it was.
                Assert.Throws<InvalidConstraintException>(() => model.saveUsers());
                Assert.Equal("Admin", fx.Db.getUserRow("1234")["UserName"]);
            }
            finally
            {
                // RejectChanges drops the row added to the model's table.
                row.Table.RejectChanges();
            }
        }

        [Fact]
        public void BarcodePatternsAndPosParameterAreKeptAfterReopening()
        {
            SettingsView settings = openSettings();
            settings.setBarcodePatterns("28BBBBBGGGGGC");
            settings.setPosParam("COM3");
            click(settings, "Kaydet ve Çık");

            // A fresh window reads back both values that the save stored.
            settings = openSettings();
            Assert.Equal("28BBBBBGGGGGC", settings.getBarcodePatterns());
            Assert.Equal("COM3", settings.getPosParam());
        }

        [Fact]
        public void DesignButtonsOpenTheDotMatrixDesigner()
        {
            Product p = ProductEditModel.newProduct();
            // Opened from the main window, which closes the program when closed.
            AppView app = new AppView();
            app.Show();
            click(app, "Ayarlar");
            // The settings window the main window opened stays on screen after the main window is
            // disposed, and is taken from the open forms next.
            app.Dispose();
            SettingsView settings = shown<SettingsView>();
            var opened = new System.Collections.Generic.List<string>();
            // Each design is a modal dialog: it is noted and closed once shown.
            Timer closer = new Timer { Interval = 200 };
            closer.Tick += (s, e) =>
            {
                // Matches are copied with ToList before closing, so OpenForms does not change
                // while it is being enumerated.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
                {
                    opened.Add(f.GetType().Name);
                    f.Close();
                }
            };
            closer.Start();
            try
            {
                // Each click blocks in its modal dialog until the timer closes it, so the four
                // designs open one after another.
                foreach (string design in new[] { "Pusula Tasarımı", "Bozuk Para Tasarımı", "Resmi Adisyon Tasarımı", "e-Adisyon Tasarımı" })
                    click(settings, design);
            }
            finally
            {
                closer.Dispose();
                new ProductEditModel().DeleteProduct(p);
            }
            // All four buttons open the same designer form type.
            Assert.Equal(Enumerable.Repeat("DotMatrixPrintDesign", 4), opened);
        }

        [Fact]
        public void ProductSavedEditedAndDeletedIsSeenOnTheOrderScreen()
        {
            ProductEditModel model = new ProductEditModel();
            Product p = ProductEditModel.newProduct();
            p.ProductName = "Mercimek Çorbası";
            p.ProductGroup = "Çorbalar";
            p.Price = 45;
            model.Save(p);
            // Single fails if the group holds any other product, so the group must be empty of
            // products when the test starts.
            DataRow shown = new OrderModel().getProductsByProductGroup("Çorbalar").Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal("Mercimek Çorbası", shown["ProductName"]);
            Assert.Equal(45m, shown["Price"]);

            // The edit starts from the product as read back by its Id after the first save.
            p = DataService.get().getProductById(p.Id);
            p.Price = 50;
            model.Save(p);
            Assert.Equal(50m, new OrderModel().getProductsByProductGroup("Çorbalar").Tables[0].Rows[0]["Price"]);

            model.DeleteProduct(DataService.get().getProductById(p.Id));
            // After the delete, the group returns no rows.
            Assert.Empty(new OrderModel().getProductsByProductGroup("Çorbalar").Tables[0].Rows);
        }

        [Fact]
        public void EachProductTypeOfferedInTheEditorIsOneTheProgramReads()
        {
            // Set inside the timer once the editor has made a new product; the finally block
            // deletes that product, and the value stays 0 if the editor never showed.
            int id = 0;
            var read = new System.Collections.Generic.List<string>();
            // The editor is a modal dialog: once shown, a new product gets each type of the list in
            // turn and is saved ("Kaydedildi." answered by the closer), then the editor is closed.
            Timer closer = new Timer { Interval = 100 }, editing = new Timer { Interval = 100 };
            closer.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList()) f.Close(); };
            editing.Tick += (s, e) =>
            {
                ProductEditView editor = Application.OpenForms.OfType<ProductEditView>().SingleOrDefault(f => f.Visible);
                // The editor may not be up yet on the first ticks, so the timer keeps polling
                // until it is.
                if (editor == null) return;
                // Stopped before any work, because the saves below show message boxes whose loops
                // keep timers ticking, and a second tick would start another pass.
                editing.Stop();
                ToolStrip bar = find<ToolStrip>(editor, "Tools");
                bar.Items["barButtonItem1"].PerformClick();
                // barButtonItem1 has just made the new product, so its Id is taken as the table's
                // highest Id, with 0 as getInt's fallback.
                id = DataService.getInt(fx.Db.getSqlValue("select max(Id) from Product"), 0);
                ComboBox type = (ComboBox)editor.Controls.Find("productTypeCombo", true).Single();
                for (int i = 0; i < type.Items.Count; i++)
                {
                    type.SelectedIndex = i;
                    // barButtonItem2 saves, then the product is read again from the data service,
                    // so the type recorded is the stored one and not the one on screen.
                    bar.Items["barButtonItem2"].PerformClick();
                    read.Add(DataService.get().getProductById(id).getProductType().ToString());
                }
                // Closing the editor ends its modal loop, so View(true) below returns.
                editor.Close();
            };
            closer.Start();
            editing.Start();
            try
            {
                // Stays here while the editor is shown, and the two timers do the work inside its
                // loop.
                new ProductEditController().View(true);
            }
            finally
            {
                closer.Dispose();
                editing.Dispose();
                new ProductEditModel().DeleteProduct(DataService.get().getProductById(id));
            }
            // The combo's items, in order, must map to these four type names.
            Assert.Equal(new[] { "Normal", "Custom", "OransalKuver", "SabitFiyatliKuver" }, read);
        }

        [Fact]
        public void TemplatePriceIsSavedForTheProductAndTheTemplateMadeActive()
        {
            Product p = ProductEditModel.newProduct();
            ProductTemplatesModel.createNew("Yaz");
            try
            {
                DataSet prices = ProductTemplatesModel.getPrices(p.Id, 0, 0, 0);
                // Price rows are told apart by their Name column, so the one for the new template
                // is picked by name.
                prices.Tables[0].Select("Name='Yaz'")[0]["Price"] = 60m;
                ProductTemplatesModel.saveTemplatePrices(prices);
                ProductTemplatesModel.setActiveProductTemplate("Yaz");

                Assert.Equal(60m, ProductTemplatesModel.getPrices(p.Id, 0, 0, 0).Tables[0].Select("Name='Yaz'")[0]["Price"]);
                Assert.Equal("Yaz", fx.Db.getNamedValue("ActiveProductTemplate"));
                // Making a template active under a name that was never created throws
                // SefException.
                Assert.Throws<SefException>(() => ProductTemplatesModel.setActiveProductTemplate("Kış"));
            }
            finally
            {
                // The other tests price without an active template.
                ProductTemplatesModel.setActiveProductTemplate("");
            }
        }

        [Fact]
        public void AllProductsRoutedToAKitchenPrinterAreWhatTheKitchenPrintUses()
        {
            Product p = ProductEditModel.newProduct();
            p.ProductName = "Lahmacun";
            new ProductEditModel().Save(p);
            try
            {
                new PrinterSettingsController().View(true);
                PrinterSettingsView view = shown<PrinterSettingsView>();
                // The printer combo is set to the kitchen printer by its text before all products
                // are added to it.
                find<ComboBox>(view).Text = "Ocak";
                click(view, "Tüm Ürünleri Ekle");
                // Tab pages 1 and 2 hold the bill printer and formal bill printer grids, and the
                // rows added there give user Ayşe "Kasa 2" and "Resmi".
                foreach (int page in new[] { 1, 2 })
                {
                    DataRow row = ((DataTable)find<DataGridView>(find<TabControl>(view).TabPages[page]).DataSource).Rows.Add();
                    row["UserName"] = "Ayşe";
                    row["PrinterName"] = page == 1 ? "Kasa 2" : "Resmi";
                }
                click(view, "Kaydet");
                click(view, "Çıkış");

                // Lahmacun, saved just before, is among the products routed to Ocak.
                Assert.Equal("Ocak", fx.Db.getOrderPrinterSetttingsList().Tables[0].Select("ProductName='Lahmacun'").Single()["PrinterName"]);
                // The caches are cleared so the adapters read the rows just saved.
                resetPrinterCaches();
                Assert.Equal("Ocak", OrderPrintAdapter.getPrinterName("Lahmacun", "Admin", "KASA", "A1", ""));
                Assert.Equal("Kasa 2", BillPrintAdapter.getBillPrinter("Ayşe", "KASA"));
                Assert.Equal("Resmi", fx.Db.getFormalBillPrinterSettings().Tables[0].Select("UserName='Ayşe'").Single()["PrinterName"]);
            }
            finally
            {
                // The printers the other tests print to stay as they set them.
                fx.Db.executeSql("delete from OrderPrinter where PrinterName='Ocak'");
                fx.Db.executeSql("delete from BillPrinter where UserName='Ayşe'");
                fx.Db.executeSql("delete from FormalBillPrinter where UserName='Ayşe'");
                // Cleared again so later tests do not use the routing this test deleted.
                resetPrinterCaches();
            }
        }

        /// <summary>
        /// The print adapters read the printers once per process.
        /// </summary>
        private static void resetPrinterCaches()
        {
            // The tests rely on nulling these private static fields by reflection to make the
            // adapters read their printers again.
            typeof(OrderPrintAdapter).GetField("printerSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(BillPrintAdapter).GetField("billPrinterSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
    }
}
