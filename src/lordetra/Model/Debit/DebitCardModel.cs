/*
 * Serves a customer's open-account screen: after setCustomer, its methods read debit sales,
 * payments and bill details, save the customer's fields, record payments through
 * DebitPaymentFactory and build the balance summary, all from the stored customer.
 */
using System;
using System.Data;
using lordetra.Data;

namespace lordetra.Model.Debit
{
    public class DebitCardModel : BaseModel
    {

        private Customer customer;

        /// <summary>
        /// Nakit, cc, ticket ve online olarak yolluyoruz.
        /// İndirim, girilmişse negative sayı olarak geleceğini varsayıyoruz.
        /// </summary>
        /// <param name="cash"></param>
        /// <param name="credit"></param>
        /// <param name="ticket"></param>
        /// <param name="description"></param>
        internal void payDebit(decimal cash, decimal credit, decimal ticket, decimal online, decimal discount,String description,
            int headerId,String krediKarti,String yemekKarti)
        {
            DebitPaymentFactory.updatePayDebit(customer, cash, credit, ticket, online, discount, description, headerId,krediKarti, yemekKarti);
        }

        public void setCustomer(Customer customer)
        {
            this.customer = customer;
        }

        internal void saveCustomerDetails()
        {
            // Loads the existing row for this Id, or an empty one for a new customer, then copies
            // every field onto it before saving.
            DataRow row = DataService.get().findCustomerOrEmptyById(customer.Id);

            row["CustomerName"] = customer.CustomerName;
            row["Id"] = customer.Id;
            row["TaxOffice"] = customer.TaxOffice;
            row["TaxNumber"] = customer.TaxNumber;
            row["Address1"] = customer.Address1;
            row["Address2"] = customer.Address2;
            row["PhoneNumber"] = customer.PhoneNumber;
            row["CustomerCode"] = customer.CustomerCode;
            row["FullName"] = customer.FullName;
            row["DiscountRate"] = customer.DiscountRate;
            row["Category"] = customer.Category;
            row["CreditAllowance"] = customer.CreditAllowance;

            row["EFaturaUser"] = customer.EFaturaUser;
            row["Adi"] = customer.Adi;
            row["Soyadi"] = customer.Soyadi;
            row["EPosta"] = customer.EPosta;
            row["TicariSicilNo"] = customer.TicariSicilNo;
            

            DataService.get().saveCustomerRow(row);            
        }

        internal DataSet getSaleRecords()
        {
            return customer.getDebitList();
        }

        internal DataSet getBillDetail(DataRow row)
        {
            // The row comes from the sales list: Key holds the bill or order id and Source says
            // where it was recorded.
            int key = int.Parse(row["Key"].ToString());
            String dt = row["Date"].ToString();

            // "Restoran" rows are closed restaurant bills; any other source is read as a phone
            // order. Both results get a "Total" calculated row built by CalculatedRow from the
            // "Price" and "Quantity" columns.
            if ("Restoran".Equals(row["Source"]))
            {
                DataSet billData = DataService.get().getClosedBillData(key);
                CalculatedRow calculatedRow = new CalculatedRow();
                calculatedRow.setDataset(billData);
                calculatedRow.addCalculatedRow("Total");
                calculatedRow.calculateMultiplicationRow("Total", "Price", "Quantity");
                return billData;
            }
            else
            {
                DataSet billData = DataService.get().getPhoneOrder((int)key).Items.getData();
                CalculatedRow calculatedRow = new CalculatedRow();
                calculatedRow.setDataset(billData);
                calculatedRow.addCalculatedRow("Total");
                calculatedRow.calculateMultiplicationRow("Total", "Price", "Quantity");
                return billData;
            }
        }

        internal DataSet getPayments()
        {
            return customer.getDebitPayments();
        }

        public DebitSummaryInfo getSummaryInfo()
        {
            DebitSummaryCalculator calc = new DebitSummaryCalculator(customer);
            return calc.calculate();
            
        }
    }







}
