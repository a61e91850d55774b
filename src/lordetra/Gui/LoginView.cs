/*
 * Shows a fixed-size login box with no control box, so only the two buttons end it. Giriş, or
 * Enter through AcceptButton, sends the typed number with the module name to Authenticate, and a
 * failed check comes back through LoginFail. Çıkış raises setExit first and then ends the
 * application.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using lordetra.Model;
using lordetra.View;
using dortarel.Gui;

namespace lordetra.Gui
{
    /// <summary>
    /// Login: the user's number (the Password column of [User]) is entered and sent with
    /// Authenticate for the "Sefim" module.
    /// </summary>
    public class LoginView : dortarel.Gui.BaseForm, ILoginView
    {
        private TextBox kullaniciNoText;
        private Button girisButton;
        private Button cikisButton;

        public event AuthenticateEventHandler Authenticate;
        public event setExitEvent setExit;

        public LoginView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        private void InitializeComponent()
        {
            Label kullaniciNoLabel = new Label();
            kullaniciNoText = new TextBox();
            girisButton = new Button();
            cikisButton = new Button();

            kullaniciNoLabel.Text = "Kullanıcı Şifresi";
            kullaniciNoLabel.SetBounds(20, 20, 260, 20);
            kullaniciNoText.PasswordChar = '*';
            kullaniciNoText.Font = new Font("Tahoma", 14F);
            kullaniciNoText.SetBounds(20, 45, 260, 30);
            girisButton.Text = "Giriş";
            girisButton.SetBounds(20, 90, 125, 50);
            girisButton.Click += girisButton_Click;
            cikisButton.Text = "Çıkış";
            cikisButton.SetBounds(155, 90, 125, 50);
            cikisButton.Click += cikisButton_Click;

            Controls.AddRange(new Control[] { kullaniciNoLabel, kullaniciNoText, girisButton, cikisButton });
            AcceptButton = girisButton;
            Name = "LoginView";
            Text = "Giriş";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 160);
        }

        /// <summary>
        /// Sends the text as typed, with no trimming or empty check.
        /// </summary>
        private void girisButton_Click(object sender, EventArgs e)
        {
            if (Authenticate != null)
                Authenticate(kullaniciNoText.Text, "Sefim");
        }

        private void cikisButton_Click(object sender, EventArgs e)
        {
            // Listeners get setExit before Application.Exit closes the message loops.
            getExit();
            Application.Exit();
        }

        public void LoginFail(string userNo)
        {
            // The number entered is a password, so it is not shown back.
            MsgBox.Show(i18n.i18n.t("Kullanıcı bulunamadı. Şifrenizi kontrol ediniz."));
            // Clearing and focusing lets the user retype at once.
            kullaniciNoText.Text = "";
            kullaniciNoText.Focus();
        }

        public void getExit()
        {
            if (setExit != null)
                setExit();
        }

        public void View(bool visible)
        {
            // Cleared before showing so no earlier entry stays in the masked field.
            if (visible)
                kullaniciNoText.Text = "";
            GuiUtils.viewForm(this, visible);
            if (visible)
                kullaniciNoText.Focus();
        }

        public void SetModel(BaseModel model)
        {
        }
    }
}
