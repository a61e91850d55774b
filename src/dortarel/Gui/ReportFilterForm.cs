/*
 * getFilter shows the form modally, then copies both picker values and the dialog result into a
 * new ReportFilter. The range is filled even on Cancel, so callers must check dialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using dortarel.Reports;

namespace dortarel.Gui
{
    /// <summary>
    /// Picks the date and time range of a report. The range starts as today, from 00:00:00 to
    /// 23:59:59, and keeps the last choice while the form lives.
    /// </summary>
    public class ReportFilterForm : BaseForm
    {
        private DateTimePicker startPicker;
        private DateTimePicker endPicker;
        private Button okButton;
        private Button cancelButton;

        public ReportFilterForm()
        {
            InitializeComponent();
            startPicker.Value = DateTime.Now.Date;
            // Tomorrow's midnight minus one second is 23:59:59 today.
            endPicker.Value = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
            i18n.i18n.pf(this);
        }

        private void InitializeComponent()
        {
            Label startLabel = new Label();
            Label endLabel = new Label();
            startPicker = new DateTimePicker();
            endPicker = new DateTimePicker();
            okButton = new Button();
            cancelButton = new Button();

            startLabel.Text = "Başlangıç";
            startLabel.SetBounds(10, 15, 90, 24);
            startPicker.Format = DateTimePickerFormat.Custom;
            startPicker.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            startPicker.SetBounds(105, 12, 200, 24);
            endLabel.Text = "Bitiş";
            endLabel.SetBounds(10, 50, 90, 24);
            endPicker.Format = DateTimePickerFormat.Custom;
            endPicker.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            endPicker.SetBounds(105, 47, 200, 24);
            okButton.Text = "Tamam";
            okButton.SetBounds(115, 90, 90, 35);
            okButton.DialogResult = DialogResult.OK;
            cancelButton.Text = "İptal";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(215, 90, 90, 35);

            Controls.AddRange(new Control[] { startLabel, startPicker, endLabel, endPicker, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Text = "Tarih Aralığı";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 135);
        }

        /// <summary>
        /// Shows the form; the filter carries the chosen range and how the form was closed.
        /// </summary>
        public ReportFilter getFilter()
        {
            ReportFilter filter = new ReportFilter();
            filter.dialogResult = ShowDialog();
            // The values are read after the dialog closes and are not checked for start being
            // before end.
            filter.startTime = startPicker.Value;
            filter.endTime = endPicker.Value;
            return filter;
        }
    }
}
