/*
 * Fills the list with the users from DataService each time View is called, shows it modally, and
 * reports the result through OnUserSelected once the dialog closes.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using lordetra.Data;
using lordetra.View;

namespace lordetra.Gui
{
    /// <summary>
    /// Picks the user an order is opened for (single-user mode). OnUserSelected gets the user
    /// name, or an empty string when cancelled.
    /// </summary>
    public class PickUserView : dortarel.Gui.BaseForm, IPickUserView
    {
        private ListBox userList;
        private Button tamamButton;
        private Button iptalButton;

        public event UserEnteredEventHandler OnUserSelected;

        public PickUserView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        private void InitializeComponent()
        {
            userList = new ListBox();
            tamamButton = new Button();
            iptalButton = new Button();

            userList.Font = new Font("Tahoma", 14F);
            userList.SetBounds(10, 10, 300, 300);
            userList.DoubleClick += (s, e) => { if (userList.SelectedItem != null) DialogResult = DialogResult.OK; };
            tamamButton.Text = "Tamam";
            tamamButton.DialogResult = DialogResult.OK;
            tamamButton.SetBounds(10, 320, 145, 50);
            iptalButton.Text = "İptal";
            iptalButton.DialogResult = DialogResult.Cancel;
            iptalButton.SetBounds(165, 320, 145, 50);

            Controls.AddRange(new Control[] { userList, tamamButton, iptalButton });
            AcceptButton = tamamButton;
            CancelButton = iptalButton;
            Name = "PickUserView";
            Text = "Kullanıcı Seçiniz";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 380);
        }

        public void View()
        {
            userList.Items.Clear();
            foreach (DataRow row in DataService.get().getUsers().Tables[0].Rows)
                userList.Items.Add(row["UserName"].ToString());

            string userName = "";
            // Pressing OK with nothing selected also yields the empty string, the same as
            // cancelling.
            if (ShowDialog() == DialogResult.OK && userList.SelectedItem != null)
                userName = userList.SelectedItem.ToString();

            // The event is raised whether a user was picked or not, so its handler must treat an
            // empty name as no user.
            if (OnUserSelected != null)
                OnUserSelected(userName);
        }
    }
}
