/*
 * Main window of the sales application: a flow panel holding a working-date picker and five
 * buttons. Showing the form raises NavigateToLogin. The settings, printer, phone order and report
 * buttons each open their screen inside a try block, and any exception goes to MsgBox.ShowError.
 * The exit button calls GuiUtils.quitApp, and closing the form by any route ends the application
 * through Application.Exit. The working date is written and read through setCalismaTarihi and
 * getCalismaTarihi.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using lordetra.Controller;
using lordetra.Model;
using lordetra.View;
using dortarel.Gui;
using dortarel.Reports;

namespace lordetra.Gui
{
    /// <summary>
    /// Main window: asks for login once shown, keeps the working date, and opens the screens that
    /// nothing else opens (settings, printer settings, phone orders, the day summary report).
    /// </summary>
    public class AppView : dortarel.Gui.BaseForm, IAppView
    {
        private DateTimePicker calismaTarihiPicker;
        private Button ayarlarButton;
        private Button yaziciAyarlariButton;
        private Button paketServisButton;
        private Button gunSonuRaporuButton;
        private Button cikisButton;

        public event EventHandler NavigateToLogin;

        public AppView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so every control already exists when it is called.
            i18n.i18n.pf(this);
        }

        private void InitializeComponent()
        {
            FlowLayoutPanel panel = new FlowLayoutPanel();
            Label calismaTarihiLabel = new Label();
            calismaTarihiPicker = new DateTimePicker();
            ayarlarButton = new Button();
            yaziciAyarlariButton = new Button();
            paketServisButton = new Button();
            gunSonuRaporuButton = new Button();
            cikisButton = new Button();

            calismaTarihiLabel.Text = "Çalışma Tarihi";
            calismaTarihiLabel.TextAlign = ContentAlignment.MiddleLeft;
            calismaTarihiLabel.Size = new Size(120, 30);
            calismaTarihiPicker.Format = DateTimePickerFormat.Short;
            calismaTarihiPicker.Value = DateTime.Today;
            calismaTarihiPicker.Size = new Size(150, 30);
            panel.SetFlowBreak(calismaTarihiPicker, true);

            ayarlarButton.Text = "Ayarlar";
            ayarlarButton.Click += ayarlarButton_Click;
            yaziciAyarlariButton.Text = "Yazıcı Ayarları";
            yaziciAyarlariButton.Click += yaziciAyarlariButton_Click;
            paketServisButton.Text = "Paket Servis";
            paketServisButton.Click += paketServisButton_Click;
            gunSonuRaporuButton.Text = "Gün Sonu Raporu";
            gunSonuRaporuButton.Click += gunSonuRaporuButton_Click;
            cikisButton.Text = "Çıkış";
            cikisButton.Click += cikisButton_Click;

            panel.Dock = DockStyle.Fill;
            panel.Padding = new Padding(10);
            panel.Controls.Add(calismaTarihiLabel);
            panel.Controls.Add(calismaTarihiPicker);
            foreach (Button b in new Button[] { ayarlarButton, yaziciAyarlariButton, paketServisButton, gunSonuRaporuButton, cikisButton })
            {
                b.Size = new Size(150, 60);
                panel.Controls.Add(b);
            }

            Controls.Add(panel);
            Name = "AppView";
            Text = "Restoran Satış";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(520, 240);
            Shown += AppView_Shown;
            FormClosed += AppView_FormClosed;
        }

        private void AppView_Shown(object sender, EventArgs e)
        {
            // Login is requested from Shown rather than the constructor, so the window is already
            // on screen; nothing happens if no handler is attached.
            if (NavigateToLogin != null)
                NavigateToLogin(this, EventArgs.Empty);
        }

        private void ayarlarButton_Click(object sender, EventArgs e)
        {
            try
            {
                // No table is active on the main window: the slip designs preview the table
                // TEST001, as the formal bill and coins designs do (an empty table is refused).
                new SettingsController("TEST001").View(true);
            }
            catch (Exception ex)
            {
                MsgBox.ShowError(ex);
            }
        }

        private void yaziciAyarlariButton_Click(object sender, EventArgs e)
        {
            try
            {
                new PrinterSettingsController().View(true);
            }
            catch (Exception ex)
            {
                MsgBox.ShowError(ex);
            }
        }

        private void paketServisButton_Click(object sender, EventArgs e)
        {
            try
            {
                GuiUtils.launchPhoneOrder();
            }
            catch (Exception ex)
            {
                MsgBox.ShowError(ex);
            }
        }

        private void gunSonuRaporuButton_Click(object sender, EventArgs e)
        {
            try
            {
                ReportFilter filter = new ReportFilterForm().getFilter();
                // The report is built and printed only when the filter form returns OK; any other
                // result does nothing.
                if (filter.dialogResult == DialogResult.OK)
                    DaySummaryReporFactory.createReport(filter).Print();
            }
            catch (Exception ex)
            {
                MsgBox.ShowError(ex);
            }
        }

        private void cikisButton_Click(object sender, EventArgs e)
        {
            GuiUtils.quitApp();
        }

        private void AppView_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Ends the application whenever this window closes, not only through the exit button.
            ExitApplication();
        }

        public void View(bool visible)
        {
            GuiUtils.viewForm(this, visible);
        }

        /// <summary>
        /// Empty: the main window holds no model.
        /// </summary>
        public void SetModel(BaseModel model)
        {
        }

        public void setCalismaTarihi(DateTime date)
        {
            calismaTarihiPicker.Value = date;
        }

        public DateTime getCalismaTarihi()
        {
            // Drops the time of day, so a picker value of 14:30 on some day comes back as midnight
            // of that same day.
            return calismaTarihiPicker.Value.Date;
        }

        public void ExitApplication()
        {
            Application.Exit();
        }
    }
}
