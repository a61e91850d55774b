/*
 * Holds the print options of one design folder and keeps them there in printOptions.config as XML.
 * The path constructor loads the saved values or, without a file, fills defaults: all pages,
 * collated, one copy, the system default printer. The public fields are what XmlSerializer writes,
 * and the parameterless constructor lets the serializer create instances without reading any file.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace dortarel.Printing
{
    public class FrxPrintOptions
    {
        private string designsPath;

        public FrxPrintOptions(String designsPath)
        {
            this.designsPath = designsPath;
            new FileEvents().LoadSettings(this, designsPath);
        }
        public FrxPrintOptions()
        {

        }

        public String ReportFileName;
        public Boolean Collate;
        public int Copies;
        public String PageNumbers;
        public String Printer;
        public Boolean Reverse;
        public Boolean AllPagesSelected;

        /// <summary>
        /// A new PrinterSettings carries the default printer's name; if reading it throws, an empty
        /// name is returned.
        /// </summary>
        public string getDefaultPrinterName()
        {
            string printerName = null;
            System.Drawing.Printing.PrinterSettings settings = new System.Drawing.Printing.PrinterSettings();
            try
            {
                try
                {
                    printerName = settings.PrinterName;
                }
                catch
                {
                    printerName = "";
                }
            }
            finally
            {
                settings = null;
            }
            return printerName;
        }
        public void SaveSettings()
        {
            new FileEvents().SaveSettings(this, designsPath);
        }
    }
    internal class FileEvents
    {
        public void SaveSettings(FrxPrintOptions fpo, String designsPath)
        {
            XmlSerializer ser = new XmlSerializer(fpo.GetType());
            // OpenOrCreate keeps an existing file, so SetLength(0) empties it first; otherwise a
            // shorter XML would leave the old file's tail behind.
            FileStream fs = new FileStream(designsPath + "\\printOptions.config", FileMode.OpenOrCreate);
            fs.SetLength(0);
            ser.Serialize(fs, fpo);
            fs.Close();
        }
        public void LoadSettings(FrxPrintOptions fpo, String designsPath)
        {
            if (File.Exists(designsPath + "\\printOptions.config"))
            {
                XmlSerializer ser = new XmlSerializer(fpo.GetType());
                FileStream fs = new FileStream(designsPath + "\\printOptions.config", FileMode.OpenOrCreate);
                // Fields are copied one by one because the deserialized object is a separate
                // instance and fpo is the one the caller holds.
                FrxPrintOptions fpoLoaded = (FrxPrintOptions)ser.Deserialize(fs);
                fpo.AllPagesSelected = fpoLoaded.AllPagesSelected;
                fpo.Collate = fpoLoaded.Collate;
                fpo.Copies = fpoLoaded.Copies;
                fpo.PageNumbers = fpoLoaded.PageNumbers;
                fpo.Printer = fpoLoaded.Printer;
                fpo.ReportFileName = fpoLoaded.ReportFileName;
                fpo.Reverse = fpoLoaded.Reverse;
                fs.Close();
            }
            else
            {
                fpo.AllPagesSelected = true;
                fpo.Collate = true;
                fpo.Copies = 1;
                fpo.PageNumbers = "";
                fpo.Printer = fpo.getDefaultPrinterName();
                fpo.ReportFileName = "";
                fpo.Reverse = false;
            }
        }
    }
}
