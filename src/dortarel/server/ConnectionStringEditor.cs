using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace dortarel.server
{
    /// <summary>
    /// Asks for the SQL Server connection when no connection file exists yet
    /// (ConnectionStringProvider: connectionstring.txt, ConnectionManager: entegrasyon.dat).
    /// </summary>
    public static class ConnectionStringEditor
    {
        /// <summary>
        /// The answer given beforehand (the integration service's command line): edit returns it
        /// without showing the dialog. Null asks with the dialog.
        /// </summary>
        public static string Answer;

        /// <summary>
        /// Shows a small dialog prefilled with the arguments and returns
        /// "Data Source=..;Initial Catalog=..;User ID=..;Password=..;", or null when the user
        /// cancels. Every part ends with ';', which SqlDatabaseConnector.getDatabaseName needs
        /// after the catalog.
        /// </summary>
        public static string edit(string server, string db, string user, string pwd)
        {
            if (Answer != null)
                return Answer;
            using (var form = new ConnectionStringEditorForm(server, db, user, pwd))
            {
                if (form.ShowDialog() != DialogResult.OK)
                    return null;
                return build(form.Server, form.Database, form.User, form.Password);
            }
        }

        /// <summary>
        /// The connection string of the four values, in the form the readers of the connection
        /// files split on ';' and '='. Leading and trailing spaces of the server, database and
        /// user are dropped; the password is kept as typed.
        /// </summary>
        public static string build(string server, string db, string user, string pwd)
        {
            return "Data Source=" + (server ?? "").Trim() + ";"
                + "Initial Catalog=" + (db ?? "").Trim() + ";"
                + "User ID=" + (user ?? "").Trim() + ";"
                + "Password=" + (pwd ?? "") + ";";
        }

        private class ConnectionStringEditorForm : Form
        {
            private readonly TextBox serverBox = new TextBox();
            private readonly TextBox databaseBox = new TextBox();
            private readonly TextBox userBox = new TextBox();
            private readonly TextBox passwordBox = new TextBox();

            public string Server { get { return serverBox.Text; } }
            public string Database { get { return databaseBox.Text; } }
            public string User { get { return userBox.Text; } }
            public string Password { get { return passwordBox.Text; } }

            public ConnectionStringEditorForm(string server, string db, string user, string pwd)
            {
                Text = "Veritabanı Bağlantısı";
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                MaximizeBox = false;
                MinimizeBox = false;
                ShowInTaskbar = true;
                TopMost = true;
                ClientSize = new Size(360, 200);

                serverBox.Text = server ?? "";
                databaseBox.Text = db ?? "";
                userBox.Text = user ?? "";
                passwordBox.Text = pwd ?? "";
                passwordBox.UseSystemPasswordChar = true;

                addRow(0, "Sunucu:", serverBox);
                addRow(1, "Veritabanı:", databaseBox);
                addRow(2, "Kullanıcı:", userBox);
                addRow(3, "Parola:", passwordBox);

                var test = new Button { Text = "Test", Location = new Point(12, 160), Size = new Size(80, 28) };
                test.Click += (s, e) => testConnection();
                var ok = new Button { Text = "Tamam", DialogResult = DialogResult.OK, Location = new Point(178, 160), Size = new Size(80, 28) };
                var cancel = new Button { Text = "İptal", DialogResult = DialogResult.Cancel, Location = new Point(266, 160), Size = new Size(80, 28) };
                Controls.Add(test);
                Controls.Add(ok);
                Controls.Add(cancel);
                AcceptButton = ok;
                CancelButton = cancel;
            }

            private void addRow(int index, string caption, TextBox box)
            {
                int top = 14 + index * 36;
                Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), Size = new Size(90, 20) });
                box.Location = new Point(108, top);
                box.Size = new Size(238, 22);
                Controls.Add(box);
            }

            /// <summary>
            /// Tries the entered values against the server's master database, which exists even
            /// before the application database has been created.
            /// </summary>
            private void testConnection()
            {
                string cs = build(Server, "master", User, Password) + "Connection Timeout=5;";
                try
                {
                    using (var conn = new SqlConnection(cs))
                    {
                        conn.Open();
                    }
                    MessageBox.Show(this, "Bağlantı başarılı.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Bağlantı sağlanamadı: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
    }
}
