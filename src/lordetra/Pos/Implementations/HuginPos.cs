/*
 * Hands an order to a Hugin register by writing a text file of fixed-width, comma-separated
 * records into the configured PosGenel directory. setModel stores the order and payment and checks
 * the payment at once, and send validates it again before building output. send writes one sale
 * record per order row, then optional discount, cash and credit records, and saves them under the
 * first unused sip file name in the data subfolder. Each record is a template whose marker runs
 * are filled through PosUtil.put, with money written as the amount times 100, truncated.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using lordetra.Model;
using lordetra.Data;
using lordetra.Controller;
using System.IO.Ports;

namespace lordetra.Pos.Implementations
{
    public class HuginPos : IPos
    {
        /// <summary>
        /// Replaced through setParameterValue; getUniqueFileName appends a directory separator when
        /// the value lacks one.
        /// </summary>
        private String posGenelPath = @"c:\posgenel\";
        private string fileContent;
        private HasOrderData model;
        private Payment payment;

        /// <summary>
        /// A null payment throws SefException; otherwise PaymentFactory.checkPaymentIsEnough
        /// decides whether the payment covers the order.
        /// </summary>
        private void checkPayment()
        {
            if (payment == null) throw new SefException("Ödeme belirtiniz.");
            PaymentFactory.checkPaymentIsEnough(payment, model);
        }

        private string formatCash(decimal p, int i)
        {
            string priceString = formatTL(p);
            string pattern = "1,XXXXX,09,NAK,            ,  00000PPPPP";
            // The amount fills the five P characters, left-padded with zeros, so 12.50 becomes
            // "1250" and then "01250"; a longer value keeps only its leftmost five digits.
            pattern = PosUtil.put(pattern, 'P', priceString);
            pattern = PosUtil.put(pattern, 'X', i.ToString());
            return pattern;
        }

        private string formatCredit(decimal p, int i)
        {
            string priceString = formatTL(p);
            String pattern = "1,XXXXX,10,KRD,00        01,  00000PPPPP";
            pattern = PosUtil.put(pattern, 'P', priceString);
            pattern = PosUtil.put(pattern, 'X', i.ToString());
            return pattern;
        }

        private string formatDiscount(decimal p, int lineNo)
        {
            string priceString = formatTL(p);
            // In this template the amount is marked with 'A' instead of 'P'.
            string pattern = "1,XXXXX,06,IND,TOP 0001 %--,  00000AAAAA";
            pattern = PosUtil.put(pattern, 'A', priceString);
            pattern = PosUtil.put(pattern, 'X', lineNo.ToString());
            return pattern;
        }



        /// <summary>
        /// Miktarlari virgülden sonraki iki hane gösterecek _sekilde olsun._Yazicida genel ayarlar bu şekilde yazmaliyız.
        /// </summary>
        /// <param name="price"></param>
        /// <returns></returns>
        public static string formatSales(decimal qty, decimal price, String plu, int orderNo)
        {
            String qtyString = qty.ToString(CultureInfo.InvariantCulture);
            String priceString = formatTL(price);
            // Example: for qty 1.5, the integer part "1" fills QQ as "01" and floor(0.5 × 1000) =
            // 500 fills GGG, giving "01.500"; digits beyond the third decimal are dropped.
            String qtyLvl1String = Convert.ToInt32(Decimal.Floor(qty)).ToString();
            String qtyLvl2String = Convert.ToInt32(Decimal.Floor((qty - Decimal.Floor(qty)) * 1000)).ToString();
            string pattern = "1,OOOOO,04,SAT,QQ.GGGLLLLLL,0100000PPPPP";
            pattern = PosUtil.put(pattern, 'P', priceString);
            pattern = PosUtil.put(pattern, 'Q', qtyLvl1String);
            pattern = PosUtil.put(pattern, 'G', qtyLvl2String);
            // The PLU fills six characters: shorter values get leading zeros, and longer ones are
            // cut to their first six.
            pattern = PosUtil.put(pattern, 'L', plu);
            pattern = PosUtil.put(pattern, 'O', orderNo.ToString());
            return pattern;
        }

        private static string formatTL(decimal price)
        {
            // Truncates rather than rounds, so 12.345 gives "1234".
            return Convert.ToInt32(Decimal.Floor(price * 100)).ToString();
        }

        public string getParameterName()
        {
            return "PosGenel Dizini:";
        }

        private string getPlu(DataRow row)
        {
            return PosUtil.getPlu(row);
        }


        private string getUniqueFileName()
        {
            if (String.IsNullOrEmpty(posGenelPath))
                throw new SefException("Pos Genel dizini belirtilmemiş.");
            if (!posGenelPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                posGenelPath = posGenelPath + Path.DirectorySeparatorChar.ToString(); ;
            int i = 1;
            // Names run sip00010001.dat, sip00020001.dat and so on, and the first one not present
            // on disk is returned.
            String tmp = posGenelPath + @"data\sip" + i.ToString("0000") + @"0001.dat";
            while (File.Exists(tmp))
            {
                i++;
                tmp = posGenelPath + @"data\sip" + i.ToString("0000") + @"0001.dat";
            }
            return tmp;

        }

        public void send()
        {
            // An order with no rows writes no file and skips the payment checks.
            if (model.getData(false).Tables[0].Rows.Count == 0)
                return;

            validatePayment();

            fileContent = "";
            int i = 0;

            for (i = 0; i < model.getData(false).Tables[0].Rows.Count; i++)
            {
                DataRow row = model.getData(false).Tables[0].Rows[i];

                string plu = getPlu(row);
                // These direct casts need non-null decimal values in Price and Quantity; any other
                // type throws InvalidCastException.
                decimal price = (decimal)row["Price"];
                decimal qty = (decimal)row["Quantity"];

                fileContent += formatSales(qty, price, plu, i);
                fileContent += "\r";
            }

            // Example with 3 rows: the sales records use numbers 0 to 2, then discount gets 4,
            // cash 5 and credit 6; each number is reserved even when its record is left out.
            i++;

            if (payment.Discount > 0)
            {
                fileContent += formatDiscount(payment.Discount, i);
                fileContent += "\r";
            }

            i++;

            if (payment.Cash > 0)
            {
                fileContent += formatCash(payment.Cash, i);
                fileContent += "\r";
            }

            i++;

            if (payment.Credit > 0)
            {
                fileContent += formatCredit(payment.Credit, i);
                fileContent += "\r";
            }

            String fileName = getUniqueFileName();
            StreamWriter sw = System.IO.File.CreateText(fileName);
            sw.Write(fileContent);
            sw.Close();
        }


        /// <summary>
        /// Tüm ödeme tiplerine bakarak tutarla karsilastirip ödemenin yeterli olup olmadigini bakar.
        /// </summary>
        private void validatePayment()
        {
            if (payment == null)
                throw new SefException("POS: Ödeme belirtilmemiş.");
            // The discount total is added back before comparing, so discounts count toward
            // covering the order total.
            decimal total = payment.getTotal() + payment.getDiscountTotal() - payment.Debit - payment.Ticket;
            if (payment.Debit > 0)
                throw new SefException("POS: Açık hesap ödeme türüne fiş kesilemez.");
            if (payment.Ticket > 0)
                throw new SefException("POS: Ticket ödeme türüne fiş kesilemez.");
            // A shortfall of up to 0.01 is tolerated: a model total of 100.00 against a covered
            // 99.99 passes.
            if ((model.getTotal() - total) > 0.01M)
            {
                //yetersiz odeme hatasi
                throw new SefException("POS: Ödeme yetersiz.");
            }
        }

        public void setModel(HasOrderData iBillModel, lordetra.Data.Payment p)
        {
            this.model = iBillModel;
            this.payment = p;
            // Checking here makes an invalid payment fail before send; PosFactory.sendToDefaultPos
            // catches the resulting SefException and shows it.
            checkPayment();
        }

        public void setParameterValue(string p)
        {
            this.posGenelPath = p;
        }
    }
}
