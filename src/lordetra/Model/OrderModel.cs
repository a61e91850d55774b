/*
 * Wraps one Order being built for a table: the Add overloads and the quantity and price setters
 * pass their work to the Order. This class keeps the table arguments, a reservation id and the
 * saved order id. setTableNo validates the table name and gives the Order a price context built
 * from the table's group and customer name, so it has to run before pricing. SaveOrder writes the
 * Order through DataService and records the returned id, and the billing and printing interfaces
 * are met partly with fixed answers and partly with NotSupportedException.
 */
using System;
using System.Linq;
using System.Data;
using lordetra.Data;
using dortarel.Model;
using lordetra.View;
using lordetra.Printing;
using DevExpress.XtraEditors;

namespace lordetra.Model
{
    public class OrderModel : BaseModel,IPrintableOrder,IBillModel,HasOrderData
    {

        private DataTable grupList;
        private TableNumberEnteredArgs m_tableNo;
        private Order m_order;
        /// <summary>
        /// Copied from the table arguments only inside getTableNumber; until that is called, the
        /// Add overloads pass 0.
        /// </summary>
        private int reservationId;

        /// <summary>
        /// Zero means the order has not been saved yet, and SaveOrder and ClearOrder depend on
        /// that.
        /// </summary>
        private int m_orderId;

        public OrderModel()
        {
            m_order = new Order();
        }

        internal DataRow Add(int menuId, int menuSiraNo, int urunId, int secim1Id, int secim2Id, string[] secenekler,CustomProductInfo customProductInfo ,string tag = "", string comment = "")
        {
            Product urun = DataService.get().getProductById(urunId);
            return m_order.add(menuId, menuSiraNo, urun, secim1Id, secim2Id, secenekler,customProductInfo,reservationId);
        }

        public DataRow Add(int menuId, int menuSiraNo, int urunId, int secim1Id, int secim2Id, string[] secenekler, String tag = "", String comment = "", bool zayi=false, bool ikram=false)
        {
            return m_order.add(menuId, menuSiraNo, urunId, secim1Id, secim2Id, secenekler, reservationId, tag, comment, zayi, ikram);
        }
        public void Add(int menuId, int menuSiraNo, Product p, int secim1Id, int secim2Id, string[] secenekler)
        {
            m_order.add(menuId, menuSiraNo, p, secim1Id, secim2Id, secenekler, reservationId);
        }

        public void ClearOrder()
        {
            m_order.Clear();
            // Resetting the id makes the next SaveOrder take the first-save path again.
            m_orderId = 0;
        }


        public DataSet getMenuProduct(int menuId)
        {
            return DataService.get().getMenuProducts(menuId);
        }


        public DataSet getChoice1(int urunId)
        {
            Product urun = DataService.get().getProductById(urunId);
            return urun.getChoice1();
        }

        public DataSet getChoice2(int urunId, int secim1Id)
        {
            Product urun = DataService.get().getProductById(urunId);
            return urun.getChoice2(secim1Id);
        }

        public DataTable getOrderData()
        {
            return m_order.getData().Tables[0];
        }

        public TableNumberEnteredArgs getTableNumber()
        {
            reservationId = m_tableNo.reservationId;
            return m_tableNo;
        }

        private DataSet getProducts()
        {
            return lordetra.Data.DataService.get().getProductsAll();
        }



		public DataSet getProductsByProductGroup(string stokGroup) {
			return lordetra.Data.DataService.get().getProductsByProductGroup(stokGroup);
		}


		public DataSet getProductsByLike(string stokGroup)
		{
			return lordetra.Data.DataService.get().getProductsByLike(stokGroup);
		}

        public void DeleteBillHeader(String tableName)
        {
            lordetra.Data.DataService.get().deleteBillHeader(tableName);
        }


        public void SaveOrder()
        {


            // An order without lines is not saved and keeps its id.
            if (m_order.getData().Tables[0].Rows.Count==0)// bos siparis
                return;


            // The header id is looked up from the table, table group and head count before either
            // save path runs.
            int headerId = lordetra.Data.DataService.get().getBillHeaderId(m_order.getTableNo(), m_order.getTableGroupNo(), false,m_order.getPeople());

            // Each save gets a fresh 32-digit hex GUID (format "N"). The first save stores the id
            // it returns. A later save is allowed only while the header still has no bills;
            // otherwise it throws.
            if (getOrderId() == 0)
            {
                setOrderId( lordetra.Data.DataService.get().saveOrder(m_order,Guid.NewGuid().ToString("N"),false));
                

            }
            else if (lordetra.Data.DataService.get().getBillCount(headerId)==0)
            {
                setOrderId(lordetra.Data.DataService.get().saveBillData(m_order, getOrderId(), headerId, Guid.NewGuid().ToString("N")));
            }
            else
                throw new InvalidOperationException("An Order cannot be saved excessively");
        }


        public void setTableNo(TableNumberEnteredArgs ev)
        {
            // m_tableNo must be set before getPriceContext, which reads its group and customer
            // name.
            m_tableNo = ev;
            validate(ev.tableNo);
            m_order.setTableNo(ev.tableNo);
            m_order.setPriceContext( getPriceContext());
        }

        public void setTableNo(string tableNo)
        {
            // The string overload wraps the name in new arguments so that getPriceContext has
            // table data to read.
            m_tableNo = new TableNumberEnteredArgs(tableNo,"");
            validate(tableNo);
            m_order.setTableNo(tableNo);
            m_order.setPriceContext ( getPriceContext());
        }

        public void setTableGroupNo(string groupNo)
        {
            m_order.setTableGroupId(groupNo);
        }

        public string getTableGroupNo()
        {
            return m_order.getTableGroupNo();
        }

        public void setExtOrderNo(string extOrderNo)
        {
            m_order.setExtOrderNo(extOrderNo);
        }

        private void validate(string tableNumber)
        {
            if (!isTableNameValid(tableNumber))
                throw new SefException("Masa isminde geçersiz karakter " + tableNumber);
        }

        /// <summary>
        /// Rejects names that contain any of \ / : * ? " &lt; &gt; |. For example, "A/1" fails
        /// while "A1" passes. An empty name passes, and null throws on Length.
        /// </summary>
        public static bool isTableNameValid(string tableNumber)
        {
            string seperatorChars = "\\/:*?\"<>|";
            for (int i = 0; i < tableNumber.Length; i++ )
            {
                if (seperatorChars.Contains(tableNumber[i]))
                    return false;
            }
            return true;
        }

        public void readOrderFromFile(int orderId)
        {
            // The id is set first because the read uses getOrderId. setTableNo then revalidates
            // the loaded table name and refreshes the price context.
            setOrderId(orderId);
            m_order =  DataService.get().readOrderFromFile(getOrderId());
            setTableNo(new TableNumberEnteredArgs(m_order.getTableNo()));
        }

        private void setOrderId(int orderId)
        {
            m_orderId = orderId;
        }

        public int getOrderId()
        {
            return m_orderId;
        }

        public decimal getTotal()
        {
            return m_order.getTotal();
        }




        public void setQuantity(decimal qty, int rowIndex)
        {
            m_order.setQuantity(qty, rowIndex);
        }

        public void setPrice(decimal price, int rowIndex)
        {
            m_order.setPriceFastFood(price, rowIndex);
        }


        /// <summary>
        /// Adds the product found for the barcode with no choices (-1) and no options. When the
        /// barcode carries quantity, the kilogram and unit counts are summed and set on the last
        /// order row, which is taken to be the line just added; for example, 0.75 kg and 0 units
        /// give 0.75. Returns false and adds nothing when no product is found.
        /// </summary>
        public bool AddBarcode(string barcode)
        {
            BarcodeSearcher searcher = BarcodeSearcher.getInstance();
        
            BarcodeSearcher.BarcodeInfo info =  searcher.getBarcodeInfo(barcode);
            Product p = searcher.findProduct(info);
            if (p != null)
            {
                Add(0,0, p.Id, -1, -1, new string[0],"","",false,false);
                if (info.hasAnyQuantityInfo())
                {
                    Decimal qty = 1;
                    qty = info.getQuantityKiloGram() + info.getOrdinalQuantity();
                    setQuantity(qty, getOrderData().Rows.Count - 1);

                }
                return true;
            }
            return false;

        }



        public int closeBill(Payment p,bool closeAll=false)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The flag is ignored; the result is the DataSet that holds the order table.
        /// </summary>
        public DataSet getData(bool okcIslem=false)
        {
           return  getOrderData().DataSet;
        }

        public bool isClosed()
        {
            return false;
        }

        public string getPreDiscount()
        {
            return "";
        }

        public decimal getCalculatedPreDiscountAmount()
        {
            return 0;
        }

        public void LogIncompleteOrderDeletion(DataRow row)
        {
            // Clones the schema and copies the row into it, then adds the bill columns. The added
            // columns start as null on the copied row, and SubBillNo and PaymentId stay null.
            DataTable dt = row.Table.Clone();
            dt.Rows.Add(row.ItemArray);
            dt.Columns.Add(new DataColumn("BillState", typeof(int)));
            dt.Columns.Add(new DataColumn("BillType", typeof(int)));
            dt.Columns.Add(new DataColumn("SubBillNo", typeof(int)));
            dt.Columns.Add(new DataColumn("PaymentId", typeof(int)));
            dt.Columns.Add(new DataColumn("Fisno", typeof(string)));
            dt.Columns.Add(new DataColumn("DailyBillNumber", typeof(int)));

            // Marks bill state, bill type, header, order and daily number with -1 and Fisno with
            // "orderiptal", then logs under the current user. The source table must have HeaderId
            // and OrderId columns, and LoginModel.getUserName throws when nobody is logged in.
            dt.Rows[0]["BillState"] = -1;
            dt.Rows[0]["BillType"] = -1;
            dt.Rows[0]["HeaderId"] = -1;
            dt.Rows[0]["OrderId"] = -1;
            dt.Rows[0]["Fisno"] = "orderiptal";
            dt.Rows[0]["DailyBillNumber"] = -1;
            lordetra.Data.DataService.get().logOrderDeletion(dt.Rows[0], LoginModel.getUserName(), "Incomplete", "", 0);

        }

        internal void setAddingQuantity(decimal p)
        {
            m_order.setAddingQuantity(p);
        }

        public void setPreDefinedUser(string p)
        {
            m_order.setPredefinedUserName(p);
        }

        internal string getEncodedProductName(int productId, int secim1Id, int secim2Id,CustomProductInfo ci)
        {
            Product product = DataService.get().getProductById(productId);
            return product.encodeProductName(secim1Id, secim2Id, ci);
        }

        public bool setOrderState(int[] ids, int orderState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Negates the line's quantity, so 2 becomes -2; calling it twice restores the original.
        /// </summary>
        public void returnProduct(DataRow dataRow)
        {
            dataRow["Quantity"] = -1 * DataService.getDecimal(dataRow["Quantity"]);
        }

        internal Order getOrder()
        {
            return m_order;
        }

        internal bool isOptionsShouldBeSkipped(int productId)
        {
            Product product = DataService.get().getProductById(productId);
            return product.SkipOptionSelection;
        }

        internal string getProductName(int SelectedProductId, int SelectedChoice1Id, int SelectedChoice2Id)
        {
            return DataService.get().getProductById(SelectedProductId).encodeProductName(SelectedChoice1Id, SelectedChoice2Id, null);
        }

        internal decimal getPrice(int SelectedProductId, int SelectedChoice1Id, int SelectedChoice2Id, string[] options)
        {
            return Order.getPrice(getPriceContext(), DataService.get().getProductById(SelectedProductId), SelectedChoice1Id, SelectedChoice2Id, options,null);
        }
     

        /// <summary>
        /// A new context is made on each call from the current table arguments, so this throws if
        /// no table has been set yet.
        /// </summary>
        public dortarel.Model.ProductTemplatesModelPriceListHolder.PriceContext getPriceContext()
        {
            dortarel.Model.ProductTemplatesModelPriceListHolder.PriceContext pcx = new dortarel.Model.ProductTemplatesModelPriceListHolder.PriceContext(m_tableNo.seciliMasaGroup, m_tableNo.customerName);
            return pcx;
        }

        /// <summary>
        /// Both interfaces ask for the table number, and both explicit versions return the stored
        /// table name.
        /// </summary>
        string IBillModel.getTableNumber()
        {
            return m_tableNo.tableNo;
        }

        string IPrintableOrder.getTableNumber()
        {
            return m_tableNo.tableNo;
        }
        public int getHeaderId(){
            throw new NotSupportedException();
        }

        public int getPeople()
        {
            return m_order.getPeople();
        }
        public void setPeople(int nPeople)
        {
            m_order.setPeople(nPeople);
        }
    }
}
