/*
 * Exports a paid bill as a semicolon-separated text file in code page 857 into the folder given
 * through setParameterValue. send requires setModel to have passed a payment, writes one SATIS
 * line per row, rejects debit, discount and ticket payments, and adds one cash or credit line. The
 * text goes first to a numbered temp file under the application's temp folder, which is then moved
 * into the target folder under a random .txt name. A product whose Plu value is above 12 is
 * refused.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;

namespace lordetra.Pos.Implementations
{
    public class InterIpos : lordetra.Pos.IPos
    {
        private Encoding encoding = getEncoding();

        private static Encoding getEncoding()
        {
            return Encoding.GetEncoding("ibm857");
        }

        public string getParameterName()
        {
            return "Fiş Dizini";
        }

        /// <summary>
        /// Built once for the type: the application folder followed by temp and a trailing
        /// backslash.
        /// </summary>
        private static string appData = lordetra.Data.DataService.getAppDir() + "\\" + "temp" + "\\";

        /// <summary>
        /// Used only to pick target file names.
        /// </summary>
        private Random r = new Random();
        private lordetra.Model.HasOrderData model;
        private lordetra.Data.Payment payment;
        /// <summary>
        /// Target folder; it must be set before send, and getUniqueFileName appends a trailing
        /// backslash to it once.
        /// </summary>
        private string root;
        
        public void send()
        {
            if (payment == null)
            {
                throw new SefException("Ödeme bilgisi olmadan IPOS a bilgi gönderilemez.");
            }
            StringBuilder content = new StringBuilder();
            for (int i = 0; i < model.getData(false).Tables[0].Rows.Count; i++)
            {
                addSale(content, model.getData(false).Tables[0].Rows[i]);
            }
            // These checks run after the rows are formatted but before anything is written, so a
            // rejected payment leaves no file.
            if (payment.Debit > 0)
                throw new SefException("Açık hesap işlemi IPOSa gönderilemez.");
            if (payment.Discount > 0)
                throw new SefException("İskontolu işlem IPOSa gönderilemez.");
            if (payment.Ticket > 0)
                throw new SefException("Ticket işlemi IPOSa gönderilemez.");
            // Cash wins whenever it is positive; any other payment writes the credit line. The
            // amount is passed but both lines are fixed text.
            if (payment.Cash > 0)
            {
                addCachePayment(content, payment.Cash);
            }
            else
            {
                addCreditPayment(content, payment.Credit);
            }

            string sender = getUniqueUserFileName();
            // OpenWrite does not truncate an existing file; the name comes from
            // getUniqueUserFileName, which picks one that does not exist yet.
            FileStream outStream = File.OpenWrite(sender);
            try{
                byte[] bytes = encoding.GetBytes(content.ToString());
                outStream.Write(bytes, 0, bytes.Length);
            }finally{
                outStream.Close();
            }

            // File.Move throws when the target exists, so the name is picked just before the move.
            File.Move(sender, getUniqueFileName());
        }

        /// <summary>
        /// Creates the temp folder if needed and counts up from 100 to the first free name, e.g.
        /// 100_sefim.tmp, then 101_sefim.tmp.
        /// </summary>
        private string getUniqueUserFileName()
        {
            Directory.CreateDirectory(appData);
            int iter = 100;
            while (File.Exists(appData + iter.ToString()  + "_sefim.tmp"))
                iter++;
          
            return appData + iter.ToString()  + "_sefim.tmp";
        }

        private string getUniqueFileName()
        {
            // A folder given without a trailing backslash gets one before file names are built.
            if (!root.EndsWith("\\"))
            {
                root += "\\";
            }
            // A random non-negative number below Int32.MaxValue plus ".txt", drawn again until no
            // file of that name exists.
            string rootName = root + r.Next(Int32.MaxValue).ToString() + ".txt";
            while (File.Exists(rootName))
            {
                rootName = root + r.Next(Int32.MaxValue).ToString() + ".txt";
            }
            return rootName;
        }

        private void addSale(StringBuilder content, DataRow dataRow)
        {
            lordetra.Data.Product product = PosUtil.getProduct(dataRow);
            // Plu serves as the department number here; a value that getInt turns into more than
            // 12 throws.
            if(lordetra.Data.DataService.getInt(product.Plu,0) > 12)
                throw new SefException(product.ProductName + " ürün departman numarası 12 den büyük olamaz.");
            content.Append("SATIS;");
            // Fields follow SATIS: the PLU to width 6 with '0', the row's product name and the
            // product code to width 20 with spaces, the department to width 2 with '0', then
            // quantity and price.
            content.Append(PosUtil.fixLeft(PosUtil.getPlu(product), 6,'0'));
            content.Append(";");
            content.Append(PosUtil.fixRight(lordetra.Data.DataService.getString(dataRow["ProductName"]),20,' '));
            content.Append(";");
            content.Append(PosUtil.fixRight(product.ProductCode, 20, ' '));
            content.Append(";");
            content.Append(PosUtil.fixLeft(product.Plu, 2, '0'));
            content.Append(";");
            content.Append(formatQty(lordetra.Data.DataService.getDecimal(dataRow["Quantity"])));
            content.Append(";");
            content.Append(formatPrice(lordetra.Data.DataService.getDecimal(dataRow["Price"])));
            content.Append(";\r\n");
        }

        private void addCachePayment(StringBuilder content, decimal p)
        {
            content.AppendLine("NAKIT;ORNEK;ŞEFİM;");
        }

        private void addCreditPayment(StringBuilder content, decimal p)
        {
            content.AppendLine("KREDI;01;0000000000000000;ORNEK;ŞEFİM;");
        }

        private string formatQty(decimal p)
        {
            // Rebuilt around a literal '.', so the separator does not depend on the culture; e.g.
            // 1.5 gives "01.500".
            string p0 = p.ToString("00.000");
            return p0.Substring(0, 2) + "." + p0.Substring(3, 3);
        }

        private string formatPrice(decimal p)
        {
            // Same rebuilding: e.g. 12.5 gives "0000012.50".
            string p0 = p.ToString("0000000.00");
            return p0.Substring(0, 7) + "." + p0.Substring(8, 2);
        }

        public void setModel(lordetra.Model.HasOrderData iBillModel, lordetra.Data.Payment p)
        {
            this.model = iBillModel;
            this.payment = p;
        }

        public void setParameterValue(string p)
        {
            root = p;
        }
    }
}
