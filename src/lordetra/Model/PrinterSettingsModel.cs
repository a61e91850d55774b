/*
 * Loads the order, bill and formal bill printer settings from DataService on first request and
 * keeps each DataSet for this instance. Edits made on a returned set are what the matching save
 * method writes back. The user and product lists are fetched on every call and not kept.
 */
using lordetra.Data;
using System.Data;
using lordetra.View;
using lordetra.Log;
using dortarel.Model;
using lordetra.Printing;

namespace lordetra.Model
{
    public class PrinterSettingsModel : BaseModel
    {

        private DataSet m_OrderPrinterSettingsList;
        private DataSet m_BillPrinterSettingsList;
        private DataSet m_formalBillPrinterSettingsList;

        /// <summary>
        /// Only a null field triggers a load, so reloading needs a new model.
        /// </summary>
        internal DataSet getOrderPrinterSettingsList()
        {
            if (m_OrderPrinterSettingsList == null)
                m_OrderPrinterSettingsList = lordetra.Data.DataService.get().getOrderPrinterSetttingsList();
            return m_OrderPrinterSettingsList;
        }

        /// <summary>
        /// Writes the cached set; if getOrderPrinterSettingsList has not been called first, it
        /// passes null to DataService.
        /// </summary>
        public void saveOrderPrinterSettings()
        {
            lordetra.Data.DataService.get().saveOrderPrinterSettings(m_OrderPrinterSettingsList);
        }

        internal DataSet getUserList()
        {
            return lordetra.Data.DataService.get().getUsers();
        }

        internal DataSet getProductList()
        {
            return lordetra.Data.DataService.get().getProductsAll();
        }

        internal DataSet getBillPrinterSettingsList()
        {
            if(m_BillPrinterSettingsList==null)
                m_BillPrinterSettingsList  = lordetra.Data.DataService.get().getBillPrinterSetttingsList();
            return m_BillPrinterSettingsList;
        }



        internal void saveBillPrinterSettings()
        {
            lordetra.Data.DataService.get().saveBillPrinterSettings(m_BillPrinterSettingsList);
        }

        internal DataSet getFormallBillPrinterSettingsList()
        {
            if(m_formalBillPrinterSettingsList==null)
                m_formalBillPrinterSettingsList = lordetra.Data.DataService.get().getFormalBillPrinterSettings();
            return m_formalBillPrinterSettingsList;
        }

        internal void saveFormalPrinterSettins()
        {
            lordetra.Data.DataService.get().saveFormalBillPrinterSettings(m_formalBillPrinterSettingsList);
        }
    }
}
