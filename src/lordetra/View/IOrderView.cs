/*
 * Declares the order entry view. Its events report clearing, closing, navigating to other screens
 * and changing tables. Row actions include editing options or quantity, making items free,
 * cancelling and returning, and selection covers groups, products, two choice levels and custom
 * products. Further events cover barcode reads, instant payment, sending to the POS and stock
 * levelling. Its methods load groups, products, options, choices, menu products and the current
 * order or bill. They also read back what the user enters, such as the quantity to add, the number
 * of people and the fast table flag.
 */
using System;
using System.Data;
using lordetra.Model.StockLevel;
using dortarel.Gui;

namespace lordetra.View
{
    public interface IOrderView : IBaseView
    {
        event System.EventHandler DoClear;

        event System.EventHandler DoClose;

        event System.EventHandler NavigateToCustomers;

        event System.EventHandler NavigateToDirectTransaction;

        event System.EventHandler NavigateToPayment;

        event System.EventHandler NavigateToBill;

        event System.EventHandler NavigateToProducts;

        event System.EventHandler DoChangeTable;

        event System.EventHandler<DataRowSelectedEventArgs> DoEditOptions;
        event System.EventHandler<DataRowSelectedEventArgs> OnQuantityChange;
        event SeceneklerSelectedHandler DoOptionsSelected;
        event ItemSelectedHandler DoChoice1Selected;
        event ItemSelectedHandler DoChoice2Selected;
        event ItemSelectedHandler DoGroupSelected;
        event ItemSelectedHandler DoProductSelected;
        event CustomProductEnteredEventHandler DoCustomProductEntered;

        /// <summary>
        /// DoInstantPayEventHandler returns a bool and takes the PaymentType by reference, so a
        /// handler can report the outcome and change the type.
        /// </summary>
        event DoInstantPayEventHandler DoInstantPay;
        event BarcodeReadEventHandler DoBarcodeRead;

        event System.EventHandler<DataRowSelectedEventArgs> DoMakeItFree;
        event System.EventHandler<DataRowSelectedEventArgs> DoCancelOrder;
        event System.EventHandler<DataRowSelectedEventArgs> DoReturnOrder;
        event System.EventHandler SendToPos;
        event System.EventHandler DoSwitchStockLevelsMode;
        event SetStockLevelsEventHandler DoSetStockLevels;

        void hideSubMenus();

        void setOrderData(DataTable dataTable, bool isChangeQty = false);

        void setGroupList(DataTable dataSet);

        void setProductList(DataSet dataSet, string urunGroup);

        /// <summary>
        /// Selected is optional and defaults to null, as it does in ViewChoice1, ViewChoice2 and
        /// ViewMenuProduct.
        /// </summary>
        void ViewOptions(DataTable options, DataTable optionCats, string title, string[] defaultSelection, DataRow editingRow, TouchScreenPresenter.Selected Selected = null);

        void ViewChoice1(DataSet d, string parentProductName, TouchScreenPresenter.Selected Selected = null);

        void ViewChoice2(DataSet d, string parentProductName, TouchScreenPresenter.Selected Selected = null);

        void ViewCustomProductEditor(lordetra.Data.Product p);

        void setTableNo(TableNumberEnteredArgs v);

        void showStockLevelingGui(StockLevelInfo info);

        void CancelOrder(DataRow dataRow);

        decimal getAddingQuantity(string productName, decimal price);

        int getNPeople();

        void setBillData(DataSet dataSet);

        void setReservationInfo(int reservationId);

        bool getNewFastTable();

        void ViewMenuProduct(DataSet d, string parentProductName, TouchScreenPresenter.Selected Selected = null);

        void setFastTableCikisYapma(bool v);
    }
}
