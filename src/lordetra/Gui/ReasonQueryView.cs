/*
 * Prompts for a reason. setList fills the list from the Description column of the first table, and
 * picking an entry copies its text into the box. ShowBlockedDialog opens the form modally with the
 * caption as title and label and the given text prefilled, returning true only on OK.
 * getSelectedReason reads the box afterwards, so it returns whatever was typed or picked last.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using lordetra.View;

namespace lordetra.Gui
{
    /// <summary>
    /// Reason prompt: the stored reasons of the key are listed; a reason is picked from the list
    /// or typed, and "Tamam" confirms it.
    /// </summary>
    public class ReasonQueryView : dortarel.Gui.BaseForm, IReasonQueryView
    {
        private ListBox nedenList;
        private TextBox nedenText;
        private Label baslikLabel;

        public ReasonQueryView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        private void InitializeComponent()
        {
            baslikLabel = new Label();
            nedenList = new ListBox();
            nedenText = new TextBox();
            Button tamamButton = new Button();
            Button iptalButton = new Button();

            baslikLabel.SetBounds(10, 10, 380, 20);
            nedenList.SetBounds(10, 35, 380, 180);
            nedenList.SelectedIndexChanged += (s, e) => { if (nedenList.SelectedItem != null) nedenText.Text = nedenList.SelectedItem.ToString(); };
            nedenText.Font = new Font("Tahoma", 12F);
            nedenText.SetBounds(10, 225, 380, 25);
            tamamButton.Text = "Tamam";
            tamamButton.DialogResult = DialogResult.OK;
            tamamButton.SetBounds(10, 260, 185, 45);
            iptalButton.Text = "İptal";
            iptalButton.DialogResult = DialogResult.Cancel;
            iptalButton.SetBounds(205, 260, 185, 45);

            Controls.AddRange(new Control[] { baslikLabel, nedenList, nedenText, tamamButton, iptalButton });
            AcceptButton = tamamButton;
            CancelButton = iptalButton;
            Name = "ReasonQueryView";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 315);
        }

        public void setList(DataSet dataSet)
        {
            nedenList.Items.Clear();
            foreach (DataRow row in dataSet.Tables[0].Rows)
                nedenList.Items.Add(row["Description"].ToString());
        }

        public bool ShowBlockedDialog(string caption, string text)
        {
            Text = caption;
            baslikLabel.Text = caption;
            nedenText.Text = text;
            // Enter and Esc also close the dialog through AcceptButton and CancelButton.
            return ShowDialog() == DialogResult.OK;
        }

        public string getSelectedReason()
        {
            return nedenText.Text;
        }
    }
}
