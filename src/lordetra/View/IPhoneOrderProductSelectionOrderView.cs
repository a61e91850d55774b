using System;
using System.Data;
using lordetra.Model.StockLevel;
using dortarel.Gui;

namespace lordetra.View
{
    /// <summary>
    /// Product selection screen of a phone order: the part of IOrderView that taking the items of
    /// a phone order needs, with the same signatures, so one form can serve both.
    /// </summary>
    public interface IPhoneOrderProductSelectionOrderView : IBaseView
    {
        event System.EventHandler DoClose;

        event System.EventHandler<DataRowSelectedEventArgs> DoEditOptions;
        event System.EventHandler<DataRowSelectedEventArgs> OnQuantityChange;
        event SeceneklerSelectedHandler DoOptionsSelected;
        event ItemSelectedHandler DoChoice1Selected;
        event ItemSelectedHandler DoChoice2Selected;
        event ItemSelectedHandler DoGroupSelected;
        event ItemSelectedHandler DoProductSelected;
        event CustomProductEnteredEventHandler DoCustomProductEntered;
        event BarcodeReadEventHandler DoBarcodeRead;

        event System.EventHandler<DataRowSelectedEventArgs> DoMakeItFree;
        event System.EventHandler<DataRowSelectedEventArgs> DoCancelOrder;
        event System.EventHandler DoSwitchStockLevelsMode;
        event SetStockLevelsEventHandler DoSetStockLevels;

        void hideSubMenus();

        void setOrderData(DataTable dataTable, bool isChangeQty = false);

        void setGroupList(DataTable dataSet);

        void setProductList(DataSet dataSet, string urunGroup);

        void ViewOptions(DataTable options, DataTable optionCats, string title, string[] defaultSelection, DataRow editingRow, TouchScreenPresenter.Selected Selected = null);

        void ViewChoice1(DataSet d, string parentProductName, TouchScreenPresenter.Selected Selected = null);

        void ViewChoice2(DataSet d, string parentProductName, TouchScreenPresenter.Selected Selected = null);

        void ViewMenuProduct(DataSet d, string parentProductName, TouchScreenPresenter.Selected Selected = null);

        void ViewCustomProductEditor(lordetra.Data.Product p);

        void showStockLevelingGui(StockLevelInfo info);

        /// <summary>
        /// Asks the user how much of the named product to add at the price given.
        /// </summary>
        decimal getAddingQuantity(string productName, decimal price);
    }
}
