/*
 * Runs the phone order tracking screen. It lists active orders for a chosen working date, opens
 * the entry form for new or existing orders, deletes orders with logged reasons, assigns
 * deliverers and opens collection screens. The workingDate field starts as today and is the filter
 * every order list reload here uses. Changing the date, deleting an order or returning from an
 * entry form reloads the list. Deleting, editing and assigning a deliverer each check a permission
 * first and show a not-authorized message otherwise.
 */
using System;
using System.Threading;
using lordetra.Controller.PhoneOrder;
using lordetra.Data;
using lordetra.Model;
using lordetra.Model.PhoneOrder;
using lordetra.Printing;
using lordetra.View;

namespace lordetra.Controller.PhoneOrder
{
    /// <summary>
    /// Telefon Order Giris ekraniyla, siparis takip ekraninin kontrolcusu
    /// </summary>
    public class PhoneOrderController : BaseController<PhoneOrderModel, IPhoneOrderView>
    {
        private Mutex orderNoMutex;
        /// <summary>
        /// Created on first use by getDelivererModel.
        /// </summary>
        private DeliverersModel deliverersModel_;
        /// <summary>
        /// Date part only, so a new controller starts on today's orders.
        /// </summary>
        private DateTime workingDate = DateTime.Now.Date;

        /// <param name="orderNoMutex"></param>
        public PhoneOrderController( Mutex orderNoMutex )
        {
            this.orderNoMutex = orderNoMutex;
        }

        /// <inheritdoc />
        protected override void Bind()
        {
            getView().NavigateToNewPhoneOrder += PhoneOrderController_NavigateToNewPhoneOrder;
            getView().DoRefresh += PhoneOrderController_DoRefresh;
            getView().DoSaveDeliverersData += PhoneOrderController_DoSaveDeliverersData;
            getView().DoAssignDeliverer += PhoneOrderController_DoAssignDeliverer;
            getView().DoChangeWorkingDate += PhoneOrderController_DoChangeWorkingDate;
            getView().NavigateToCollect += PhoneOrderController_NavigateToCollect;
            getView().NavigateToCollect_Authomatic += PhoneOrderController_NavigateToCollect_Authomatic;

            getView().NavigateToEditPhoneOrder += PhoneOrderController_NavigateToEditPhoneOrder;
            getView().DoDeletePhoneOrder += PhoneOrderController_DoDeletePhoneOrder;
        }

        private void PhoneOrderController_DoDeletePhoneOrder(int headerId)
        {
            // Deletion needs the cancel permission and then a reason from the user; if the reason
            // prompt returns false the action ends with no message.
            if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.IptalEtme))
            {
                if (ReasonController.QueryForDeleteItemReason())
                {
                    // Loaded fresh by header id; a read-only order is refused with a message and
                    // left in place.
                    PhoneOrderModel model = DataService.get().getPhoneOrder(headerId);

                    //salt okunursa silme yapma.
                    if (model.isReadOnly())
                    {
                        MsgBox.Show(i18n.i18n.t("Salt okunur."));
                        return;
                    }
                    else
                    {
                        // Every line of the order is logged before the delete with the user, the
                        // stored reason, a label of order number, customer name and phone number
                        // joined by hyphens, and the header id; the order is deleted only after
                        // all lines are logged.
                        var dt = model.getOrderData();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            DataService.get().logOrderDeletion(dt.Rows[i], LoginModel.getUserName(), ReasonController.getLastStoredDeleteItemReason(), model.OrderNo + "-" + model.CustomerName + "-" + model.PhoneNumber, headerId);
                        }
                        DataService.get().deletePhoneOrder(headerId);
                        // Reloads the list for the current working date so the deleted order
                        // disappears.
                        getView().setOrderList(PhoneOrderModel.getAllActiveOrderList(workingDate));
                    }
                }
            }
            else
                PermissionModel.showNotAuthorizedFor(Permissions.IptalEtme);
        }

        private void PhoneOrderController_NavigateToEditPhoneOrder(int headerId)
        {
            // Viewing needs the inspection permission, and without the edit permission too the
            // form opens read-only. setFileName runs first so the loaded model exists before
            // setReadOnly and View use it.
            if (PermissionModel.getInstance().hasPermissonFor(Permissions.PaketServisiInceleme))
            {
                NewPhoneOrderController controller = new NewPhoneOrderController();
                controller.setFileName(headerId);
                if (!PermissionModel.getInstance().hasPermissonFor(Permissions.PaketServisiDuzenlemeYapma))
                    controller.setReadOnly(true);
                controller.View(true);
                // The list is reloaded after View returns, picking up anything saved from the
                // form.
                PhoneOrderController_DoRefresh();
            }
            else
            {
                PermissionModel.showNotAuthorizedFor(Permissions.PaketServisiInceleme);
            }
        }

        private void PhoneOrderController_NavigateToNewPhoneOrder(string phoneNumber)
        {
            NewPhoneOrderController controller = new NewPhoneOrderController();
            // Setting the phone number also runs the dictionary lookup, so a known caller's
            // details are prefilled.
            controller.setPhoneNumber(phoneNumber);
            controller.View(true);
            PhoneOrderController_DoRefresh();
        }

        private void PhoneOrderController_NavigateToCollect(object sender, EventArgs e)
        {
            // The collection screen gets the edit handler, so it can open orders itself, and the
            // current working date.
            CollectingController controller = new CollectingController(PhoneOrderController_NavigateToEditPhoneOrder, workingDate);
            controller.View(true);
        }
        private void PhoneOrderController_NavigateToCollect_Authomatic(object sender, EventArgs e)
        {
            // The automatic variant uses yesterday's date, not the working date, and passes true
            // as its extra flag.
            CollectingController controller = new CollectingController(PhoneOrderController_NavigateToEditPhoneOrder, DateTime.Today.AddDays(-1), true);
            controller.View(true);
        }



        private void PhoneOrderController_DoChangeWorkingDate(object sender, View.ChangeWorkingDateEventArgs e)
        {
            // Stores the chosen date, then reloads both the date display and the list.
            workingDate = e.date_;
            PhoneOrderController_DoRefresh();
        }

        private void PhoneOrderController_DoAssignDeliverer(object sender, AssignDelivererEventArgs e)
        {
            if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.PaketciAtama))
            {
                // Loads the order fresh, stamps the deliverer and the current time as assign date,
                // and saves; the list is reloaded only when the event's RefreshList is set.
                PhoneOrderModel m = DataService.get().getPhoneOrder(e.HeaderiId);
                m.Deliverer = e.Deliverer;
                m.AssignDate = DateTime.Now;
                m.save();

                if (e.RefreshList)
                    getView().setOrderList(PhoneOrderModel.getAllActiveOrderList(workingDate));
            }
            else
                PermissionModel.showNotAuthorizedFor(Permissions.PaketciAtama);
        }

        private void PhoneOrderController_DoSaveDeliverersData(object sender, EventArgs e)
        {
            deliverersModel_.saveData();
        }

        /// <summary>
        /// Creates the deliverers model once and returns that same instance afterwards.
        /// </summary>
        private DeliverersModel getDelivererModel()
        {
            if ( deliverersModel_ == null )
                deliverersModel_ = new DeliverersModel();
            return deliverersModel_;
        }

        private void PhoneOrderController_DoRefresh()
        {
            getView().setWorkingDate(workingDate);
            // Uses the date part only, so a working date that carries a time still matches its
            // day.
            getView().setOrderList(PhoneOrderModel.getAllActiveOrderList(workingDate.Date));
        }

        /// <inheritdoc />
        public override void View(bool visible)
        {
            // Deliverer data is loaded into the view after the base call each time View runs.
            base.View(visible);
            getView().setDeliverersData(getDelivererModel().getData());
        }

    }
}
