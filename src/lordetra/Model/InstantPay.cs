/*
 * Takes immediate payment for an order on a table that has no open bill balance, then saves the
 * order and closes the bill in one pass. The parameter-rich pay overload builds a Payment from the
 * order total and discount and fills in the card or online field. It then hands off to the second
 * pay overload. That overload talks to the cash register, saves and queues the order, and prints
 * or sends the bill. It can also record a Wisnet voucher and an e-adisyon before closing the bill.
 * The hizliSatis field carries the flag from the first overload to the second.
 */
using System;
using System.Windows.Forms;
using lordetra.Controller;
using lordetra.Data;
using lordetra.Pos;
using lordetra.Printing;
using System.Data;
using Wisnet;
using dortarel.Gui;
using dortarel.Pos;

namespace lordetra.Model {
    public class InstantPay {

        public bool hizliSatis = false;

        /// <summary>
        /// Only a table whose current bill total is exactly zero can be paid instantly, so a table
        /// already holding unpaid items is refused.
        /// </summary>
        public bool getIsInstantPayPossible(string tableNumber) {
            BillModel bm = new BillModel();
            bm.setTableNumber(tableNumber);
            bm.getTotal();
            return bm.getTotal() == decimal.Zero;

        }

        /// <summary>
        /// The whole amount goes into a single tender slot chosen by ptype, with the discount in
        /// its own slot. Other enum values leave the payment with no amounts set.
        /// </summary>
        public Payment createPayment(OrderModel orderModel, PaymentType ptype, decimal discountRate, decimal discTotal = 0) {
            decimal total = orderModel.getTotal();
            decimal discount = 0;
            if (discTotal == 0) {
                // With discTotal given, the percentage is ignored. Otherwise a total of 47.35 at
                // rate 10 gives a discount of 4.735.
                discount = total * discountRate / 100;

                // The inner decimal Math.Round uses banker's rounding, so 473.5 becomes 474 and
                // the discount is 4.74. The outer rounding then finds nothing left to round.
                discount = Math.Round(Math.Round(discount * 100) / 100, 2, MidpointRounding.AwayFromZero);
            } else
                discount = discTotal;
            // Continuing the example, 47.35 minus 4.74 gives 42.61 as the paid amount.
            decimal paid = Math.Round(Math.Round((total - discount) * 100) / 100, 2, MidpointRounding.AwayFromZero);
            Payment payment = new Payment();
            payment.setTableNumber(orderModel.getTableNumber().tableNo);
            switch (ptype) {
                case PaymentType.cash:
                    payment.setPaymentInfo(paid, 0, 0, 0, discount, 0, 0, 0, 0, 0, 0, 0);
                    break;
                case PaymentType.credit:
                    payment.setPaymentInfo(0, paid, 0, 0, discount, 0, 0, 0, 0, 0, 0, 0);
                    break;
                case PaymentType.ticket:
                    payment.setPaymentInfo(0, 0, paid, 0, discount, 0, 0, 0, 0, 0, 0, 0);
                    break;
                case PaymentType.online:
                    payment.setPaymentInfo(0, 0, 0, paid, discount, 0, 0, 0, 0, 0, 0, 0);
                    break;
                case PaymentType.debit:
                    payment.setPaymentInfo(0, 0, 0, 0, discount, paid, 0, 0, 0, 0, 0, 0);
                    break;
                default:
                    break;
            }
            return payment;
        }


        public void pay(OrderModel orderModel, ref PaymentType ptype, decimal discountRate, string accountName,
            string paymentGroup, string paymentMethod, decimal discTotal = 0, bool bKasayaGit = true, string okcSeriNo = "", bool hizliSatis = false) {
            // Returns before touching ptype, so the caller's value stays as it was when the table
            // already has a balance.
            if (!getIsInstantPayPossible(orderModel.getTableNumber().tableNo))
                return;
            
            string tableSlip = orderModel.getTableNumber().tableNo;
            string tableGroupNo = orderModel.getTableGroupNo();
            int people = orderModel.getPeople();
            // Only the daily bill number is taken from this header here. The second overload looks
            // the header up again after saving.
            int headerId = DataService.get().getBillHeaderId(tableSlip,tableGroupNo, false, people);
            Payment payment = createPayment(orderModel, ptype, discountRate, discTotal);
            payment.setCustomerName(accountName == null ? "" : accountName);
            payment.DailyBillNumber = DataService.get().getBillHeaderDailyBillNumber(headerId);

            // Must be set before the call below, because the second overload reads this field
            // rather than a parameter.
            this.hizliSatis = hizliSatis;

            // The card or online name is stored only for these three exact group strings; any
            // other group leaves those fields empty.
            if (paymentGroup == "Kredi Kartı") {
                payment.KrediKarti = paymentMethod;
            }
            else if (paymentGroup == "Yemek Kartı") {
                payment.YemekKarti = paymentMethod;
            }
            else if (paymentGroup == "Online") {
                payment.OnlineOdeme = paymentMethod;
            }
            // The type actually derived from the payment amounts replaces the caller's ptype
            // through the ref parameter.
            ptype = pay(orderModel, payment, okcSeriNo, bKasayaGit);
        }

        /// <summary>
        /// Sending to the register comes first, so declining the connection-failure prompt throws
        /// before anything is saved or closed.
        /// </summary>
        public PaymentType pay(OrderModel orderModel, Payment p, string okcSeriNo = "", bool bKasayaGit = true) {
            if (bKasayaGit) {
                bool status = CashReg.send(orderModel, p, null);
                if (!status) {
                    if (YesNoCancelMessageBox.Show (i18n.i18n.t("Cihazınız ile bağlantı sorunu oluştu,\nEğer Ödeme tamamlandı ve Fiş çıktı ise masayı kapatabilirsiniz\nMasayı Kapatmak istiyormusunuz"), "Confirm") != DialogResult.Yes) {
                        throw new System.Exception("Bağlantı Sorunu Giderip Ödeme Almayı Tekrar Deneyiniz");
                    }
                }                
            }
            // The first positive slot wins, in the order cash, credit, ticket. A payment with none
            // of them is reported as debit, whatever its online amount.
            PaymentType type = (p.Cash > 0) ? PaymentType.cash : ((p.Credit > 0) ? PaymentType.credit : ((p.Ticket > 0) ? PaymentType.ticket : PaymentType.debit));
            
            
            orderModel.SaveOrder();

            if (FeatureManager.getInstance().isInstantPayCoinModEnabled()) {
                PrintQueue.addProductCoins(orderModel.getOrderId());
            }
            if (FeatureManager.getInstance().isInstantPayPrintToKitchen()) {
                PrintQueue.addOrder(orderModel);
            }

            string tableSlip = orderModel.getTableNumber().tableNo;
            string tableGroupNo = orderModel.getTableGroupNo();
            int people = orderModel.getPeople();
            // Looked up after SaveOrder, so it refers to the header the saved order belongs to.
            int headerId = DataService.get().getBillHeaderId(tableSlip,tableGroupNo, false, people);

            // The bill model is reloaded from the table after the in-memory order is cleared.
            // Totals and the printed bill then come from stored data.
            orderModel.ClearOrder();
            BillModel bm = new BillModel();
            bm.setTableNumber(orderModel.getTableNumber().tableNo);
            bm.getData(false);
            decimal total = bm.getTotal();

            if (hizliSatis) {
                string WisnetAktif = DataService.get().getNamedValueDef("WisnetAktif", "False");
                if (WisnetAktif == "True") {
                    string grupadi = DataService.getLocalSettings().getValue("WisnetGrupAdi", "");
                    string wisneturl = DataService.getLocalSettings().getValue("WisnetUrl", "");
                    string wisnettoken = DataService.getLocalSettings().getValue("WisnetToken", "");
                    // The hour count is parsed with int.Parse, so a non-integer setting throws
                    // here; without a setting the voucher lasts 4 hours.
                    string billHours = DataService.getLocalSettings().getValue("WisnetHours", "4");



                    // Takes the date of the first bill row as the voucher start; a bill with no
                    // rows would throw at Rows[0].
                    DataRow dr = bm.getData(false).Tables[0].Rows[0];

                    DateTime pDateStart = DateTime.Parse(dr["Date"].ToString());
                    DateTime pDateEnd = pDateStart.AddHours(int.Parse(billHours));

                    string vStart = pDateStart.ToString("yyyy/MM/dd HH:mm");
                    string vEnd = pDateEnd.ToString("yyyy/MM/dd HH:mm");

                    Wisnet.WisnetService.setCompanyToken(grupadi, wisnettoken, wisneturl);
                    string vCode = WisnetService.VoucherSave(headerId, vStart, vEnd);
                    // The voucher code is kept as a named value keyed by the header id, and
                    // nothing is stored when the service returns null.
                    if (vCode != null)
                        DataService.get().setNamedValue("HeaderId_" + headerId.ToString(), vCode);
                }
            }
            
            // With printing allowed the user is asked first; without it the bill is queued with no
            // question.
            if (FeatureManager.getInstance().isInstantPayBillModEnabled()) {
                if (FeatureManager.getInstance().isAllowPrintInstantPay()) {
                    if (YesNoMessageBox.Show(i18n.i18n.t("Adisyon yazdırılsın mı?"), "Confirm") == DialogResult.Yes) {
                        PrintQueue.addBillWithDiscount(bm, p.Discount);
                    }
                } else
                    PrintQueue.addBillWithDiscount(bm, p.Discount);
            } 
            if (FeatureManager.getInstance().isSendToPosAutoModEnabled()) {
                PosFactory.sendToDefaultPos(bm, p);
            }


            bool isEADisyonAktif = FeatureManager.getInstance().isEAdisyonAktif();
            string eFaturaNo = "";

            if(isEADisyonAktif) {
                // Nihai tüketici için cari tanımlı olmayan masalara cari atama yapılıyor. 
                if (p.Debit == 0 && string.IsNullOrEmpty(orderModel.getTableNumber().customerName)) {
                    DataService.get().setPreAssignedCust(tableSlip, "Nihai Tüketici", "");
                    orderModel.getTableNumber().customerName = "Nihai Tüketici";
                } else if (p.getCustomerName() != "") {
                    orderModel.getTableNumber().customerName = p.getCustomerName();
                }                

                string lClAccCd = DataService.get().getNamedValue($"PRE_CUSTID_{tableSlip}");
                if (!string.IsNullOrEmpty(lClAccCd))
                    DataService.get().vePosFaturaCariKontrol(int.Parse(lClAccCd));

                // An ETTN number is needed only when the e-invoice provider check reports false.
                // An existing number stored for the table is reused.
                if (FeatureManager.getInstance().isEFaturaServisSaglayiciVega() == false) {
                    eFaturaNo = FeatureManager.getInstance().GetTableEFaturaETTNNumber(orderModel.getTableNumber().tableNo);
                    // If the input box is cancelled, a warning is shown and the e-receipt is not
                    // recorded.
                    if (eFaturaNo == "") {
                        dortarel.Model.InputBoxResult ret = dortarel.Model.InputBox.Show(i18n.i18n.t("EFatura/EArşiv ETTN numarası girmelisiniz"), null);
                        if (ret.ReturnCode != DialogResult.OK) {
                            MessageBox.Show("EFatura/EArşiv ETTN numarası girmeden EAdisyon tamamlanamaz.");
                            isEADisyonAktif = false;
                        }
                        // The entered text is stored for the table even after a cancel, though the
                        // e-adisyon step below is then skipped for this payment.
                        eFaturaNo = ret.Text;
                        FeatureManager.getInstance().SetTableEFaturaETTNNumber(orderModel.getTableNumber().tableNo, eFaturaNo);
                    }
                }
            }
            // The bill is closed between the two e-adisyon stages, so the ETTN prompt happens
            // before closing and the record is written after.
            bm.closeBill(p, false);
            if (isEADisyonAktif) {
                string lClAccCd = DataService.get().getNamedValue($"PRE_CUSTID_{orderModel.getTableNumber().tableNo}");
                if (!string.IsNullOrEmpty(lClAccCd))
                    DataService.get().vePosFaturaCariKontrol(int.Parse(lClAccCd));

                // A positive id means a record was written, and only then is it sent on.
                int id = DataService.get().vePosEAdisyonKaydet(headerId, orderModel.getTotal(), okcSeriNo, orderModel.getTableNumber().customerName, eFaturaNo, lClAccCd);
                if (id > 0) {
                    PaymentController pc = new PaymentController();
                    pc.eAdisyonGonder(id);
                }
            }
            // The customer-discount notice needs both a customer name on the payment and a
            // positive discount.
            if (!string.IsNullOrEmpty(p.getCustomerName()) && p.Discount > 0) {
                MsgBox.Show(i18n.i18n.t("Musteri iskontosu uygulandi : ") + p.Discount);
            }

            return type;
        }

        /// <summary>
        /// Returns what remains unpaid. A total of 100 with discount 10 and cash 50 leaves 40. The
        /// debit amount is not subtracted.
        /// </summary>
        public static decimal checkPayment(OrderModel om, Payment payment) {
            decimal totbkz = Math.Round(Math.Round(om.getTotal() * 100) / 100, 2, MidpointRounding.AwayFromZero);
            totbkz -= payment.Discount;
            totbkz -= payment.Cash;
            totbkz -= payment.Credit;
            totbkz -= payment.Ticket;
            totbkz -= payment.Online;
            return totbkz;
        }
    }
}
