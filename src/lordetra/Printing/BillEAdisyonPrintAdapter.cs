/*
 * Builds the "billEAdisyon" bill printout. SetParameters turns the model's order rows into an
 * "Order" detail table, then builds a one-row "Footer" table (totals, discount, prepayments,
 * payments and foreign-currency grand totals) and a one-row "Header" table (date, table and bill
 * numbers). It hands all three to a PrintController, together with the printer and the document
 * name. Print, Design and getModel each make a new controller and run SetParameters, so the user
 * name, computer name and discount must be set through the setters before any of them is called.
 * The printer name comes from a settings table that is loaded once and cached in a static field.
 */
using System;
using System.Data;
using lordetra.Controller;
using lordetra.Model;
using lordetra.Model.Kuver;
using lordetra.Data;
using lordetra.Log;
using System.Linq;
using i18n;
namespace lordetra.Printing {
	public class BillEAdisyonPrintAdapter {

		private IBillModel m_model;
		private string m_userName;
        /// <summary>
        /// Explicit discount amount. When it is above zero, it replaces the model's pre-discount in
        /// both the footer text and the grand total.
        /// </summary>
        private decimal discount;
        /// <summary>
        /// Filled on the first getBillPrinter call and then shared by every instance and every
        /// later call, so settings changed afterwards are not read again in this process.
        /// </summary>
        private static DataSet billPrinterSettings;
        private string computerName = "";
        public BillEAdisyonPrintAdapter(IBillModel model) {
			m_model = model;
        }

        public void Print()
        {
            PrintController controller = new PrintController();
            SetParameters(controller);
            controller.Print();
        }

        /// <summary>
        /// The order of the steps matters. The detail table is built first because the table number
        /// and header id come from it. The payment lookup and the header's daily bill number are
        /// then keyed on that header id, which stays 0 when the model has no data.
        /// </summary>
        private void SetParameters(PrintController controller) {
			controller.setDesignId("billEAdisyon");
			controller.setPrinter(getBillPrinter(m_userName,computerName));
			string tableNumber = "";
			string firstOrderUserName = "";
			string lastOrderUserName = "";
			int headerId = 0;
			if(m_model.getData(false) != null) {
                // Detail lines come from the result of CloneAndStripHiddenProducts. The order
                // date, daily numbers, Evrakno and UUID further down are read from m_model.getData
                // directly instead.
                DataTable detailTable = HiddenProductStripper.CloneAndStripHiddenProducts(m_model.getData(false)).Tables[0];
				if(detailTable.Rows.Count > 0) {
					// The first and last rows are read before the couvert row is moved, so they
					// reflect the data's own order.
					firstOrderUserName = detailTable.Rows[0]["UserName"].ToString();
					lastOrderUserName = detailTable.Rows[detailTable.Rows.Count-1]["UserName"].ToString();
				}

				detailTable.TableName = "Order";
				// These are extra string columns for the design, filled per row below.
				detailTable.Columns.Add("ProductNameFirstPart", typeof(string));
				detailTable.Columns.Add("ProductNameLastPart", typeof(string));
				detailTable.Columns.Add("QuantityWithProductName", typeof(string));
				detailTable.Columns.Add("Total", typeof(string));
				detailTable.Columns.Add("PriceText", typeof(string));
				foreach(DataRow row in detailTable.Rows) {
					row["ProductNameLastPart"] = "**"+row["ProductName"].ToString();
					row["ProductNameFirstPart"] = row["ProductName"].ToString();
					row["QuantityWithProductName"] = ProductNameFormatter.formatProductNameWithQty(row);
					row["Total"] = DataService.Format(Order.calcTotal(row));
					row["ProductNameLastPart"] = Product.getLastPart(row["ProductName"].ToString());
					row["ProductNameFirstPart"] = Product.getFirstPart(row["ProductName"].ToString());
                    // The Ikram cell is cast straight to bool and Price to decimal, so a DBNull in
                    // either would throw here.
                    if((bool)row["Ikram"])
                        row["PriceText"] = "İKRAM";
                    else
                        row["PriceText"] = DataService.Format((decimal)row["Price"]);
				}

				// The couvert line is moved before grouping or handover, so it prints after the
				// products.
				moveKuverRowToTheEnd(detailTable);
				// With grouping on, only the compressed copy goes to the controller. detailTable
				// itself stays ungrouped for the table number and header id reads below.
				if(FeatureManager.getInstance().isBillProductGroupingEnabled())
					controller.setDetailTable(OrderCompressor.compress(detailTable, true, "1=1"));
				else
					controller.setDetailTable(detailTable);

				// The table number and header id come from the first row after the couvert move.
				// With no rows they stay "" and 0.
				if(detailTable.Rows.Count > 0) {
					tableNumber = detailTable.Rows[0]["TableNumber"].ToString();
					headerId = (int)detailTable.Rows[0]["HeaderId"];
				}
			}

			DataTable footerTable = new DataTable("Footer");
			footerTable.Columns.Add("Total", typeof(string));
			footerTable.Columns.Add("Discount", typeof(string));
			footerTable.Columns.Add("DiscountRate", typeof(decimal));
			footerTable.Columns.Add("GrandTotal", typeof(string));
            footerTable.Columns.Add("GrandTotal$", typeof(string));
            footerTable.Columns.Add("GrandTotal€", typeof(string));
            footerTable.Columns.Add("GrandTotal£", typeof(string));
            footerTable.Columns.Add("PrePayments", typeof(string));
            footerTable.Columns.Add("Reminder", typeof(string));

            footerTable.Columns.Add("CashPayment", typeof(decimal));
            footerTable.Columns.Add("CreditPayment", typeof(decimal));
            footerTable.Columns.Add("TicketPayment", typeof(decimal));
            footerTable.Columns.Add("OnlinePayment", typeof(decimal));
            footerTable.Columns.Add("Debit", typeof(decimal));


            DataRow footer = footerTable.NewRow();
			footer["Total"] = DataService.Format(m_model.getTotal());
            decimal prePayments = getPrePayments();
            footer["PrePayments"] = DataService.Format(prePayments);
			footer["Discount"] = "";
			footer["DiscountRate"] = 0;
            // Each payment row overwrites the five payment columns, so with several rows the last
            // one is printed. With no rows they stay empty.
            if (FeatureManager.getInstance().isPaymentPrintBillModEnabled())
            {
                DataSet dsPayment = DataService.get().getPayment(headerId);
                foreach (DataRow dr in dsPayment.Tables[0].Rows)
                {
                    footer["CashPayment"] = DataService.Format((decimal)dr["CashPayment"]);
                    footer["CreditPayment"] = DataService.Format((decimal)dr["CreditPayment"]);
                    footer["TicketPayment"] = DataService.Format((decimal)dr["TicketPayment"]);
                    footer["OnlinePayment"] = DataService.Format((decimal)dr["OnlinePayment"]);
                    footer["Debit"] = DataService.Format((decimal)dr["Debit"]);
                }
            }
            // The couvert is taken out of the discount base only when this feature is on.
            // Otherwise kuverAmount stays 0 and the rate is measured against the whole total.
            decimal kuverAmount = 0;
            if (FeatureManager.getInstance().IncludeCouvertAfterDiscount())
                kuverAmount = KuverManager.getInstance().getKuverAmount(m_model);
            
            // Example: total 160, couvert 10 (feature on), discount 15. The rate is 15 / 150 * 100
            // = 10.0, rounded to one decimal with banker's rounding, and the text reads with rate
            // 10 and amount 15.
            if (discount > 0m)
            {
                string discountPrice = DataService.Format(discount);
                string discountRate = "0";
                // This guard skips the division when the base is within 0.001 of zero, leaving the
                // rate at "0".
                if (Math.Abs(m_model.getTotal() - kuverAmount) > 0.001m)
                {
                    discountRate = DataService.Format(Math.Round(discount / (m_model.getTotal() - kuverAmount) * 100, 1, MidpointRounding.ToEven));
                }
                footer["Discount"] = string.Format(i18n.i18n.t("İskonto %{0} ({1})"), discountRate, discountPrice);
                footer["DiscountRate"] = DataService.getDecimal(discountRate,0m);
            }
            else
            {
                // With no explicit discount, the model's pre-discount text is used. Text
                // containing "%" is printed together with the computed amount, and any other text
                // prints the amount alone. The rate here is rounded to a whole number.
                if (!string.IsNullOrEmpty(m_model.getPreDiscount()))
                {
                    if (m_model.getPreDiscount().Contains("%"))
                    {
                        footer["Discount"] = string.Format(i18n.i18n.t("İskonto {0} ({1})"), m_model.getPreDiscount(), DataService.Format(m_model.getCalculatedPreDiscountAmount()));
                    }
                    else
                    {
                        footer["Discount"] = "İskonto " + DataService.Format(m_model.getCalculatedPreDiscountAmount());
                    }
                    if (Math.Abs(m_model.getTotal() - kuverAmount) > 0.001m)
                        footer["DiscountRate"] = DataService.Format(Math.Round(m_model.getCalculatedPreDiscountAmount() / (m_model.getTotal() - kuverAmount) * 100));
                }
            }
            // Example: total 200, discount 20, prepayments 50 gives GrandTotal 180 and Reminder
            // 130. The discount is taken off the full total, couvert included.
            decimal calcTotal = m_model.getTotal() - (discount > 0m ? discount : m_model.getCalculatedPreDiscountAmount());
            footer["GrandTotal"] = DataService.Format(calcTotal);
            footer["Reminder"] = DataService.Format(calcTotal - prePayments);
            
            // The three foreign-currency lines all convert the same grand total from the default
            // currency.
            footer["GrandTotal$"] = DataService.Format(ExchangeRatesModel.getInstance().FromDefaultCurrency("$", calcTotal));
            footer["GrandTotal€"] = DataService.Format(ExchangeRatesModel.getInstance().FromDefaultCurrency("€", calcTotal));
            footer["GrandTotal£"] = DataService.Format(ExchangeRatesModel.getInstance().FromDefaultCurrency("£", calcTotal));
			footerTable.Rows.Add(footer);
			controller.setFooterTable(footerTable);

			DataTable headerTable = new DataTable("Header");
			headerTable.Columns.Add("Hour",typeof(string));
			headerTable.Columns.Add("Date",typeof(string));
			headerTable.Columns.Add("TableNumber",typeof(string));
			headerTable.Columns.Add("BillId",typeof(string));
			headerTable.Columns.Add("FirstOrderUserName",typeof(string));
			headerTable.Columns.Add("LastOrderUserName",typeof(string));
			headerTable.Columns.Add("DailyBillNo",typeof(int));
			headerTable.Columns.Add("DailyBillNumber",typeof(int));
			headerTable.Columns.Add("DailyNumber",typeof(int));
            headerTable.Columns.Add("Evrakno", typeof (string));   
                
            headerTable.Columns.Add("UUID", typeof (string));   

            
            
            // The model's first row supplies the date. When there is no data or there are no rows,
            // the current time is used.
            DateTime orderDate = DateTime.Now;
			if(m_model.getData(false) != null && m_model.getData(false).Tables[0].Rows.Count > 0)
				orderDate = DataService.getDateTime(m_model.getData(false).Tables[0].Rows[0]["Date"],DateTime.Now);

			DataRow headerRow = headerTable.NewRow();
			headerRow["Hour"] = orderDate.ToString("HH:mm");
			headerRow["Date"] = orderDate.ToString("d");
			headerRow["TableNumber"] = tableNumber;
			// Zero-padded to five digits, so header id 42 prints as "00042".
			headerRow["BillId"] = headerId.ToString("00000");
			headerRow["FirstOrderUserName"] = firstOrderUserName;
			headerRow["LastOrderUserName"] = lastOrderUserName;
			headerRow["DailyBillNo"] = getDailyBillNo(headerId);
			// DailyBillNumber and DailyNumber stay unset when the model has no rows.
			if(m_model.getData(false) != null && m_model.getData(false).Tables[0].Rows.Count > 0) {
				headerRow["DailyBillNumber"] = m_model.getData(false).Tables[0].Rows[0]["DailyBillNumber"];
				headerRow["DailyNumber"] = m_model.getData(false).Tables[0].Rows[0]["DailyNumber"];
			}
			// For a sub-bill, its number is appended to the table, so table "12" with sub-bill 2
			// prints "12/2".
			if(m_model is SubBillModel) {
				headerRow["TableNumber"] = tableNumber+"/"+(m_model as SubBillModel).getBillNumber();
			}

            // Any exception here, from missing data, no rows or missing columns, leaves both
            // fields as empty strings.
            try
            {
                headerRow["Evrakno"] = m_model.getData(false).Tables[0].Rows[0]["Evrakno"];
                headerRow["UUID"] =  m_model.getData(false).Tables[0].Rows[0]["UUID"];
            }
            catch
            {
                headerRow["Evrakno"] = "";
                headerRow["UUID"] = "";
            }
            headerTable.Rows.Add(headerRow);
			controller.setHeaderTable(headerTable);

			controller.setDocumentName("E Adisyon");
		}

		/// <summary>
		/// Only the first row whose product name counts as couvert is moved. The row's values are
		/// appended as a new last row and then the original row is removed.
		/// </summary>
		private void moveKuverRowToTheEnd(DataTable detailTable) {
			DataRow kuverRow = null;
			foreach(DataRow row in detailTable.Rows) {
				if(KuverManager.getInstance().isKuver(DataService.getString(row["ProductName"]))) {
					kuverRow = row;
					break;
				}
			}
			if(kuverRow != null) {
				detailTable.Rows.Add(kuverRow.ItemArray);
				detailTable.Rows.Remove(kuverRow);
			}
		}

		private int getDailyBillNo(int headerId) {
			return DataService.get().getDailyBillNo(headerId);
		}

		private int getDailyBillNumber() {
			return DataService.get().getDailyBillNumber();
		}

		/// <summary>
		/// Sums the prepayments recorded for the model's table number.
		/// </summary>
		private decimal getPrePayments() {
			PrePayment prePayment = new PrePayment();
			prePayment.setTableNumber(m_model.getTableNumber());
			return prePayment.getTotal();
		}

		/// <summary>
		/// Opens the layout designer with the same tables that Print would use.
		/// </summary>
		public void Design() {
			PrintController controller = new PrintController();
			SetParameters(controller);
			controller.Design();
		}
        
        public void setUserName(string userName)
        {
			m_userName = userName;
		}

		/// <summary>
		/// Returns the filled print model without printing.
		/// </summary>
		public PrintModel getModel() {
			PrintController controller = new PrintController();
			SetParameters(controller);
			return controller.getModel();
		}

        public void setDiscount(decimal p)
        {
            discount = p;
        }

        /// <summary>
        /// Settings are tried in this order: exact user name, exact computer name, a row with
        /// UserName '*', then a row with ComputerName '*'. The first matching row's PrinterName
        /// wins.
        /// </summary>
        public static string getBillPrinter(string userName, string computerName)
        {
            if (billPrinterSettings == null)
                billPrinterSettings = DataService.get().getEAdisyonPrinterSetttingsList();

            DataRow[] bps = billPrinterSettings.Tables[0].Select(string.Format("UserName={0}", DataService.qs(userName)));
            if (bps.Length == 0)
                bps = billPrinterSettings.Tables[0].Select("ComputerName=" + DataService.qs(computerName));
            if(bps.Length == 0)
                bps = billPrinterSettings.Tables[0].Select("UserName='*'");
            if (bps.Length == 0)
                bps = billPrinterSettings.Tables[0].Select("ComputerName='*'");

            if (bps.Length == 0)
            {
                // When nothing matches, the gap is logged and an empty printer name is returned.
                LogManager.log(i18n.i18n.t("{0} KULLANICISI VEYA {1} BILGISAYARI ICIN PUSULA YAZICISI TANIMI YAPILMAMIŞ.",userName, computerName));
                return "";
            }
            else
                return bps[0]["PrinterName"].ToString();
        }

        public void setComputerName(string p)
        {
            computerName = p;
        }
    }
}
