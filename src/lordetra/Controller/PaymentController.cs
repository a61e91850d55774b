/*
 * Drives the table payment screen: it reads the amounts typed into the payment view into one
 * shared Payment, checks permissions and amounts, sends bills to the cash register, closes the
 * paid bill and refreshes the view's totals. The selection methods set paymentMod, and
 * m_activeSubBills for a sub-bill, before anything else, because updateViewTotals, DoPayment and
 * NavigateToInvoice all branch on that mode. DoPayment validates, then hands off to payBill for
 * one bill or payAll for every open bill, and afterwards may register an e-adisyon. Prepayments
 * live on the payment's PrePayment object and are recorded, cleared and saved through their own Do
 * methods.
 */
using System;
using System.Windows.Forms;
using lordetra.View;
using System.Data;
using lordetra.Model;
using lordetra.Printing;
using lordetra.Data;

namespace lordetra.Controller
{
    public class PaymentController : BaseController<BillModel, IPaymentView>, IPaymentViewListener
    {
        /// <summary>
        /// Registers this controller as the view's listener so the view's actions reach the Do
        /// methods; only the constructor that takes a view calls it.
        /// </summary>
        protected override void Bind()
        {
            getView().setListener(this);
        }

        /// <summary>
        /// Selects which bill a payment goes to: SubBill pays m_activeSubBills, MainBill pays
        /// m_model itself, and All pays every open sub-bill and then the main bill through payAll.
        /// </summary>
        private enum PaymentMods
        {
            SubBill,
            MainBill,
            All
        }
        /// <summary>
        /// Sub-bill being paid in SubBill mode; it is set to null when the main bill or all bills
        /// are selected, so it is only read while the mode is SubBill.
        /// </summary>
        private lordetra.Model.SubBillModel m_activeSubBills;
        /// <summary>
        /// Single Payment instance that every call to getPayment returns, so all methods in this
        /// class share and change the same object.
        /// </summary>
        private lordetra.Data.Payment m_payment = new lordetra.Data.Payment();
        /// <summary>
        /// Starts in MainBill mode, so before any selection the totals and the payment refer to the
        /// main bill.
        /// </summary>
        private PaymentController.PaymentMods paymentMod=PaymentController.PaymentMods.MainBill;

        public PaymentController(BillModel model, IPaymentView v)
        {
            m_model = model;
            m_view = v;
            Bind();
        }
        /// <summary>
        /// Sets the model only; no view is bound and Bind is not called, so the view-dependent
        /// methods need a view set some other way.
        /// </summary>
        public PaymentController(BillModel model)
        {
            m_model = model;
        }
        public PaymentController()
        {
        }

        public void DoPrintBill()
        {            
            PrintQueue.addBill(getModel());
        }
        /// <summary>
        /// Queues the formal print for the model first and saves the model's data afterwards.
        /// </summary>
        public void DoPrintFormalBill()
        {
            PrintQueue.addFormalPrint(getModel());

            getModel().saveData();
        }
        /// <summary>
        /// After the base class handles visibility, the view receives the model so it shows the
        /// current bill.
        /// </summary>
        public override void View(bool visible)
        {
            base.View(visible);
            getView().SetModel(getModel());
        }
        /// <summary>
        /// Sends the model to the default POS together with a payment rebuilt from the view at that
        /// moment.
        /// </summary>
        public void DoSendToPos()
        {            
            lordetra.Pos.PosFactory.sendToDefaultPos(getModel(), getPayment());
        }
        /// <summary>
        /// Rebuilds m_payment from the view on every call. Each tender, the discount and the debit
        /// total go to setPaymentInfo, followed by a fixed 0 and the five extra credit amounts. The
        /// customer name comes from the view only when a debit (open account) amount is entered;
        /// otherwise the table's pre-assigned customer is used. The daily bill number is looked up
        /// by the model's header id. Because the same object is returned each time, a later call
        /// overwrites whatever an earlier caller read or changed.
        /// </summary>
        public Payment getPayment()
        {           
            m_payment.setPaymentInfo(getView().getCashPayment(),
                    getView().getCreditPayment(),
                    getView().getTicketPayment(),
                    getView().getOnlinePayment(),
                    getView().getDiscountTotal(),
                    getView().getDebitTotal(),0,
                    getView().getCredit1Payment(),
                    getView().getCredit2Payment(),
                    getView().getCredit3Payment(),
                    getView().getCredit4Payment(),
                    getView().getCredit5Payment()); 
             
                    if (getView().getDebitTotal() != 0)
                    {
                        m_payment.setCustomerName(getView().getCustomerName());
                    }
                    else
                    {
                        m_payment.setCustomerName(lordetra.Data.DataService.get().getPreAssignedCust(m_model.getTableNumber()));
                    }
                   m_payment.setPavoFaturaAciklama(getView().getPavoFaturaAciklama());
                    m_payment.DailyBillNumber=DataService.get().getBillHeaderDailyBillNumber(m_model.getHeaderId() );
                    return m_payment;
        }

        /// <summary>
        /// Compares magnitudes, so negative totals are checked the same way as positive ones, with
        /// a tolerance of one hundredth. Example: 100 due, 90 paid plus 5 discount leaves 5
        /// remaining and is rejected as an underpayment; 100 due with 101 paid leaves -1 and is
        /// rejected as an overpayment. Each getPayment call here re-reads the view.
        /// </summary>
        private bool isPaymentAmountValid(decimal odenmesiGerekenTutari)
        {
            decimal requiredAmount = Math.Abs(odenmesiGerekenTutari);
            // The discount counts toward the amount paid.
            decimal paidAmount = Math.Abs(getPayment().getTotal() + getPayment().getDiscountTotal());
            decimal remaining = requiredAmount - paidAmount;

            if ((remaining >= (decimal)0.01))
            {
                MsgBox.Show(i18n.i18n.t("Ödeme alınmadı. (Eksik ödeme)"));
                return false;
            }
            if (remaining <= (decimal)-0.01)
            {
                MsgBox.Show(i18n.i18n.t("Ödeme alınmadı. (Fazla ödeme)"));
                return false;
            }
            // Even when the amounts match, a zero due or zero paid amount is refused if the main
            // bill's first data table has no rows; this check reads m_model whatever the mode.
            if ((requiredAmount <= 0 || paidAmount <= 0) && m_model.getData(false).Tables[0].Rows.Count == 0)
            {
                MsgBox.Show(i18n.i18n.t("Boş Masadan Ödeme Alınamaz"));
                return false;
            }

            return true;
        }
        /// <summary>
        /// The mode and sub-bill must be set before updateViewTotals, which reads m_activeSubBills
        /// in SubBill mode. Resetting the payment drops any amounts that were typed for another
        /// bill.
        /// </summary>
        public void DoSubBillSelected(int altAdisyonNo )
        {
            paymentMod = PaymentController.PaymentMods.SubBill;
            m_activeSubBills = m_model.getSubBill(altAdisyonNo);
            resetPayment();
            updateViewTotals();
            getView().showBillDetails(m_activeSubBills.getData(false));
        }

        

        /// <summary>
        /// Needs the early-payment clearing permission; without it a not-authorized notice is shown
        /// and true is still returned. With it, clearing is refused with false when any prepayment
        /// row has its Pos column set; otherwise the payment and the prepayments are cleared and
        /// the totals recomputed.
        /// </summary>
        public bool DoClearPrePayment()
        {
            if (PermissionModel.getInstance().hasPermissonFor(Permissions.ErkenOdemeyiTemizleme))
            {
                DataSet ds = getPayment().getPrePayment().getData();
                bool isPosUsed = false;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Convert.ToBoolean on the column text accepts only "True" or "False" in any
                    // case and throws FormatException for any other text.
                    if (Convert.ToBoolean(dr["Pos"].ToString()))
                    {
                        isPosUsed = true;
                        break;
                    }
                }
                if (isPosUsed)
                {
                    MsgBox.Show("Pos ile alınan erken ödemeler iptal edilmez.");
                    return false;
                }
                resetPayment();
                getPayment().getPrePayment().clear();
                updateViewTotals();
                return true;
            }
            else
            {
                PermissionModel.showNotAuthorizedFor(Permissions.ErkenOdemeyiTemizleme);
                return true;
            }
        }

        /// <summary>
        /// Takes a prepayment for the selected items. Any discount needs the discount permission.
        /// The selection is wrapped in a temporary BillModel and sent to the cash register as a
        /// receipt when a register is configured. The prepayment is recorded from the view's
        /// amounts when the receipt succeeds, when the operator confirms after a failure, when a
        /// single retry succeeds, or when there is no register at all; Cancel or a failed retry
        /// records nothing.
        /// </summary>
        public void DoPrePayment(DataTable selection, string paymentMethodKredi, string paymentMethodYemek, string paymentMethodOnline, dortarel.Gui.BaseForm form)
        {
            if (!PermissionModel.getInstance().hasPermissonFor(Permissions.IskontoYapma) && getView().getDiscountTotal() > 0)
            {
                MsgBox.Show("İskonto yetkiniz yok.");
                return;
            }
            BillModel model = new BillModel();
            DataSet ds = new DataSet();
            // DataSet.Tables.Add throws ArgumentException if selection already belongs to another
            // DataSet.
            ds.Tables.Add(selection);
            model.setData(ds);
            // The leading 0 keeps the id list valid when the selection is empty; selected ids 12
            // and 15 give "Id in (0,12,15)".
            string whereCount = "0";
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                whereCount = whereCount + "," + dr["Id"].ToString();
            }

            Payment p2 = getPayment();
            p2.PrePaymentIds = "Id in (" + whereCount+")";
            p2.FisMi = true;
            bool fisKesildi = false;

            // Without a configured register, fisKesildi stays false and the flow reaches the last
            // else branch, which records the prepayment anyway.
            if (dortarel.Pos.CashReg.getCr() != null)
                fisKesildi = dortarel.Pos.CashReg.tryToSend(model, p2,false,form);

            if (fisKesildi)
            {               
                // The recorded amounts are read from the view again, not taken from p2.
                getPayment().getPrePayment().addPrePayment(
                   getView().getCashPayment(),
                   getView().getCreditPayment(),
                   getView().getTicketPayment(),
                   getView().getOnlinePayment(),
                   getView().getDiscountTotal(),
                   m_model.getTableNumber(),
                   selection,
                   paymentMethodKredi,
                   paymentMethodYemek,
                   paymentMethodOnline,
                   fisKesildi);
                // Clearing the payment and refreshing the totals after recording keeps the view
                // from offering the same amounts a second time.
                resetPayment();
                updateViewTotals();
            }
            else
            {
                //NbPOS çıktı verildiyse MT-8649
                if (dortarel.Pos.CashReg.getCr() != null)
                {
                    // Yes records the prepayment even though sending failed and passes fisKesildi
                    // as false; No retries the register once; any other answer leaves everything
                    // unchanged.
                    DialogResult dr = dortarel.Gui.YesNoCancelMessageBox.Show(i18n.i18n.t("Cihazınız ile bağlantı sorunu oluştu,\nEğer Ödeme tamamlandı ve Fiş çıktı ise masayı kapatabilirsiniz\nMasayı Kapatmak istiyormusunuz"), "Confirm");
                    if (dr == DialogResult.Yes)
                    {
                        getPayment().getPrePayment().addPrePayment(
                         getView().getCashPayment(),
                         getView().getCreditPayment(),
                         getView().getTicketPayment(),
                         getView().getOnlinePayment(),
                         getView().getDiscountTotal(),
                         m_model.getTableNumber(),
                         selection,
                         paymentMethodKredi,
                         paymentMethodYemek,
                         paymentMethodOnline,
                         fisKesildi);
                            resetPayment();
                            updateViewTotals();  
                    }
                    else if (dr == DialogResult.No)
                    {
                        fisKesildi = dortarel.Pos.CashReg.tryToSend(model, p2, false, form);
                        if (fisKesildi)
                        {
                            getPayment().getPrePayment().addPrePayment(
                            getView().getCashPayment(),
                            getView().getCreditPayment(),
                            getView().getTicketPayment(),
                            getView().getOnlinePayment(),
                            getView().getDiscountTotal(),
                            m_model.getTableNumber(),
                            selection,
                            paymentMethodKredi,
                            paymentMethodYemek,
                            paymentMethodOnline,
                            fisKesildi);
                            resetPayment();
                            updateViewTotals();  
                        }
                        else
                        {
                            MsgBox.Show(i18n.i18n.t("Ödeme alınamadı.Lütfen daha sonra tekrar deneyiniz."));
                        }
                    }  
                }
                else //adisyonda bağlantı kopsa bile erken ödeme alınabilsin
                {
                    getPayment().getPrePayment().addPrePayment(
                                getView().getCashPayment(),
                                getView().getCreditPayment(),
                                getView().getTicketPayment(),
                                getView().getOnlinePayment(),
                                getView().getDiscountTotal(),
                                m_model.getTableNumber(),
                                selection,
                                paymentMethodKredi,
                                paymentMethodYemek,
                                paymentMethodOnline,
                                fisKesildi);
                    resetPayment();
                    updateViewTotals();                    
                } 
            }
        }
 
        /// <summary>
        /// Switches to the main bill and clears the sub-bill; the calculated pre-discount is
        /// applied last, after the payment entries have been reset and the totals recomputed.
        /// </summary>
        public void DoReminderSelected()
        {
            paymentMod = PaymentController.PaymentMods.MainBill;
            m_activeSubBills = null;
            getView().showBillDetails(m_model.getData(false));
            resetPayment();
            updateViewTotals();

            getView().applyPreDiscount(m_model.getCalculatedPreDiscountAmount());
        }
        /// <summary>
        /// Recomputes the displayed totals from the current mode and view entries without changing
        /// the payment.
        /// </summary>
        public void DoNeedRecalc()
        {
            updateViewTotals();
        }
        
        /// <summary>
        /// Runs its checks in order, and any failure returns before money is taken: the waitress
        /// lock on the model, one permission per nonzero tender (debit, cash, credit, ticket,
        /// online), the discount permission above the auto-rounding threshold, and a discount
        /// reason. The payment then goes to payBill or payAll according to the mode. The e-adisyon
        /// step runs only when that feature is on and the paid bill went from open to closed during
        /// this call.
        /// </summary>
        public void DoPayment(bool isDebit, InvoiceInfo inInf, string paymentMethodKredi, string paymentMethodYemek, string paymentMethodOnline, bool bKasayaGit = true, bool bFis = true, string okcSeriNo = null, dortarel.Gui.BaseForm form = null)
        {
            bool bEAdisyonAktif;

            try
            {
                // A SefException here means the bill is locked for payment; its message is shown
                // and nothing else happens.
                getModel().checkWaitressLockForPayment();
            }
            catch (SefException se)
            {
                MsgBox.Show(se.Message);
                return;
            }

            if (getView().getDebitTotal() != 0)
            {
                if (!lordetra.Model.LoginModel.getPermissonModel().hasPermissonFor(Permissions.AcikHesapIslemi))
                {
                    PermissionModel.showNotAuthorizedFor(Permissions.AcikHesapIslemi);
                    return;
                }
            }
            if (getView().getCashPayment() != 0)
            {
                if (!lordetra.Model.LoginModel.getPermissonModel().hasPermissonFor(Permissions.NakitOdeme))
                {
                    PermissionModel.showNotAuthorizedFor(Permissions.NakitOdeme);
                    return;
                }
            }
            if (getView().getCreditPayment() != 0)
            {
                if (!lordetra.Model.LoginModel.getPermissonModel().hasPermissonFor(Permissions.KrediKartiOdeme))
                {
                    PermissionModel.showNotAuthorizedFor(Permissions.KrediKartiOdeme);
                    return;
                }
            }
            if (getView().getTicketPayment() != 0)
            {
                if (!lordetra.Model.LoginModel.getPermissonModel().hasPermissonFor(Permissions.TicketOdeme))
                {
                    PermissionModel.showNotAuthorizedFor(Permissions.TicketOdeme);
                    return;
                }
            }
            if (getView().getOnlinePayment() != 0)
            {
                if (!lordetra.Model.LoginModel.getPermissonModel().hasPermissonFor(Permissions.OnlineOdeme))
                {
                    PermissionModel.showNotAuthorizedFor(Permissions.OnlineOdeme);
                    return;
                }
            }
            
            // Discounts up to the auto-rounding amount divided by 100 need no discount permission,
            // so small rounding discounts pass for any user.
            if (getView().getDiscountTotal() >  (decimal)(lordetra.Model.FeatureManager.getInstance().getAutoRoundingAmount()/100)) 
            {
                if (!PermissionModel.getInstance().hasPermissonFor(Permissions.IskontoYapma))
                {
                    PermissionModel.showNotAuthorizedFor(Permissions.IskontoYapma);
                    return;
                }
            }
            
            if (getView().getDiscountTotal() > 0)
            {
                // A reason supplied by a customer card is stored as the last selected Discount
                // reason and then cleared from the view, so it is used only once. Without one the
                // user is asked for a reason, and cancelling aborts the payment.
                string reason = getView().getCustomerCardDiscountReason();
                if (!String.IsNullOrEmpty(reason))
                {
                    lordetra.Model.ReasonModel.getInstance().setLastSelectedReason("Discount", reason);
                    getView().setCustomerCardDiscountReason("");
                }
                else
                {
                    if (!ReasonController.QueryForDiscountReason())
                    {
                        return;
                    }
                }
            }

            // The e-bill is that of the bill paid here, registered only when this payment closed it.
            IBillModel paidBill = paymentMod == PaymentController.PaymentMods.SubBill ? m_activeSubBills : m_model;
            // Read before paying so that the later isClosed check can tell whether this call is
            // what closed the bill.
            bool paidBillWasClosed = paidBill.isClosed();
            if (paymentMod == PaymentController.PaymentMods.SubBill)
            {
                payBill(m_activeSubBills, inInf, paymentMethodKredi, paymentMethodYemek, paymentMethodOnline,
                    bKasayaGit, bFis, form);
            }
            else if (paymentMod == PaymentController.PaymentMods.MainBill)
            {
                payBill(m_model, inInf, paymentMethodKredi, paymentMethodYemek, paymentMethodOnline,
                    bKasayaGit, bFis, form);
            }
            else if (paymentMod == PaymentController.PaymentMods.All)
            {
                payAll(paymentMethodKredi, paymentMethodYemek, paymentMethodOnline,
                    bKasayaGit, bFis, form);
            }

            bEAdisyonAktif = lordetra.Model.FeatureManager.getInstance().isEAdisyonAktif();

            // e-Adisyon gonderme
            if (bEAdisyonAktif == true && !paidBillWasClosed && paidBill.isClosed())
            {
                // When no receipt is issued, the register serial number is sent empty.
                if (bFis == false)
                {
                    // Fis kesilmiyorsa okcseri bos gonderilir.
                    okcSeriNo = "";
                }
                string eFaturaEttnNo = "";
                // Unless isEFaturaServisSaglayiciVega is true, an ETTN number is required. It is
                // read per table, and if it is blank the user must enter one, which is then stored
                // for the table. Cancelling the prompt returns with the bill already paid and
                // closed; only the e-adisyon registration is skipped.
                if (!Model.FeatureManager.getInstance().isEFaturaServisSaglayiciVega())
                {
                    eFaturaEttnNo = Model.FeatureManager.getInstance().GetTableEFaturaETTNNumber(m_model.getTableNumber());
                    //MT-6543 EAdisyonda ETTN ZORUNLUDUR
                    if (eFaturaEttnNo == "")
                    {
                        char maskChar = '\0';
                        dortarel.Model.InputBoxResult eFaturaEttnNoInputBox = dortarel.Model.InputBox.Show
                            (i18n.i18n.t("EFatura/EArşiv ETTN numarası girmelisiniz:"), 
                            maskChar);
                        if (eFaturaEttnNoInputBox.ReturnCode != System.Windows.Forms.DialogResult.OK)
                        {
                            System.Windows.Forms.MessageBox.Show("EFatura/EArşiv ETTN numarası girmeden EAdisyon tamamlanamaz.");
                            return;
                        }
                        eFaturaEttnNo = eFaturaEttnNoInputBox.Text;
                        lordetra.Model.FeatureManager.getInstance().SetTableEFaturaETTNNumber(m_model.getTableNumber(), eFaturaEttnNo);
                    }
                }

                // A pre-assigned customer id stored under the table's named value is checked
                // through vePosFaturaCariKontrol before saving; Int32.Parse throws FormatException
                // if the stored text is not a number.
                string preCustId = DataService.get().getNamedValue("PRE_CUSTID_" + m_model.getTableNumber());
            
                if (!string.IsNullOrEmpty(preCustId))
                    DataService.get().vePosFaturaCariKontrol(Int32.Parse(preCustId));                           

                // The registration uses the paid bill's header id and total. A positive result is
                // taken as the new record's id and passed on for sending.
                int result = DataService.get().vePosEAdisyonKaydet(paidBill.getHeaderId(), paidBill.getTotal(), okcSeriNo, inInf == null ? "" : inInf.customerName, eFaturaEttnNo, preCustId);
                if (result > 0)
                {
                    // eAdisyonGonder is async void, so DoPayment returns without waiting for the
                    // send to finish.
                    eAdisyonGonder(result);
                }
            }
        }

        /// <summary>
        /// Totals are refreshed before and after the reset; the second refresh reflects the cleared
        /// payment.
        /// </summary>
        public void DoAllBillsSelected()
        {
            paymentMod = PaymentController.PaymentMods.All;
            m_activeSubBills = null;

            updateViewTotals();
            getView().showBillDetails(m_model.getAllDataExcludeClosedBills());
            resetPayment();
            updateViewTotals();
        }
        /// <summary>
        /// getPayment first refills m_payment from the view, then clear(false) empties it, and last
        /// the view's entered amounts are reset.
        /// </summary>
        private void resetPayment()
        {
            getPayment().clear(false);
            getView().resetPayment();
        }
        /// <summary>
        /// Opens the invoice dialog for the bill of the current mode: the sub-bill's header without
        /// the customer, or the main bill's header with the given customer. All mode is refused
        /// with a message because invoices must be made one bill at a time. Any exception is logged
        /// and its message shown.
        /// </summary>
        public void NavigateToInvoice(lordetra.Data.Customer customer = null)
        {
            try
            {
                InvoiceModel model = null;
                switch (paymentMod)
                {
                    case PaymentController.PaymentMods.SubBill:
                        model = new InvoiceModel(m_activeSubBills.getHeaderId(), false, null);
                        break;
                    case PaymentController.PaymentMods.MainBill:
                        model = new InvoiceModel(m_model.getHeaderId(), false, customer);
                        break;
                    case PaymentController.PaymentMods.All:
                        MsgBox.Show(i18n.i18n.t("Toplu olarak pusulalara fatura kesilemez. Lutfen faturalari tek tek kesiniz."));
                        return;
                }
                // ShowDialog blocks until the invoice window closes, and Dispose then releases it.
                dortarel.Gui.InvoiceView v = new dortarel.Gui.InvoiceView(model, customer, null, null, false);//MT-5933
                v.ShowDialog();
                v.Dispose();
            }
            catch (Exception ex)
            {
                lordetra.Log.LogManager.log(ex);
                MsgBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Pays the open sub-bills one by one and then the main bill, each with a portion cut from
        /// the single payment p. cut lowers p's amounts by what it moves, so later bills draw only
        /// on what remains. If a portion cannot be formed, cut restores the amounts and this method
        /// returns with the earlier bills already closed. Sub-bills are closed with closeBill(...,
        /// false) and the main bill with true.
        /// </summary>
        private void payAll(string paymentMethodKredi, string paymentMethodYemek,
            string paymentMethodOnline, bool bKasayaGit = true, bool bFis = true, dortarel.Gui.BaseForm form = null)
        {
            bool isEArsviveGonderiliyor = string.Equals("1", DataService.getLocalSettings().getValue("Feature.EFaturaEArsivAktif", ""));
            Payment p = getPayment();
            p.FisMi = bFis;
            decimal totalAmountToBePaid = m_model.getSubBillsTotalExcludeClosed();
            decimal totalPaid = 0;
            string aciklama = "";

            //Önce alt hesaplardan ödeme alınır
            foreach (DataRow dr in m_model.getSubBillList().Tables[0].Rows)
            {
                // The HeaderId column is unboxed straight to int, which throws
                // InvalidCastException if the column holds another numeric type.
                IBillModel b4202 = m_model.getSubBill((int)dr["HeaderId"]);

                Payment p4202 = lordetra.Controller.PaymentFactory.cut(p, b4202.getTotal());
                if (p4202 == null)
                {
                    return;
                }
                p4202.FisMi = bFis;

                if (bKasayaGit)
                {
                    // On a register failure the operator is asked. Any answer but Yes throws,
                    // which leaves DoPayment through an exception. Yes closes only this bill,
                    // skips setting the payment method names, and returns, so the remaining
                    // sub-bills and the main bill stay open.
                    if (!dortarel.Pos.CashReg.tryToSend(b4202, p4202,false,form))
                    {
                        //NbPOS çıktı verildiyse MT-8649
                        if (dortarel.Gui.YesNoCancelMessageBox.Show(i18n.i18n.t("Cihazınız ile bağlantı sorunu oluştu,\nEğer Ödeme tamamlandı ve Fiş çıktı ise masayı kapatabilirsiniz\nMasayı Kapatmak istiyormusunuz"), "Confirm") != DialogResult.Yes)
                            throw new Exception("Bağlantı Sorunu Giderip Ödeme Almayı Tekrar Deneyiniz");


                        autoSendToPost(p4202, b4202);
                        b4202.closeBill(p4202, false);
                        paymentMade(b4202);
                        resetPayment();
                        updateViewTotals();
                        return;
                    }
                }

                // Payment method names are attached only for the tenders this portion actually
                // contains.
                if (p4202.Credit > 0)
                {
                    p4202.KrediKarti = paymentMethodKredi;
                }
                if (p4202.Ticket > 0)
                {
                    p4202.YemekKarti = paymentMethodYemek;
                }
                if (p4202.Online > 0)
                {
                    p4202.OnlineOdeme = paymentMethodOnline;
                }

                if (bKasayaGit)
                {
                    autoSendToPost(p4202, b4202);
                }

                b4202.closeBill(p4202, false);
                paymentMade(b4202);
            }
            //Sonra ana hesaptan..
            if (!m_model.isClosed())
            {
                totalAmountToBePaid += m_model.getTotal();
                // The main bill is cut and closed only when it is still open and has rows; its
                // total is added to the amount to check either way.
                if (m_model.getData(false).Tables[0].Rows.Count > 0)
                {
                    Payment p4202 = lordetra.Controller.PaymentFactory.cut(p, m_model.getTotal());
                    if (p4202 == null)
                    {
                        return;
                    }
                    p4202.FisMi = bFis;

                    if (bKasayaGit)
                    {
                        if (!dortarel.Pos.CashReg.tryToSend(m_model, p4202,false,form))
                        {
                            //NbPOS çıktı verildiyse MT-8649
                            if (dortarel.Gui.YesNoCancelMessageBox.Show(i18n.i18n.t("Cihazınız ile bağlantı sorunu oluştu,\nEğer Ödeme tamamlandı ve Fiş çıktı ise masayı kapatabilirsiniz\nMasayı Kapatmak istiyormusunuz"), "Confirm") != DialogResult.Yes)
                                throw new Exception("Bağlantı Sorunu Giderip Ödeme Almayı Tekrar Deneyiniz");

                            autoSendToPost(p4202, m_model);
                            m_model.closeBill(p4202, true);
                            paymentMade(m_model);
                            resetPayment();
                            updateViewTotals();
                            return;
                        }
                    }

                    if (p4202.Credit > 0)
                    {
                        p4202.KrediKarti = paymentMethodKredi;
                    }
                    if (p4202.Ticket > 0)
                    {
                        p4202.YemekKarti = paymentMethodYemek;
                    }
                    if (p4202.Online > 0)
                    {
                        p4202.OnlineOdeme = paymentMethodOnline;
                    }

                    if (bKasayaGit)
                    {
                        autoSendToPost(p4202, m_model);
                    }

                    m_model.closeBill(p4202, true);
                    paymentMade(m_model);

                    if ((FeatureManager.getInstance().isPaymentPrintBillModEnabled()))
                    {
                        PrintQueue.addBillWithDiscount(m_model, p4202.Discount);
                    }
                }
            }
            // The amount check runs after the bills have been closed; when it fails, the method
            // returns without resetting the payment or the totals.
            if (!isPaymentAmountValid(totalAmountToBePaid - totalPaid))
            {
                return;
            }
            resetPayment();
            updateViewTotals();
        }

        /// <summary>
        /// Sends to the default POS only when the automatic POS sending feature is enabled; that
        /// flag alone decides whether anything is sent.
        /// </summary>
        private void autoSendToPost(Payment p2, Model.IBillModel m)
        {
            if (FeatureManager.getInstance().isSendToPosAutoModEnabled())
            {
                lordetra.Pos.PosFactory.sendToDefaultPos(m, p2);
            }
        }

        /// <summary>
        /// Lets the view react to the closed bill, then releases the lock on the bill's table.
        /// </summary>
        private void paymentMade(IBillModel model)
        {
            getView().doPaymentMade(model );

            LockManager.getInstance().setUnLock(model.getTableNumber ()) ;

        }

        /// <summary>
        /// Pays one bill. Items already covered by recorded prepayments are excluded: each
        /// prepayment row's Details JSON lists SourceId values, which are collected into "Id not in
        /// (0,…)". Example: prepayments covering SourceIds 7 and 9 give "Id not in (0,7,9)". A
        /// closed bill is reported as already paid, and an amount that fails isPaymentAmountValid
        /// stops after that method's message.
        /// </summary>
        private void payBill(IBillModel model, InvoiceInfo iInf,
            string paymentMethodKredi, string paymentMethodYemek, string paymentMethodOnline,
            bool bKasayaGit = true, bool bFis = true, dortarel.Gui.BaseForm form=null)
        {
            bool isEArsviveGonderiliyor = string.Equals("1", DataService.getLocalSettings().getValue("Feature.EFaturaEArsivAktif", ""));
            string whereCount = "0";
            DataSet ds = getPayment().getPrePayment().getData();


            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                DataTable dt = dortarel.server.Json.JsonTable.fromString(dr["Details"].ToString()).toDataTable();
                foreach (DataRow dr2 in dt.Rows)
                {
                    whereCount = whereCount + "," + dr2["SourceId"].ToString();
                }
            }

            if (!model.isClosed())
            {
                if (isPaymentAmountValid(model.getTotal()))
                {
                    Payment p = getPayment();
                    p.PrePaymentIds = "Id not in (" + whereCount + ")";

                    // A payment method name is set when either the current payment or the recorded
                    // prepayments contain that tender.
                    if (p.Credit > 0 || p.getPrePayment().getTotalCreditPayment() > 0)
                    {
                        p.KrediKarti = paymentMethodKredi;
                    }
                    if (p.Ticket > 0 || p.getPrePayment().getTotalTicketPayment() > 0)
                    {
                        p.YemekKarti = paymentMethodYemek;
                    }
                    if (p.Online > 0 || p.getPrePayment().getTotalOnlinePayment() > 0)
                    {
                        p.OnlineOdeme = paymentMethodOnline;
                    }
                    // The identification number is also stored as the tax number.
                    if (iInf != null)
                    {
                        p.InvoiceNo = iInf.invoiceNo;
                        p.m_IdentificationNo = iInf.tcKimlik;
                        p.setCustomerName(iInf.customerName);
                        p.setTaxNumber(iInf.tcKimlik);
                    }
                    //MT-3978 fiş kesiliyor mu kesilmiyor mu konusu
                    p.FisMi = bFis;

                    // With bKasayaGit, the register must accept the receipt before the bill
                    // closes. Without it, the bill closes directly and autoSendToPost is skipped.
                    if (bKasayaGit)
                    {
                        string aciklama = "";

                        if (dortarel.Pos.CashReg.tryToSend(model, p, false,form))
                        { 
                            // Closing comes before resetPayment because p is the shared m_payment,
                            // and resetPayment refills and clears that same object.
                            autoSendToPost(p, model);
                            model.closeBill(p, false);
                            resetPayment();
                            updateViewTotals();
                            paymentMade(model);
                            // After the bill closes, the table's pre-assigned customer is cleared.
                            DataService.get().setPreAssignedCust(m_model.getTableNumber(), "", "");

                            if ((FeatureManager.getInstance().isPaymentPrintBillModEnabled()))
                            {
                                PrintQueue.addBillWithDiscount(model, p.Discount);
                            }
                        }
                        else
                        {
                            // Yes closes the bill without a register receipt and without
                            // autoSendToPost; No retries once; any other answer leaves the bill
                            // open.
                            DialogResult dr = dortarel.Gui.YesNoCancelMessageBox.Show(i18n.i18n.t("Cihazınız ile bağlantı sorunu oluştu,\nEğer Ödeme tamamlandı ve Fiş çıktı ise masayı kapatabilirsiniz\nMasayı Kapatmak istiyormusunuz"), "Confirm");
                            if (dr == DialogResult.Yes)
                            {
                                aciklama = "";
                                model.closeBill(p, false);
                                resetPayment();
                                updateViewTotals();
                                paymentMade(model);
                                DataService.get().setPreAssignedCust(m_model.getTableNumber(), "", "");

                                if ((FeatureManager.getInstance().isPaymentPrintBillModEnabled()))
                                {
                                    PrintQueue.addBillWithDiscount(model, p.Discount);
                                }
                            }
                            else if (dr == DialogResult.No)
                            {
                                if (dortarel.Pos.CashReg.tryToSend(model, p, false, form))
                                {
                                    autoSendToPost(p, model);
                                    model.closeBill(p, false);
                                    resetPayment();
                                    updateViewTotals();
                                    paymentMade(model);
                                    DataService.get().setPreAssignedCust(m_model.getTableNumber(), "", "");
                                    if ((FeatureManager.getInstance().isPaymentPrintBillModEnabled()))
                                    {
                                        PrintQueue.addBillWithDiscount(model, p.Discount);
                                    }
                                }
                                else
                                {
                                    MsgBox.Show(i18n.i18n.t("Ödeme alınamadı.Lütfen daha sonra tekrar deneyiniz."));
                                }
                            }                            
                        }                    
                    }
                    else
                    {                   
                        model.closeBill(p, false);
                        resetPayment();
                        updateViewTotals();
                        paymentMade(model);
                        DataService.get().setPreAssignedCust(m_model.getTableNumber(), "", "");

                        if ((FeatureManager.getInstance().isPaymentPrintBillModEnabled()))
                        {
                            PrintQueue.addBillWithDiscount(model, p.Discount);
                        }
                    }
                }
            }
            else
            {
                MsgBox.Show(i18n.i18n.t("Ödeme daha önce yapılmış."));
            }
        }
        /// <summary>
        /// Shows the amount due for the current mode, counting a closed bill as 0; All mode adds
        /// the open sub-bills' total to the main bill. The grand total is that amount minus the
        /// view's discount, and the remaining amount is the grand total minus the payment total.
        /// Example: a total of 120 with a discount of 20 gives a grand total of 100; with 60 paid,
        /// 40 remains. In SubBill mode m_activeSubBills must be set.
        /// </summary>
        private void updateViewTotals()
        {
            decimal _toplam;
            decimal _genelToplam;
            decimal _kalan;
            decimal totalPayment;

            _toplam = 0;
            switch (paymentMod)
            {
                case PaymentController.PaymentMods.SubBill:
                    _toplam = m_activeSubBills.isClosed() ? 0 : m_activeSubBills.getTotal();
                    break;
                case PaymentController.PaymentMods.MainBill:
                    _toplam = m_model.isClosed() ? 0 : m_model.getTotal();
                    break;
                case PaymentController.PaymentMods.All:
                    _toplam = m_model.isClosed() ? 0 : m_model.getTotal();
                    _toplam += this.m_model.getSubBillsTotalExcludeClosed();
                    break;
                default:
                    break;
            }
                decimal discountTotal;
                discountTotal = getView().getDiscountTotal();

                _genelToplam = _toplam - discountTotal;
                _kalan = _genelToplam - getPayment().getTotal();
                totalPayment = getPayment().getTotal();

                getView().setTotal(_toplam) ;
                getView().setTotalPayment(totalPayment);
                getView().setGrandTotal(_genelToplam);
                getView().setRemaining(_kalan);
        }

        /// <summary>
        /// Loads a table. The number goes to both the model and the payment, then the view receives
        /// the bill rows, the pre-discount, the sub-bill list and the prepayment data. Totals are
        /// recomputed between these stages, the last time after the prepayment data is shown.
        /// </summary>
        public void setTableNumber(string tableNo)
        {
            m_model.setTableNumber(tableNo);
            getPayment().setTableNumber(tableNo);
            updateViewTotals();
            resetPayment();
            getView().setBillData(m_model.getData( false));
            updateViewTotals();

            getView().applyPreDiscount(m_model.getCalculatedPreDiscountAmount());
           
            getView().setSubBills(m_model.getSubBillList());
            
            getView().setPrePaymentData(getPayment().getPrePayment().getData());
            updateViewTotals();
        }

        /// <summary>
        /// Saves the current prepayment data under the model's table number, then refreshes the
        /// totals and the prepayment list in the view.
        /// </summary>
        public void DoSavePrePayment()
        {
            DataService.get().savePrePayment(getPayment().getPrePayment().getData(), getModel().getTableNumber());
            updateViewTotals();
            getView().setPrePaymentData(getPayment().getPrePayment().getData());
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and do not learn when the send
        /// completes.
        /// </summary>
        public async void eAdisyonGonder(int eAdisyonId)
        {
            vePosFaturaController _vePosFatura = new vePosFaturaController();
            
            await _vePosFatura.eAdisyonGonder(eAdisyonId);
        }

    }
}
