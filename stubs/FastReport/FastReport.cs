// Stand-in for FastReport .NET (WinForms edition): namespaces FastReport, FastReport.Data,
// FastReport.Export, FastReport.Export.Pdf, FastReport.Export.Image. FastReport is a commercial
// report designer/renderer; this plain stand-in does not lay out the .frx design. Load reads the
// .frx file (FileNotFoundException when it is missing) and its data connections; RegisterData keeps
// the tables; Prepare writes what was registered (each table's name, columns and rows) as text;
// Print appends that text to the printer's output file (Printouts/<printer>.txt beside the
// program, or the folder named by FASTREPORT_PRINT_DIR), Show opens it in a preview window, and
// Export writes it to the export file (a one-font PDF for PDFExport, a picture for ImageExport).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using FastReport.Data;
using FastReport.Export;

namespace FastReport.Data
{
    public class DataConnectionBase
    {
        public string Name { get; set; } = "";
        public string ConnectionString { get; set; } = "";
    }

    public class MsSqlDataConnection : DataConnectionBase
    {
    }

    public class ConnectionCollection : Collection<DataConnectionBase>
    {
    }
}

namespace FastReport.Export
{
    public abstract class ExportBase
    {
        /// <summary>Writes the prepared report text to the file.</summary>
        internal abstract void Write(string text, string fileName);
    }
}

namespace FastReport.Export.Pdf
{
    /// <summary>Writes a plain PDF (Courier, A4 pages) holding the report text.</summary>
    public class PDFExport : ExportBase
    {
        /// <summary>
        /// FastReport lays out the designed pages with their fonts and graphics, but this stub
        /// writes only the prepared text, in Courier, 60 lines to each A4 page.
        /// </summary>
        internal override void Write(string text, string fileName)
        {
            var lines = text.Replace("\r", "").Split('\n');
            const int perPage = 60;
            var pages = new List<string[]>();
            for (int i = 0; i < lines.Length; i += perPage) pages.Add(lines.Skip(i).Take(perPage).ToArray());
            if (pages.Count == 0) pages.Add(new string[0]);

            var objects = new List<string>();
            // 1 catalog, 2 pages, 3 font, then a page and a content stream per page.
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            var kids = string.Join(" ", Enumerable.Range(0, pages.Count).Select(i => (4 + i * 2) + " 0 R"));
            objects.Add("<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>");
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>");
            foreach (var page in pages)
            {
                int contentId = 4 + objects.Count - 3 + 1;
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + contentId + " 0 R >>");
                var sb = new StringBuilder("BT /F1 9 Tf 11 TL 36 806 Td\n");
                foreach (var l in page) sb.Append("(").Append(Escape(l)).Append(") Tj T*\n");
                sb.Append("ET");
                var stream = sb.ToString();
                objects.Add("<< /Length " + Latin(stream).Length + " >>\nstream\n" + stream + "\nendstream");
            }
            using (var ms = new MemoryStream())
            {
                Action<string> put = s => { var b = Latin(s); ms.Write(b, 0, b.Length); };
                put("%PDF-1.4\n");
                var offsets = new List<long>();
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(ms.Position);
                    put((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
                }
                long xref = ms.Position;
                put("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
                foreach (var o in offsets) put(o.ToString("D10") + " 00000 n \n");
                put("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                File.WriteAllBytes(fileName, ms.ToArray());
            }
        }

        static byte[] Latin(string s) { return Encoding.GetEncoding(1252).GetBytes(s); }

        static string Escape(string s)
        {
            // Turkish letters outside WinAnsi are written as their plain Latin forms.
            var map = new Dictionary<char, char> { { 'ş', 's' }, { 'Ş', 'S' }, { 'ğ', 'g' }, { 'Ğ', 'G' }, { 'ı', 'i' }, { 'İ', 'I' } };
            var sb = new StringBuilder();
            foreach (var ch in s)
            {
                var c = map.ContainsKey(ch) ? map[ch] : ch;
                if (c == '(' || c == ')' || c == '\\') sb.Append('\\');
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}

namespace FastReport.Export.Image
{
    public enum ImageExportFormat { Bmp, Png, Jpeg, Gif, Tiff, Metafile }

    /// <summary>Draws the report text on a white picture and saves it in ImageFormat.</summary>
    public class ImageExport : ExportBase
    {
        public ImageExportFormat ImageFormat { get; set; } = ImageExportFormat.Jpeg;
        /// <summary>
        /// SeparateFiles and JpegQuality are not read here, so this stub always saves one picture
        /// at the encoder's default quality; FastReport writes one file per page when SeparateFiles
        /// is true and uses JpegQuality for JPEG output.
        /// </summary>
        public bool SeparateFiles { get; set; } = true;
        public int Resolution { get; set; } = 96;
        public int JpegQuality { get; set; } = 100;

        internal override void Write(string text, string fileName)
        {
            var lines = text.Replace("\r", "").Split('\n');
            float scale = Math.Max(0.5f, Resolution / 96f);
            using (var font = new Font(FontFamily.GenericMonospace, 9f * scale, FontStyle.Regular))
            {
                Size size;
                using (var probe = new Bitmap(1, 1))
                using (var g = Graphics.FromImage(probe))
                {
                    var w = lines.Length == 0 ? 10 : lines.Max(l => g.MeasureString(l.Length == 0 ? " " : l, font).Width);
                    size = new Size((int)Math.Ceiling(w) + 40, (int)Math.Ceiling(font.GetHeight(g) * lines.Length) + 40);
                }
                using (var bmp = new Bitmap(Math.Max(size.Width, 100), Math.Max(size.Height, 100)))
                {
                    using (var g = Graphics.FromImage(bmp))
                    {
                        g.Clear(Color.White);
                        float y = 20;
                        foreach (var l in lines) { g.DrawString(l, font, Brushes.Black, 20, y); y += font.GetHeight(g); }
                    }
                    System.Drawing.Imaging.ImageFormat f;
                    switch (ImageFormat)
                    {
                        case ImageExportFormat.Png: f = System.Drawing.Imaging.ImageFormat.Png; break;
                        case ImageExportFormat.Bmp: f = System.Drawing.Imaging.ImageFormat.Bmp; break;
                        case ImageExportFormat.Gif: f = System.Drawing.Imaging.ImageFormat.Gif; break;
                        case ImageExportFormat.Tiff: f = System.Drawing.Imaging.ImageFormat.Tiff; break;
                        // Metafile also lands here and is saved as JPEG, whereas FastReport writes
                        // a metafile for that format.
                        default: f = System.Drawing.Imaging.ImageFormat.Jpeg; break;
                    }
                    bmp.Save(fileName, f);
                }
            }
        }
    }
}

namespace FastReport
{
    public class ReportSettings
    {
        /// <summary>
        /// Nothing in this stub reads ShowProgress; in FastReport it decides whether a progress
        /// window shows while a report is prepared.
        /// </summary>
        public bool ShowProgress { get; set; } = true;
    }

    public class EnvironmentSettings : Component
    {
        public ReportSettings ReportSettings { get; } = new ReportSettings();
    }

    public class PrintSettings
    {
        public string Printer { get; set; } = "";
        public bool ShowDialog { get; set; } = true;
        public int Copies { get; set; } = 1;
    }

    public class Dictionary
    {
        public ConnectionCollection Connections { get; } = new ConnectionCollection();
    }

    /// <summary>A report: its design file, the data registered for it and the text it prints.</summary>
    public class Report : Component
    {
        readonly List<KeyValuePair<string, object>> data = new List<KeyValuePair<string, object>>();

        public string FileName { get; private set; }
        public string ReportName { get; private set; } = "";
        public Dictionary Dictionary { get; private set; } = new Dictionary();
        public PrintSettings PrintSettings { get; } = new PrintSettings();
        /// <summary>The text made by the last Prepare (also by Print, Show and Export).</summary>
        public string PreparedText { get; private set; }

        /// <summary>Reads the design; a missing file throws FileNotFoundException.</summary>
        public void Load(string fileName)
        {
            var path = fileName;
            if (!File.Exists(path) && Path.DirectorySeparatorChar == '/') path = fileName.Replace('\\', '/');
            if (!File.Exists(path)) throw new FileNotFoundException("Report design not found: " + fileName, fileName);
            FileName = path;
            Dictionary = new Dictionary();
            ReportName = Path.GetFileNameWithoutExtension(path);
            try
            {
                var doc = new XmlDocument();
                doc.Load(path);
                var root = doc.DocumentElement;
                if (root != null && root.HasAttribute("ReportInfo.Name")) ReportName = root.GetAttribute("ReportInfo.Name");
                foreach (XmlElement e in doc.GetElementsByTagName("*").OfType<XmlElement>().Where(x => x.Name.EndsWith("DataConnection")))
                {
                    var c = e.Name == "MsSqlDataConnection" ? new MsSqlDataConnection() : new DataConnectionBase();
                    c.Name = e.GetAttribute("Name");
                    c.ConnectionString = e.GetAttribute("ConnectionString");
                    Dictionary.Connections.Add(c);
                }
            }
            catch (XmlException) { /* a design that is not XML still loads; it has no connections */ }
        }

        public void RegisterData(DataSet data, string name) { Register(name, data); }
        public void RegisterData(DataTable data, string name) { Register(name, data); }

        void Register(string name, object value)
        {
            data.RemoveAll(p => p.Key == name);
            data.Add(new KeyValuePair<string, object>(name, value));
        }

        /// <summary>
        /// This stub does not lay out the .frx design: it only lists the registered tables as text
        /// and always returns true, while FastReport builds the report pages from the design and
        /// its data.
        /// </summary>
        public bool Prepare()
        {
            PreparedText = Render();
            return true;
        }

        /// <summary>Appends the report text to the printer's output file.</summary>
        public void Print()
        {
            // PrintSettings.ShowDialog is not read and nothing reaches a printer, so this stub
            // appends the text to a file once per copy; FastReport shows a print dialog when
            // ShowDialog is true and sends the pages to the printer.
            Prepare();
            var dir = Environment.GetEnvironmentVariable("FASTREPORT_PRINT_DIR");
            if (string.IsNullOrEmpty(dir)) dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Printouts");
            Directory.CreateDirectory(dir);
            var printer = string.IsNullOrEmpty(PrintSettings.Printer) ? "default" : PrintSettings.Printer;
            foreach (var c in Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':' })) printer = printer.Replace(c, '_');
            for (int i = 0; i < Math.Max(1, PrintSettings.Copies); i++)
                File.AppendAllText(Path.Combine(dir, printer + ".txt"), PreparedText + "\n", Encoding.UTF8);
        }

        public void Show() { Show(true); }

        /// <summary>Shows the report text in a preview window.</summary>
        public void Show(bool modal)
        {
            Prepare();
            var form = new Form { Text = "Preview - " + ReportName, Width = 900, Height = 700, StartPosition = FormStartPosition.CenterScreen };
            var box = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9f), Text = PreparedText.Replace("\n", "\r\n") };
            form.Controls.Add(box);
            if (modal) form.ShowDialog(); else form.Show();
        }

        public void Export(ExportBase export, string fileName)
        {
            if (PreparedText == null) Prepare();
            export.Write(PreparedText, fileName);
        }

        string Render()
        {
            var sb = new StringBuilder();
            sb.Append("Report: ").Append(ReportName);
            if (FileName != null) sb.Append(" (").Append(Path.GetFileName(FileName)).Append(")");
            sb.Append('\n');
            if (!string.IsNullOrEmpty(PrintSettings.Printer)) sb.Append("Printer: ").Append(PrintSettings.Printer).Append('\n');
            foreach (var p in data)
            {
                var ds = p.Value as DataSet;
                if (ds != null)
                    foreach (DataTable t in ds.Tables) RenderTable(sb, p.Key + "." + t.TableName, t);
                else
                    RenderTable(sb, p.Key, (DataTable)p.Value);
            }
            return sb.ToString();
        }

        static void RenderTable(StringBuilder sb, string name, DataTable t)
        {
            var rows = t.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).ToList();
            sb.Append('\n').Append("[").Append(name).Append("] ").Append(rows.Count).Append(rows.Count == 1 ? " row" : " rows").Append('\n');
            sb.Append(string.Join(" | ", t.Columns.Cast<DataColumn>().Select(c => c.ColumnName))).Append('\n');
            foreach (var r in rows)
                sb.Append(string.Join(" | ", t.Columns.Cast<DataColumn>().Select(c => Format(r[c])))).Append('\n');
        }

        static string Format(object v)
        {
            if (v == null || v == DBNull.Value) return "";
            var f = v as IFormattable;
            return f != null ? f.ToString(null, CultureInfo.CurrentCulture) : v.ToString();
        }
    }
}
