/*
 * Wraps one FastReport Report bound to a design folder, Ciktilar\<className> under the application
 * folder, which the constructor creates if missing. Callers register tables, datasets and single
 * values first; then Print, Preview or an export loads an .frx design from that folder, points its
 * connection named DefaultConnection at the current connection string, and runs it. That
 * connection is kept in a static field, so every constructor and setConnection call changes it for
 * all instances.
 */
using FastReport;
using FastReport.Data;
using FastReport.Export.Image;
using FastReport.Export.Pdf;
using System;
using System.IO;
using System.Windows.Forms;
using lordetra.Data;
using dortarel.server;
using CheckBox = System.Windows.Forms.CheckBox;
using DataSet = System.Data.DataSet;
using DataTable = System.Data.DataTable;
using DateTime = System.DateTime;

namespace dortarel.Printing
{
    public class FastReportPrintManager
    {
        private Report report;

        /// <summary>
        /// Single-row table holding the values added with AddObjectAsString and AddDate, one column
        /// per value; registered under "values" when first created.
        /// </summary>
        private DataTable values;

        private EnvironmentSettings esettings;

        private String designsPath;

        private static String DEFAULT_CONNECTION_NAME = "DefaultConnection";

        /// <summary>
        /// Shared by all instances and reset to the local connection string by every constructor.
        /// </summary>
        private static MsSqlDataConnection defaultConnection;

        public FastReportPrintManager(String className)
        {
            esettings = new EnvironmentSettings();
            esettings.ReportSettings.ShowProgress = false;

            report = new Report();
            designsPath = Application.StartupPath + "\\Ciktilar\\" + className;

            if (!Directory.Exists(designsPath))
                Directory.CreateDirectory(designsPath);

            setConnection(ConnectionStringProvider.getLocalConnectionString());
        }

        public void AddDataset(DataSet dataSet, string p)
        {
            report.RegisterData(dataSet, p);
        }

        public void Print()
        {
            Print(true, "", false, "default.frx");
        }

        /// <summary>
        /// A null value is skipped, so no column is made for it.
        /// </summary>
        public void AddObjectAsString(object value, String p)
        {
            if (value == null)
                return;

            AddObject(value.ToString(), p);
        }

        /// <summary>
        /// Each name adds a column typed by the value's runtime type and sets it in row 0, so
        /// AddDate(DateTime.Now, "Date") adds a DateTime column Date; adding the same name twice
        /// makes Columns.Add throw.
        /// </summary>
        private void AddObject(object v, string p)
        {
            if (values == null)
            {
                DataTable values = new DataTable("values");
                values.Rows.Add(values.NewRow());

                AddDataTable(values, "values");
                this.values = values;
            }

            values.Columns.Add(p, v.GetType());
            values.Rows[0][p] = v;
        }

        public void AddDataTable(DataTable dataTable, string p)
        {
            report.RegisterData(dataTable, p);
        }

        public void Preview(String designFileName)
        {
            loadReport(designFileName);
            report.Show(true);
        }

        /// <summary>
        /// An empty name falls back to default.frx; the connection step runs after Load so it acts
        /// on the loaded design's connections.
        /// </summary>
        private void loadReport(String designFileName)
        {
            if (String.IsNullOrEmpty(designFileName))
                designFileName = "default.frx";

            report.Load(designsPath + "\\" + designFileName);
            setupDefaultConnection(report);
        }

        /// <summary>
        /// Options start from printOptions.config in the design folder; a non-empty printerName
        /// overrides the saved printer and designFileName always replaces the saved file name. With
        /// showDialog the dialog may change them, and any result but OK returns without printing.
        /// FastReport's own print dialog is then turned off because the options are already
        /// settled.
        /// </summary>
        public void Print(Boolean showDialog, String printerName, Boolean preview, String designFileName)
        {
            FrxPrintOptions printOptions = new FrxPrintOptions(designsPath);
            if (!String.IsNullOrEmpty(printerName))
                printOptions.Printer = printerName;

            printOptions.ReportFileName = designFileName;
            if(showDialog)
            {
                PrintDialog pd = new PrintDialog(designsPath, printOptions, report);

                if (pd.ShowDialog() != DialogResult.OK)
                    return;
            }
            loadReport(printOptions.ReportFileName);
            report.PrintSettings.Printer = printOptions.Printer;
            report.PrintSettings.ShowDialog = false;
            Application.DoEvents();
            if (preview)
                report.Show();
            else
            {
                report.Print();
            }
            Application.DoEvents();
        }

        public void setConnection(String connectionString)
        {
            defaultConnection = new MsSqlDataConnection();
            defaultConnection.Name = DEFAULT_CONNECTION_NAME;
            defaultConnection.ConnectionString = connectionString;
        }

        /// <summary>
        /// Finds the first connection named DefaultConnection and replaces only its connection
        /// string; a design without one is left unchanged, as is every report when no default
        /// connection is set.
        /// </summary>
        public static void setupDefaultConnection(Report report)
        {
            if (defaultConnection != null)
            {
                int connectionIndex = -1;

                for (int i = 0; i < report.Dictionary.Connections.Count; i++)
                {
                    if (defaultConnection.Name.Equals(report.Dictionary.Connections[i].Name))
                    {
                        connectionIndex = i;
                        report.Dictionary.Connections[i].ConnectionString = defaultConnection.ConnectionString;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Prepare builds the pages before Export writes them; an empty designFileName exports
        /// default.frx.
        /// </summary>
        public void ExportToPDF(String designFileName, String fileName) 
        {
            FrxPrintOptions printOptions = new FrxPrintOptions(designsPath);
            printOptions.ReportFileName = designFileName;
            loadReport(printOptions.ReportFileName);
            
            PDFExport export = new PDFExport();
            report.Prepare();
            
            report.Export(export, fileName);
        }

        /// <summary>
        /// All pages go into one PNG file at 150 dpi.
        /// </summary>
        public void ExportToPNG(String designFileName, string fileName) 
        {
            FrxPrintOptions printOptions = new FrxPrintOptions(designsPath);
            printOptions.ReportFileName = designFileName;
            loadReport(printOptions.ReportFileName);
            ImageExport export = new ImageExport();
            export.ImageFormat = FastReport.Export.Image.ImageExportFormat.Png;
            export.SeparateFiles = false;
            export.Resolution = 150;
            report.Prepare();

            report.Export(export, fileName);
        }

        /// <summary>
        /// Same as the PNG export but as JPEG at quality 90.
        /// </summary>
        public void ExportToJPG(String designFileName, string fileName)
        {
            FrxPrintOptions printOptions = new FrxPrintOptions(designsPath);
            printOptions.ReportFileName = designFileName;
            loadReport(printOptions.ReportFileName);
            ImageExport export = new ImageExport();
            export.ImageFormat = FastReport.Export.Image.ImageExportFormat.Jpeg;
            export.JpegQuality = 90;
            export.SeparateFiles = false;
            export.Resolution = 150;
            report.Prepare();

            report.Export(export, fileName);
        }

        public void AddDate(DateTime dateTime, string p)
        {
            AddObject(dateTime, p);
        }

        /// <summary>
        /// Lets FastReportPrintView look for a printer-specific design next to default.frx.
        /// </summary>
        internal string getDesignPath()
        {
            return designsPath;
        }
    }
}
