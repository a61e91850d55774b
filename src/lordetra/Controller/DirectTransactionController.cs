/*
 * Records manual cash entries through one shared controller. When the view saves, a negative
 * amount needs the KasaIslemiGiderKaydi permission. The model records the entry and the view's
 * list of recent transactions is reloaded, the same refresh View performs before the screen is
 * shown.
 */
using System;
using lordetra.Data;
using lordetra.Model;
using lordetra.View;
using i18n;

namespace lordetra.Controller
{
    public class DirectTransactionController : BaseController<DirectTransactionModel, IDirectTransactionView>
    {
        /// <summary>
        /// Created on the first getInstance call and reused afterwards.
        /// </summary>
        static DirectTransactionController instance = null;

        protected override void Bind()
        {
            this.getView().DoSave += new EventHandler(DirectTransactionController_DoSave);
        }

        private void DirectTransactionController_DoSave(object sender, EventArgs e)
        {
            // Only amounts below zero need the permission. For example, -50 without
            // KasaIslemiGiderKaydi records nothing, while 0 or 50 skip the check.
            if (this.getView().getAmount() < 0)
            {
                if (!LoginModel.getPermissonModel().hasPermissonFor(Permissions.KasaIslemiGiderKaydi))
                {
                    PermissionModel.showNotAuthorizedFor(Permissions.KasaIslemiGiderKaydi);
                    return;
                }
            }
           
            this.getModel().Transaction(this.getView().getDescription(),this.getView().getAmount(),this.getView().getCustomerName(),this.getView().getId());
            this.getView().setLastTransactions(this.getModel().getLastTransactions());
        }

        private DirectTransactionController()
        {
        }

        public override void View(bool visible)
        {
            this.getView().setLastTransactions(this.getModel().getLastTransactions());
            base.View(visible);
        }

        /// <summary>
        /// Lazily creates the single instance; the constructor is private, so this is the only way
        /// to obtain one.
        /// </summary>
        public static DirectTransactionController getInstance()
        {
            if(instance==null)
                instance = new DirectTransactionController();
            return instance;
        }
    }
}
