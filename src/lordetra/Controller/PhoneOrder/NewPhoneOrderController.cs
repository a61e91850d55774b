/*
 * Drives the phone order entry form. It looks up earlier orders by phone number and opens product
 * selection on the shared PhoneOrderModel. On save it checks discount limits, copies the form
 * fields into the model, saves, records the number in PhoneDictonary and optionally prints. The
 * model is either new or loaded by setFileName. One PhoneOrderPrinting instance goes to every
 * product selection controller opened from here, so rows added in any of them are remembered
 * together. The readOnly flag is kept so those child controllers take it on, and invoicing and POS
 * printing work from the model as it stands.
 */
using System;
using lordetra.Data;
using lordetra.Log;
using lordetra.Model;
using lordetra.Model.PhoneOrder;
using lordetra.Pos;
using lordetra.View;
using dortarel.Gui;

namespace lordetra.Controller.PhoneOrder
{
    /// <summary>
    /// Telefon Order Giris ekraniyla, siparis takip ekraninin kontrolcusu
    /// </summary>
    public class NewPhoneOrderController : BaseController<PhoneOrderModel, INewPhoneOrderView>
    {
        /// <summary>
        /// Shared with each PhoneOrderProductSelectionController made in
        /// NewPhoneOrderController_selectProducts, so its list of newly added rows spans every
        /// selection session of this order; the same instance queues the order ticket on save.
        /// </summary>
        private PhoneOrderPrinting printing = new PhoneOrderPrinting();
        /// <summary>
        /// Set by setReadOnly and passed on to each product selection controller; the save handler
        /// checks the view's read-only state instead.
        /// </summary>
        private bool readOnly = false;

        /// <inheritdoc />
        protected override void Bind()
        {
            getView().DoCreateOrder += NewPhoneOrderController_createOrder;
            getView().NavigateToProductSelection += NewPhoneOrderController_selectProducts;
            getView().DoSearchByPhoneNumber += NewPhoneOrderController_DoSearchByPhoneNumber;
            getView().DoCreateInvoice += NewPhoneOrderController_DoCreateInvoice;
            getView().DoDiscount += NewPhoneOrderController_DoDiscount;
            getView().DoPrintToPos += NewPhoneOrderController_DoPrintToPos;
        }

        private void NewPhoneOrderController_DoPrintToPos(object sender, EventArgs e)
        {
            // Builds a payment for the model's grand total at click time and sends it with the
            // whole order to the default POS device, so a discount applied just before is
            // included.
            Pos.PosFactory.sendToDefaultPos(m_model, PaymentFactory.createPayment(m_model.getTotal().GrandTotal));
        }

        private void NewPhoneOrderController_DoDiscount(decimal discount)
        {
            // Setting Discount on the model changes what getTotal returns, so the shown total is
            // refreshed from the model rather than computed here.
            getModel().Discount = discount;
            getView().setTotal(getModel().getTotal());
        }

        private void NewPhoneOrderController_DoCreateInvoice(object sender, EventArgs e)
        {
            // A HeaderId of 0 means the order has not been saved yet, so there is no header to
            // invoice; a message is shown and nothing else happens.
            if ( m_model.HeaderId == 0 )
            {
                MsgBox.Show(i18n.i18n.t("Lütfen Önce Kaydı Tamamlayınız"));
                return;
            }

            try
            {
                Customer c = getCustomerForInvoice();
                InvoiceView v = new InvoiceView(new InvoiceModel(m_model.HeaderId, true), null, null, c.CustomerName, false);
                // Shown as a dialog and disposed once it closes; any failure in the customer
                // lookup or the dialog is logged and its message shown, and the order form is left
                // as it was.
                v.ShowDialog();
                v.Dispose();
            }
            catch (Exception ex)
            {
                LogManager.log(ex);
                MsgBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the stored customer whose name matches the form's customer name, looked up with
        /// an empty second argument. When none matches it returns a new unsaved Customer built from
        /// the form's name and two address lines, with placeholder text in the tax number and tax
        /// office fields. Returns null when the form's customer name is empty.
        /// </summary>
        private Customer getCustomerForInvoice()
        {
            Customer c = null;
            if( !string.IsNullOrEmpty(getView().getCustomerName()) )
            {
                CustomerModel model = new CustomerModel();
                c = model.Get(getView().getCustomerName(), "");
                if ( c == null )
                {
                    c = new Customer();
                    c.CustomerName = getView().getCustomerName();
                    c.Address1 = getView().getAddress1();
                    c.Address2 = getView().getAddress2();
                    c.TaxNumber = "[LÜTFEN DOLDURUN]";
                    c.TaxOffice = "[LÜTFEN DOLDURUN]";
                }
            }

            return c;
        }

        private void NewPhoneOrderController_DoSearchByPhoneNumber(object sender, EventArgs e)
        {
            // A number with an entry in PhoneDictonary counts as a returning caller; the entry's
            // details are copied into the model and then pushed to the form.
            if ( PhoneDictonary.getInstance().find(getView().getPhoneNumber()) != null )
            {
                PhoneDictonary.getInstance().attachCustomerInformation(this.m_model, getView().getPhoneNumber());
                updateView();
                getView().setConsoleMessage(i18n.i18n.t("{0} numaralı telefondan daha önce sipariş alınmış.", getView().getPhoneNumber()), true);
            }
            else
            {
                // For an unknown number the customer fields are blanked, but the phone number just
                // typed is kept.
                clearView();
                getView().setConsoleMessage(i18n.i18n.t("{0} numaralı telefondan daha önce sipariş alınmamış.", getView().getPhoneNumber()), false);
            }
        }

       
        
        /// <summary>
        /// Copies the customer and order fields from the model into the form, after a dictionary
        /// match or after loading a saved order.
        /// </summary>
        private void updateView()
        {
            getView().setDirections(m_model.Directions);
            getView().setAddress(m_model.Address);
            getView().setCustomerName(m_model.CustomerName);
            if(!FeatureManager.getInstance().isPaketServisOKC())
                getView().setPaymentNote(m_model.PaymentNote);
            getView().setPhoneNumber(m_model.PhoneNumber);
            getView().setOrderOwnerName(m_model.OrderOwnerName);
            getView().setOrderNo(m_model.OrderNo);
            getView().setCustomerNote(m_model.CustomerNote);
            getView().setPaymentNote(m_model.PaymentNote);
        }

        /// <summary>
        /// Blanks the form's customer and order fields; the phone number is read back and written
        /// again so it survives the clear.
        /// </summary>
        private void clearView()
        {
            getView().setDirections("");
            getView().setAddress("");
            getView().setCustomerName("");
            if (!FeatureManager.getInstance().isPaketServisOKC())
                getView().setPaymentNote("");
            getView().setPhoneNumber(getView().getPhoneNumber());
            getView().setOrderOwnerName("");
            getView().setOrderNo("");
            getView().setCustomerNote("");
            getView().setPaymentNote("");
        }


        private void NewPhoneOrderController_selectProducts(object sender, EventArgs e)
        {
            // Copied before product selection opens, so a number typed but not yet saved is
            // already on the order.
            m_model.PhoneNumber = getView().getPhoneNumber();

            // The child gets this controller's PhoneOrderPrinting and, through setModel, the same
            // model instance, so items added there land directly in this order.
            PhoneOrderProductSelectionController controller = new PhoneOrderProductSelectionController(printing);
            controller.setModel(this.m_model);
            // When the selection screen closes, OrderDone refreshes this form's total from the
            // changed model.
            controller.OrderDone += controller_OrderDone;
            

            // Must follow setModel, because setReadOnly writes the flag onto the model the child
            // holds.
            controller.setReadOnly(readOnly);
            controller.View(true);
        }

        private void controller_OrderDone(object sender, EventArgs e)
        {
            getView().setTotal(m_model.getTotal());
        }

        private void NewPhoneOrderController_createOrder(object sender, EventArgs e)
        {
            // A read-only order is never validated or saved; the save button only closes the form.
            if (getView().isReadOnly())
            {
                getView().View(false);
                return;
            }

            // The limit is read as text of the form rate;amount, and a value of exactly ";" skips
            // the whole check.
            object discountLimit = DataService.get().getDiscountLimit();
            if (discountLimit.ToString() != ";")
            {
                // Each part is parsed with 0 as the given default. Example: "10;50" gives a rate
                // limit of 10 and an amount limit of 50, "10;0" a rate limit only, "0;50" an
                // amount limit only, and "0;0" matches none of the branches below, so any discount
                // passes.
                string[] discountLimits = discountLimit.ToString().Split(';');
                decimal rateDiscountLimit = DataService.getDecimal(discountLimits[0], 0.00M);
                decimal discountValueLimit = DataService.getDecimal(discountLimits[1], 0.00M);
                // With both limits set, the rate is checked first and the amount only when the
                // rate is within its limit. With "10;50": rate 12 is refused for the rate, rate 8
                // with discount 60 is refused for the amount, rate 8 with discount 40 passes.
                if (rateDiscountLimit > 0.00M && discountValueLimit > 0.00M)
                {
                    if (m_model.getTotal().DiscountRate <= rateDiscountLimit)
                    {
                        if (m_model.getTotal().Discount > discountValueLimit)
                        {
                            MsgBox.Show(discountValueLimit.ToString("#.##") + " TL den fazla indirim yapamazsınız.");
                            return;
                        }
                    }
                    else
                    {
                        MsgBox.Show("% " + rateDiscountLimit.ToString("#.##") + " oranından fazla indirim yapamazsınız.");
                        return;
                    }
                }
                else if (rateDiscountLimit > 0.00M && discountValueLimit == 0.00M)
                {
                    // Only the rate limit applies here; any discount amount is allowed.
                    if (m_model.getTotal().DiscountRate > rateDiscountLimit)
                    {
                        MsgBox.Show("% " + rateDiscountLimit.ToString("#.##") + " oranından fazla indirim yapamazsınız.");
                        return;
                    }
                }
                else if (rateDiscountLimit == 0.00M && discountValueLimit > 0.00M)
                {
                    // Only the amount limit applies here; any discount rate is allowed.
                    if (m_model.getTotal().Discount > discountValueLimit)
                    {
                        MsgBox.Show(discountValueLimit.ToString("#.##") + " TL den fazla indirim yapamazsınız.");
                        return;
                    }
                }
            }

            // The two address lines are stored as one string joined by a tab character.
            m_model.Address = getView().getAddress1() + "\t" + getView().getAddress2();
            m_model.CustomerName = getView().getCustomerName();
            m_model.OrderNo = getView().getOrderNo();
            m_model.OrderOwnerName = getView().getOrderOwnerName();
            m_model.PaymentNote = getView().getPaymentNote();
            m_model.PaymentDetail = getView().getPaymentDetail();
            m_model.PhoneNumber = getView().getPhoneNumber();
            m_model.Directions = getView().getDirections();
            m_model.CustomerNote = getView().getCustomerNote();

            // With required values missing nothing is saved and the form stays open with a
            // message.
            if (m_model.hasRequiredValues())
            {
                // Service charges are applied before save so the stored totals include them.
                ServiceCalc.applyTo(m_model);
                m_model.save();

                // Adding the saved order to PhoneDictonary lets a later search on this number find
                // it and prefill the customer details.
                PhoneDictonary.getInstance().addFromPhoneOrderModel(m_model);
                if (getView().isPrintEnabled())
                    printing.print(m_model);

                getView().View(false);
            }
            else
            {
                MsgBox.Show(i18n.i18n.t("Lütfen (*) Gerekli Alanları Doldurunuz."));
            }
        }

        /// <inheritdoc />
        public override void View(bool visible)
        {
            // The order number and total are pushed to the form before it is shown, so a loaded or
            // preset order shows them on open.
            getView().setOrderNo(m_model.OrderNo);
            getView().setTotal(m_model.getTotal());

            base.View(visible);
        }


        /// <summary>
        /// Yeni siparis icin telefon numarasi ayarlar
        /// </summary>
        /// <param name="phoneNumber"></param>
        internal void setPhoneNumber(string phoneNumber)
        {
            getView().setPhoneNumber(phoneNumber);
            // Runs the same lookup as the search button; the handler ignores its sender and
            // arguments, so nulls are passed.
            NewPhoneOrderController_DoSearchByPhoneNumber(null, null);
        }

        /// <summary>
        /// Kayitli siparisi headerId ile yukler
        /// </summary>
        /// <param name="headerId"></param>
        internal void setFileName(int headerId)
        {
            // Replaces the model with the saved order for this header id before filling the form;
            // the console message is the returning-caller one, since the order exists.
            m_model = DataService.get().getPhoneOrder(headerId);
            updateView();
            getView().setConsoleMessage(i18n.i18n.t("{0} numaralı telefondan daha önce sipariş alınmış.", getView().getPhoneNumber()), true);
        }

        internal void setReadOnly(bool p)
        {
            // Stored for product selection controllers opened later, and also passed to the view.
            readOnly = p;
            getView().setReadOnly(p);
        }


        /// <summary>
        /// Siparis numarasini ayarlar
        /// </summary>
        /// <param name="p"></param>
        internal void setOrderNo(string p)
        {
            // Only the model changes here; the form shows the number when View is called.
            getModel().OrderNo = p;
        }
    }
}
