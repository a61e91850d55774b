/*
 * Holds one phone order: the customer's contact data, the order rows kept in an Order whose table
 * number is set to "PAKET", and the payment and discount values. Persistence goes through
 * DataService, and payments go through PaymentFactory. Product lookups for choices, options, names
 * and prices are passed on to DataService.getProductById. The paid flag controls the customer
 * check: setting an order unpaid, and every save, call PhonerOrderCustomerBridge.ensureExist. A
 * second class stores and reloads a raw JSON payload keyed by tracking number.
 */
using System;
using System.Data;
using lordetra.Data;
using lordetra.Printing;
using FastReport;
using lordetra.Controller;

namespace lordetra.Model.PhoneOrder
{
    /// <summary>
    /// HeaderId ties this object to its stored header row; payment queries and bill closing key on
    /// it.
    /// </summary>
    public class PhoneOrderModel :BaseModel, IPrintableOrder,HasOrderData
    {
        
        private String customerName;
        private String deliverer;
        
        public DataSet getMenuProduct(int menuId)
        {
            return DataService.get().getMenuProducts(menuId);
        }  
        /// <summary>
        /// Holds up to two address parts separated by a tab, which getAddress1 and getAddress2
        /// split apart.
        /// </summary>
        private String address = "";
        private String orderOwnerName = "";
        private string paymentNote = "";
        private Order items;
        private String orderNo;
        private string paymentDetail = "";
        private string trackingNumber;
        /// <summary>
        /// Change this only through setPaid, so that the customer check runs for unpaid orders.
        /// </summary>
        private bool paid_;
        private String phoneNumber;
        private string customerNote = "";
        private int headerId;
        private Decimal discount;
        /// <summary>
        /// Defaults to the moment the object is constructed.
        /// </summary>
        private DateTime creationTime = DateTime.Now;
        private DateTime assignDate;
        private int phoneOrderDailyNumber;
        private string comment;
        private string tempGroupId;

        public string TempGroupId
        {
            get { return tempGroupId; }
            set { tempGroupId = value; }
        }

        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }
        /// <summary>
        /// This flag is read only through isReadOnly, which can override it depending on a feature
        /// flag and the deliverer.
        /// </summary>
        private bool readOnly = false;

        public int PhoneOrderDailyNumber
        {
            get { return phoneOrderDailyNumber; }
            set { phoneOrderDailyNumber = value; }
        }
        private decimal changeInTotal;
        private DateTime scheduledDate;
        private int paketEntegrasyonId;
        public int HeaderId
        {
            get { return headerId ; }
            set { headerId = value; }
        }
        /// <summary>
        /// The starting paid state is the inverse of the auto-debit feature. With auto-debit
        /// enabled the order starts unpaid, so setPaid already calls ensureExist here, before any
        /// customer data is assigned.
        /// </summary>
        public PhoneOrderModel()
        {
            items = new Order();
            items.setTableNo("PAKET");
            setPaid( ! FeatureManager.getInstance().isPhoneOrderAutoDebitEnabled());
            this.Deliverer = "";
        }

        /// <summary>
        /// The steps run in a fixed order. First it refuses a second payment by throwing
        /// SefException if any Payment row exists for HeaderId. Then it sets the paid state, saves
        /// the order, records the payment under the "name (phone)" label, and closes the bill.
        /// </summary>
        public void closeBill(Payment p,bool paidStatus=true,bool authomaticPayment=false)
        {
            if (hasPayment())
            {
                throw new SefException("Daha once odeme alinmis");
            }
            setPaid(paidStatus);
            save();
          PaymentFactory.savePayment(HeaderId, getTableNumber(), p,true,authomaticPayment);
            DataService.get().closeBill(HeaderId);

        }
        /// <summary>
        /// Unlike closeBill, this does not check for an existing payment, save the order or change
        /// the paid flag, and it passes false instead of true to savePayment.
        /// </summary>
        public void closePaketBill(Payment p)
        {
            PaymentFactory.savePayment(HeaderId, getTableNumber(), p,false,false);
            DataService.get().closeBill(HeaderId);

        }
        public String Address
        {
            get { return address; }
            set { address = value; }
        }
        public String CustomerName
        {
            get { return customerName; }
            set { customerName = value; }
        }
        public String Deliverer
        {
            get { return deliverer; }
            set { deliverer = value; }
        }
        /// <summary>
        /// Returns the text before the first tab, e.g. "Street\tDoor" gives "Street", and "Street"
        /// alone gives "Street".
        /// </summary>
        public String getAddress1()
        {
            if (String.IsNullOrEmpty(Address))
                return "";
            var parts = Address.Split('\t');
            if (parts.Length > 0)
                return parts[0];
            else return "";
        }
        /// <summary>
        /// Returns the second tab-separated field, so "Street\tDoor" gives "Door" and an address
        /// with no tab gives "".
        /// </summary>
        public String getAddress2()
        {
            if (String.IsNullOrEmpty(Address))
                return "";
            var parts = Address.Split('\t');
            if (parts.Length > 1)
                return parts[1];
            else return "";
        }
           
          

        public int PaketEntegrasyonId
        {
            get { return paketEntegrasyonId; }
            set { paketEntegrasyonId = value; }
        }
        /// <summary>
        /// The local setting HideAssignedOrders equal to "1" becomes the first flag passed to
        /// getPhoneOrderHeaders. The date range runs from workingDate to one day later.
        /// </summary>
        public static DataSet getAllActiveOrderList(DateTime workingDate)
        {
            var showPreOrders = "1".Equals(DataService.getLocalSettings().getValue("HideAssignedOrders", "0"));
            return DataService.get().getPhoneOrderHeaders(showPreOrders,workingDate,workingDate.AddDays(1));
        }

        
        public DataSet getChoice1(int productId)
        {
            Product p = DataService.get().getProductById(productId);
            return p.getChoice1();
        }

        public DataSet getChoice2(int productId, int choice1Id)
        {
            Product p = DataService.get().getProductById(productId);
            return p.getChoice2(choice1Id);
        }

        public DataSet getOptions(int productId)
        {
            Product p = DataService.get().getProductById(productId);
            return p.getOptions();
        }


        /// <summary>
        /// Returns the first table of the order's DataSet, or null when the Order holds no DataSet
        /// yet.
        /// </summary>
        public DataTable getOrderData()
        {
            if (items.getData() != null)
                return Items.getData().Tables[0];
            else return null ;

           
        }
        public bool getPaid()
        {
            return paid_;
        }
        public DataSet getProducts()
        {
            return DataService.get().getProductsAll();
        }

        public DataSet getProducts(string urunGroup)
        {
            return DataService.get().getProductsByProductGroup(urunGroup);
        }

        /// <summary>
        /// Builds the label used as the table number when payments are saved, e.g. "Name (123)". A
        /// null part is concatenated as empty text.
        /// </summary>
        public string getTableNumber()
        {
            return customerName + " (" + phoneNumber + ")";
        }

        /// <summary>
        /// Adds Order.calcTotal over the rows that are not deleted, because reading field values of
        /// a deleted DataRow throws. The discount is not subtracted here; it is passed separately
        /// to TotalInfo.
        /// </summary>
        public TotalInfo getTotal()
        {
            Decimal total;
            total = 0;
            foreach (DataRow row in Items.getData().Tables[0].Rows)
            {
                if (row.RowState == DataRowState.Deleted)
                    continue;

                total += Order.calcTotal(row);

            }
            return new TotalInfo(total, discount);
        }

        /// <summary>
        /// Without the isPaketServisOKC feature, only a phone number and at least one row are
        /// required. With the feature, a customer name is also required, plus a payment note that
        /// is neither empty nor the placeholder "SEÇİNİZ". Rows.Count also counts rows marked
        /// deleted.
        /// </summary>
        internal bool hasRequiredValues()
        {
            if (!FeatureManager.getInstance().isPaketServisOKC())
            {
                return !string.IsNullOrEmpty(PhoneNumber) && Items.getData().Tables[0].Rows.Count > 0;
            }
            else
            {
                return !string.IsNullOrEmpty(PhoneNumber) && !string.IsNullOrEmpty(CustomerName) && Items.getData().Tables[0].Rows.Count > 0 && (!string.IsNullOrEmpty(paymentNote) && paymentNote != "SEÇİNİZ");
            }
        }

        public Order Items
        {
            get { return items; }
            set { items = value; }
        }

        public String TrackingNumber
        {
            get { return trackingNumber; }
            set { trackingNumber = value; }
        }
        public String OrderNo
        {
            get { return orderNo; }
            set { orderNo = value; }
        }

        public string OrderOwnerName
        {
            get { return orderOwnerName; }
            set { orderOwnerName = value; }
        }

        public string PaymentNote
        {
            get { return paymentNote; }
            set { paymentNote = value; }
        }
        public string PaymentDetail
        {
            get { return paymentDetail; }
            set { paymentDetail = value; }
        }

        public String PhoneNumber
        {
            get { return phoneNumber; }
            set { phoneNumber = value; }
        }
        public string CustomerNote
        {
            get { return customerNote; }
            // A null note is stored as "", so readers never get null.
            set
            {
                if (value == null)
                    customerNote = "";
                else
                    customerNote = value;
            }
        }

        public decimal Discount
        {
            get { return discount; }
            set { discount = value; }
        }

        public decimal ChangeInTotal
        {
            get { return changeInTotal; }
            set { changeInTotal = value; }
        }

        public DateTime CreationTime
        {
            get { return creationTime; }
            set { creationTime = value; }
        }

        public DateTime AssignDate
        {
            get { return assignDate; }
            set { assignDate = value; }
        }
        public DateTime ScheduledDate
        {
            get { return scheduledDate; }
            set { scheduledDate = value; }
        }

        /// <summary>
        /// Assigns the flag first, because checkCustomerExists reads it.
        /// </summary>
        public void setPaid(bool p)
        {
             this.paid_=p;
             checkCustomerExists();
        }

        /// <summary>
        /// Runs for unpaid orders only; paid orders skip the customer check.
        /// </summary>
        private void checkCustomerExists()
        {
            if (!paid_)
            {
                PhonerOrderCustomerBridge.ensureExist(this);
            }
        }

        /// <summary>
        /// Only overwrites Price with a formatted zero; no total is recalculated here.
        /// </summary>
        public void makeFree(DataRow dataRow)
        {
            dataRow["Price"] = DataService.Format(Decimal.Zero);
        }

        /// <summary>
        /// Runs the customer check before every save. It returns the int result from
        /// savePhoneOrder2.
        /// </summary>
        public int save()
        {
            checkCustomerExists();
            return DataService.get().savePhoneOrder2(this);
        }

        /// <summary>
        /// The deletion is logged only when the table has a BillState column. A row that was Added
        /// and never saved disappears on Delete, so nothing needs saving. A row already stored is
        /// only marked deleted, so the Bill table is saved to push that deletion through.
        /// </summary>
        public void cancelOrder(DataRow dataRow,int headerId)
        {
            bool saveData=true;
            if (dataRow.Table.Columns.Contains("BillState"))
            {
                DataService.get().logOrderDeletion(dataRow, LoginModel.getUserName(), "Pkt. İpt.", OrderNo+"-"+CustomerName+"-"+PhoneNumber, headerId);
            }
            saveData = dataRow.RowState == DataRowState.Added;
            dataRow.Delete();
            if (!saveData) 
            DataService.get().saveDataSet("Bill", dataRow.Table.DataSet);
        }

        internal string getEncodedProductName(int productId, int secim1Id, int secim2Id, CustomProductInfo ci)
        {
            Product p = DataService.get().getProductById(productId);
            return p.encodeProductName(secim1Id, secim2Id,ci);

        }

        /// <summary>
        /// Adds the product found for the barcode with default arguments. If the barcode carries a
        /// quantity, it then sets the last row's quantity to kilograms plus count, e.g. 0.5 kg and
        /// 0 pieces gives 0.5. This relies on add appending at the end. It returns false when no
        /// product matches.
        /// </summary>
        internal bool AddBarcode(string barcode)
        {
            BarcodeSearcher s = BarcodeSearcher.getInstance();          
            var  bcInfo = s.getBarcodeInfo(barcode); 
            Product p = s.findProduct(bcInfo);
            if (p != null)
            {
                 items.add(0, 0, p.Id,-1,-1,new string[]{},0,"","",false, false);
                 if (bcInfo.hasAnyQuantityInfo())
                 {
                     decimal quantity = 1M;
                     
                         quantity = bcInfo.getQuantityKiloGram() + bcInfo.getOrdinalQuantity();
                     items.setQuantity(quantity, getOrderData().Rows.Count-1);
                 }
                return true;
            }
            else return false;
        }

        /// <summary>
        /// The okcIslem argument is ignored; the order's DataSet is returned either way.
        /// </summary>
        public DataSet getData(bool okcIslem=false)
        {
            return Items.getData();
        }

        /// <summary>
        /// HasOrderData callers get only the GrandTotal of the TotalInfo computed above.
        /// </summary>
        decimal HasOrderData.getTotal()
        {
            return getTotal().GrandTotal;
        }


        internal bool isOptionsShouldBeSkipped(int productId)
        {
            Product p  = DataService.get().getProductById(productId);
            return p.SkipOptionSelection;
        }

        internal void setReadOnly(bool p)
        {
            readOnly = p;
        }

        /// <summary>
        /// With assigned-order cancellation enabled, only the explicit flag counts. Otherwise a
        /// non-empty Deliverer locks the order no matter what the flag says. Because the
        /// constructor sets Deliverer to "", new orders start unlocked.
        /// </summary>
        public Boolean isReadOnly()
        {
            if (FeatureManager.getInstance().isAssignedOrderCancellationEnabled())
            {
                return readOnly;
            }
            else
                if (!string.IsNullOrEmpty(Deliverer))
            {
                return true;
            }
            return readOnly;            
        }

        internal string getProductName(int SelectedUrunId, int SelectedSecim1Id, int SelectedSecim2Id)
        {
            return DataService.get().getProductById(SelectedUrunId).encodeProductName( SelectedSecim1Id,  SelectedSecim2Id,null);
        }

        /// <summary>
        /// Computes a price for a product with the given choices and options, passing null and zero
        /// for the remaining Order.getPrice arguments.
        /// </summary>
        internal decimal getPrice(int SelectedUrunId, int SelectedSecim1Id, int SelectedSecim2Id, string[] options)
        {
            return Order.getPrice(null,DataService.get().getProductById(SelectedUrunId),SelectedSecim1Id,SelectedSecim2Id,options,null,0);
        }


        /// <summary>
        /// True when at least one Payment row exists for HeaderId, whatever its amounts.
        /// </summary>
        public bool hasPayment()
        {
            return DataService.get().getSqlValue("select 1 from Payment where HeaderId=@par1",HeaderId) != null;
        }
        /// <summary>
        /// Same as hasPayment, except only payments with a positive Debit count.
        /// </summary>
        public bool hasDebit()
        {
            return DataService.get().getSqlValue("select 1 from Payment where HeaderId=@par1 and Debit>0", HeaderId) != null;
        }

        public string Directions { get; set; }

        public DataSet getProductsByLike(string stokGroup)
        {
            return DataService.get().getProductsByLike(stokGroup);
        }
    }
    /// <summary>
    /// Carries a tracking number, a token, a status and the raw JSON text for one order, stored and
    /// read back through DataService.
    /// </summary>
    public class PhoneOrderJsonModel
    {
        private string trackingNumber;

        private string token;

        private string status;

        private string json;
        public string TrackingNumber { set { trackingNumber = value; } get { return trackingNumber; } }

        public string Token { set { token = value; } get { return token; } }
            
        public string Status { set { status = value; } get { return status; } }
        public string Json { set { json = value; } get { return json; } }
        /// <summary>
        /// Stores this whole object through addPhoneOrderJson.
        /// </summary>
        public void SetData() 
        {
            DataService.get().addPhoneOrderJson(this);
        }
        /// <summary>
        /// Uses no instance state. It loads the stored JSON string for the given tracking number
        /// and deserializes it with Newtonsoft.Json into a new object.
        /// </summary>
        public PhoneOrderJsonModel GetPhoneOrderJson(string TrackingNumber) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<PhoneOrderJsonModel>(DataService.get().GetPhoneOrderJsonString(TrackingNumber));
        }
    }
}
