/*
 * Builds the data behind a printed invoice for one bill header. Bill lines are grouped two ways:
 * by invoice name for the short list and by product name for the detailed list. A single totals
 * row carries discount spread over the lines and VAT split by rate. The constructor sets the
 * detail rows and the payment table before setCustomer. setCustomer's first call to getInvoiceData
 * then builds and caches the whole dataset, using both. Later calls to updateInvoiceInfo write
 * invoice number, customer and ETTN data back to the in-memory rows and to the Payment table.
 */
using System;
using System.Data;
using lordetra.Data;
using lordetra.Printing;

namespace lordetra.Model {
    public class InvoiceModel {

        private DataSet m_detailDataset;
        public void setDetailsDataSet(DataSet dataSet) {
            // All invoice building reads this stored dataset, not the one passed in.
            m_detailDataset = HiddenProductStripper.CloneAndStripHiddenProducts(dataSet);
        }

        private DataSet invoiceDataset;
        public DataTable payment;
        private Customer customer;
        private bool isPaketServis = false;

        /// <summary>
        /// Lines whose product name contains the literal text "[R]" are excluded by the query; the
        /// backslash escapes the bracket for LIKE.
        /// </summary>
        public InvoiceModel(int headerId, bool isPaketServis= false, lordetra.Data.Customer customer=null) {
            this.isPaketServis = isPaketServis;
            setDetailsDataSet(DataService.get().getDataSet(
                "select * from BillWithHeader where " +
                " ProductName NOT LIKE '%\\[R]%' ESCAPE '\\' and HeaderId=@par1", null, headerId));
            // The customer ends up as an empty Customer, the one passed in, or the one found by
            // the payment's customer name, with later sources taking precedence.
            Customer customer2 = new Customer();
            if (customer != null)
                customer2 = customer;
            payment = DataService.get().getPayment(headerId).Tables[0];
            // The payment row exists once the bill has been paid. It supplies the stored invoice
            // number, discount and tender amounts used later.
            if (payment != null && payment.Rows.Count > 0) {
                string custName = DataService.getString(payment.Rows[0]["CustomerName"]);
                DataRow customerRow = DataService.get().findCustomerByName(custName);
                if (customerRow != null)
                    customer2 = new DataRowMapper(customerRow).copyValuesTo(new Customer()) as Customer;
            } else {
                // With no payment row, the constructor throws in every case except a
                // package-service bill with the OKC feature off.
                if(FeatureManager.getInstance().isPaketServisOKC() & isPaketServis) {
                    throw new SefException("Once pusulayi odemesini alarak kapatmalisiniz.");
                }

                if (!isPaketServis) {
                    throw new SefException("Once pusulayi odemesini alarak kapatmalisiniz.");
                }
            }
            // This first call to setCustomer triggers the build in getInvoiceData, so payment must
            // already be assigned above.
            setCustomer(customer2);
        }

        public DataSet getInvoiceData() {
            // The dataset is built on the first call and cached. Later calls return the same
            // tables even if the payment or customer changes.
            if (invoiceDataset == null) {
                if (m_detailDataset == null)
                    throw new InvalidOperationException("detail dataset not set");

                invoiceDataset = new DataSet();
                invoiceDataset.Tables.Add(new DataTable("header"));
                invoiceDataset.Tables.Add(new DataTable("details"));
                invoiceDataset.Tables.Add(new DataTable("details_detailed"));
                invoiceDataset.Tables.Add(new DataTable("total"));

                CreateHeaderColumns(invoiceDataset.Tables["header"]);
                invoiceDataset.Tables["header"].Rows.Add(invoiceDataset.Tables["header"].NewRow());
                CreateDetailsColumns(invoiceDataset.Tables["details"]);
                // Both detail tables are filled from the same bill lines; false groups by invoice
                // name and true by product name.
                createDetailRows(invoiceDataset.Tables["details"], false);

                CreateDetailsColumns(invoiceDataset.Tables["details_detailed"]);
                createDetailRows(invoiceDataset.Tables["details_detailed"], true);

                CreateTotalColumns(invoiceDataset.Tables["total"]);
                invoiceDataset.Tables["total"].Rows.Add(invoiceDataset.Tables["total"].NewRow());
                // Totals are computed from the grouped invoice-name table, not the detailed one.
                Updatetotal(invoiceDataset.Tables["details"], invoiceDataset.Tables["total"]);
                invoiceDataset.Tables["total"].Rows[0]["PaymentType"] = "";

                // Table number and header id come from the first bill line, so at least one line
                // must survive the query and stripping.
                invoiceDataset.Tables["header"].Rows[0]["TableNumber"] = m_detailDataset.Tables[0].Rows[0]["TableNumber"];
                invoiceDataset.Tables["header"].Rows[0]["PaymentType"] = invoiceDataset.Tables["total"].Rows[0]["PaymentType"];
                invoiceDataset.Tables["header"].Rows[0]["HeaderId"] = m_detailDataset.Tables[0].Rows[0]["HeaderId"];
                // A stored invoice number is reused. Otherwise a new one is generated, which does
                // not advance the counter by itself.
                string invoiceNo = "" + (payment.Rows.Count > 0 ? payment.Rows[0]["InvoiceNo"] : "");
                if (string.IsNullOrEmpty(invoiceNo)) {
                    // When reached through setCustomer the field is already assigned, so the
                    // number is based on the customer's tax number. A tax number that is not 10 or
                    // 11 characters long yields the invalid-number text.
                    if (customer != null) {
                        invoiceNo = InvoiceNumbers.newNumber(customer.TaxNumber);
                    } else {
                        invoiceNo = InvoiceNumbers.newNumber(false);
                    }
                }
                invoiceDataset.Tables["header"].Rows[0]["InvoiceNo"] = invoiceNo;
            }

            return invoiceDataset;
        }

        /// <summary>
        /// Spreads the bill discount over lines in proportion to their totals, then backs VAT out
        /// of each discounted, VAT-inclusive line total.
        /// </summary>
        public void Updatetotal(DataTable detailTable, DataTable totalTable) {
            decimal lTotal = 0;
            decimal lRowTotal = 0;
            decimal lVatTotal = 0;
            decimal lVatTotal8 = 0;
            decimal lVatTotal18 = 0;
            decimal lRowDiscTotal = 0;
            decimal lVatRate = 0;

            // With a payment row and no discount recorded, any shortfall of payments against the
            // line total is treated as discount.
            decimal lDiscTotal = DataService.getDecimal(this.payment.Rows.Count > 0 ? this.payment.Rows[0]["Discount"] : 0, 0);
            // Each of the five tender columns is cast straight to decimal, so each must hold a
            // decimal value when a payment row exists.
            decimal lPayTotal = DataService.getDecimal(this.payment.Rows.Count > 0 ? (((decimal)this.payment.Rows[0]["CashPayment"] + (decimal)this.payment.Rows[0]["CreditPayment"] + (decimal)this.payment.Rows[0]["TicketPayment"] + (decimal)this.payment.Rows[0]["OnlinePayment"]) + (decimal)this.payment.Rows[0]["Debit"]) : 0, 0);
            lTotal = new DataRowSummaryCalculator(detailTable, "Total").getTotal();
            // With payments of 90 against lines of 100 and no stored discount, the discount
            // becomes 10.
            if (this.payment.Rows.Count > 0 && (lPayTotal < lTotal) && lDiscTotal == 0) {
                lDiscTotal = lTotal - lPayTotal;
            }
            foreach (DataRow row in detailTable.Rows) {
                lRowTotal = DataService.getDecimal(row["Total"]);
                // Continuing, each line keeps 90% of its total; a zero line total skips the
                // spreading so nothing is divided by zero.
                if (lTotal > 0)
                    lRowDiscTotal = lRowTotal * (lDiscTotal / lTotal);
                else
                    lRowDiscTotal = 0;
                lRowTotal -= lRowDiscTotal;
                lVatRate = DataService.getDecimal(row["VatRate"]);
                // A discounted line of 45 at rate 10 adds 45/110*10, about 4.09, to the total
                // named 8. At rate 20 it adds 7.5 to the total named 18. Any other rate adds to
                // the general VAT total.
                if (lVatRate == 10)
                    lVatTotal8 += (lRowTotal / (100 + lVatRate)) * lVatRate;
                else if (lVatRate == 20)
                    lVatTotal18 += (lRowTotal / (100 + lVatRate)) * lVatRate;
                else
                    lVatTotal += (lRowTotal / (100 + lVatRate)) * lVatRate;
            }
            // Each VAT bucket is rounded once, after all lines have been added.
            lVatTotal = Math.Round(lVatTotal, 2);
            lVatTotal8 = Math.Round(lVatTotal8, 2);
            lVatTotal18 = Math.Round(lVatTotal18, 2);

            // Total is the undiscounted line sum. The VAT-excluded figure subtracts VAT computed
            // on discounted amounts. GrandTotal subtracts the discount.
            totalTable.Rows[0]["Total"] = DataService.Format(lTotal);
            totalTable.Rows[0]["TotalVatExcluded"] = DataService.Format(lTotal - (lVatTotal + lVatTotal8 + lVatTotal18));
            totalTable.Rows[0]["VatTotal"] = DataService.Format(lVatTotal + lVatTotal8 + lVatTotal18);
            totalTable.Rows[0]["VatTotal8"] = DataService.Format(lVatTotal8);
            totalTable.Rows[0]["VatTotal18"] = DataService.Format(lVatTotal18);
            totalTable.Rows[0]["DiscountTotal"] = DataService.Format(lDiscTotal);
            totalTable.Rows[0]["GrandTotal"] = DataService.Format(lTotal - lDiscTotal);

            // The Dec columns repeat the same figures as decimals next to the formatted strings.
            totalTable.Rows[0]["TotalDec"] = lTotal;
            totalTable.Rows[0]["TotalVatExcludedDec"] = lTotal - (lVatTotal + lVatTotal8 + lVatTotal18);
            totalTable.Rows[0]["VatTotalDec"] = lVatTotal + lVatTotal8 + lVatTotal18;
            totalTable.Rows[0]["VatTotal8Dec"] = lVatTotal8;
            totalTable.Rows[0]["VatTotal18Dec"] = lVatTotal18;
            totalTable.Rows[0]["DiscountTotalDec"] = lDiscTotal;
            totalTable.Rows[0]["GrandTotalDec"] = lTotal - lDiscTotal;
        }




        /// <summary>
        /// Does nothing unless the invoice number is longer than 5 characters. It then requires a
        /// customer name of at least 2 characters and an identity number of at least 10.
        /// </summary>
        internal void updateInvoiceInfo(string invoiceNo, string custName, string identNo, bool eFaturaUsed, bool eFaturaTipi, string ettn, string belgeNotu) {
            string prevInvoiceNo = "" + (payment.Rows.Count > 0 ? payment.Rows[0]["InvoiceNo"] : "");
            if (invoiceNo.Length > 5) {
                if (invoiceNo == null || invoiceNo.Length < 5) {
                    throw new SefException("Gecersiz belge no. En az 5 karakter");
                }
                if (custName == null || custName.Length < 2) {
                    throw new SefException("Gecersiz musteri adi");
                }
                if (identNo == null || identNo.Length < 10) {
                    throw new SefException("Gecersiz TCKIMLIk/VERGINO");
                }

                // This passes exactly the cases where the constructor demanded a payment row, so
                // Rows[0] exists here.
                if ((FeatureManager.getInstance().isPaketServisOKC() & isPaketServis) || !isPaketServis) {
                    payment.Rows[0]["InvoiceNo"] = invoiceNo;
                    payment.Rows[0]["CustomerName"] = custName;
                    payment.Rows[0]["IdentificationNo"] = identNo;
                    // The printout carries what is saved (the designs print FullName as the customer).
                    DataRow header = getInvoiceData().Tables["header"].Rows[0];
                    header["InvoiceNo"] = invoiceNo;
                    header["CustomerName"] = header["FullName"] = custName;
                    header["TaxNumber"] = identNo;
                    // Without an e-invoice only number, name and identity are saved. The e-invoice
                    // branch also saves ETTN, type and note.
                    if (!eFaturaUsed) {
                        DataService.get().executeSql(@"UPDATE Payment SET InvoiceNo=@par1, CustomerName=@par3, 
                    IdentificationNo=@par4 where Id=@par2",
                            invoiceNo, payment.Rows[0]["Id"], custName, identNo);
                    } else {
                        DataService.get().executeSql(@"UPDATE Payment SET InvoiceNo=@par1, CustomerName=@par3, 
                        IdentificationNo=@par4, ETTN=@par5, EFaturaTipi=@par6, BelgeNotu=@par7 where Id=@par2",
                            invoiceNo, payment.Rows[0]["Id"], custName, identNo, ettn, eFaturaTipi, belgeNotu);
                        bool usedEAdisyon = FeatureManager.getInstance().isEAdisyonAktif();
                        if (usedEAdisyon) {
                            // The ETTN goes to the e-invoice column when the identity number is
                            // found in the registered-users table, else to the e-archive column.
                            if (InvoiceNumbers.isEfaturaMukellefi(identNo))
                                DataService.get().executeSql(@"UPDATE vePosFatura.[dbo].[BillHeads] SET AdisyonEFaturaETTN =@par1 where IND=@par2",
                                ettn, payment.Rows[0]["HeaderId"]);
                            else
                                DataService.get().executeSql(@"UPDATE vePosFatura.[dbo].[BillHeads] SET AdisyonEArsivETTN =@par1 where IND=@par2",
                                    ettn, payment.Rows[0]["HeaderId"]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds every bill line to the target table, merging lines that share a resulting name.
        /// </summary>
        private void createDetailRows(DataTable targetTable, bool isDetailed) {
            foreach (DataRow sourceRow in m_detailDataset.Tables[0].Rows) {
                createInvoiceRowFromDetails(sourceRow, targetTable, isDetailed);
            }
        }

        private void createInvoiceRowFromDetails(DataRow adisyonRow, DataTable detailTable, bool isDetailed) {
            int pid = DataService.StringToInt(adisyonRow["ProductId"].ToString());
            Product productRow = DataService.get().getProductById(pid);
            // A bill line whose product no longer exists stops the whole invoice build.
            if (productRow == null) {
                throw new SefException("Urun bulunamadi " + adisyonRow["ProductName"]);
            }
            string InvoiceName = productRow.InvoiceName;
            if (string.IsNullOrEmpty(InvoiceName)) {
                InvoiceName = DataService.getString(adisyonRow["ProductName"]);
            }
            // The detailed table ignores the invoice name and always uses the line's own product
            // name.
            if (isDetailed)
                InvoiceName = DataService.getString(adisyonRow["ProductName"]);
            decimal VatRate = productRow.VatRate;
            decimal adisyonRowQuantity = DataService.getDecimal(adisyonRow["Quantity"]);
            decimal adisyonRowPricePerItem = DataService.getDecimal(adisyonRow["Price"]);
            decimal adisyonRowTotal = adisyonRowQuantity * adisyonRowPricePerItem;
            // Lines whose name contains "Joker" and lines with zero quantity or zero total are
            // left off the invoice.
            if (!InvoiceName.Contains("Joker")) {
                if (adisyonRowQuantity != 0 && adisyonRowTotal != 0) {
                    DataRow faturaRow = getFaturaRowByUrunGroup(detailTable, InvoiceName);
                    faturaRow["VatRate"] = VatRate;
                    faturaRow["ProductName"] = InvoiceName;
                    // Quantity and total are kept as formatted strings and parsed back on each
                    // merge. Lines of 2 x 5 and 3 x 5 under one name become quantity 5, total 25
                    // and price 5.
                    faturaRow["Quantity"] = (DataService.Format(DataService.getDecimal(faturaRow["Quantity"]) + adisyonRowQuantity));
                    faturaRow["Total"] = (DataService.Format(DataService.getDecimal(faturaRow["Total"]) + adisyonRowTotal));
                    // If merged quantities cancel to zero, the division throws and the price keeps
                    // its previous value.
                    try {
                        faturaRow["Price"] = (DataService.Format(DataService.getDecimal(faturaRow["Total"]) / DataService.getDecimal(faturaRow["Quantity"])));
                    } catch (DivideByZeroException) { }
                }
            }
        }

        /// <summary>
        /// Single quotes are doubled so the name can sit inside the filter expression. An empty
        /// name always gets a new row and never merges.
        /// </summary>
        private static DataRow getFaturaRowByUrunGroup(DataTable detailTable, string urunGroup) {
            DataRow faturaRow = null;
            if (!string.IsNullOrEmpty(urunGroup)) {
                DataRow[] urunGroupRows = detailTable.Select("ProductName='" + urunGroup.Replace("'", "''") + "'");
                if (urunGroupRows.Length > 0) {
                    faturaRow = urunGroupRows[0];
                    return faturaRow;
                }
            }
            faturaRow = detailTable.NewRow();
            detailTable.Rows.Add(faturaRow);
            return faturaRow;
        }

        /// <summary>
        /// Each figure has a formatted string column for printing and a decimal column for
        /// calculation.
        /// </summary>
        private void CreateTotalColumns(DataTable dataTable) {
            dataTable.Columns.Add("Total", typeof(string));
            dataTable.Columns.Add("TotalVatExcluded", typeof(string));
            dataTable.Columns.Add("VatTotal", typeof(string));
            dataTable.Columns.Add("VatTotal8", typeof(string));
            dataTable.Columns.Add("VatTotal18", typeof(string));
            dataTable.Columns.Add("DiscountTotal", typeof(string));
            dataTable.Columns.Add("GrandTotal", typeof(string));
            dataTable.Columns.Add("PaymentType", typeof(string));

            dataTable.Columns.Add("TotalDec", typeof(decimal));
            dataTable.Columns.Add("TotalVatExcludedDec", typeof(decimal));
            dataTable.Columns.Add("VatTotalDec", typeof(decimal));
            dataTable.Columns.Add("VatTotal8Dec", typeof(decimal));
            dataTable.Columns.Add("VatTotal18Dec", typeof(decimal));
            dataTable.Columns.Add("DiscountTotalDec", typeof(decimal));
            dataTable.Columns.Add("GrandTotalDec", typeof(decimal));
            dataTable.Columns.Add("PaymentTypeDec", typeof(decimal));
        }

        private void CreateDetailsColumns(DataTable dataTable) {
            dataTable.Columns.Add("ProductName", typeof(string));
            dataTable.Columns.Add("VatRate", typeof(string));
            dataTable.Columns.Add("Quantity", typeof(string));
            dataTable.Columns.Add("Total", typeof(string));
            dataTable.Columns.Add("Price", typeof(string));
        }

        private void CreateHeaderColumns(DataTable dataTable) {
            dataTable.Columns.Add("CustomerName", typeof(string));
            dataTable.Columns.Add("FullName", typeof(string));
            dataTable.Columns.Add("TaxOffice", typeof(string));
            dataTable.Columns.Add("TaxNumber", typeof(string));
            dataTable.Columns.Add("Address1", typeof(string));
            dataTable.Columns.Add("Address2", typeof(string));
            dataTable.Columns.Add("TableNumber", typeof(string));
            dataTable.Columns.Add("PaymentType", typeof(string));
            dataTable.Columns.Add("HeaderId", typeof(int));

            dataTable.Columns.Add("InvoiceNo", typeof(string));
        }

        /// <summary>
        /// Storing the customer before building the dataset decides which invoice-number branch the
        /// first build takes.
        /// </summary>
        public void setCustomer(Customer customer) {
            this.customer = customer;

            DataTable dataTable = getInvoiceData().Tables["header"];
            dataTable.Rows[0]["FullName"] = customer.FullName;
            dataTable.Rows[0]["CustomerName"] = customer.CustomerName;
            dataTable.Rows[0]["TaxOffice"] = customer.TaxOffice;
            dataTable.Rows[0]["TaxNumber"] = customer.TaxNumber;
            dataTable.Rows[0]["Address1"] = customer.Address1;
            dataTable.Rows[0]["Address2"] = customer.Address2;
        }
        public Customer GetCustomer() {
            return this.customer;
        }
    }
}
