/*
 * Turns a print model's header, detail and footer tables into fixed-column text lines and sends
 * them, with printer escape sequences, to one or more raw printers or files. The layout comes from
 * a DataSet of three design tables. getDesignData loads it once from XML, adds a row for each new
 * source column, and caches it in m_designData. Print clears the output buffer and uses a
 * named-value toggle to decide whether this is the first pass for a header id. It then runs
 * PrintHeader, PrintDetails and, only on the second pass, PrintFooter, each placing text through
 * Put at currentLine, so that order matters. SetModel must come before View or Design, since both
 * read m_model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using lordetra.Data;
using lordetra.Model;
using lordetra.View;

using i18n;

namespace dortarel.Printing
{
    ///<summary>
    /// Created on: 31.10.2017
    /// Description: TVS-3530 VRGPOS 24 pinli yazýcýlarda font ayarlarýnýn dikkate alýnmasý.
    ///</summary>
    
    public class Tmu295PrintView : IPrintView
    {
        private List<string> output = new List<string>();
        /// <summary>
        /// -1 means the setting has not been read yet; getPrintingDelay caches the value here on
        /// first use.
        /// </summary>
        private int sleepTime = -1;
        /// <summary>
        /// Set by formatItem once any item uses a font code from 1 to 6; from then on every
        /// formatted item, font 0 included, gets a print-mode prefix.
        /// </summary>
        private bool fontsAreInUse = false;

        /// <summary>
        /// Set by findOutIsFirstOrder: true on the first pass for a header id, false on the next;
        /// it picks which detail rows print and whether the header or the footer prints.
        /// </summary>
        private bool firstOrder = true;
        /// <summary>
        /// OrderId of the detail table's first row, compared with every detail row in
        /// shouldPrintDetail.
        /// </summary>
        private int firstOrderNo = 0;

        public Tmu295PrintView()
        {
        }
        /// <summary>
        /// 1-based line that Put writes to; at 0, Put drops the item.
        /// </summary>
        private int currentLine;
        /// <summary>
        /// Marker for a design row with no place set.
        /// </summary>
        private const int DEVREDISI_ISARETI = -1;
        private static string DESIGN_ROOT_PATH = Application.StartupPath + @"\Design\";
        private DataSet m_designData;
        private string m_designId;

        private PrintModel m_model;
        /// <summary>
        /// Mode-byte flags combined with OR in formatItem; FONT_BUYUK joins the double-height and
        /// double-width flags, giving 0x30.
        /// </summary>
        private static int FONT_NORMAL = 0x00;
        private static int FONT_ORTA = 0x01;
        private static int FONT_BOLD = 0x08;
        private static int FONT_IKI_KAT_YUKSEKLIK = 0x10;
        private static int FONT_IKI_KAT_GENISLIK = 0x20;
        private static int FONT_BUYUK = FONT_IKI_KAT_YUKSEKLIK | FONT_IKI_KAT_GENISLIK;
        private static int FONT_ALTI_CIZIK = 0x80;
        /// <summary>
        /// Columns every design table holds; Font is a code that formatItem turns into a mode byte.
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

        /// <summary>
        /// Opens the layout editor on the cached design data and model; its save event writes the
        /// XML through designer_OnSave.
        /// </summary>
        public void Design()
        {
            DotMatrixPrintDesign designer = new DotMatrixPrintDesign();
            designer.OnSave += designer_OnSave;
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
        /// Returns the item's text cut or padded to exactly m_length chars, aligned right or left,
        /// with a three-char mode prefix once fonts are in use. Example: "12.5" with length 6,
        /// right-aligned, font 3 gives the prefix with mode 0x08 and then "  12.5".
        /// </summary>
        private string formatItem(object item, ItemPrintInfo printInfo)
        {
            if (item == null) return "null";
            if (item is DBNull) return "DBNull";

            // font cizim baslangic
            string cridiSeritFontDegeriSet = new string(new char[] { Convert.ToChar(0x1B), Convert.ToChar(0x21), Convert.ToChar(FONT_NORMAL) });

            // Font codes map to mode bytes: 1 is FONT_BUYUK, 2 FONT_ORTA, 3 bold, 4 FONT_ORTA with
            // bold, 5 underline and 6 FONT_ORTA with underline; any other code keeps FONT_NORMAL.
            if (printInfo.m_font == 1)
            {
                cridiSeritFontDegeriSet = new string(new char[] { Convert.ToChar(0x1B), Convert.ToChar(0x21), Convert.ToChar(FONT_BUYUK) });
                fontsAreInUse = true;
            }
            if (printInfo.m_font == 2)
            {
                cridiSeritFontDegeriSet = new string(new char[] { Convert.ToChar(0x1B), Convert.ToChar(0x21), Convert.ToChar(FONT_ORTA) });
                fontsAreInUse = true;
            }
            if (printInfo.m_font == 3)
            {
                cridiSeritFontDegeriSet = new string(new char[] { Convert.ToChar(0x1B), Convert.ToChar(0x21), Convert.ToChar(FONT_NORMAL | FONT_BOLD) });
                fontsAreInUse = true;
            }
            if (printInfo.m_font == 4)
            {
                cridiSeritFontDegeriSet = new string(new char[] { Convert.ToChar(0x1B), Convert.ToChar(0x21), Convert.ToChar(FONT_ORTA | FONT_BOLD) });
                fontsAreInUse = true;
            }
            if (printInfo.m_font == 5)
            {
                cridiSeritFontDegeriSet = new string(new char[] { Convert.ToChar(0x1B), Convert.ToChar(0x21), Convert.ToChar(FONT_NORMAL | FONT_ALTI_CIZIK) });                
                fontsAreInUse = true;
            }
            if (printInfo.m_font == 6)
            {
                cridiSeritFontDegeriSet = new string(new char[] { Convert.ToChar(0x1B), Convert.ToChar(0x21), Convert.ToChar(FONT_ORTA | FONT_ALTI_CIZIK) });
                fontsAreInUse = true;
            }
            // font cizim bitis

            if (fontsAreInUse == false)
                cridiSeritFontDegeriSet = "";

            string resultAsStr = item.ToString();
            // Longer text is cut first, so padding never widens the field past m_length.
            if (resultAsStr.Length > printInfo.m_length)
                resultAsStr = resultAsStr.Substring(0, printInfo.m_length);
            if (printInfo.m_alignRight)
                resultAsStr = cridiSeritFontDegeriSet + resultAsStr.PadLeft(printInfo.m_length);
            else
                resultAsStr = cridiSeritFontDegeriSet + resultAsStr.PadRight(printInfo.m_length);
            return resultAsStr;
        }

        /// <summary>
        /// Adds a design row for each source column that the design lacks, so new model fields show
        /// up in the editor. Existing rows keep their settings, and the XML is rewritten only when
        /// a row was added.
        /// </summary>
        private void GenerateDesignData(DataTable sourceData, DataTable designData)
        {
            if (sourceData != null)
            {
                bool Regenerated = false;
                foreach (DataColumn col in sourceData.Columns)
                {
                    // Single quotes are doubled so the filter expression stays valid for column
                    // names that contain a quote.
                    DataRow[] rows = designData.Select("ColumnName='" + col.ColumnName.Replace("'", "''") + "'");
                    if (rows.Length == 0)
                    {
                        DataRow dr = designData.NewRow();
                        dr["ColumnName"] = col.ColumnName;
                        // With Column set to the marker, getVisible is false and Put returns
                        // early, so a new field prints nowhere until it is placed.
                        dr["Column"] = DEVREDISI_ISARETI;
                        dr["Line"] = DEVREDISI_ISARETI;
                        dr["Line"] = 5;
                        dr["AlignRight"] = false;
                        dr["IsDataField"] = true;
                        designData.Rows.Add(dr);
                        Regenerated = true;
                    }
                }
                if (Regenerated)
                    saveDesignData();
            }
        }

        /// <summary>
        /// Indexes the DataSet by PageParts value, which matches the order in which getDesignData
        /// adds the tables.
        /// </summary>
        private DataTable getDesignData(PageParts part)
        {
            DataTable dt = getDesignData().Tables[(int)part];
            return dt;
        }

        /// <summary>
        /// Builds the layout once, in this order: schema for the three tables, then the XML file if
        /// it exists, then rows for new source columns, then a Line sort on each default view.
        /// </summary>
        private DataSet getDesignData()
        {
            if (m_designData != null) return m_designData;

            m_designData = new DataSet();
            m_designData.Tables.Add(new DataTable("header"));
            m_designData.Tables.Add(new DataTable("detail"));
            m_designData.Tables.Add(new DataTable("footer"));
            CreateDesignTableSchema(m_designData.Tables["header"]);
            CreateDesignTableSchema(m_designData.Tables["detail"]);
            CreateDesignTableSchema(m_designData.Tables["footer"]);

            if (File.Exists(getDesignFileName(m_designId, m_model.getPrinter())))
                m_designData.ReadXml(getDesignFileName(m_designId, m_model.getPrinter()));

            GenerateDesignData(m_model.getHeaderTable(), m_designData.Tables["header"]);
            GenerateDesignData(m_model.getDetailTable(), m_designData.Tables["detail"]);
            GenerateDesignData(m_model.getFooterTable(), m_designData.Tables["footer"]);

            Sort(m_designData.Tables["header"]);
            Sort(m_designData.Tables["detail"]);
            Sort(m_designData.Tables["footer"]);

            return m_designData;
        }

        /// <summary>
        /// Prefers a printer-specific file named id_printer.Xml when it exists, else id.Xml.
        /// Example: id "Fis" with printer "P1" checks for Fis_P1.Xml first.
        /// </summary>
        public static string getDesignFileName(string id, string printerName)
        {
            string defaultFileName = DESIGN_ROOT_PATH + id + ".Xml";
            if (string.IsNullOrEmpty(printerName) == false)
            {
                string tmpFileName = DESIGN_ROOT_PATH + id + "_" + printerName + ".Xml";
                if (File.Exists(tmpFileName))
                    return tmpFileName;
            }
            return defaultFileName;
        }

        /// <summary>
        /// Reads one design row into print info; Font goes through getInt with 0 as fallback, the
        /// other fields through string conversion.
        /// </summary>
        private ItemPrintInfo getItemPrintInfo(DataRow dr)
        {
            ItemPrintInfo info = new ItemPrintInfo();
            info.m_length = DataService.StringToInt(dr["Length"].ToString());
            info.m_column = DataService.StringToInt(dr["Column"].ToString());
            info.m_alignRight = DataService.StringToBool(dr["AlignRight"].ToString());
            info.m_columnName = dr["ColumnName"].ToString();
            info.m_line = DataService.StringToInt(dr["Line"].ToString());
            info.m_font = DataService.getInt(dr["Font"],0);
            return info;
        }

        /// <summary>
        /// Reads PrintingDelay from local settings on the first call, with 100 as default, and
        /// reuses it; it is the pause in milliseconds after each send.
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

        /// <summary>
        /// A name that contains ":\", such as a drive path, is treated as an output file rather
        /// than a printer.
        /// </summary>
        private bool isAFileName(string printerName)
        {
            string DOSAYOLUIC = @":\";
            return printerName.IndexOf(DOSAYOLUIC) > -1;
        }

        /// <summary>
        /// The pass decision must come before the header, which reads firstOrder, and clearing
        /// output makes each call print only its own lines.
        /// </summary>
        private void Print()
        {
            findOutIsFirstOrder(m_model.getDetailTable());
            output.Clear();
            PrintHeader();
            PrintDetails();
            if (firstOrder==false) PrintFooter();
            sendToPrinter();
        }

        private void PrintDetails()
        {
            DataTable dt = getDesignData(PageParts.Details);
            DataRow dr = null;
            DataTable table = m_model.getDetailTable();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                dr = table.Rows[i];
                // A row of another order takes no line.
                if (!shouldPrintDetail(dr)) continue;
                for (int n = 0; n < dt.Rows.Count; n++)
                {
                    ItemPrintInfo info = getItemPrintInfo(dt.Rows[n]);
                    if ((info.m_line != 0) && (info.m_line != 1))
                    {
                        PrintItem(info, dr);
                    }
                }
                // Makes the move to the second line happen once per row, however many line-1 items
                // there are.
                bool AlimBaslat = true;
                for (int n = 0; n < dt.Rows.Count; n++)
                {
                    ItemPrintInfo info = getItemPrintInfo(dt.Rows[n]);
                    if (info.m_line == 1)
                    {
                        if (AlimBaslat)
                        {
                            currentLine++;
                            AlimBaslat = false;
                        }
                        PrintItem(info, dr);
                    }
                }
                currentLine++;
            }
        }
        
        /// <summary>
        /// The first pass keeps rows of the first row's order and the second pass keeps all other
        /// orders; a missing OrderId reads as 0.
        /// </summary>
        private bool shouldPrintDetail(DataRow dr)
        {
            if (firstOrder)
            {
                return firstOrderNo == DataService.getInt(dr["OrderId"],0);
            } else
            {
                return firstOrderNo != DataService.getInt(dr["OrderId"], 0);
            }
        }

        /// <summary>
        /// Places visible footer items at their design Line, counted from where the details ended;
        /// with no footer row, dr stays null and PrintItem prints the column name itself.
        /// </summary>
        private void PrintFooter()
        {
            if (m_model.getFooterTable() == null) return;
            DataTable dt = getDesignData(PageParts.Footer);
            DataRow dr = null;
            if (m_model.getFooterTable().Rows.Count > 0)
                dr = m_model.getFooterTable().Rows[0];

            int OlmasiGereken = currentLine;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ItemPrintInfo info = getItemPrintInfo(dt.Rows[i]);
                if (info.getVisible())
                {
                    currentLine = OlmasiGereken + info.m_line;
                    PrintItem(info, dr);
                }
            }
        }

        private void PrintHeader()
        {
            if (m_model.getHeaderTable() == null) return;
            DataTable dt = getDesignData(PageParts.Header);
            DataRow dr = null;
            if (m_model.getHeaderTable().Rows.Count > 0)
                dr = m_model.getHeaderTable().Rows[0];

            int dogruSatirNumarasi = DEVREDISI_ISARETI;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ItemPrintInfo info = getItemPrintInfo(dt.Rows[i]);
                if (info.getVisible())
                {
                    currentLine = info.m_line;
                    if (firstOrder) PrintItem(info, dr);
                    dogruSatirNumarasi = Math.Max(dogruSatirNumarasi, currentLine);
                }
            }
            currentLine = dogruSatirNumarasi + 1;
        }

        /// <summary>
        /// Uses the row's value when the row has a column with the item's name; otherwise the
        /// design row's name itself is printed as literal text.
        /// </summary>
        private void PrintItem(ItemPrintInfo pi, DataRow srcDataRow)
        {
            string aktar = pi.m_columnName;            
            if (srcDataRow != null && srcDataRow.Table.Columns.IndexOf(pi.m_columnName) > -1)
                aktar = srcDataRow[pi.m_columnName].ToString();
            aktar = formatItem(aktar, pi);
            Put(aktar, pi);
        }

        /// <summary>
        /// Overwrites line currentLine from 1-based column m_column with the text, padding the line
        /// with spaces first so text can be written past its end. Example: line "AB", column 5 and
        /// text "xy" give "AB  xy".
        /// </summary>
        private void Put(string itemText, ItemPrintInfo pi)
        {
            if (currentLine == 0) return;

            int index = pi.m_column - 1;
            if (index < 0) return;
            // Adds blank lines so any line number can be written, even past earlier ones.
            while (output.Count < currentLine)
                output.Add("");
            string tmp = output[currentLine - 1];
            tmp = tmp.PadRight(index + itemText.Length); // uzun satirlar icin
            tmp = tmp.Remove(index, itemText.Length);
            tmp = tmp.Insert(index, itemText);
            output[currentLine - 1] = tmp;
        }

        private void saveDesignData()
        {
            getDesignData().WriteXml(getDesignFileName(m_designId, m_model.getPrinter()));
        }

        /// <summary>
        /// Builds one string from the fixed setup sequences, each output line ended with CR LF, and
        /// the cutter sequence. It encodes that string with the DotMatrixEncoding setting, ibm850
        /// by default, then writes it to a file and opens it or sends it raw to the printer, and
        /// finally waits the printing delay.
        /// </summary>
        private void sendToPrinter(string printerName)
        {
            string str = "\x001B\x0074\x0002";
            str += "\x001B\x0021\x0001";
            Encoding encoding;
            byte[] buffer;
            for (int i = 0; i < output.Count; i++)
            {
                str += output[i] + "\r\n";
            }
            str += "\x001B\x004B\xFF\x001B\x0071"; // CUTTER
            encoding = Encoding.GetEncoding(DataService.getLocalSettings().getValue("DotMatrixEncoding", "ibm850"));
            // The underline print modes 0x80 and 0x81 are sent as the chars that the encoding turns
            // back into those bytes.
            buffer = encoding.GetBytes(str.Replace('\u0080', encoding.GetString(new byte[] { 0x80 })[0]).Replace('\u0081', encoding.GetString(new byte[] { 0x81 })[0]));
            if (string.IsNullOrEmpty(str.Trim()))
                return;
            // After writing, the file is opened with the shell's default handler for it.
            if (isAFileName(printerName))
            {
                File.WriteAllBytes(printerName, buffer);
                Process.Start(printerName);
            }
            else
            {
                RawPrinterHelper.SendBytesToPrinter(m_model.getDocumentName(), printerName, buffer, buffer.Length);
            }
            Thread.Sleep(getPrintingDelay());
        }

        /// <summary>
        /// Several printers may be listed with ';' between them, and each gets the same output in
        /// turn; an empty printer setting prints nothing.
        /// </summary>
        private void sendToPrinter()
        {
            string printer = m_model.getPrinter();
            if (string.IsNullOrEmpty(printer)) return; //dikkatli
            string[] printers = printer.Split(new char[] { ';' });

            foreach (string s in printers)
            {
                sendToPrinter(s.Trim());
            }
        }

        public void setDesignId(string designId)
        {
            m_designId = designId;
        }

        /// <summary>
        /// Flips a named value keyed by HeaderId: if it is empty, it is set to "1" and this is the
        /// first pass; otherwise it is cleared and this is the second pass, so calls for one header
        /// alternate. It reads the first detail row, so the table needs at least one row.
        /// </summary>
        public void findOutIsFirstOrder(DataTable ds)
        {
            firstOrderNo = DataService.getInt(ds.Rows[0]["OrderId"], 0);
            int Id = DataService.getInt(ds.Rows[0]["HeaderId"], 0);
            if (string.IsNullOrEmpty(DataService.get().getNamedValue("TM295_" + Id)))
            {
                DataService.get().setNamedValue("TM295_" + Id, "1", false);
                firstOrder = true;
            } else
            {
                DataService.get().setNamedValue("TM295_" + Id, "", false);
                firstOrder = false;
            }
        }

        public void setFormLineCount(int p)
        {
        }

        /// <summary>
        /// A model that is not a PrintModel leaves m_model null.
        /// </summary>
        public void SetModel(BaseModel model)
        {
            m_model = (model as PrintModel);
        }

        /// <summary>
        /// Sorts only the table's default view by Line; the Rows collection keeps its stored order.
        /// </summary>
        private void Sort(DataTable dataTable)
        {
            dataTable.DefaultView.Sort = "Line";
        }

        /// <summary>
        /// Runs one full print pass.
        /// </summary>
        public void View(bool visible)
        {
            Print();
        }

        public void setSuppressCutCommand(bool p)
        {
        }

        /// <summary>
        /// Values serve as table indexes, so this order must match the table order in
        /// getDesignData.
        /// </summary>
        private enum PageParts
        {
            Header,
            Details,
            Footer
        }

        /// <summary>
        /// Layout of one design item; it counts as visible only when both column and length are
        /// positive.
        /// </summary>
        private class ItemPrintInfo
        {
            public int m_font = 0;
            public bool getVisible()
            {
                return m_column > 0 && m_length > 0;
            }

            public bool m_alignRight = false;
            public int m_column = 0;
            public string m_columnName = "";
            public int m_length = 0;
            public int m_line = 0;
        }
    }
}
