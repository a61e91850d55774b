using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using lordetra.Controller;
using lordetra.Data;
using lordetra.Gui;
using lordetra.Model;
using dortarel.Pos;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Drives the program's own forms as a user would, from AppController's login on (needs a display).
    /// </summary>
    [Collection("database")]
    public class StartTests
    {
        private readonly DatabaseFixture fx;

        public StartTests(DatabaseFixture fx)
        {
            this.fx = fx;
        }

        internal static T shown<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().Single(f => f.Visible);
        }

        internal static Control find(Control parent, string text)
        {
            foreach (Control c in parent.Controls)
            {
                if (c.Text == text) return c;
                Control found = find(c, text);
                if (found != null) return found;
            }
            return null;
        }

        [Fact]
        public void ExitWithLogoutOnTableSelectionReturnsToLogin()
        {
            DataService.getLocalSettings().setValue("ExitMode", "1");
            // Starts logged out, as the program does.
            typeof(LoginModel).GetMethod("logOut", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            try
            {
                new AppController().Login();
                LoginView login = shown<LoginView>();
                login.Controls.OfType<TextBox>().Single().Text = "1234";
                ((Button)find(login, "Giriş")).PerformClick();

                TableSelectionView tables = shown<TableSelectionView>();
                Assert.True(LoginModel.getLoginValid());
                Assert.NotNull(find(tables, "A20"));

                ((Button)find(tables, "ÇIKIŞ")).PerformClick();
                Assert.False(LoginModel.getLoginValid());
                Assert.True(shown<LoginView>().Visible);
                Assert.False(tables.Visible);
            }
            finally
            {
                DataService.getLocalSettings().setValue("ExitMode", null);
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
            }
        }

        /// <summary>
        /// Runs the program's Main (the POS window, no arguments) with step called inside its
        /// message loop until it returns true or 30 seconds have passed; then the program exits.
        /// </summary>
        private void runMain(Func<bool> step)
        {
            // A quit that an earlier test's Application.Exit left posted is taken first: a new
            // process has none, and it would end the first message box at once.
            Application.DoEvents();
            DateTime end = DateTime.Now.AddSeconds(30);
            using (Timer t = new Timer { Interval = 200 })
            {
                t.Tick += (s, e) =>
                {
                    if (!step() && DateTime.Now < end) return;
                    t.Stop();
                    Application.ExitThread();
                };
                t.Start();
                try
                {
                    typeof(AppController).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
                }
                finally
                {
                    DataService.set(fx.Db);
                }
            }
        }

        /// <summary>
        /// The text of the message box shown (MsgBox), which is closed; null while none is shown.
        /// </summary>
        private static string closeMessage()
        {
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");
            if (box == null) return null;
            box.Close();
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }

        [Fact]
        public void RegisterWhoseLicenceIsRefusedEndsTheStart()
        {
            // Vera = 1 in the settings the process read (Mono's ConfigurationManager keeps them).
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            KeyValueConfigurationCollection settings = ((Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system)).AppSettings.Settings;
            settings.Add("Vera", "1");
            bool wentOn;
            string message;
            try
            {
                message = startMessage(out wentOn);
            }
            finally
            {
                settings.Remove("Vera");
                CashReg.setCr(null);
            }
            Assert.StartsWith("ÖKC Lisans:", message);
            Assert.False(wentOn);
        }

        /// <summary>
        /// Runs Main until the login shows; returns the first message box's text, and whether the
        /// start went on to the login.
        /// </summary>
        private string startMessage(out bool wentOn)
        {
            string message = null;
            bool login = false;
            runMain(() =>
            {
                message = message ?? closeMessage();
                login = Application.OpenForms.OfType<LoginView>().Any(f => f.Visible);
                return login;
            });
            wentOn = login;
            return message;
        }

        [Fact]
        public void StartInAnotherCultureShowsTheFormatsMessageAndEnds()
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            bool wentOn;
            string message;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                message = startMessage(out wentOn);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.StartsWith("1- Uluslararası seçenekleriniz doğru ayarlanmamış.", message);
            Assert.False(wentOn);
        }

        [Fact]
        public void RefusalOfAScreenIsShownAndTheProgramGoesOn()
        {
            typeof(LoginModel).GetMethod("logOut", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            string message = null;
            bool raised = false, runs = false;
            runMain(() =>
            {
                if (message != null)
                {
                    runs = Application.OpenForms.OfType<LoginView>().Any(f => f.Visible);
                    return true;
                }
                message = closeMessage();
                SettingsView settings = Application.OpenForms.OfType<SettingsView>().FirstOrDefault(f => f.Visible);
                AppView app = Application.OpenForms.OfType<AppView>().FirstOrDefault(f => f.Visible);
                if (settings == null && app != null)
                    ((Button)find(app, "Ayarlar")).PerformClick();
                else if (settings != null && !raised)
                    // Posted, as a click is: what the handler throws goes where the message loop hands it.
                    settings.BeginInvoke((Action)(() =>
                    {
                        raised = true;
                        try { SettingsTests.click(settings, "Pusula Tasarımı"); }
                        catch (Exception ex) { Application.OnThreadException(ex); }
                    }));
                return false;
            });
            Assert.Equal("username boş olamaz.", message);
            Assert.True(runs);
        }
    }
}
