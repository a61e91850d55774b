/*
 * Drives the phone-order collecting screen by binding five view events to handlers that read and
 * change orders through CollectingModel, PhoneOrderModel, Payment and PaymentFactory, then redraw
 * the deliverer's order list and totals. The last deliverer query is kept in lastDeliverer, and
 * every handler that changes data ends by calling the deliverer-selected handler with it, so the
 * view shows fresh figures. Collecting a payment and moving an order to open account each check a
 * permission first. When isPaketServisOKC returns false, both also cap the amount at the
 * deliverer's balance plus old balance. View pushes the working date, the automatic flag and the
 * deliverer list to the view before showing it.
 */
using System;
using lordetra.Data;
using lordetra.Model;
using lordetra.Model.PhoneOrder;
using lordetra.View;
using lordetra.View.PhoneOrder;
namespace lordetra.Controller.PhoneOrder
{
    public class CollectingController : BaseController<CollectingModel, ICollectingView>
    {
        /// <summary>
        /// Working date given to the view in View; the model's date span is built from it in the
        /// constructors.
        /// </summary>
        private DateTime date;
        /// <summary>
        /// Stays false unless the three-argument constructor sets it; View hands it to the view
        /// unchanged.
        /// </summary>
        private bool authomatic;
        /// <summary>
        /// Called with an order's header id to open that order for editing; DoShowOrder refreshes
        /// the model after it returns.
        /// </summary>
        private NavigateToEditPhoneOrderEventHandler EditHandler;
        /// <summary>
        /// The model's span covers the whole calendar day of the working date: for 14:30 on a day
        /// it runs from that day's midnight to the next day's midnight, whatever the time part.
        /// </summary>
        public CollectingController(NavigateToEditPhoneOrderEventHandler editHandler, DateTime workingDate)
        {
            EditHandler = editHandler;
            date = workingDate;
            this.getModel().setDateSpan(workingDate.Date, workingDate.Date.AddDays(1));
        }
        /// <summary>
        /// Same setup as the two-argument constructor, plus the automatic flag that View later
        /// passes to the view.
        /// </summary>
        public CollectingController(NavigateToEditPhoneOrderEventHandler editHandler, DateTime workingDate, bool authomatic)
        {
            EditHandler = editHandler;
            this.authomatic = authomatic;
            date = workingDate;
            this.getModel().setDateSpan(workingDate.Date, workingDate.Date.AddDays(1));
        }

        /// <summary>
        /// Null until the first deliverer selection; the handlers below pass it back into
        /// CollectingController_DoDelivererSelected to redraw after a change.
        /// </summary>
        private DelivererQueryArgs lastDeliverer;
        /// <summary>
        /// Wires the view's events to this controller; the DoCollect handler returns a string that
        /// the view receives as the event's result.
        /// </summary>
        protected override void Bind()
        {
            this.getView().DoCollect += new DoCollectEventHandler(CollectingController_DoCollect);
            this.getView().DoDelivererSelected += new EventHandler<DelivererQueryArgs>(CollectingController_DoDelivererSelected);
            this.getView().DoSetPaid += new EventHandler<DoSetPaidEventArgs>(CollectingController_DoSetPaid);
            this.getView().DoShowOrder += new EventHandler<DataRowSelectedEventArgs>(CollectingController_DoShowOrder);
            this.getView().DoShowDebitCard += new ShowCustomerCardEventHandler(CollectingController_DoShowDebitCard);
        }

        /// <summary>
        /// Requires the AcikHesapIslemi permission, otherwise shows the not-authorized message and
        /// stops; then loads the customer by name with an empty second argument and opens its debit
        /// card screen as visible.
        /// </summary>
        private void CollectingController_DoShowDebitCard(string customer)
        {
            if (!LoginModel.getPermissonModel().hasPermissonFor(Permissions.AcikHesapIslemi))
            {
                PermissionModel.showNotAuthorizedFor(Permissions.AcikHesapIslemi);
                return;
            }
            CustomerModel CustomerModel = new CustomerModel();
            Customer pCustomer = CustomerModel.Get(customer, "");
            Debit.DebitCardController DebitCardController = new lordetra.Controller.Debit.DebitCardController(pCustomer);
            DebitCardController.View(true);
        }

        /// <summary>
        /// Reads HeaderId from the chosen row, with 0 as the fallback given to getInt. It then
        /// opens the editor, reloads the model and re-runs the last deliverer query so edits show
        /// in the list.
        /// </summary>
        private void CollectingController_DoShowOrder(object sender, DataRowSelectedEventArgs e)
        {
            int headerId = DataService.getInt(e.SelectedRow["HeaderId"],0);
            EditHandler(headerId);
            m_model.refresh();
            CollectingController_DoDelivererSelected(null, this.lastDeliverer);
        }
        /// <summary>
        /// An order that already has a payment is only taken out of open account when it has a
        /// debit: it is marked paid, saved and its payment deleted. Otherwise it has no payment yet
        /// and its grand total is moved to open account, either for a chosen customer or under the
        /// order's own customer name.
        /// </summary>
        private void CollectingController_DoSetPaid(object sender, DoSetPaidEventArgs e)
        {
            if (!LoginModel.getPermissonModel().hasPermissonFor(Permissions.AcikHesapIslemi))
            {
                PermissionModel.showNotAuthorizedFor(Permissions.AcikHesapIslemi);
                return;
            }

            // The order is reloaded by header id, so its payment and debit state is current and
            // not taken from the grid row.
            PhoneOrderModel phoneOrder = DataService.get().getPhoneOrder(e.headerId);

            decimal total = phoneOrder.getTotal().GrandTotal;
            if (phoneOrder.hasPayment())
            {
                if (phoneOrder.hasDebit())
                {
                    phoneOrder.setPaid(true);
                    phoneOrder.save();
                    Payment Pay = new Payment();
                    PaymentFactory.deletePayment(e.headerId,Pay);
                    MsgBox.Show(i18n.i18n.t("Açık hesaptan çıkarıldı."));
                    CollectingController_DoDelivererSelected(null, this.lastDeliverer);
                }
                else
                    MsgBox.Show(i18n.i18n.t("Daha once odemesi alinmis."));
            }
            else
            {
                if (!FeatureManager.getInstance().isPaketServisOKC())
                {
                    // Example: balance 80 and old balance 30 allow up to 110, so a 120 order is
                    // refused here and nothing is saved.
                    CollectingModel.CollectTotals totals = m_model.getCollectInfoForDeliverer(this.lastDeliverer);
                    if ( (totals.getBalance() + totals.oldBalance )< total)
                    {
                        MsgBox.Show(i18n.i18n.t("Kalan Bakiye, Açık Hesaba Atılmak istenen tutardan küçük."));
                        return;
                    }
                }
                decimal discount = 0; decimal discountTotal = 0;
                string customerName = "";
                Customer customer = null;
                if (FeatureManager.getInstance().isCustomerSelect())
                {
                    // selectCustomer fills the name, discount percent and customer by reference;
                    // when it returns false nothing is written, but the list is still redrawn
                    // below.
                    if (CustomersController.selectCustomer(ref customerName, ref discount, total,"_______", ref customer))
                    {
                        Payment Pay = new Payment();
                        Pay.setCustomerName(customerName);
                        Pay.m_IdentificationNo = customer.TaxNumber;
                        if (discount != 0)
                        {
                            // The discount is a percent of the grand total: total 200 with
                            // discount 10 gives discountTotal 20 and a debit of 180.
                            discountTotal = (total * discount) / 100;
                            MsgBox.Show(i18n.i18n.t("Müşteri iskontosu uygulandı : ") + discountTotal.ToString(",0.00"));
                        }
                        Pay.Discount = discountTotal;
                        Pay.Debit = total - discountTotal;
                        Pay.setTableNumber("invalid table number ");
                        Pay.Deliverer = e.selectedDeliverer.deliverer_;
                        Pay.FastSale = false;
                        if (!String.IsNullOrEmpty(phoneOrder.TrackingNumber))
                        {
                            Pay.Description = "Yemek Sepeti";
                        }
                        // The bill is closed only when the payment adds up to the expected amount
                        // and the order's first data table has at least one row; otherwise no
                        // message appears.
                        if (Pay.getTotal() == total - discountTotal && phoneOrder.getData(false).Tables[0].Rows.Count > 0)
                        {
                            phoneOrder.closeBill(Pay, false, false);
                            MsgBox.Show(i18n.i18n.t("Açık hesaba aktarıldı."));
                        }

                    }
                }
                else
                {
                    // Without customer selection the whole grand total goes to open account under
                    // the name already stored on the order, with no discount.
                    customerName = phoneOrder.CustomerName;
                    Payment Pay = new Payment();
                    Pay.setCustomerName(customerName);
                    Pay.Debit = total;
                    Pay.setTableNumber("invalid table number ");
                    Pay.Deliverer = e.selectedDeliverer.deliverer_;
                    Pay.FastSale = false;
                    if (!String.IsNullOrEmpty(phoneOrder.TrackingNumber))
                    {
                        Pay.Description = "Yemek Sepeti";
                    }
                    if (Pay.getTotal() == total && phoneOrder.getData(false).Tables[0].Rows.Count > 0)
                    {
                        phoneOrder.closeBill(Pay, false, false);
                        MsgBox.Show(i18n.i18n.t("Açık hesaba aktarıldı."));
                    }
                    
                }
               
                // Runs whether or not a bill was closed, so the deliverer's list and balances
                // match the saved data.
                CollectingController_DoDelivererSelected(null, this.lastDeliverer);
            }
        }

        /// <summary>
        /// Fills the order list and every total field from the same query, then stores it as
        /// lastDeliverer. Other handlers call this with a null sender.
        /// </summary>
        private void CollectingController_DoDelivererSelected(object sender, DelivererQueryArgs e)
        {
            getView().setOrderList(m_model.getOrdersByDeliverers(e));

            CollectingModel.CollectTotals totals = m_model.getCollectInfoForDeliverer(e);

            getView().setCollectedTotal(totals.getTotalPayment());
            getView().setDelivererBalance(totals.getBalance());
            getView().setOrdersTotal(totals);
            getView().setOldBalance(totals.oldBalance);
            this.lastDeliverer = e;
        }

        /// <summary>
        /// Returns a text for the view. In isPaketServisOKC mode a success is "1" without a
        /// discount and "2" with one. Otherwise success and error cases both return translated
        /// messages.
        /// </summary>
        private string CollectingController_DoCollect(object sender, DoCollectEventArgs e)
        {
            if (!LoginModel.getPermissonModel().hasPermissonFor(Permissions.PaketServisiOdemeAlma))
            {
                PermissionModel.showNotAuthorizedFor(Permissions.PaketServisiOdemeAlma);
                return  "Yetkiniz Yok";
            }
            // The Payment is built from the event's amounts before either mode's checks, so both
            // modes record the same fields.
            Payment Pay = new Payment();
            Pay.Online = e.onlinePayment_;
            Pay.KrediKarti = e.krediKarti;
            Pay.YemekKarti = e.yemekKarti;
            Pay.OnlineOdeme = e.onlineOdeme;
            Pay.Cash = e.cashPayment_;
            Pay.Credit = e.creditPayment_;
            Pay.Discount = e.discountTotal;
            Pay.Ticket = e.ticketPayment_;
            Pay.setTableNumber("invalid table number ");
            Pay.Deliverer = e.deliverer.deliverer_;
            Pay.FastSale = false;

            if (FeatureManager.getInstance().isPaketServisOKC())
            {
                PhoneOrderModel phoneOrderModel = DataService.get().getPhoneOrder(e.headerId);
                if (!String.IsNullOrEmpty(phoneOrderModel.TrackingNumber))
                {
                    Pay.Description = "Yemek Sepeti";
                }
                decimal total = phoneOrderModel.getTotal().GrandTotal;
                // Checks run in this order: existing payment, online payment mixed with cash,
                // credit or ticket, online payment with a discount, then the amount limit.
                if (phoneOrderModel.hasPayment())
                {
                    return i18n.i18n.t("{0} Daha once odemesi alinmis.",phoneOrderModel.OrderNo);
                }
                else if (Pay.Online > 0 && (Pay.Cash > 0 || Pay.Credit > 0 ||  Pay.Ticket > 0))
                {
                    return i18n.i18n.t("{0} Online Ödeme ile beraber başka ödeme alınamaz.",phoneOrderModel.OrderNo);
                }
                else if (Pay.Online > 0 && Pay.Discount > 0)
                {
                    return i18n.i18n.t("{0} Online Ödemede indirim uygulanamaz.",phoneOrderModel.OrderNo);
                }
                else if (Pay.getTotal() <= total && phoneOrderModel.getData(false).Tables[0].Rows.Count > 0)
                {
                    Pay.setCustomerName(phoneOrderModel.CustomerName);
                    phoneOrderModel.closeBill(Pay, true, true);
                    CollectingController_DoDelivererSelected(sender, lastDeliverer);
                    if (e.discountTotal == 0)
                    {
                        return "1";
                    }
                    else
                    {
                        return  "2";
                    }
                }
                else
                {
                    return i18n.i18n.t("{0} TL den fazla ödeme alamazsınız.", Pay.getTotal().ToString("#.00"));
                }
            }
            else
            {
                // Every amount plus the discount counts against the deliverer: cash 50, credit 20
                // and discount 5 make 75, which must not exceed balance plus old balance.
                decimal total = e.cashPayment_ + e.creditPayment_ + e.ticketPayment_ + e.onlinePayment_ + e.discountTotal;
                CollectingModel.CollectTotals totals = m_model.getCollectInfoForDeliverer(e.deliverer);
                if (total <= (totals.getBalance() + totals.oldBalance))
                {
                    // Saved against the header id under a fixed label; the bill is not closed
                    // through PhoneOrderModel in this mode.
                    PaymentFactory.savePayment(e.headerId, "PAKETÇİ", Pay, true, true);
                    CollectingController_DoDelivererSelected(sender, lastDeliverer);
                    if (e.discountTotal == 0)
                    {
                        return i18n.i18n.t("{0} dan tahsilat alındı.", e.deliverer.deliverer_);
                    }
                    else
                    {
                        return i18n.i18n.t("{0} TL indirim uygulandı.", e.discountTotal);
                    }
                }
                else
                {
                    return i18n.i18n.t("{0} TL den fazla ödeme alamazsınız.", (totals.getBalance() + totals.oldBalance).ToString("#.00"));
                }
            }
        }


        /// <summary>
        /// The date, flag and deliverer list are set on the view before base.View, so the screen
        /// shows them as soon as it opens.
        /// </summary>
        public override void View(bool visible)
        {
            getView().checkDate(date);
            getView().setDate(date);
            getView().setAuthomatic(authomatic);
            getView().setDelivererList(m_model.getDelivererList());

            base.View(visible);
        }
    }
}
