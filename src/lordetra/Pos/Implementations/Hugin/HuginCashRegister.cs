/*
 * Sends the current bill to a cash register over a serial port as pairs of a PLU code and a price.
 * setParameterValue sets the port name and setModel the bill; send opens the port, turns each row
 * into a PLU and a price in hundredths, and merges rows with the same PLU when brief mode is on.
 * Each pair is then written as ASCII lines with a pause after each line. Rows with a zero or
 * negative price are left out, and the port is closed even when a write fails.
 */
using System;
using System.IO.Ports;
using System.Text;
using lordetra.Data;
using System.Data;
using System.Collections.Generic;

namespace lordetra.Pos.Implementations.Hugin
{
    public class HuginCashRegister : lordetra.Pos.IPos
    {
        private SerialPort serialPort;
        private lordetra.Model.HasOrderData model;
        String port = "COM1";
        /// <summary>
        /// Read once when the object is built, so a later change of the feature needs a new
        /// instance.
        /// </summary>
        bool isBriefModeEnabled = lordetra.Model.FeatureManager.getInstance().isBriefPosModeEnabled();

        /// <summary>
        /// Reused between send calls and cleared at the start of each one.
        /// </summary>
        List<Plu> list = new List<Plu>();
 
        public HuginCashRegister()
        {
            
        }

        public void setParameterValue(string p)
        {
            this.port = p;
        }

        public void setModel(lordetra.Model.HasOrderData iBillModel, lordetra.Data.Payment p)
        {
            this.model = iBillModel;
        }

        public void send()
        {
            string pluString = "1";
            decimal priceDecimal = 1;
            serialPort = new SerialPort(port);
            try
            {
                // When the port cannot be opened a message is shown and nothing is sent.
                serialPort.Open();
            }
            catch (Exception e)
            {
                lordetra.Model.MsgBox.Show(string.Format(i18n.i18n.t("Seri port {0} açılamadı.\n {1}"), port, e.Message));
                return;
            }
            this.list.Clear();
            try
            {               
                foreach (DataRow row in model.getData(false).Tables[0].Rows)
                {
                    getPlu(row, ref pluString, ref priceDecimal);                                   
                    if (priceDecimal > 0) addPlu(pluString, priceDecimal);
                   
                }
                for (int i = 0; i < list.Count; i++)
                { 
                    sendPlu(list[i].pluString, GetPriceString(list[i].priceDecimal));
                }
            }
            finally
            {
                serialPort.Close();
            }                            
        }

        private void addPlu(String pluString, decimal priceDecimal)
        {     				
            // Brief mode adds the price to the first entry with an equal PLU text (ordinal match),
            // keeping its place; otherwise every row gets its own entry.
            if (isBriefModeEnabled)
            {				
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].pluString.Equals (pluString))
                    {
                        list[i].priceDecimal += priceDecimal;
                        return;
                    }
                }
            }						 				
            list.Add(new Plu(pluString, priceDecimal));		
        }

        /// <summary>
        /// A product without a PLU gets "1" after a message. The price is quantity times unit price
        /// times 100, e.g. 2 × 12.50 gives 2500; the ref parameter named priceString carries that
        /// decimal.
        /// </summary>
        private void getPlu(DataRow row, ref string pluString, ref decimal priceString)
        {
            int productId = DataService.StringToInt(row["ProductId"].ToString());

            Product product = DataService.get().getProductById(productId);

            pluString = product.Plu;

            if(string.IsNullOrEmpty(pluString))
            {
                lordetra.Model.MsgBox.Show(i18n.i18n.t("{0} ürününe ait PLU kodu girilmemiş, 1 nolu PLU olarak gönderilecektir.",product.ProductName));
                pluString = "1";
            }

            string quantity = row["Quantity"].ToString();
            string unitPriceString = row["Price"].ToString();
            decimal result = DataService.StringToDecimal(quantity) * DataService.StringToDecimal(unitPriceString)* 100;
            
            priceString = result;
        }

        private string GetPriceString(decimal price)
        {
            // Converts to double and floors to a whole number, e.g. 2500.7 gives "2500".
            string pricestring = ((int)Math.Floor(Convert.ToDouble(price))).ToString();
            return pricestring;
        }

        private void sendPlu(string pluString, string priceString)
        {
            // Each value ends with "\n\r" and is followed by a 500 ms pause, so a bill of n
            // entries takes about n seconds to send.
            byte[] data = Encoding.ASCII.GetBytes(pluString + "\n\r");
            serialPort.Write(data, 0, data.Length);
            System.Threading.Thread.Sleep(500);
            byte[] data2 = Encoding.ASCII.GetBytes(priceString + "\n\r");
            serialPort.Write(data2, 0, data2.Length);
            System.Threading.Thread.Sleep(500);
        }
   
        public string getParameterName()
        {
            return "Seri Port(COM1, COM1 eg.):";
        }

        /// <summary>
        /// Mutable pair, so brief mode can add to priceDecimal in place.
        /// </summary>
        private class Plu
        {

            public String pluString;

            public decimal priceDecimal;


            public Plu(String pluString, decimal priceDecimal)
            {
                this.pluString = pluString;
                this.priceDecimal = priceDecimal;
            }
        }
    }
}
