/*
 * Declares the printer settings view. Its events cover saving and adding all products. Its setters
 * load order, bill and formal bill printer settings, users and products.
 */
using System.Data;

namespace lordetra.View
{
    public interface IPrinterSettingsView : IBaseView
    {
        event System.EventHandler DoSave;
        event System.EventHandler DoAddAllUrun;

        void setOrderPrinterSettingsList(DataSet data);

        void setUserList(DataSet dataSet);

        void setProductList(DataSet dataSet);

        void setBillPrinterSettingsList(DataSet data);

        void setFormalBillPrinterSettingsList(DataSet data);
    }
}
