/*
 * Lays out a print model's header, detail and footer tables as fixed-width text lines and sends
 * them as raw bytes to one or more printers or to a file. A per-design XML layout, read lazily
 * into three tables, gives each data column or literal label a line, column, width, alignment and
 * font. Print fills the shared output list in order: header items at absolute lines, then one or
 * two lines per detail row, then footer items placed relative to the end of the details. SetModel
 * and setDesignId have to be called before printing or designing, because loading the layout reads
 * both.
 */
using i18n;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using lordetra.Data;
using lordetra.Model;
using lordetra.View;

namespace dortarel.Printing
{
    public class DotMatrixPrintView : IPrintView
    {
        /// <summary>
        /// Layout of one design row: Column is 1-based, Line is read differently per page part, and
        /// Length is the fixed width the text is cut or padded to.
        /// </summary>
        private class ItemPrintInfo
        {
            public int m_font;
            public bool getVisible()
            {
                // An item with Column or Length of 0 or below is skipped in header and footer; new
                // design rows get Column -1 and so stay hidden.
                return m_column > 0 && m_length > 0;
            }

            public bool m_alignRight = false;
            public int m_column = 0;
            public string m_columnName = "";
            public int m_length = 0;
            public int m_line = 0;
        }

        private const int DEVREDISI_ISARETI = -1;

        /// <summary>
        /// Page length in lines; sendToPrinter pads the text to a multiple of it when it is above
        /// 0.
        /// </summary>
        private int formLineCount = 0;
        /// <summary>
        /// 1-based line of output that Put writes into; a value of 0 makes Put drop the item.
        /// </summary>
        private int currentLine = 0;

        private List<string> output = new List<string>();

        private static string DESIGN_ROOT_PATH = Application.StartupPath + "\\Design\\";

        private static int FONT_NORMAL = 0;
        private static int FONT_ORTA = 1;
        private static int FONT_BOLD = 0b_1000;
        private static int FONT_IKI_KAT_YUKSEKLIK = 0b_0001_0000;
        private static int FONT_IKI_KAT_GENISLIK = 0b_0010_0000;

        /// <summary>
        /// Both size bits set: 0b_0001_0000 | 0b_0010_0000 gives 0b_0011_0000, which is 48.
        /// </summary>
        private static int FONT_BUYUK = FONT_IKI_KAT_YUKSEKLIK | FONT_IKI_KAT_GENISLIK;
        private static int FONT_ALTI_CIZIK = 0b_1000_0000;

        /// <summary>
        /// -1 means the delay setting has not been read yet.
        /// </summary>
        private int sleepTime = -1;
        /// <summary>
        /// Once any styled item sets it, it stays set for the rest of the instance's life,
        /// including later Print calls, so every later item carries a mode prefix.
        /// </summary>
        private bool fontsAreInUse = false;
        private bool suppressCutCommand = false;

        /// <summary>
        /// Turns the configured command, hex byte values separated by single spaces, into bytes and
        /// sends them as a raw job; for example "0A FF" gives 10 and 255. An empty string or a
        /// non-hex token makes Byte.Parse throw.
        /// </summary>
        private void activateMelodyBox(string printerName)
        {
            string commandRaw = FeatureManager.getInstance().getMelodyBoxCommand(printerName);
            string[] commands = commandRaw.Split(' ');
            byte[] buffer = new byte[commands.Length];
            for (int i = 0; i < commands.Length; ++i)
            {
                buffer[i] = Byte.Parse(commands[i], NumberStyles.HexNumber);
            }
            RawPrinterHelper.SendBytesToPrinter("Activate Melodybox", printerName, buffer, buffer.Length);
        }

        /// <summary>
        /// Grows the buffer by four bytes and appends the sequence after all page text; ref is
        /// needed because Array.Resize replaces the array.
        /// </summary>
        private void addCutCommand(ref byte[] bytes)
        {
            int originalSize = bytes.Length;
            Array.Resize(ref bytes, bytes.Length + 4);
            bytes[originalSize + 0] = 0x1d; // command id
            bytes[originalSize + 1] = 0x56; // command id
            bytes[originalSize + 2] = 0x42; // command id
            bytes[originalSize + 3] = 0x96; // commit and cut
        }

        DataSet m_designData;
        string m_designId;

        DataTable getDesignData(PageParts part)
        {
            // Relies on the enum order Header, Details, Footer matching the order getDesignData
            // adds the tables: 0 header, 1 detail, 2 footer.
            DataTable dataTable = getDesignData().Tables[(int)part];
            return dataTable;
        }

        /// <summary>
        /// All three page parts share this schema, so ReadXml can fill any of them and
        /// getItemPrintInfo reads the same columns from each.
        /// </summary>
        private void CreateDesignTableSchema(DataTable table)
        {
            table.Columns.Add("ColumnName", typeof(string));
            table.Columns.Add("Column", typeof(int));
            table.Columns.Add("Line", typeof(int));
            table.Columns.Add("Length", typeof(int));
            table.Columns.Add("AlignRight", typeof(bool));
            table.Columns.Add("IsDataField", typeof(bool));
            table.Columns.Add("Font", typeof(int));
        }

        PrintModel m_model;

        /// <summary>
        /// Built once per instance and cached; later calls return the same DataSet, so designer
        /// edits are what saveDesignData writes.
        /// </summary>
        DataSet getDesignData()
        {
            if (m_designData != null)
                return m_designData;

            // Assigned before the tables are filled because GenerateDesignData may call
            // saveDesignData, which calls back into this method and must get this set instead of
            // building another.
            m_designData = new DataSet();
            m_designData.Tables.Add(new DataTable("header"));
            m_designData.Tables.Add(new DataTable("detail"));
            m_designData.Tables.Add(new DataTable("footer"));

            CreateDesignTableSchema(m_designData.Tables["header"]);
            CreateDesignTableSchema(m_designData.Tables["detail"]);
            CreateDesignTableSchema(m_designData.Tables["footer"]);

            // Without a saved file the tables start empty and every model column becomes a new
            // hidden row below.
            if (File.Exists(getDesignFileName(m_designId, m_model.getPrinter())))
                m_designData.ReadXml(getDesignFileName(m_designId, m_model.getPrinter()));

            // Adds rows for model columns the saved layout lacks, so columns new to the model
            // appear in the designer.
            GenerateDesignData(m_model.getHeaderTable(), m_designData.Tables["header"]);
            GenerateDesignData(m_model.getDetailTable(), m_designData.Tables["detail"]);
            GenerateDesignData(m_model.getFooterTable(), m_designData.Tables["footer"]);

            Sort(m_designData.Tables["header"]);
            Sort(m_designData.Tables["detail"]);
            Sort(m_designData.Tables["footer"]);

            return m_designData;
        }

        /// <summary>
        /// Prefers a layout saved for the given printer: for id "Invoice" and printer "P1" it
        /// returns Design\Invoice_P1.Xml if that exists, else Design\Invoice.Xml, which need not
        /// exist either.
        /// </summary>
        public static string getDesignFileName(string id, string printerName)
        {
            string fileName = DESIGN_ROOT_PATH + id + ".Xml";

            if (!String.IsNullOrEmpty(printerName))
            {
                string fileName2 = DESIGN_ROOT_PATH + id + "_" + printerName + ".Xml";

                if (File.Exists(fileName2))
                    return fileName2;
            }
            return fileName;
        }

        private ItemPrintInfo getItemPrintInfo(DataRow dr)
        {
            ItemPrintInfo printInfo = new ItemPrintInfo();
            // Rows made by GenerateDesignData never set Length or Font, so those cells are DBNull
            // until the designer fills them.
            printInfo.m_length = DataService.StringToInt(dr["Length"].ToString());
            printInfo.m_column = DataService.StringToInt(dr["Column"].ToString());
            printInfo.m_alignRight = DataService.StringToBool(dr["AlignRight"].ToString());
            printInfo.m_columnName = dr["ColumnName"].ToString();
            printInfo.m_line = DataService.StringToInt(dr["Line"].ToString());
            printInfo.m_font = DataService.getInt(dr["Font"], 0);
            return printInfo;
        }

        /// <summary>
        /// Opens the layout editor modally on the cached design data; each save in it writes the
        /// whole DataSet back through designer_OnSave.
        /// </summary>
        public void Design()
        {
            DotMatrixPrintDesign designer = new DotMatrixPrintDesign();
            designer.OnSave += new EventHandler(designer_OnSave);
            designer.setDesignData(getDesignData());
            designer.setModel(m_model);
            designer.ShowDialog();

        }

        private void designer_OnSave(object sender, EventArgs e)
        {
            saveDesignData();
            MsgBox.Show(i18n.i18n.t("Kaydedildi."));
        }

        /// <summary>
        /// The order matters: details start right after the last header line, and footer lines are
        /// placed relative to the line count the details leave.
        /// </summary>
        private void Print()
        {
            output.Clear();
            PrintHeader();
            PrintDetails();
            PrintFooter();

            sendToPrinter();
        }

        private void PrintDetails()
        {
            DataTable designData = getDesignData(PageParts.Details);
            DataRow row = null;
            DataTable detailTable = m_model.getDetailTable();

            // Starts one line past whatever the header wrote.
            currentLine = output.Count + 1;

            for (int i = 0; i < detailTable.Rows.Count; i++)
            {
                row = detailTable.Rows[i];

                for (int j = 0; j < designData.Rows.Count; j++)
                {
                    ItemPrintInfo printInfo = getItemPrintInfo(designData.Rows[j]);

                    if (printInfo.m_line == 0)
                        continue;
                    if (printInfo.m_line == 1)
                        continue;

                    PrintItem(printInfo, row);
                }

                bool isFirstRun = true;
                for (int j = 0; j < designData.Rows.Count; j++)
                {
                    ItemPrintInfo printInfo = getItemPrintInfo(designData.Rows[j]);

                    if (printInfo.m_line == 1)
                    {
                        if (isFirstRun)
                        {
                            currentLine++;
                            isFirstRun = false;
                        }
                        PrintItem(printInfo, row);
                    }
                }

                // Advances to the next row's first line.
                currentLine++;
            }
        }

        private void PrintFooter()
        {
            if (m_model.getFooterTable() == null)
                return;

            DataTable designData = getDesignData(PageParts.Footer);
            DataRow row = null;

            // Only the first footer row is used; with none, row stays null and every item prints
            // its ColumnName as text.
            if (m_model.getFooterTable().Rows.Count > 0)
                row = m_model.getFooterTable().Rows[0];

            int currentLine = output.Count;

            for (int j = 0; j < designData.Rows.Count; j++)
            {
                ItemPrintInfo printInfo = getItemPrintInfo(designData.Rows[j]);

                if (printInfo.getVisible())
                {
                    this.currentLine = currentLine + printInfo.m_line;

                    PrintItem(printInfo, row);
                }
            }
        }

        private void PrintHeader()
        {
            if (m_model.getHeaderTable() == null)
                return;

            DataTable designData = getDesignData(PageParts.Header);
            DataRow headerRow = null;

            // Only the first header row is used; a null row makes every item print its ColumnName.
            if (m_model.getHeaderTable().Rows.Count > 0)
                headerRow = m_model.getHeaderTable().Rows[0];

            for (int j = 0; j < designData.Rows.Count; j++)
            {
                ItemPrintInfo printInfo = getItemPrintInfo(designData.Rows[j]);
                if (printInfo.getVisible())
                {
                    currentLine = printInfo.m_line;
                    PrintItem(printInfo, headerRow);
                }
            }
        }

        /// <summary>
        /// An item whose ColumnName is not a column of the source row, or any item when the row is
        /// null, prints the ColumnName itself, which is how fixed labels are laid out.
        /// </summary>
        private void PrintItem(ItemPrintInfo pi, DataRow srcDataRow)
        {
            string itemText = pi.m_columnName;

            if (srcDataRow != null && srcDataRow.Table.Columns.IndexOf(pi.m_columnName) > -1)
                itemText = srcDataRow[pi.m_columnName].ToString();

            itemText = formatItem(itemText, pi);

            Put(itemText, pi);
        }

        private string formatItem(object item, ItemPrintInfo printInfo)
        {
            if (item == null)
                return "null";

            if (item is DBNull)
                return "DBNull";

            // Each item text gets a three-character prefix of 27, 33 and a mode byte chosen by
            // Font; Font values outside 1 to 6 keep the normal mode.
            string font = new string(new char[] { Convert.ToChar(27), Convert.ToChar(33), Convert.ToChar(FONT_NORMAL) });
            if (printInfo.m_font == 1)
            {
                font = new string(new char[] { Convert.ToChar(27), Convert.ToChar(33), Convert.ToChar(FONT_BUYUK) });
                fontsAreInUse = true;
            }
            if (printInfo.m_font == 2)
            {
                font = new string(new char[] { Convert.ToChar(27), Convert.ToChar(33), Convert.ToChar(FONT_ORTA) });
                fontsAreInUse = true;
            }
            if (printInfo.m_font == 3)
            {
                font = new string(new char[] { Convert.ToChar(27), Convert.ToChar(33), Convert.ToChar(FONT_NORMAL | FONT_BOLD) });
                fontsAreInUse = true;
            }
            if (printInfo.m_font == 4)
            {
                font = new string(new char[] { Convert.ToChar(27), Convert.ToChar(33), Convert.ToChar(FONT_ORTA | FONT_BOLD) });
                fontsAreInUse = true;
            }
            if (printInfo.m_font == 5)
            {
                font = new string(new char[] { Convert.ToChar(27), Convert.ToChar(33), Convert.ToChar(FONT_NORMAL | FONT_ALTI_CIZIK) });
                fontsAreInUse = true;
            }
            if (printInfo.m_font == 6)
            {
                font = new string(new char[] { Convert.ToChar(27), Convert.ToChar(33), Convert.ToChar(FONT_ORTA | FONT_ALTI_CIZIK) });
                fontsAreInUse = true;
            }
            // Until some item has used a Font from 1 to 6, no prefix is sent at all; after that,
            // plain items carry the normal-mode prefix too.
            if (!fontsAreInUse)
                font = "";

            string ret = item.ToString();
            // Cuts to the width before padding, so for a Length of 0 or more the text part is
            // exactly Length characters: "Coffee Latte" with Length 6 gives "Coffee", and "42"
            // right-aligned in 5 gives "   42".
            if (ret.Length > printInfo.m_length)
                ret = ret.Substring(0, printInfo.m_length);

            // The prefix goes before the padded text, so when one is present the string Put places
            // is three characters longer than Length.
            if (printInfo.m_alignRight)
                ret = font + ret.PadLeft(printInfo.m_length);
            else
                ret = font + ret.PadRight(printInfo.m_length);

            return ret;
        }

        /// <summary>
        /// Overwrites rather than shifts the characters at the 1-based column: the line is padded
        /// with spaces to the item's end, that span is removed and the text inserted. For line
        /// "ab", column 5 and text "XY", c is 4, padding gives "ab    ", removing 2 at 4 gives "ab
        /// ", inserting gives "ab  XY".
        /// </summary>
        private void Put(string itemText, ItemPrintInfo pi)
        {
            if (currentLine == 0)
                return;

            int c = pi.m_column - 1;

            if (c < 0)
                return;

            // Adds empty lines up to currentLine so items can be placed below the current end.
            while (output.Count < currentLine)
                output.Add("");

            string line = output[currentLine - 1];
            line = line.PadRight(c + itemText.Length);
            line = line.Remove(c, itemText.Length);
            line = line.Insert(c, itemText);
            output[currentLine - 1] = line;
        }

        public void View(bool visible)
        {
            Print();
        }

        public void SetModel(BaseModel model)
        {
            m_model = model as PrintModel;
        }

        private enum PageParts
        {
            Header,
            Details,
            Footer
        }

        private void Sort(DataTable dataTable)
        {
            dataTable.DefaultView.Sort = "Line";
        }

        void saveDesignData()
        {
            // Writes to the printer-specific file only if one already exists, otherwise to the
            // general design file.
            getDesignData().WriteXml(getDesignFileName(m_designId, m_model.getPrinter()));
        }

        /// <summary>
        /// Reads PrintingDelay once and caches it; a value TryParse rejects leaves sleepTime at 0,
        /// not 100, because TryParse sets its out argument to 0 on failure.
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

        public string TurkceKarakterDuzelt(string text)
        {
            return text.Replace('Ö', 'O')
                .Replace('ö', 'o')
                .Replace('Ç', 'C')
                .Replace('ç', 'c')
                .Replace('Ş', 'S')
                .Replace('ş', 's')
                .Replace('Ğ', 'G')
                .Replace('ğ', 'g')
                .Replace('Ü', 'U')
                .Replace('ü', 'u')
                .Replace('İ', 'I')
                .Replace('ı', 'i');
        }

        /// <summary>
        /// Sends the whole output to one target: lines joined with CRLF, padded to the form length,
        /// encoded, then either written to a file or sent raw to a printer with an optional cut and
        /// melody box signal, followed by the configured delay.
        /// </summary>
        private void sendToPrinter(string printerName)
        {
            string text = "";

            // Every line, the last included, ends with CRLF, so 7 lines give 7 CRs.
            for (int i = 0; i < output.Count; ++i)
            {
                text += (output[i] + "\r\n");
            }

            if (formLineCount > 0)
            {
                // Pads the page to a multiple of the form length. Split gives one more piece than
                // there are CRs, so the lines are the pieces less one. For example, with a form
                // length of 10 and 7 lines, 3 more lines are added.
                while ((text.Split('\r').Length - 1) % formLineCount != 0)
                {
                    text += '\r';
                    text += '\n';
                }
            }

            // The code page comes from the DotMatrixEncoding setting, ibm857 when it is unset.
            Encoding enc = Encoding.GetEncoding(DataService.getLocalSettings().getValue("DotMatrixEncoding", "ibm857"));
            // U+0080 and U+0081 are swapped for whatever character the code page decodes from
            // bytes 0x80 and 0x81, so encoding them yields those bytes.
            byte[] buffer = enc.GetBytes(TurkceKarakterDuzelt(text).Replace('\u0080', enc.GetString(new byte[] { 0x80 })[0]).Replace('\u0081', enc.GetString(new byte[] { 0x81 })[0]));

            // Text that is only whitespace sends nothing and skips the delay too.
            if (String.IsNullOrEmpty(text.Trim()))
                return;

            // A target containing ":\" such as C:\out\slip.txt is treated as a path: the bytes,
            // without a cut command, are written there and the file is handed to Process.Start.
            if (isAFileName(printerName))
            {
                File.WriteAllBytes(printerName, buffer);
                Process.Start(printerName);
            }
            else
            {
                // The cut goes after all padded lines of the job.
                if (!suppressCutCommand)
                    addCutCommand(ref buffer);

                RawPrinterHelper.SendBytesToPrinter(m_model.getDocumentName(), printerName, buffer, buffer.Length);

                if (isMelodyBoxActivated())
                {
                    // The melody box command goes as a separate raw job 50 ms after the page.
                    Thread.Sleep(50);
                    activateMelodyBox(printerName);
                }
            }

            // Waits after each target, so a list of printers is served one after another with this
            // gap.
            Thread.Sleep(getPrintingDelay());
        }

        public void setSuppressCutCommand(bool p)
        {
            suppressCutCommand = p;
        }

        private bool isAFileName(string printerName)
        {
            string colon = ":\\";
            return printerName.IndexOf(colon) > -1;
        }

        private bool isMelodyBoxActivated()
        {
            return FeatureManager.getInstance().isMelodyBoxActivated();
        }

        /// <summary>
        /// The printer setting may list several targets separated by ';', each trimmed, so "P1; P2"
        /// prints the same output on P1 and then on P2; an empty setting sends nothing.
        /// </summary>
        private void sendToPrinter()
        {
            string printerName = m_model.getPrinter();

            if (String.IsNullOrEmpty(printerName))
                return;

            string[] prns = printerName.Split(';');

            foreach (string pn in prns)
            {
                sendToPrinter(pn.Trim());
            }
        }

        /// <summary>
        /// Source columns missing from the layout get a row with Column -1, which keeps them hidden
        /// until placed in the designer.
        /// </summary>
        private void GenerateDesignData(DataTable sourceData, DataTable designData)
        {
            if (sourceData != null)
            {
                bool addedNewItem = false;

                foreach (DataColumn column in sourceData.Columns)
                {
                    // Quotes are doubled for the Select filter, so a column named O'Brien is
                    // matched as 'O''Brien'.
                    DataRow[] drs = designData.Select("ColumnName='" + column.ColumnName.Replace("'", "''") + "'");

                    if (drs.Length == 0)
                    {
                        DataRow newRow = designData.NewRow();
                        newRow["ColumnName"] = column.ColumnName;
                        newRow["Column"] = -1;
                        newRow["Line"] = -1;
                        newRow["Line"] = 5;
                        newRow["AlignRight"] = false;
                        newRow["IsDataField"] = true;
                        designData.Rows.Add(newRow);
                        addedNewItem = true;
                    }
                }

                // Saves at once so the new rows are in the file next time.
                if (addedNewItem)
                    saveDesignData();
            }
        }

        public void setDesignId(string designId)
        {
            m_designId = designId;
        }

        /// <summary>
        /// A value of 0 or less turns page padding off.
        /// </summary>
        public void setFormLineCount(int p)
        {
            formLineCount = p;
        }
    }
}
