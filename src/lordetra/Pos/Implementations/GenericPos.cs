/*
 * Sends the lines of an order to a cash register over a serial port as 13-digit ASCII records.
 * send opens the port, skips rows priced under 0.01, and uses getPlu to resolve each row's PLU and
 * quantity. It collects the results with addPlu, which merges equal PLUs in brief mode. Each entry
 * is then written as the 7-character PLU, a 5-digit quantity and a check digit, followed by a
 * carriage return and a configurable pause. setModel must be called before send; the payment it
 * receives is not used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Text;
using System.Threading;
using lordetra.Controller;
using lordetra.Data;
using lordetra.Model;

namespace lordetra.Pos.Implementations
{
    /// <summary>
    /// Miktarlari virgülden sonraki iki hane gösterecek _sekilde olsun._Yazicida genel ayarlar bu şekilde yazmaliyız.
    /// </summary>
    public class GenericPos : IPos
    {
        private string port = "COM1";
        private SerialPort serialPort;
        private HasOrderData model;

        /// <summary>
        /// Read once per instance; when true, addPlu sums the quantities of rows with the same PLU
        /// into one record instead of sending one record per row.
        /// </summary>
        private bool isBriefModeEnabled = FeatureManager.getInstance().isBriefPosModeEnabled();

        class Plu
        {
            public string pluString;
            public decimal qty;

            public Plu(string pluString, decimal qty)
            {
                this.pluString = pluString;
                this.qty = qty;
            }
        };

        List<Plu> list = new List<Plu>();

        public void setParameterValue(string p)
        {
            this.port = p;
        }

        public void setModel(lordetra.Model.HasOrderData iBillModel, lordetra.Data.Payment p)
        {
            this.model = iBillModel;
        }

        /// <summary>
        /// Pause in milliseconds after each written record, read once for the class from the local
        /// "Generic.Delay" setting, with 200 as the fallback.
        /// </summary>
        static int delay= DataService.getInt(DataService.getLocalSettings().getValue("Generic.Delay", "200"),200); 
        public void send()
        {

            decimal qty;
            qty = 0;
            // Both values are overwritten by getPlu for every row before use; qty is set to 0 for
            // products without a valid PLU, so the qty > 0 test drops them.
            string plu = "1";

            serialPort = new SerialPort(port);
            try
            {
                serialPort.Open();
            }
            catch (Exception exception)
            {
                MsgBox.Show(string.Format(i18n.i18n.t("Seri port {0} açılamadı.\n {1}"), port, exception.Message));
                return;
            }

            // The list is an instance field, so it is emptied here to keep entries from an earlier
            // send from being written again.
            list.Clear();
            try
            {
                foreach (DataRow row in model.getData(false).Tables[0].Rows)
                {
                    decimal price = DataService.getDecimal(row["Price"], 0);
                    if (price < 0.01M)
                        continue;

                    getPlu(row, ref plu, ref qty);
                    if (qty > 0)
                        addPlu(plu, qty);
                }

                for (int i = 0; i < list.Count; i++)
                {
                    // GetQtyString runs inside this loop, so if it throws for one entry, the
                    // earlier entries have already been written to the port; the finally block
                    // still closes it.
                    sendPlu(list[i].pluString, GetQtyString(list[i].qty));

                }
            }
            finally
            {
                serialPort.Close();
            }

        }

        private void addPlu(string pluString, decimal qty)
        {
            if (isBriefModeEnabled)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].pluString.Equals(pluString))
                    {
                        list[i].qty += qty;
                        return;
                    }
                }
            }
            list.Add(new Plu(pluString,qty));

        }

        /// <summary>
        /// Accepts only a PLU of exactly 7 characters; an empty or wrong-length PLU shows a message
        /// naming the product and yields quantity 0.
        /// </summary>
        private void getPlu(DataRow row, ref string pluString, ref decimal qty)
        {
            int productId = DataService.StringToInt(row["ProductId"].ToString());
            lordetra.Data.Product p = DataService.get().getProductById(productId);
            pluString = p.Plu;
            if (string.IsNullOrEmpty(pluString))
            {
                MsgBox.Show(i18n.i18n.t("{0} ürününe ait barkod girilmemiş, Bu ürün kasaya gönderilmeyecektir.", new object[] { p.ProductName }));
                qty = 0;
            }
            else if (pluString.Length != 7)
            {
                MsgBox.Show(i18n.i18n.t("{0} ürününe ait barkod hatalı. Barkodlar 7 karakter boyunda olmalıdır. Kasaya gönderilmeyecektir. Hatalı olan barkod: {1}", new object[] { p.ProductName, pluString }));
                qty = 0;
            }
            else
                qty = DataService.getDecimal(row["Quantity"]);
        }

        private string GetQtyString(decimal d)
        {
            // A quantity of 1000 or more needs a fourth integer digit, so a plain Exception is
            // thrown, which PosFactory.sendToDefaultPos does not catch because it handles only
            // SefException.
            if (d >= 1000) throw new Exception("Miktar çok büyük.");
            // Example: 12.5 formats as "012.50"; the last six characters are kept and the
            // separator at index 3 is removed, giving "01250", which is two implied decimals in
            // five digits.
            string tmp = d.ToString("000.00");
            tmp = tmp.Substring(tmp.Length - 6);
            return tmp.Remove(3, 1); ;
        }

        public string CalculateChecksumDigit(string sTemp)
        {
            int iSum = 0;
            int iDigit = 0;
            // Calculate the checksum digit here.
            for (int i = sTemp.Length; i >= 1; i--)
            {
                iDigit = Convert.ToInt32(sTemp.Substring(i - 1, 1));
                //This appears to be backwards but the 
                //EAN-13 checksum must be calculated this way.
                if (i % 2 == 0)
                {  // odd        
                    iSum += iDigit * 3;
                }
                else
                {// even
                    iSum += iDigit * 1;
                }
            }

            // Example: for "12", position 2 holds 2 weighted 3 and position 1 holds 1 weighted 1,
            // so the sum is 7 and the digit is (10 - 7) % 10 = 3; a sum ending in 0 gives 0, not
            // 10.
            int iCheckSum = (10 - (iSum % 10)) % 10;

            return iCheckSum.ToString();
        }

        private void sendPlu(string pluString,string qstr)
        {
            string toSend = pluString+qstr;
            // The 7 PLU characters plus 5 quantity digits make 12 digits, and the check digit
            // completes the 13; a non-digit character in the PLU makes Convert.ToInt32 throw.
            toSend = toSend + CalculateChecksumDigit(toSend);
            byte[] buffer = Encoding.ASCII.GetBytes(toSend + "\r");
            serialPort.Write(buffer, 0, buffer.Length);
            Thread.Sleep(delay);
        }

        public string getParameterName()
        {
            return "Seri Port(COM1, COM1 eg.):";
        }
    }
}
