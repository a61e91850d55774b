using System;
using System.Windows.Forms;
using dortarel.Printing;

namespace dortarel.Reports
{
    /// <summary>
    /// The time range a report runs for, both ends inclusive, and how the dialog that chose it was
    /// closed.
    /// </summary>
    public class ReportFilter
    {
        public DateTime startTime;
        public DateTime endTime;
        public DialogResult dialogResult;

        /// <summary>
        /// Hands the range to the report as the values StartTime and EndTime.
        /// </summary>
        public void addAsDataset(FastReportPrintManager manager)
        {
            manager.AddDate(startTime, "StartTime");
            manager.AddDate(endTime, "EndTime");
        }
    }
}
