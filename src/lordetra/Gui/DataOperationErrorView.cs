/*
 * Shows a small always-on-top window that logs the attempts of a server call, plus a Yes/No box
 * that asks whether to retry. printLog adds a line and shows the window without blocking, and
 * HideWindow hides it and clears the log for the next call. beginProc and endProc only switch the
 * wait cursor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using lordetra.Log;
using lordetra.Model;
using lordetra.View;

namespace lordetra.Gui
{
    /// <summary>
    /// Shows the progress of a call to the server while it is retried, and asks whether to retry
    /// when the retries are used up.
    /// </summary>
    public class DataOperationErrorView : dortarel.Gui.BaseForm, IDataOperationErrorView
    {
        private Label headerLabel;
        private TextBox logText;

        public DataOperationErrorView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        private void InitializeComponent()
        {
            headerLabel = new Label();
            logText = new TextBox();

            headerLabel.Dock = DockStyle.Top;
            headerLabel.Height = 30;
            headerLabel.Font = new Font("Tahoma", 12F, FontStyle.Bold);
            logText.Dock = DockStyle.Fill;
            logText.Multiline = true;
            logText.ReadOnly = true;
            logText.ScrollBars = ScrollBars.Vertical;

            Controls.Add(logText);
            Controls.Add(headerLabel);
            Name = "DataOperationErrorView";
            Text = "Bağlantı";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(500, 250);
            TopMost = true;
        }

        /// <summary>
        /// The failure is written to the log before the question, so it is recorded even when the
        /// user declines; true only for Yes.
        /// </summary>
        public bool queryRetry(string header, string details)
        {
            LogManager.log(header + "\n" + details);
            return MessageBox.Show(header + "\n\n" + i18n.i18n.t("Tekrar denensin mi?"), i18n.i18n.t("Bağlantı Hatası"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes;
        }

        public void printLog(string header, string log)
        {
            headerLabel.Text = header;
            logText.AppendText(log + Environment.NewLine);
            // Shown non-modally so the caller keeps running its retries while the text grows.
            if (!Visible)
                Show();
            // Lets the window paint while the calling code holds the UI thread.
            Application.DoEvents();
        }

        public void HideWindow()
        {
            Hide();
            logText.Text = "";
        }

        public void endProc()
        {
            Cursor.Current = Cursors.Default;
        }

        public void beginProc()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        public void View(bool visible)
        {
            Visible = visible;
        }

        public void SetModel(BaseModel model)
        {
        }
    }
}
