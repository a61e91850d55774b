/*
 * Shows the customer list either as a picker or as a plain list. selectCustomer builds a
 * controller in selection mode, passes it the amount, table and typed text, calls View(true) and
 * then reads back the row stored by the selection handler. Deleting, creating and opening customer
 * cards each need the MusteriKartiTanimlama permission. Any debit-card controller opened from here
 * reloads the list when it closes.
 */
using System;
using System.Data;
using lordetra.Model;
using lordetra.View;
using lordetra.Data;

namespace lordetra.Controller
{
    public class CustomersController : BaseController<CustomerModel, ICustomersView>
    {
        /// <summary>
        /// Row chosen through the selection event; it stays null when the list is closed without a
        /// choice.
        /// </summary>
        DataRow m_selectedRow;

        protected override void Bind()
        {
            this.getView().DoClose += new EventHandler(CustomerController_DoClose);
            this.getView().DoSec += new DataRowEventHandler(CariController_DoSec);
            this.getView().DoNewDebitCard += new CreateNewDebitCardEventHandler(CustomersController_DoNewDebitCard);
            this.getView().NavigateToDebitCard += new DataRowEventHandler(CustomersController_NavigateToDebitCard);
            this.getView().DoDeleteDataRow += new DataRowEventHandler(CustomersController_DoDeleteDataRow);
        }

        /// <summary>
        /// A card can be deleted only while its balance is zero. The lookup uses the row's
        /// CustomerName with an empty second argument, then the row is deleted and the model saved.
        /// </summary>
        private void CustomersController_DoDeleteDataRow(DataRow selectedCariRow)
        {
            if (!LoginModel.getPermissonModel().hasPermissonFor(Permissions.MusteriKartiTanimlama))
            {
                PermissionModel.showNotAuthorizedFor(Permissions.MusteriKartiTanimlama);
                return;
            }

            if ((this.getModel().Get(DataService.getString(selectedCariRow["CustomerName"]), "")).getBalance() != 0)
            {
                MsgBox.Show(i18n.i18n.t("Bakiyesi olan kartları silemezsiniz."));
                return;
            }

            selectedCariRow.Delete();
            this.getModel().saveData();
        }

        private void CustomersController_DoNewDebitCard(String defaultCustName)
        {
            if (!LoginModel.getPermissonModel().hasPermissonFor(Permissions.MusteriKartiTanimlama))
            {
                PermissionModel.showNotAuthorizedFor(Permissions.MusteriKartiTanimlama);
                return;
            }

            Customer customer = new Customer();
            // With no name given, the new customer gets a code from DataService, built from the
            // local settings Feature.CurrentSeries and Feature.CurrentOrder. This customer is not
            // added to the model here.
            if (defaultCustName == null || defaultCustName.Length==0 ) {
                defaultCustName = System.Guid.NewGuid().ToString();
                customer.CustomerName = defaultCustName;
                customer.IsSynced = false; customer.IsUpdated = false;

                customer.CustomerName = DataService.get().getCustomerNewCode(DataService.getLocalSettings().getValue("Feature.CurrentSeries",""),DataService.getLocalSettings().getValue("Feature.CurrentOrder",""));
            }
            else
            {
                // A given name is added and saved first, then read back by name, so the card opens
                // on the stored record.
                customer.CustomerName = defaultCustName;
                getModel().add(customer);
                getModel().saveData();
                customer = getModel().Get(defaultCustName, "");
            }
            Debit.DebitCardController cntrl = new Debit.DebitCardController(customer);
            cntrl.OnClose += new EventHandler(dbc_OnClose);
            cntrl.View(true);
        }

        /// <summary>
        /// Reloads the model and gives it to the view again, so edits made in the card appear in
        /// the list.
        /// </summary>
        void dbc_OnClose(object sender, EventArgs e)
        {
            getModel().refreshData();
            getView().SetModel(getModel());
        }

        private void CustomersController_NavigateToDebitCard(DataRow selectedCariRow)
        {
            if (!LoginModel.getPermissonModel().hasPermissonFor(Permissions.MusteriKartiTanimlama))
            {
                PermissionModel.showNotAuthorizedFor(Permissions.MusteriKartiTanimlama);
                return;
            }
            
            String custName = (selectedCariRow["CustomerName"].ToString());
            // Unlike delete, this lookup uses both the name and the TaxNumber column.
            Customer customer = this.getModel().Get(custName, (selectedCariRow["TaxNumber"].ToString()));
            Debit.DebitCardController cntrl = new Debit.DebitCardController(customer);
            cntrl.OnClose += new EventHandler(dbc_OnClose);
            cntrl.View(true);
        }

        private void CustomerController_DoClose(object sender, EventArgs e)
        {
            getView().View(false);
        }

        /// <summary>
        /// Both branches close the view; only a real row is stored and hides the controller.
        /// </summary>
        private void CariController_DoSec(DataRow selectedCariRow)
        {
            if (selectedCariRow == null)
            {
                CustomerController_DoClose(null, null);
            }
            else
            {
                CustomerController_DoClose(null, null);
                this.setSelecteCariRow(selectedCariRow);
                this.View(false);
            }
        }

        /// <summary>
        /// Returns an empty string when nothing was chosen.
        /// </summary>
        private String getSelectedCustomerName()
        {
            if (this.getSelectedCustomerRow() != null)
                return this.getSelectedCustomerRow()["CustomerName"].ToString();
            return "";
        }

        public DataRow getSelectedCustomerRow()
        {
            return m_selectedRow;
        }

        /// <summary>
        /// customerName is overwritten with the chosen name, or with an empty string when nothing
        /// was chosen. customer is replaced only when a row was chosen. discountRate is read from
        /// the DiscountRate column only for a non-empty name. For example, picking a row whose
        /// DiscountRate is 10 sets discountRate to 10 and returns true. Closing without a choice
        /// returns false and leaves discountRate and customer unchanged.
        /// </summary>
        public static bool selectCustomer(ref String customerName, ref decimal discountRate, decimal toBePaid, String currentTable,ref Customer customer)
        {
            CustomersController cntrl = new CustomersController();
            cntrl.setSelectionModeEnabled(true);
            cntrl.setToBePaid(toBePaid);
            cntrl.setCurrentTable(currentTable);
            cntrl.setPreTypedText(customerName);
            cntrl.View(true);
            customerName = cntrl.getSelectedCustomerName();

            System.Data.DataRow dataRow = cntrl.getSelectedCustomerRow();
            if (dataRow != null)
            {
                DataRowMapper m = new DataRowMapper(dataRow);
                customer = (m.copyValuesTo(new Customer()) as Customer);
            }

            if(!String.IsNullOrEmpty(customerName))
                discountRate = DataService.getDecimal(cntrl.getSelectedCustomerRow()["DiscountRate"]);
            return !String.IsNullOrEmpty(customerName);
        }

        private void setPreTypedText(String customerName)
        {
            getView().setPreTypedText(customerName);
        }

        private void setCurrentTable(String currentTable)
        {
            getView().setCurrentTable(currentTable);
        }

        private void setToBePaid(decimal tbp)
        {
            getView().setToBePaid(tbp);
        }

        public static void showCustomers()
        {
            CustomersController cntrl = new CustomersController();
            cntrl.setSelectionModeEnabled(false);
            cntrl.View(true);
        }

        private void setSelecteCariRow(DataRow selectedCariRow)
        {
            m_selectedRow=selectedCariRow;
        }

        public void setSelectionModeEnabled(bool p)
        {
            this.getView().setSelectionModeEnabled(p);
        }
    }
}
