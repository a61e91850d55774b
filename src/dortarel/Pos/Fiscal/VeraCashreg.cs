/*
 * Sends sales to a Vera device through native functions in veraLink.dll. send flattens the
 * compressed order rows and the payment into one semicolon-separated text and passes it to
 * SendToVera. It then writes the tender amounts the device returns back into the Payment. start
 * checks the VERA_FUNCTION license before calling initVera, and stop calls closeVera; cancels,
 * table totals and expense slips are not handled.
 */
using System;
using System.Runtime.InteropServices;
using lordetra.Log;
using lordetra.Data;
using System.Data;
using dortarel.Model.License;

using lordetra.Model;

namespace dortarel.Pos.Fiscal
{
    class VeraCashreg : ICashReg
    {
        [DllImport("veraLink.dll")]
        static extern private string SendToVera(
            bool satisTuruFis, //true ise fis yazdirilir. false ise sadece vera'ya gider.
            string astr//fatura bilgileri
            );


        [DllImport("veraLink.dll")]
        public static extern void initVera();
        [DllImport("veraLink.dll")]
        public static extern void closeVera();

        [DllImport("veraLink.dll")]
        static extern private bool veraCihazEslestir();

       [DllImport("veraLink.dll")]
        static extern private int getSonReferansNo();

        public void cancelBelge(IBillModel bm, System.Data.DataRow row, string reason)
        {
            
        }

        /// <summary>
        /// The payload has one "dept;name;qty;price" line per row, then
        /// "cash;credit;discount;debit;flag;ticket" with flag 1 when debit is positive. For
        /// example, 25 cash alone gives "25.00;0.00;0.00;0.00;0;0.00" followed by ";;". A debit
        /// sale appends the invoice number, or A00001 when blank, plus the customer's tax number.
        /// Otherwise a nonempty IdentificationNo is appended the same way before ";;".
        /// </summary>
        public void send(lordetra.Model.IBillModel bm, lordetra.Data.Payment p)
        {
            System.Data.DataTable dt = lordetra.Model.OrderCompressor.compress(((lordetra.Model.HasOrderData)bm).getData(false).Tables[0], true, "1=1");
            string satir = "";
            foreach (DataRow row in dt.Rows)
            {
                satir += addSale(row);
                satir+="\r\n";
            }
            satir += fmtMon(p.Cash) + ";" + fmtMon(p.Credit) + ";" + fmtMon(p.Discount) + ";" + fmtMon(p.Debit) + (p.Debit>0?";1;":";0;")+fmtMon(p.Ticket);
            if (p.Debit > 0)//Cari kesiliyor
            {
                // The customer is matched by name, and no match throws FiscalError before anything
                // is sent.
                System.Data.DataRow row = DataService.get().findCustomerByName(p.getCustomerName());

                if (row == null)
                {
                    throw new dortarel.Pos.Fiscal.FiscalError("Fatura kesilecek cari bulunamadi." + p.getCustomerName());
                }

                Customer c = (Customer)DataRowMapper.mapRowToObject(row, new Customer());

                // Only 10- or 11-character tax numbers are accepted; any other length throws
                // before sending.
                if (c.TaxNumber.Length == 10 || c.TaxNumber.Length == 11)
                {
                    satir += ";" + (string.IsNullOrWhiteSpace(p.InvoiceNo)?"A00001":p.InvoiceNo) + ";" + c.TaxNumber;
                }
                else
                {
                    throw new dortarel.Pos.Fiscal.FiscalError("Gecersiz tckimlik no. Cari kart uzerinde 11 hane TCKIMLIK \r\nveya 10 hane VERGINUMARASI girilmelidir.");
                }

            }else
            {
                if (!string.IsNullOrEmpty(p.IdentificationNo))
                {
                    satir += ";" + (string.IsNullOrWhiteSpace(p.InvoiceNo) ? "A00001" : p.InvoiceNo)+";"+p.IdentificationNo;
                }

                satir+=";;";

            }
            LogManager.log("Sending sale" + bm.getTotal() + " CashierId:? Pwd:? Payment data:Discount:" + p.getDiscountTotal() + " Cash:" + p.Cash + " Credit:" + p.Credit + " Ticket:" + p.Ticket+" Debit:"+p.Debit + "\r\n******START****\r\n"+satir+"\r\n******END******");

            decimal tickedOdemeTutar = p.Ticket;
            if (tickedOdemeTutar > 0)
            {
                LogManager.log("DIKKAT: giden bilgi ticket. Kasadan ne gelirse gelsin ben ticket tahsil edildi diye kaydedicem.");
            }
            bool satisTuruFis=string.IsNullOrEmpty(p.IdentificationNo);//bu false ise faturaya gonderilmis sayilir. Nota donusur
            string res=SendToVera(satisTuruFis, satir);

            LogManager.log("Vera Geri Donus:\r\n****START*****\r\n" + res+"\r\n******END******\r\n");
            // The reply is split on ';'. Field 5 must be "0", or its value is thrown as a
            // FiscalError and the Payment is left unchanged.
            string[] rs = res.Split(';');
            if (rs[5] !="0")
            {
                LogManager.log("Vera şu kodu döndürdü:" + rs[5]);
                throw new FiscalError(rs[5]);
            }
           
            // When a ticket was sent, the reply's amounts are ignored and the ticket amount is
            // kept. Otherwise cash and credit come from fields 0 and 1, and the ticket is zeroed.
            if (tickedOdemeTutar > 0)
            {
                LogManager.log("DIKKAT: giden bilgi ticket idi o yuzden gelen odeme bilgisini dikkate almiyorum.");
                p.Ticket = tickedOdemeTutar;
            }
            else
            {
                p.Cash = DataService.getDecimal(rs[0]);
                p.Credit = DataService.getDecimal(rs[1]);
                p.Ticket = 0;//ne vera ne kasa tickette donmuyor.cunku. sadece eticaret'te geliyor. Ancak artik eticaret ayri yazilacak
                if ("1".Equals(rs[4])) //banka toplami
                    p.Debit = DataService.getDecimal(rs[3]);
            }
            
        }

        public void sendAdvance(lordetra.Data.Payment p)
        {

        }

        private int getDepId(DataRow row)
        {
            int productId = DataService.getInt(row["ProductId"], -1);
            Product p = DataService.get().getProductById(productId);
            return DataService.getInt(p.Plu,1);
        }

        /// <summary>
        /// Names longer than 20 characters are cut to 20. Quantity is written with three decimals
        /// and price with two, both in invariant culture, so 2 at 12.5 in department 3 gives
        /// "3;name;2.000;12.50".
        /// </summary>
        private string addSale(DataRow row)
        {
            string saleDescription = DataService.getString(row["ProductName"]);
            if (saleDescription.Length > 20) saleDescription = saleDescription.Substring(0, 20);
            decimal salePrice = DataService.getDecimal(row["Price"],1);
            decimal saleQuantity = DataService.getDecimal(row["Quantity"],1);
            int departmentCode = getDepId(row);

            String ret = departmentCode + ";" + saleDescription + ";" + fmtQty(saleQuantity)+ ";" + fmtMon(salePrice);

            return ret;
        }
        private string fmtQty(decimal qty)
        {
            return qty.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
        }

        private string fmtMon(decimal qty)
        {
            return qty.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }

        public string izBirak(string p1, decimal p2)
        {
            LogManager.log("Vera Izbirak:" + p1 + " tutar:" + p2);
            return "vera";
        }

        /// <summary>
        /// Returns false when the license check gives null or a failed status, showing its message
        /// or a not-found text. If the license belongs to another product, it shows a message and
        /// ends the process with exit code -1. Only a valid VERA_FUNCTION license reaches initVera.
        /// </summary>
        public bool start()
        {
            bool started = true;
            LicenseStatusResult res = LicenseManager.LicenseCotnrol(PRODUCT.VERA_FUNCTION, "");
            if ((res == null || !res.Status))
            {
                started = false;
                MsgBox.Show(!(res == null || res.Status) ? i18n.i18n.t("ÖKC Lisans:\n {0}", res.Message) : i18n.i18n.t("ÖKC Lisans:\nLisans Bulunamadı"));
            }
            else if (res != null && res.UrunId != (int)PRODUCT.VERA_FUNCTION)
            {
                MsgBox.Show(i18n.i18n.t("{0} Lisans Oluşturuldu \n Programı çalıştırabilmek için lütfen {1} lisansınızı giriniz", (PRODUCT)res.UrunId, PRODUCT.VERA_FUNCTION));
                started = false;
                Environment.Exit(-1);
            }
            else
            {
                LogManager.log("Trying to init vera...");
                initVera();
                LogManager.log("initialized");
            }
            return started;
        }

        public void stop()
        {
            LogManager.log("Trying to close vera...");
            closeVera();
            LogManager.log("closed");
        }

        public void sendGiderPusulasi(lordetra.Model.IBillModel bm, lordetra.Data.Payment p)
        {
            throw new SefException("Gider pusulasi özelliği Vera kasalarda bulunmamaktadir.");
        }

        /// <summary>
        /// Calls through ICashReg throw NotSupportedException, while the public izBirak only logs
        /// and returns "vera".
        /// </summary>
        void ICashReg.izBirak(string tableNumber, decimal currentTotal)
        {
            throw new NotSupportedException();
        }

        public string startFis(string table)
        {
            return "vera";
        }

        public VegaIngenicoWrapper.jsonobjects.SatisSonuc sendBaslik(VegaIngenicoWrapper.jsonobjects.Baslik baslikj, string tableNo)
        {
            throw new NotSupportedException();
        }

        public bool hasDebitSupport()
        {
            return true;
        }

        public bool hasOnlineSupport()
        {
            return false;
        }

        public void createIniqueID()
        {
        }

        public void createCash()
        {
        }
    }
}
