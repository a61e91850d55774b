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
    /// Drives the program's own forms as a user would, from AppController's login on (needs a display).
    /// </summary>
    [Collection("database")]
    public class StartTests
    {
        public StartTests(DatabaseFixture fx)
        {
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
            }
            finally
            {
                DataService.getLocalSettings().setValue("ExitMode", null);
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
            }
        }
    }
}
