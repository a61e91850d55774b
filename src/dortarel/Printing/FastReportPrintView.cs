/*
 * Prints a print model through FastReport, registering its detail, footer and header tables under
 * those names and leaving out any that is null. Each design id has its own folder FRP_<id>, and
 * each printer listed in the model, separated by ';', gets a fresh report manager and prints
 * without a dialog using <printer>.frx from that folder when it exists, else default.frx.
 */
using FastReport.Data;
using System;

using System.Data;
using System.IO;
using System.Threading;
using lordetra.Data;
using lordetra.Model;
using lordetra.View;
using dortarel.server;

namespace dortarel.Printing
{
    public class FastReportPrintView : IPrintView
    {
        private string designId_;
        int sleepTime = -1;
        PrintModel model_;

        public void setDesignId(string m_designId)
        {
            designId_ = m_designId;
        }

        /// <summary>
        /// Runs the manager's dialog-driven Print with all model tables registered, so a design and
        /// options can be chosen there.
        /// </summary>
        public void Design()
        {
            FastReportPrintManager rp = newReportPrintManager();
                addDataSets(rp);

                rp.Print();
        }

        private void addDataSets(FastReportPrintManager rp)
        {
            addDataTable(rp, model_.getDetailTable(),"Detail");
            addDataTable(rp, model_.getFooterTable(),"Footer");
            addDataTable(rp, model_.getHeaderTable(),"Header");
        }

        private void addDataTable(FastReportPrintManager rp, DataTable dataTable, String name)
        {
            if(dataTable!=null)
                rp.AddDataTable(dataTable, name);
        }

        private string getDesignFileName()
        {
            return "FRP_" + designId_;
        }

        /// <summary>
        /// An empty printer setting prints nothing; "P1; P2" prints on P1 and then P2.
        /// </summary>
        public void View(bool visible)
        {
            String printerName = model_.getPrinter();

            if (!String.IsNullOrEmpty(printerName))
            {
                String[] prns = printerName.Split(';');
                foreach (String pn in prns)
                {
                    PrintTo(pn.Trim());
                }
            }
        }

        /// <summary>
        /// Sleeps the configured delay after each printer so jobs go out one at a time.
        /// </summary>
        private void PrintTo(String printerName)
        {
            FastReportPrintManager rp = newReportPrintManager();
            addDataSets(rp);

            rp.Print(false, printerName, false, getDesignFileByPrinter(rp.getDesignPath(), printerName, "default.frx"));
            Thread.Sleep(getPrintingDelay());
        }

        private FastReportPrintManager newReportPrintManager()
        {
            FastReportPrintManager result = new FastReportPrintManager(getDesignFileName());
            return result;
        }

        /// <summary>
        /// For printer P1 it returns "P1.frx" when baseDir\P1.frx exists, otherwise the fallback;
        /// the name returned is relative to the design folder.
        /// </summary>
        private string getDesignFileByPrinter(String baseDir, string printerName, String fileName)
        {
            var fileNameForPrinter = baseDir + "\\" + printerName + ".frx";

            if (File.Exists(fileNameForPrinter))
                return printerName + ".frx";

            return fileName;
        }

        /// <summary>
        /// Reads PrintingDelay once; a setting TryParse rejects gives 0, because TryParse sets its
        /// out argument to 0 on failure.
        /// </summary>
        private int getPrintingDelay()
        {
            if (sleepTime == -1)
            {
                sleepTime = 100;
                int.TryParse(DataService.getLocalSettings().getValue("PrintingDelay", "100"), out sleepTime);
            }
            return sleepTime;
        }

        public void SetModel(BaseModel model)
        {
            model_ = model as PrintModel;
        }

        public void setFormLineCount(int p)
        {
        }

        public void setSuppressCutCommand(bool p)
        {
        }
    }
}
