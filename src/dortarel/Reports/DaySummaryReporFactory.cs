/*
 * Assembles a FastReportPrintManager for the day summary report. It configures a DaySummaryReport
 * with the filter's start and end times, then registers the first table of each of its queries
 * under a fixed name. The filter itself is added last, through addAsDataset.
 */
using dortarel.Printing;

namespace dortarel.Reports
{
    public class DaySummaryReporFactory
    {
        /// <summary>
        /// This overload uses "DaySummary" as the design directory name.
        /// </summary>
        public static FastReportPrintManager createReport(ReportFilter r)
        {
           return createReport(r, "DaySummary");
        }

        public static FastReportPrintManager createReport(ReportFilter r, string designDirectoryName)
        {
            DaySummaryReport reporter = new DaySummaryReport();
            reporter.setStartTime(r.startTime);
            reporter.setEndTime(r.endTime);

            FastReportPrintManager manager = new FastReportPrintManager(designDirectoryName);

            // Each getter runs its query when called, so building the report executes eleven
            // queries one after another, and only Tables[0] of each result is used.
            manager.AddDataTable(reporter.getDebitList().Tables[0], "Debit");
            manager.AddDataTable(reporter.getDeletedProducts().Tables[0], "DeletionLog");
            manager.AddDataTable(reporter.getPayments().Tables[0], "PaymentsSummary");
            manager.AddDataTable(reporter.getEmployeeStatistics().Tables[0], "TopUsersReport");
            manager.AddDataTable(reporter.getTopProducts(1000).Tables[0], "ProductsReport");
            manager.AddDataTable(reporter.getFreeItems().Tables[0], "FreeItems");
            manager.AddDataTable(reporter.getDebitPayments().Tables[0], "DebitPayments");
            manager.AddDataTable(reporter.getDiscountList().Tables[0], "Discounts");
            manager.AddDataTable(reporter.getDirectTransaction().Tables[0], "DirectTransactions");
            manager.AddDataTable(reporter.getReturnItems().Tables[0], "ReturnItems");

            manager.AddDataTable(reporter.getzayiItems().Tables[0], "Zayi");


            // The filter adds its own dataset to the manager after all report tables are
            // registered.
            r.addAsDataset(manager);
            
            return manager;
        }
    }
}
