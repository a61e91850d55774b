/*
 * Tests weighing a product on the order screen and reading the scale on a helper thread. The scale
 * is a posdevice process, reached over loopback TCP or through a pseudo-terminal. Other tests push
 * products to scales and import scale sales, both through a directory named by TSCALE_DIR. weigh
 * is the shared path: it marks a fresh product as weighed, swaps local settings through setAll,
 * and drives the quantity dialog from a WinForms timer that closes message boxes and presses
 * Tamam. The thread-level tests call WeighingHelper.Init through init and poll the static weight
 * with waitFor. Local settings are shared by the whole process, so the tests that change them put
 * the old values back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using dortarel.Model;
using dortarel.Weighing;
using dortarel.Weighing.terapos;
using lordetra.Data;
using lordetra.Gui;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// A weighed product on the order screen (OrderView.getAddingQuantity, WeighingHelper) against
    /// the scale stand-in (posdevice scale) on the serial stand-in and on loopback TCP, and the
    /// TeraPOS product push on the TScale_X10 stand-in. Needs socat and libptyserial.so preloaded,
    /// as test.sh runs the tests.
    /// </summary>
    [Collection("database")]
    public class WeighingTests
    {
        /// <summary>
        /// The shared database fixture; only the push and import tests use its Db, to insert and
        /// delete rows directly.
        /// </summary>
        private readonly DatabaseFixture fx;

        public WeighingTests(DatabaseFixture fx)
        {
            this.fx = fx;
        }

        private static string appBin()
        {
            // Takes the first LD_LIBRARY_PATH entry that holds a posdevice file; First throws if
            // none does. An unset variable gives one empty entry, and Path.Combine("",
            // "posdevice") is the relative "posdevice".
            return (Environment.GetEnvironmentVariable("LD_LIBRARY_PATH") ?? "").Split(':').First(d => File.Exists(Path.Combine(d, "posdevice")));
        }

        private static Process start(string file, string args)
        {
            // With UseShellExecute off, the file runs directly, with no shell between. Callers
            // keep the Process and kill it in their finally block if it is still running.
            return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false });
        }

        /// <summary>
        /// The order screen asks the quantity of a product marked weighed with the scale set up by
        /// the settings; Tamam is pressed once the scale has read 1.250 (or after 4 s).
        /// Returns the quantity and the message boxes shown; the scale window's text as Tamam is
        /// pressed is kept in windowText.
        /// </summary>
        private string windowText;

        private decimal weigh(Dictionary<string, string> settings, out List<string> shown, decimal price = 20m)
        {
            // A six-hex-character suffix, as in "Tartılı 3f9a1c", gives every call a name no other
            // row or run uses. That way toggleWeighing below surely turns the mark on, and the
            // second toggle turns it off again.
            string product = "Tartılı " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Keeps a caller's WeMachType and falls back to "13". The caller's dictionary is
            // changed in place, so these keys are also recorded and restored by setAll.
            settings["WeMachType"] = settings.ContainsKey("WeMachType") ? settings["WeMachType"] : "13";
            settings["WeMachIPAdres"] = "127.0.0.1";
            var list = new List<string>();
            decimal q = -1;
            // The mark is set before the settings and before the view is made, so
            // getAddingQuantity sees a weighed product.
            WeighingModel.getInstance().toggleWeighing(product);
            // The previous values of every key, including the two added above, are kept for the
            // restore in finally.
            var old = setAll(settings);
            try
            {
                using (var view = new OrderView())
                using (var timer = new Timer { Interval = 20 })
                {
                    // Starts just before the dialog, so the 4000 ms fallback in the handler counts
                    // from about when weighing begins.
                    var watch = Stopwatch.StartNew();
                    // A WinForms timer ticks only while a message loop runs on this thread. The
                    // handler therefore depends on getAddingQuantity pumping messages while it
                    // waits, and that is how the test acts during the blocking call.
                    timer.Tick += (s, e) =>
                    {
                        // ToList copies the matching forms first, because Close removes a form
                        // from OpenForms while the loop runs. Each box's text is read from its
                        // private field before it is closed.
                        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                        {
                            list.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                            f.Close();
                        }
                        Form terazi = Application.OpenForms["TeraziForm"];
                        // Replacing the comma lets a reading of "1,250" match as well as "1.250".
                        // After 4 s Tamam is pressed anyway, so a scale that never reports still
                        // ends the dialog.
                        if (terazi != null && (WeighingHelper.TeraziAgirlik.Trim().Replace(',', '.') == "1.250" || watch.ElapsedMilliseconds > 4000))
                        {
                            // The pause and the DoEvents let pending updates reach the window
                            // before its label text is captured.
                            System.Threading.Thread.Sleep(300);
                            Application.DoEvents();
                            // Single fails the test unless the scale window has exactly one label.
                            windowText = terazi.Controls.OfType<Label>().Single().Text;
                            // Tamam is searched only among the buttons of FlowLayoutPanels; First
                            // throws if none has that text.
                            terazi.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<Button>()).First(b => b.Text == "Tamam").PerformClick();
                        }
                    };
                    timer.Start();
                    // Returns once Tamam is pressed. The tests that get no reading expect 0 here,
                    // and message boxes land in list.
                    q = view.getAddingQuantity(product, price);
                }
            }
            finally
            {
                // Settings are put back before the product is unmarked; both run even if the
                // dialog threw.
                setAll(old);
                WeighingModel.getInstance().toggleWeighing(product);
            }
            shown = list;
            return q;
        }

        /// <summary>Sets the local settings given and returns the values they had.</summary>
        private static Dictionary<string, string> setAll(Dictionary<string, string> settings)
        {
            // Keys that had no value are recorded as null and passed back as null on restore. For
            // example, {WeMachType:"4"} gives back {WeMachType: the value it had}.
            var old = settings.Keys.ToDictionary(k => k, k => DataService.getLocalSettings().getValue(k, null));
            foreach (var v in settings) DataService.getLocalSettings().setValue(v.Key, v.Value);
            return old;
        }

        /// <summary>The weight read, once it is the one given or after 3 s.</summary>
        private static string waitFor(string weight)
        {
            // Polls at most 30 times at 100 ms and stops early on an exact match after trimming.
            // No separator is normalised here, so callers pass the form the scale gives, such as
            // "1.400" over TCP or "1,250" on the serial port.
            for (int i = 0; i < 30 && WeighingHelper.TeraziAgirlik.Trim() != weight; i++) System.Threading.Thread.Sleep(100);
            return WeighingHelper.TeraziAgirlik.Trim();
        }

        private static void init()
        {
            // A background thread cannot keep the process alive if Init hangs. Join(3000)
            // returning false fails the test instead of blocking it.
            var init = new System.Threading.Thread(WeighingHelper.Init) { IsBackground = true };
            init.Start();
            Assert.True(init.Join(3000));
        }

        [Fact]
        public void AWeighedProductTakesTheWeightOfAModel7ScaleOverTcp()
        {
            // Model 7 gives the weight in the culture's decimal separator, as on a Turkish system.
            var scale = start(Path.Combine(appBin(), "posdevice"), "scale 7 1.250 0 1001");
            try
            {
                // Gives the new process time to listen before weigh connects to it.
                System.Threading.Thread.Sleep(300);
                List<string> shown;
                decimal q = weigh(new Dictionary<string, string> { { "WeMachType", "7" }, { "WeMachIPAdresiKullan", "1" }, { "WeMachOtomatikDara", "0" } }, out shown);
                Assert.Empty(shown);
                Assert.Equal(1.250m, q);
            }
            finally
            {
                if (!scale.HasExited) scale.Kill();
            }
        }

        [Fact]
        public void AModel13ScaleOverTcpGivesTheQuantityAndThePriceOfTheAmount()
        {
            // Model 13 keeps the scale's dot: 1.250 kg at 240,00 a kg is 1,25 and 300,00.
            var scale = start(Path.Combine(appBin(), "posdevice"), "scale 13 1.250 0 1001");
            try
            {
                System.Threading.Thread.Sleep(300);
                List<string> shown;
                decimal q = weigh(new Dictionary<string, string> { { "WeMachType", "13" }, { "WeMachIPAdresiKullan", "1" }, { "WeMachOtomatikDara", "0" } }, out shown, 240m);
                Assert.Empty(shown);
                Assert.Equal(1.25m, q);
                // windowText is the label captured just before Tamam: the weight line, then the
                // amount, which is written with a comma.
                Assert.Equal("1.250 kg" + Environment.NewLine + "300,00", windowText.Trim());
            }
            finally
            {
                if (!scale.HasExited) scale.Kill();
            }
        }

        [Fact]
        public void AModel4ScaleOverTcpIsTaredAndGivesTheNetWeight()
        {
            // 1.250 kg in a 0.150 kg dish: the tare (WeMachOtomatikDara) leaves 1.250.
            var scale = start(Path.Combine(appBin(), "posdevice"), "scale 4 1.250 0.150 1001");
            try
            {
                System.Threading.Thread.Sleep(300);
                List<string> shown;
                decimal q = weigh(new Dictionary<string, string> { { "WeMachType", "4" }, { "WeMachIPAdresiKullan", "1" }, { "WeMachOtomatikDara", "1" } }, out shown);
                Assert.Empty(shown);
                Assert.Equal(1.250m, q);
            }
            finally
            {
                if (!scale.HasExited) scale.Kill();
            }
        }

        [Fact]
        public void AModel5ScaleOnTheSerialPortIsTaredAndGivesTheNetWeight()
        {
            // The scale on the serial stand-in (a socat pseudo-terminal), 1.250 kg in a 0.150 kg dish.
            string tty = Path.Combine(Path.GetTempPath(), "ttyW" + Guid.NewGuid().ToString("N").Substring(0, 6));
            // The pty address makes a pseudo-terminal linked at tty and runs posdevice on its
            // other end. raw and echo=0 pass bytes unchanged and unechoed, as a serial line would.
            var scale = start("socat", "pty,link=" + tty + ",raw,echo=0 EXEC:\"" + Path.Combine(appBin(), "posdevice") + " scale 5 1.250 0.150\"");
            try
            {
                // Waits up to 5 s for the link to appear; if it never does, the weighing runs
                // anyway and the assertions fail.
                for (int i = 0; i < 50 && !File.Exists(tty); i++) System.Threading.Thread.Sleep(100);
                List<string> shown;
                decimal q = weigh(new Dictionary<string, string> { { "WeMachType", "5" }, { "WeMachPort", tty }, { "WeMachIPAdresiKullan", "0" }, { "WeMachOtomatikDara", "1" } }, out shown);
                Assert.Empty(shown);
                Assert.Equal(1.250m, q);
            }
            finally
            {
                if (!scale.HasExited) scale.Kill();
            }
        }

        [Fact]
        public void AScaleThatDoesNotAnswerIsReportedAndNothingIsAdded()
        {
            // No scale listens on port 1001.
            List<string> shown;
            // With no WeMachType given, weigh uses "13" over TCP to 127.0.0.1.
            decimal q = weigh(new Dictionary<string, string> { { "WeMachIPAdresiKullan", "1" }, { "WeMachOtomatikDara", "0" } }, out shown);
            Assert.Contains("Terazi ile bağlantı sağlanamadı...", shown);
            Assert.Equal(0m, q);
        }

        [Fact]
        public void WithoutAPortOrTheNetworkTheScaleIsReportedAndNothingIsAdded()
        {
            List<string> shown;
            // An empty port with the network off must yield exactly one message box, with exactly
            // this text.
            decimal q = weigh(new Dictionary<string, string> { { "WeMachPort", "" }, { "WeMachIPAdresiKullan", "0" } }, out shown);
            Assert.Equal(new[] { "Ayarlardan Terazi portu seçilmemiş..." }, shown);
            Assert.Equal(0m, q);
        }

        [Fact]
        public void ANetworkScaleIsReadOnAThreadWithEachNewWeightAndNoTimerOutlivesItsWeighing()
        {
            // 1.250 kg in a 0.150 kg dish, not tared at the start.
            var scale = start(Path.Combine(appBin(), "posdevice"), "scale 4 1.250 0.150 1001");
            // Only the FieldInfo is taken here. The field is read twice later, because each Init
            // may put a different timer in it.
            FieldInfo timer = typeof(WeighingHelper).GetField("tmrCASIP", BindingFlags.NonPublic | BindingFlags.Static);
            Dictionary<string, string> old = null;
            try
            {
                System.Threading.Thread.Sleep(500);
                old = setAll(new Dictionary<string, string> { { "WeMachType", "4" }, { "WeMachIPAdres", "127.0.0.1" }, { "WeMachIPAdresiKullan", "1" }, { "WeMachOtomatikDara", "0" } });
                init();
                // No tare, so the reading is the load plus the dish: 1.250 + 0.150 = 1.400.
                Assert.Equal("1.400", waitFor("1.400"));
                // The dish is tared on the scale while it is read: the new weight is shown.
                using (var tare = new System.Net.Sockets.TcpClient("127.0.0.1", 1001)) tare.GetStream().WriteByte((byte)'T');
                // Once the tare byte is sent, the reading drops by the dish, from 1.400 to 1.250.
                Assert.Equal("1.250", waitFor("1.250"));

                scale.Kill();
                System.Threading.Thread.Sleep(1000);
                // Measured 1 s after the kill. Less than 1 s of CPU over the next 3 s shows that
                // reading does not spin on the dropped connection.
                TimeSpan before = Process.GetCurrentProcess().TotalProcessorTime;
                System.Threading.Thread.Sleep(3000);
                Assert.True((Process.GetCurrentProcess().TotalProcessorTime - before).TotalSeconds < 1);

                // The next weighing stops the timer that polls the dropped scale, and after its
                // Tamam its own timer stays off.
                var dropped = (System.Timers.Timer)timer.GetValue(null);
                scale = start(Path.Combine(appBin(), "posdevice"), "scale 4 1.250 0 1001");
                System.Threading.Thread.Sleep(500);
                init();
                // The timer kept in dropped belonged to the earlier Init; the new Init must have
                // stopped it.
                Assert.False(dropped.Enabled);
                Assert.Equal("1.250", waitFor("1.250"));
                WeighingHelper.Tamam();
                // Tamam takes the current reading as the quantity in miktar.
                Assert.Equal(1.250m, WeighingHelper.miktar);
                System.Threading.Thread.Sleep(1000);
                // Checks whatever timer is in the field now, 1 s after Tamam.
                Assert.False(((System.Timers.Timer)timer.GetValue(null)).Enabled);
            }
            finally
            {
                // Runs even when an assertion failed, so the reading stops before the settings are
                // restored and the process is killed.
                WeighingHelper.Iptal();
                if (old != null) setAll(old);
                if (!scale.HasExited) scale.Kill();
            }
        }

        [Fact]
        public void AfterIptalTheNextWeighingClosesTheSerialPortBeforeItOpensItAgain()
        {
            string tty = Path.Combine(Path.GetTempPath(), "ttyW" + Guid.NewGuid().ToString("N").Substring(0, 6));
            var scale = start("socat", "pty,link=" + tty + ",raw,echo=0 EXEC:\"" + Path.Combine(appBin(), "posdevice") + " scale 5 1.250\"");
            // The helper's static serial port field. Its value is read once, before Iptal, so the
            // next Init can be checked against that earlier port object.
            FieldInfo port = typeof(WeighingHelper).GetField("sr1", BindingFlags.NonPublic | BindingFlags.Static);
            Dictionary<string, string> old = null;
            try
            {
                for (int i = 0; i < 50 && !File.Exists(tty); i++) System.Threading.Thread.Sleep(100);
                old = setAll(new Dictionary<string, string> { { "WeMachType", "5" }, { "WeMachPort", tty }, { "WeMachIPAdresiKullan", "0" }, { "WeMachOtomatikDara", "0" } });
                init();
                // On the serial port the reading has a comma, unlike the dotted TCP readings.
                Assert.Equal("1,250", waitFor("1,250"));
                var last = (System.IO.Ports.SerialPort)port.GetValue(null);
                WeighingHelper.Iptal();
                init();
                // The port object from before Iptal must be closed once the next Init has run.
                Assert.False(last.IsOpen);
                Assert.Equal("1,250", waitFor("1,250"));
                WeighingHelper.Tamam();
                Assert.Equal(1.250m, WeighingHelper.miktar);
            }
            finally
            {
                if (old != null) setAll(old);
                if (!scale.HasExited) scale.Kill();
            }
        }

        [Fact]
        public void ThePushHandsTheChosenProductsToTheScale()
        {
            // A unique directory per run, pointed to by TSCALE_DIR below, keeps the output files
            // of different runs apart.
            string dir = Path.Combine(Path.GetTempPath(), "tscale" + Guid.NewGuid().ToString("N"));
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            // @@IDENTITY returns the new product's id, which getInt turns into an int with 0 as
            // its fallback. Su goes in the same group at price 7 but is never checked, so it must
            // not appear in the files.
            int elma = DataService.getInt(fx.Db.getSqlValue("insert into Product (ProductName, Price, ProductGroup) values (@par1, 42.75, @par2); select @@IDENTITY", "Elma" + tag, "Meyve" + tag), 0);
            fx.Db.executeSql("insert into Product (ProductName, Price, ProductGroup) values (@par1, 7, @par2)", "Su" + tag, "Meyve" + tag);
            int def = DataService.getInt(fx.Db.getSqlValue("insert into TeraPosDefs (Name, IpAddress, Port) values ('T1', '127.0.0.9', 5001); select @@IDENTITY"), 0);
            // The old environment value and setting are saved so finally can put them back, null
            // included.
            string oldDir = Environment.GetEnvironmentVariable("TSCALE_DIR"), oldTeraPos = DataService.getLocalSettings().getValue("Feature.TeraPos", null);
            Environment.SetEnvironmentVariable("TSCALE_DIR", dir);
            DataService.getLocalSettings().setValue("Feature.TeraPos", "1");
            try
            {
                // On the settings' TeraPOS page: the group's products, Elma checked as weighed and
                // chosen, then sent.
                using (var view = new SettingsView())
                {
                    view.Show();
                    TabPage page = view.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Single(t => t.Text == "TeraPOS");
                    // Choosing the tagged group fills the list below with that group's products,
                    // Elma and Su.
                    page.Controls.OfType<ComboBox>().Single().SelectedItem = "Meyve" + tag;
                    ListViewItem item = page.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => i.Text == "Elma" + tag);
                    item.Checked = true;
                    item.Selected = true;
                    // The page is made current before the send button is clicked.
                    view.Controls.OfType<TabControl>().Single().SelectedTab = page;
                    page.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Terazilere Gönder").PerformClick();
                    view.Close();
                }
                // Checking Elma on the page marks the product as weighed.
                Assert.True(WeighingModel.getInstance().isWeighing("Elma" + tag));
                // Exactly one line is expected, for Elma, beginning with its id and carrying its
                // price as 42.75 with a dot.
                Assert.Equal(new[] { elma + ",Elma" + tag + ",Elma" + tag + ",,Elma" + tag + ",,1,0,0,42.75,,,,,0,1,00006.png,0,1,0,,,,,0" },
                    File.ReadAllLines(Path.Combine(dir, "127.0.0.9", "product.csv")));
                Assert.Equal(new[] { "1,Meyve" + tag + "," }, File.ReadAllLines(Path.Combine(dir, "127.0.0.9", "category_c.csv")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TSCALE_DIR", oldDir);
                DataService.getLocalSettings().setValue("Feature.TeraPos", oldTeraPos);
                // Unmarks only if the product is marked, since toggleWeighing flips the state
                // either way.
                if (WeighingModel.getInstance().isWeighing("Elma" + tag)) WeighingModel.getInstance().toggleWeighing("Elma" + tag);
                fx.Db.executeSql("delete from TeraPosDefs where Id = @par1", def);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TheSalesImportAddsAScalesSaleLinesToTheOpenOrder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tscale" + Guid.NewGuid().ToString("N"));
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            // Peynir is priced 80, which matches the price column of the sales line written below.
            int peynir = DataService.getInt(fx.Db.getSqlValue("insert into Product (ProductName, Price, ProductGroup) values (@par1, 80, 'Şarküteri'); select @@IDENTITY", "Peynir" + tag), 0);
            int def = DataService.getInt(fx.Db.getSqlValue("insert into TeraPosDefs (Name, IpAddress, Port) values ('T1', '127.0.0.8', 5002); select @@IDENTITY"), 0);
            // The scale's sale: ticket 7001, 0.5 of the product.
            Directory.CreateDirectory(Path.Combine(dir, "127.0.0.8"));
            File.WriteAllText(Path.Combine(dir, "127.0.0.8", "sales.csv"), "7001," + peynir + ",80,0.5\r\n");
            string oldDir = Environment.GetEnvironmentVariable("TSCALE_DIR"), oldTeraPos = DataService.getLocalSettings().getValue("Feature.TeraPos", null);
            Environment.SetEnvironmentVariable("TSCALE_DIR", dir);
            DataService.getLocalSettings().setValue("Feature.TeraPos", "1");
            try
            {
                // Logs out first so that Login shows the login form, as at program start.
                typeof(lordetra.Model.LoginModel).GetMethod("logOut", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                new lordetra.Controller.AppController().Login();
                LoginView login = StartTests.shown<LoginView>();
                login.Controls.OfType<TextBox>().Single().Text = "1234";
                ((Button)StartTests.find(login, "Giriş")).PerformClick();
                ((Button)StartTests.find(StartTests.shown<TableSelectionView>(), "A5")).PerformClick();
                // Single requires exactly one visible order screen, the one opened for table A5.
                OrderView order = Application.OpenForms.OfType<OrderView>().Single(f => f.Visible);
                // Every 100 ms, clicks the import window's ticket button, whose text is the
                // ticket, a line break and "quantity x name", e.g. "7001\r\n0.5 x Peynir3f9a1c".
                // This only works while the click below runs a message loop.
                using (var timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        Form import = Application.OpenForms.OfType<TeraPosImport>().FirstOrDefault(f => f.Visible);
                        Button ticket = import == null ? null : (Button)StartTests.find(import, "7001\r\n0.5 x Peynir" + tag);
                        if (ticket != null) ticket.PerformClick();
                    };
                    timer.Start();
                    Button teraPos = (Button)StartTests.find(order, "TeraPOS");
                    Assert.NotNull(teraPos);
                    teraPos.PerformClick();
                }
                // The order lines are the last DataGridView inside a Panel. If its DataSource is
                // not a DataTable, rows is null and the next line throws.
                var rows = order.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<DataGridView>()).Last().DataSource as DataTable;
                // Single assumes table A5's order holds only the imported line.
                DataRow row = rows.Select().Single();
                Assert.Equal("Peynir" + tag, row["ProductName"]);
                Assert.Equal(0.5m, DataService.getDecimal(row["Quantity"]));
            }
            finally
            {
                // Closes every open form first, so the login, table and order screens from this
                // test do not reach the next one.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
                Environment.SetEnvironmentVariable("TSCALE_DIR", oldDir);
                DataService.getLocalSettings().setValue("Feature.TeraPos", oldTeraPos);
                fx.Db.executeSql("delete from TeraPosDefs where Id = @par1", def);
                // File.Delete does not throw when terapossales.csv is absent from the program's
                // directory.
                File.Delete(Path.Combine(DataService.getAppDir(), "terapossales.csv"));
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
