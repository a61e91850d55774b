/*
 * Printer settings screen: View fills the view with the order, user, product, bill and formal-bill
 * printer lists before showing it, and the view's save event stores the order, bill and formal
 * printer settings in that order.
 */
using System;

namespace lordetra.Controller
{
    public class PrinterSettingsController : BaseController<lordetra.Model.PrinterSettingsModel, lordetra.View.IPrinterSettingsView>
    {
        protected override void Bind()
        {
            getView().DoSave += new EventHandler(PrinterSettingsController_DoSave);
        }

        void PrinterSettingsController_DoSave(object sender, EventArgs e)
        {
            m_model.saveOrderPrinterSettings();
            m_model.saveBillPrinterSettings();
            m_model.saveFormalPrinterSettins();
        }

        public override void View(bool visible)
        {
            if (visible)
            {
                getView().setOrderPrinterSettingsList(m_model.getOrderPrinterSettingsList());
                getView().setUserList(m_model.getUserList());
                getView().setProductList(m_model.getProductList());
                getView().setBillPrinterSettingsList(m_model.getBillPrinterSettingsList());
                getView().setFormalBillPrinterSettingsList(m_model.getFormallBillPrinterSettingsList());
            }
            base.View(visible);
        }
    }
}
