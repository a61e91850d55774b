/*
 * Stores and reads back the records of a table-service sales system: payments and their details,
 * bill lines and headers, phone orders, table locks, named settings, stock levels, print jobs and
 * lookup tables. Single-row writes go through executeSql and getSqlValue with positional @parN
 * placeholders, and inserts that need the new key append select @@IDENTITY to the same batch. Bulk
 * writes hand the first table of a DataSet to saveDataTableViaQuery, whose SqlDataAdapter calls
 * da_RowUpdating before each row and da_RowUpdated after it to copy generated Ids back into
 * inserted rows. executeSql and adapter updates both lock the shared connection field.
 * savePendingBill and saveSubBill record each guid they have saved, so a repeated call with the
 * same guid returns the first result instead of writing again.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using lordetra.Data;
using lordetra.Model.PhoneOrder;
using lordetra.Log;
using lordetra.Model;
using lordetra.Model.StockLevel;
using dortarel.Model.Campaign;
using dortarel.Pos;

namespace dortarel.server
{
    public partial class SqlData
    {
        /// <summary>
        /// Records one payment for the bill header closedBillNumber and returns the identity of the
        /// new row. paketMi sends it to PaymentPaket, which also gets AktarimDurumu = 0; otherwise
        /// it goes to Payment. Both inserts bind the same 21 values in the same order, and both
        /// throw NullReferenceException when the batch returns no identity.
        /// </summary>
        public int savePayment(string tableNo, decimal cashPayment, decimal creditPayment,
            decimal ticketPayment, decimal onlinePayment, decimal discount, decimal debit, string customerName, int closedBillNumber,
            string discountReason, string userName, string personName, string invoiceNo, string identificationNo, string krediKarti, string yemekKarti, string onlineOdeme, string deliverer, bool fastSale, string description,bool paketMi=false) {
            try
            {
                // If the server-date check throws, the error is logged and rethrown before any row
                // is inserted.
                validateServerDate(null, null, DateTime.Now);
            }
            catch (Exception err)
            {
                lordetra.Log.LogManager.log(i18n.i18n.t("savePayment " + err));
                throw;
            }
            DateTime paymentTime = DateTime.Now;

            // For package payments with this feature on, the payment time is the CreationTime of
            // the PhoneOrderHeader whose HeaderId is closedBillNumber. When no row is found the
            // current time is used, and DateTime.Now is also the default handed to getDateTime.
            if (paketMi &&
                FeatureManager.getInstance().isPhoneOrderDatePaymentTimeUseEnabled())
            {
                object _paymentTime = getSqlValue("SELECT CreationTime FROM PhoneOrderHeader WHERE HeaderId=@par1",closedBillNumber);
                if (_paymentTime != null) {
                    paymentTime = DataService.getDateTime(_paymentTime, DateTime.Now);
                }
                else
                    paymentTime = DateTime.Now;
            }
            if (paketMi)
            {
                // The trailing select @@IDENTITY in the same batch is what getSqlValue returns as
                // the new row's Id.
                object id = getSqlValue(@"INSERT INTO PaymentPaket 
                        (TableNo, CashPayment, CreditPayment, TicketPayment,OnlinePayment, Discount, Debit,
                        CustomerName, PaymentTime, ReceivedByUserName,HeaderId,DiscountReason,PersonName,
                        InvoiceNo,IdentificationNo,KrediKarti,YemekKarti,OnlineOdeme,Deliverer,FastSale,Description, AktarimDurumu)
                        values
                        (@par1, @par2, @par3, @par4, @par5, @par6, @par7, @par8, @par9,@par10,@par11, @par12,
                        @par13,@par14,@par15,@par16,@par17,@par18,@par19,@par20,@par21, 0);select @@IDENTITY", tableNo, cashPayment, creditPayment,
                    ticketPayment, onlinePayment, discount, debit, customerName, paymentTime, userName, closedBillNumber, discountReason,
                    personName, invoiceNo, identificationNo, krediKarti, yemekKarti, onlineOdeme, deliverer, fastSale, description);
                if (id == null) {
                    throw new NullReferenceException("Kaydedilen satirin Indsi null geldi.");
                }
                // getInt converts the returned identity, with 0 as its default.
                return DataService.getInt(id, 0);
            }
            else
            {
                object id = getSqlValue(@"INSERT INTO Payment 
                        (TableNo, CashPayment, CreditPayment, TicketPayment,OnlinePayment, Discount, Debit,
                        CustomerName, PaymentTime, ReceivedByUserName,HeaderId,DiscountReason,PersonName,
                        InvoiceNo,IdentificationNo,KrediKarti,YemekKarti,OnlineOdeme,Deliverer,FastSale,Description)
                        values
                        (@par1, @par2, @par3, @par4, @par5, @par6, @par7, @par8, @par9,@par10,@par11, @par12,
                        @par13,@par14,@par15,@par16,@par17,@par18,@par19,@par20,@par21);select @@IDENTITY", tableNo, cashPayment, creditPayment,
                        ticketPayment, onlinePayment, discount, debit, customerName, paymentTime, userName, closedBillNumber, discountReason,
                        personName, invoiceNo, identificationNo, krediKarti, yemekKarti, onlineOdeme, deliverer, fastSale, description);
                if (id == null)
                {
                    throw new NullReferenceException("Kaydedilen satirin Indsi null geldi.");
                }
                return DataService.getInt(id, 0);
            }
        }
        /// <summary>
        /// Adds one method-level line under a Payment row and returns its identity. The detail's
        /// PaymentTime is copied from the parent row in Payment, so both carry the same time. A
        /// paymentId with no row in Payment gets the current time instead.
        /// </summary>
        public int savePaymentDetail(int paymentId, string paymentMethod, string paymentDetail, decimal amount,
                string userName, string kasaAciklama="") {

            object pidate = getSqlValue("SELECT PaymentTime FROM Payment WHERE Id=@par1",paymentId);
            DateTime PiDate = DateTime.Now;
            if (pidate != null) {
                PiDate = DataService.getDateTime(pidate, DateTime.Now);
            }
            else
                PiDate = DateTime.Now;



            object id = getSqlValue(@"INSERT INTO PaymentDetails 
                        (PaymentId,PaymentMethod,PaymentDetail,Amount,ReceivedByUserName,PaymentTime, KasaAciklama)
                        values
                        (@par1, @par2, @par3, @par4, @par5, @par6, @par7);select @@IDENTITY",
                        paymentId, paymentMethod, paymentDetail, amount, userName, PiDate, kasaAciklama);
            if(id==null) {
                throw new NullReferenceException("Kaydedilen satirin Indsi null geldi.");
            }
            return DataService.getInt(id, 0);
        }
        /// <summary>
        /// Removes every Payment row of the bill header, then resets the header's Aktarildi to 0
        /// and sets its BillState to the value of DataService.BILL_TYPE_NORMAL. The Id of one
        /// removed row is read first and returned. When the header had no payment, the delete and
        /// update still run and a NullReferenceException follows.
        /// </summary>
        public int deletePayment(int billNumber) {
            object id = getSqlValue("SELECT Id FROM Payment WHERE HeaderId=@par1", billNumber);
            executeSql("DELETE FROM Payment WHERE HeaderId=@par1", billNumber);
            executeSql("update BillHeader set Aktarildi=0,BillState = @par1 where  Id = @par2", DataService.BILL_TYPE_NORMAL, billNumber);

            if (id == null) {
                throw new NullReferenceException("Kaydedilen satirin Indsi null geldi.");
            }
            return DataService.getInt(id, 0);
        }
        /// <summary>
        /// Same pattern for PaymentDetails: all detail rows of paymentId are deleted and the Id
        /// read beforehand is returned. A payment without details raises NullReferenceException
        /// after the delete has run.
        /// </summary>
        public int deletePaymentDetail(int paymentId) {
            object id = getSqlValue("SELECT Id FROM PaymentDetails WHERE PaymentId=@par1", paymentId);
            executeSql("DELETE FROM PaymentDetails WHERE PaymentId=@par1", paymentId);
            if(id==null) {
                throw new NullReferenceException("Kaydedilen satirin Indsi null geldi.");
            }
            return DataService.getInt(id, 0);
        }
        /// <summary>
        /// Under savePendingBillLock, a guid already recorded returns the DataSet stored for it
        /// without touching the database, so a retried request cannot insert the lines twice. On
        /// first use the first table is written to Bill. The same DataSet instance, with Ids filled
        /// in by da_RowUpdated for inserted rows, is then recorded and returned.
        /// </summary>
        public DataSet savePendingBill(DataSet data, int headerId, string guid) {
            lock (savePendingBillLock) {
                if (savePendingBillPreventer.contains(guid)) {
                    return (DataSet)savePendingBillPreventer.getId(guid);
                }
                saveDataSet("Bill", data);
                savePendingBillPreventer.add(guid, data);


                return data;
            }
        }
        /// <summary>
        /// Every row is stamped with userName, and IsSynced and IsUpdated are cleared. The whole
        /// table is then written to Permission, where the adapter inserts, updates or deletes each
        /// row according to its RowState.
        /// </summary>
        public void savePermissonData(DataTable data, string userName) {
            foreach (DataRow row in data.Rows) {
                row["UserName"] = userName;
                row["IsSynced"] = false;
                row["IsUpdated"] = false;
            }
            saveDataTable("Permission", data);
        }
        public void savePhoneDictionary(DataSet ds) {
            saveDataSet("PhoneDictionary", ds);
        }
        /// <summary>
        /// Upserts a customer keyed by phone number. A non-null lookup result updates the existing
        /// PhoneDictionary row, otherwise a row is inserted; both paths leave Aktarildi at 0.
        /// </summary>
        public void saveOrUpdateCustomerOnPhoneDictionary(string phone,string address,string customerName,string orderOwnerName,string paymentNote,
            string paymentDetail,string directions,string customerNote) {
            object o = getSqlValue("select * from PhoneDictionary where PhoneNumber=@par1", phone);
            if (o != null) {
                executeSql("Update PhoneDictionary set Address=@par1,CustomerName=@par2,OrderOwnerName=@par3,LastPaymentNote=@par4,Directions=@par5,LastCustomerNote=@par6,Aktarildi=0 where PhoneNumber=@par7", address, customerName, orderOwnerName,
                    paymentNote, directions, customerNote, phone);
            }
            else {
                executeSql("INSERT INTO PhoneDictionary (PhoneNumber,Address,CustomerName,OrderOwnerName,LastPaymentNote,Directions,LastCustomerNote,Aktarildi)values(@par1,@par2,@par3,@par4,@par5,@par6,@par7,@par8)",
                    phone, address, customerName, orderOwnerName, paymentNote, directions, customerNote, 0);
            }
        }
        /// <summary>
        /// With headerId 0, inserts a new BillHeader (phone-order type, pending state, table number
        /// "PAKETÇİ", the model's TempGroupId) and its PhoneOrderHeader, and hands the new id back
        /// through the ref parameter. Otherwise the existing pair is reused. In both cases
        /// phoneOrderID is resolved from PhoneOrderHeader and the order's fields are written over
        /// that row.
        /// </summary>
        void savePhoneOrderHeaders(ref int headerId, ref int phoneOrderID,PhoneOrderModel target)
        {
            if (headerId == 0) {

                object _headerId;
                // When the feature is on, the database function dbo.getDailyBillNumber fills
                // DailyBillNumber in the same insert; otherwise that column is left out.
                if (lordetra.Model.FeatureManager.getInstance().isDailyBillNumberPaketSiparisDahilEnabled())
                {
                    _headerId = getSqlValue(@"INSERT INTO BillHeader (BillType, BillState, TableNumber,TableGroupId, DailyBillNumber)
                                       VALUES (@par1, @par2, @par3,@par4, dbo.getDailyBillNumber());select @@IDENTITY", DataService.BILL_TYPE_PHONE_ORDER,
                                           DataService.BILL_STATE_PENDING, "PAKETÇİ",target.TempGroupId);
                    headerId = int.Parse(_headerId.ToString());
                }
                else
                {
                    _headerId = getSqlValue(@"INSERT INTO BillHeader (BillType, BillState, TableNumber,TableGroupId)
                                       VALUES (@par1, @par2, @par3,@par4);select @@IDENTITY", DataService.BILL_TYPE_PHONE_ORDER,
                                           DataService.BILL_STATE_PENDING, "PAKETÇİ", target.TempGroupId);
                    headerId = int.Parse(_headerId.ToString());
                }
                // The CreationTime stored here is what savePayment reads as the payment time when
                // the phone-order date feature is enabled.
                executeSql(@"INSERT INTO PhoneOrderHeader (HeaderId,CreationTime,CreatedByUserName, PaketEntegrasyonId)
                           VALUES (@par1,@par2, @par3, @par4)", headerId, DateTime.Now, LoginModel.getUserName(), target.PaketEntegrasyonId);
            }

            object _phoneOrderID = getSqlValue("SELECT Id FROM PhoneOrderHeader WHERE HeaderId=@par1", headerId);
            phoneOrderID = int.Parse(_phoneOrderID.ToString());
            // An AssignDate already stored in the database replaces the one on target, so the
            // update below writes the stored assignment back. A NULL column converts to an empty
            // string and leaves target.AssignDate as it was.
            object odgr = getSqlValue("SELECT AssignDate FROM PhoneOrderHeader WHERE HeaderId=@par1", headerId);
            string odgri = odgr.ToString();
            if (!string.IsNullOrEmpty(odgri))
            {
                target.AssignDate = Convert.ToDateTime(odgri);
            }




            // Each @parN receives the Nth trailing argument, so @par13 is phoneOrderID and @par14
            // is AssignDate even though they sit out of order in the SQL. Text fields are cut by
            // fixSize to 50, 150 or 450 characters, while Address is passed as is. Dates with a
            // year before 2000, such as an unset DateTime.MinValue, are stored as NULL.
            executeSql(@"UPDATE PhoneOrderHeader 
                        SET Aktarildi=0, Address=@par1,CustomerName=@par2,OrderNo=@par3,OrderOwnerName=@par4,PaymentNote=@par5,
                        PhoneNumber=@par6,Deliverer=@par7,Paid=@par8, Directions=@par9, CustomerNote=@par10, Discount=@par11,
                        TrackingNumber=@par12,
                        AssignDate = @par14,PaymentDetail=@par15,DailyNumber=@par16, ScheduledDate=@par17
                        WHERE Id=@par13", target.Address,
                        fixSize(target.CustomerName,50),
                        fixSize(target.OrderNo,50),
                        fixSize(target.OrderOwnerName,50),
                        fixSize(target.PaymentNote,450),
                        fixSize(target.PhoneNumber,50),
                        fixSize(target.Deliverer,50),
                        target.getPaid(), fixSize(target.Directions,450), fixSize(target.CustomerNote,450), target.Discount,
                        fixSize(target.TrackingNumber,150), phoneOrderID,
                        target.AssignDate.Year >= 2000 ? (DateTime?)target.AssignDate : null,
                        fixSize(target.PaymentDetail,450),
                        target.PhoneOrderDailyNumber,
                        target.ScheduledDate.Year >= 2000 ? (DateTime?)target.ScheduledDate : null);

        }

        /// <summary>
        /// Truncates to at most maxSize characters: a 60-character name with maxSize 50 keeps its
        /// first 50. Null and shorter strings are returned unchanged.
        /// </summary>
        private string fixSize(string s, int maxSize) {
            if (s == null) return s;
            if (s.Length > maxSize) return s.Substring(0, maxSize);
            return s;
        }

        /// <summary>
        /// Saves a phone order with its lines and returns the bill header id. A new order
        /// (PhoneOrderDailyNumber 0) gets the next daily number from getDailyNumber and an OrderNo
        /// from OrderNoGenerator.createNext, which is handed a named Mutex. An order that already
        /// has a daily number keeps it and its OrderNo. Headers are written first, so that every
        /// line can point at headerId.
        /// </summary>
        public int savePhoneOrder2(PhoneOrderModel target)
        {
            int dailyNumber = 0;
            if (target.PhoneOrderDailyNumber == 0)
            {
                dailyNumber = getDailyNumber();
                
                Mutex m = new Mutex(false, OrderNoGenerator.MUTEX_NAME);
                target.OrderNo = OrderNoGenerator.createNext(m);
            }
            else dailyNumber = target.PhoneOrderDailyNumber;

            int headerId = target.HeaderId;

            int phoneOrderID = 0;
            // The daily number is put on target before the header save, which writes it to
            // PhoneOrderHeader.DailyNumber.
            target.PhoneOrderDailyNumber = dailyNumber;
            savePhoneOrderHeaders( ref headerId, ref phoneOrderID, target);
            target.HeaderId = headerId;
            DataSet ds = target.Items.getData();
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                if (ds.Tables[0].Rows[i].RowState == DataRowState.Deleted) {
                    continue;
                }
                // Each live line gets OrderId 0 and is attached to the phone order's header.
                ds.Tables[0].Rows[i]["OrderId"] = 0;
                ds.Tables[0].Rows[i]["HeaderId"] = headerId;
                if (!string.IsNullOrEmpty(target.Comment))
                {
                    // Comment holds one entry per line, separated by ';' and matched by row index.
                    // With Comment "a;b" and three rows, rows 0 and 1 get "a" and "b" and row 2
                    // keeps its own. Deleted rows are skipped but still use up an index.
                    string[] comments = target.Comment.Split(';');
                    if (i < comments.Count())
                        ds.Tables[0].Rows[i]["Comment"] = comments[i];
                }
                // A tracking number containing "wi_" has its first three characters dropped to
                // form ExtOrderNo, so "wi_5531" becomes "5531".
                if (!string.IsNullOrEmpty(target.TrackingNumber) && target.TrackingNumber.Contains("wi_"))
                {
                    ds.Tables[0].Rows[i]["ExtOrderNo"] = target.TrackingNumber.Substring(3);
                }

            }
            saveDataSet("Bill", ds);
            // Stores the number after the one just used, so daily number 7 leaves PhoneOrderNumber
            // "8", together with the current time.
            DataService.getLocalSettings().setValue("PhoneOrderNumber", (dailyNumber + 1).ToString());
            DataService.getLocalSettings().setValue("PhoneOrderDate", DateTime.Now.ToString());

            return headerId;
        }

        /// <summary>
        /// Puts tableNo on every non-deleted row, then writes the first table to PrePayment.
        /// Deleted rows are skipped because their values cannot be set, and the adapter deletes
        /// them.
        /// </summary>
        public void savePrePayment(DataSet dataSet, string tableNo) {
            for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++) {
                if (dataSet.Tables[0].Rows[i].RowState == DataRowState.Deleted) {
                    continue;
                }
                dataSet.Tables[0].Rows[i]["TableNumber"] = tableNo;

            }
            saveDataSet("PrePayment", dataSet);
        }
        /// <summary>
        /// Writes the whole product list returned by getProductsAll, then the selected product's
        /// Choice1, Options, option categories and each of its Choice2 sets. Afterwards the
        /// campaign model's Choice2 product links are deleted, then its Choice1 links.
        /// </summary>
        public void saveProduct(Product selectedUrun) {
            DataSet allProducts = getProductsAll();
            saveDataSet("Product", allProducts);
            saveDataSet("Choice1", selectedUrun.getChoice1());
            saveDataSet("Options", selectedUrun.getOptions());
            saveDataTable("OptionCats", selectedUrun.getOptionCategories());
            for (int i = 0; i < selectedUrun.getChoice2ListCount(); i++) {
                saveDataSet("Choice2", selectedUrun.getChoice2ByIndex(i));
            }

            var cmpgn = new dortarel.Model.Campaign.CampaignModel();
            cmpgn.DeleteCampaignProductChoice2();
            cmpgn.DeleteCampaignProductChoice1();
        }
        /// <summary>
        /// The adapter's SELECT is built by concatenating the table name, so a name that needs
        /// brackets must be passed bracketed, as saveUsers does.
        /// </summary>
        public void saveDataTable(string tableName, DataTable dt) {
            saveDataTableViaQuery("select * from " + tableName, dt);
        }


        /// <summary>
        /// Writes the pending changes of dt using INSERT, UPDATE and DELETE commands that
        /// SqlCommandBuilder derives from sql. The SELECT must return the table's primary key for
        /// updates and deletes to be built. OverwriteChanges makes those statements match rows on
        /// the primary key only, so a row changed elsewhere since it was read is overwritten rather
        /// than reported as a conflict.
        /// </summary>
        public void saveDataTableViaQuery(string sql, DataTable dt) {
            SqlCommand selectCmd = getSqlCommand(sql);
            SqlDataAdapter da = new SqlDataAdapter(selectCmd);
            SqlCommandBuilder builder = new SqlCommandBuilder(da);
            builder.ConflictOption = ConflictOption.OverwriteChanges;
            da.RowUpdated += new SqlRowUpdatedEventHandler(da_RowUpdated);
            da.RowUpdating += new SqlRowUpdatingEventHandler(da_RowUpdating);

            // Update holds the same connection lock as executeSql, so the adapter's statements and
            // the identity reads in da_RowUpdated do not interleave with other commands on that
            // connection. CacheManager.clear runs after every save.
            lock (connection) {
                da.Update(dt);
            }

            CacheManager.clear();
        }

        /// <summary>
        /// Called before each row is sent; it sets Aktarildi to false on that row. On tables
        /// without that column, and on deleted rows, setting it throws, and the exception is
        /// swallowed so the save goes on.
        /// </summary>
        void da_RowUpdating(object sender, SqlRowUpdatingEventArgs e) {
            exx = e;
            try {
                e.Row["Aktarildi"] = false;
            }
            catch (Exception ex) {
            }
        }

        

        void da_RowUpdated(object sender, SqlRowUpdatedEventArgs e) {
            if (e.Status == UpdateStatus.Continue && e.StatementType == StatementType.Insert) {
                if (hasColumn(e.Row.Table, "Id")) {
                    SqlCommand c = getSqlCommand("SELECT @@IDENTITY");
                    e.Row["Id"] = c.ExecuteScalar();
                    e.Row.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive name match, so "id" does not match "Id".
        /// </summary>
        bool hasColumn(DataTable dataTable, string p) {
            foreach (DataColumn dtColumn in dataTable.Columns) {
                if (dtColumn.ColumnName.Equals(p)) { return true; }
            }
            return false;
        }
        /// <summary>
        /// Only the first table of ds is saved; any other tables are ignored.
        /// </summary>
        public void saveDataSet(string tableName, DataSet ds) {

            saveDataTable(tableName, ds.Tables[0]);

        }
        public void saveShifts(DataSet dataSet) {
            saveDataSet("Shift", dataSet);
        }
        /// <summary>
        /// Under saveSubBillLock, saves the lines of a sub bill at most once per guid and returns
        /// the DataSet that was saved, or the one recorded for a repeated guid. With headerId 0, a
        /// new sub-bill BillHeader is inserted first, and every non-deleted line is pointed at the
        /// header before the first table is written to Bill.
        /// </summary>
        public DataSet saveSubBill(DataSet data, string tableNo, int headerId, string guid) {

            lock (saveSubBillLock) {

                if (saveSubBillPreventer.contains(guid)) {
                    return (DataSet)saveSubBillPreventer.getId(guid);
                }

                if (headerId == 0) {
                    string pusulaNo = "";
                    // Unless the Ingenico config value is 1, CashReg.startFis supplies the Fisno
                    // stored on the header; with 1, Fisno is an empty string.
                    if (DataService.getCfgInt("Ingenico", 0) != 1)
                        pusulaNo = CashReg.startFis(tableNo);

                    object id = getSqlValue(@"INSERT INTO BillHeader (BillType, BillState, TableNumber, Fisno)
                                       VALUES (@par1, @par2, @par3, @par4);select @@IDENTITY", DataService.BILL_TYPE_SUB,
                                           DataService.BILL_STATE_PENDING, tableNo, pusulaNo);
                    headerId = int.Parse(id.ToString());
                }
                for (int i = 0; i < data.Tables[0].Rows.Count; i++) {
                    if (data.Tables[0].Rows[i].RowState == DataRowState.Deleted) {
                        continue;
                    }
                    data.Tables[0].Rows[i]["HeaderId"] = headerId;
                }

                saveDataSet("Bill", data);

                // After the update, rows deleted in the DataSet have been removed by the adapter,
                // so zero rows means every line of the sub bill was deleted. The header is then
                // deleted too, but only if the database holds no Bill line and no Payment for it.
                // Otherwise an ApplicationException is thrown and the guid is not recorded, so a
                // retry runs again.
                if (data.Tables[0].Rows.Count == 0) {
                    int count1 = DataService.getInt(getSqlValue("select count(*) from Bill where HeaderId=@par1", headerId), 0);
                    int count2 = DataService.getInt(getSqlValue("select count(*) from Payment where HeaderId=@par1", headerId), 0);
                    if (count1 > 0) {
                        throw new ApplicationException("Bu alt pusula içinde hiç bir satiri olmadığı için silinecekti.\n Fakat veri tabanında satırları var görünüyor.");
                    }
                    else if (count2 > 0) {
                        throw new ApplicationException("Bu alt pusula içinde hiç bir satiri olmadığı için silinecekti.\n Fakat veri tabanında ÖDEMESİ var görünüyor.");
                    }
                    executeSql("delete from BillHeader where Id=@par1", headerId);
                    saveSubBillPreventer.add(guid, data);
                    return data;
                }
                saveSubBillPreventer.add(guid, data);
                return data;
            }
        }
        public void saveTableGroups(DataSet dataSet) {
            saveDataSet("TableGroups", dataSet);
        }

        public void saveUsers(DataSet data) {
            

            // User is a reserved word in T-SQL, hence the brackets in the table name.
            saveDataSet("[User]", data);
        }
        /// <summary>
        /// Update first; the insert runs only when the affected-row count returned by executeSql is
        /// 0.
        /// </summary>
        public void setAppVerValue(string valueName, string value) {
            if (executeSql("update [AppVer] set [Value]=@par1 where [Name]=@par2", value, valueName) == 0) {
                executeSql("insert into [AppVer] ([Value],[Name]) values (@par1, @par2)", value, valueName);
            }
        }
        /// <summary>
        /// Upserts a name/value pair in the Value table. A count of exactly 1 updates that row,
        /// while a count of 0, and also one above 1, inserts another row. Only the non-integration
        /// path resets Aktarildi to 0 on update, and neither insert sets it.
        /// </summary>
        public void setNamedValue(string valueName, string value,bool isIntegraion=false) {
            if (isIntegraion)
            {
                object o = getSqlValue("Select Count(*) from [VALUE] where [Name]=@par1", valueName);
                if (Int32.Parse(o.ToString()) == 1)
                {
                    executeSql("update [Value] set [Value]=@par1 where [Name]=@par2", value, valueName);
                }
                else
                {
                    executeSql("insert into [Value] ([Value],[Name]) values (@par1, @par2)", value, valueName);
                }
            }
            else
            {
                object o = getSqlValue("Select Count(*) from [VALUE] where [Name]=@par1", valueName);
                if (Int32.Parse(o.ToString()) == 1)
                {
                    executeSql("update [Value] set Aktarildi=0,[Value]=@par1 where [Name]=@par2", value, valueName);
                }
                else
                {
                    executeSql("insert into [Value] ([Value],[Name]) values (@par1, @par2)", value, valueName);
                }
            }
        }

        /// <summary>
        /// Runs a statement with positional arguments and returns the number of affected rows. The
        /// connection lock serializes it with adapter saves and other executeSql calls.
        /// </summary>
        public int executeSql(string sqlCommand, params object[] args) {
            SqlCommand cmd = getSqlCommand(sqlCommand, args);

            lock (connection) {

                return cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Stored as a named value per table, so table "12" uses the name "PRE_DISC_12", through
        /// the path that resets Aktarildi.
        /// </summary>
        public void setPreDiscount(string tableNumber,string discount) {
            setNamedValue("PRE_DISC_" + tableNumber, discount);
        }
        public void setProgressViewer(IDataServiceProgressViewer progressViewer) {
            this.progressViewer = progressViewer;
        }
        /// <summary>
        /// locked true inserts a TableLock row for the current user with Locked set to printLocked.
        /// With printLocked, existing lock rows for the table are removed first so the print lock
        /// replaces them. A failed insert is only logged. locked false removes every lock row for
        /// the table.
        /// </summary>
        public void setTableLock(string table, bool locked,bool printLocked=false) {
            if (locked) {

                if(printLocked)executeSql("DELETE FROM TableLock WHERE TableNumber = @par1",table);

                try {
                    executeSql("INSERT INTO TableLock (TableNumber, UserName, Locked) VALUES (@par1, @par2, @par3)", table, LoginModel.getUserName(), printLocked);
                }
                catch(Exception ex)
                {
                    LogManager.log(i18n.i18n.t("TableLock " + ex));
                }
            }
            else {
                executeSql("DELETE FROM TableLock WHERE TableNumber = @par1", table);
            }
        }

        public void tableLockControl(string tableNo)
        {
            // When no pending (BillState 0) header for tableNo has Bill lines, the CASE yields
            // tableNo and its locks are deleted. Otherwise it yields the literal '------', which
            // matches no lock row unless a table carries that number. tableNo is bound twice
            // because @par1 and @par2 are separate parameters.
            executeSql("DELETE from TableLock Where TableNumber in (CASE WHEN(select Count(BH.Id) from BillHeader BH Inner Join Bill B on B.HeaderId = BH.Id where BillState = 0 and TableNumber = @par1) = 0 THEN @par2 ELSE '------' END)",tableNo, tableNo);
        }
        /// <summary>
        /// Marks a bill header closed and returns the same id. The server-date check runs first,
        /// and its failure is logged and rethrown. headerId 0 is rejected with ApplicationException
        /// before any database access.
        /// </summary>
        public int closeBill(int headerId) {
            try
            {
                validateServerDate(null, null, DateTime.Now);
            }
            catch (Exception err)
            {
                lordetra.Log.LogManager.log(i18n.i18n.t("closeBill " + err));
                throw;
            }

            if (headerId == 0) {
                throw new ApplicationException("id 0 olamaz.");
            }

            object oBillState = getSqlValue("select BillState FROM BillHeader WHERE Id=@par1", headerId);

            executeSql("update BillHeader set BillState = @par1 where  Id = @par2", DataService.BILL_STATE_CLOSED, headerId);

            return headerId;
        }
        /// <summary>
        /// Empties bill lines and headers, order and phone-order headers, deleted bills, payments,
        /// pre-payments, collections, material transactions and debit payments, with Bill emptied
        /// before BillHeader. PaymentDetails, PaymentPaket, TableLock and the settings tables are
        /// not touched.
        /// </summary>
        public void clear() {
            executeSql("delete Bill");
            executeSql("delete BillHeader");
            executeSql("delete OrderHeader");
            executeSql("delete PhoneOrderHeader");
            executeSql("delete DeletedBill");
            executeSql("delete from Payment");
            executeSql("delete from PrePayment");
            executeSql("delete from Collect");
            executeSql("delete from MaterialTransaction");
            executeSql("delete from DebitPayment");
        }

        /// <summary>
        /// Replaces a product's stock level by deleting its rows and inserting one. LastBillId
        /// records the highest Bill Id at that moment, or 0 when Bill is empty.
        /// </summary>
        public void setStockLevelInfo(StockLevelInfo stokLevelInfo) {
            executeSql("delete from StockLevel where ProductName=@par1", stokLevelInfo.getProductName());
            executeSql(@"insert into StockLevel (ProductName, CriticalLevel, Inventory, LastBillId)
            select @par1, @par2, @par3,ISNULL((select MAX(Id) from Bill),0)", stokLevelInfo.getProductName(), stokLevelInfo.getCriticalLevel(), stokLevelInfo.getInventory());
        }

        /// <summary>
        /// Lists a customer's Payment rows with a non-zero Debit between two inclusive times,
        /// oldest first; a NULL Debit counts as 0 and is left out. A null bound is replaced by a
        /// far-past or far-future constant, so omitting it leaves that end open.
        /// </summary>
        public DataSet getDebitList(string customerName, DateTime? d1, DateTime? d2) {
            d1 = d1 == null ? new DateTime(1901, 01, 01) : d1;
            d2 = d2 == null ? new DateTime(2901, 01, 01) : d2;
            return getDataSet(@"(
            SELECT 
                'Restoran' as Source , 
                TableNo, 
                Debit as Total, 
                PaymentTime as Date,
                ReceivedByUserName as UserName, 
                HeaderId as [Key],
                Discount
            FROM Payment 
            WHERE 
                ISNULL(Debit,0)<>0 AND 
                CustomerName=@par1 AND 
                PaymentTime>=@par2 AND
                PaymentTime<=@par3
            
            )
            ORDER BY [Date]", null, customerName, d1, d2);
        }

        /// <summary>
        /// Queues a job with Status 0 and the creation time; getPrintingQueue and removePrintJob
        /// read and finish jobs through the same Status column.
        /// </summary>
        public void addPrintJob(PrintJobInfo job) {
            executeSql(@"insert into PrintJob (Status, BillHeaderId, OrderHeaderId, JobType, UserName, BillId, Discount, ComputerName, Data, DateCreated) 
            values(0, @par1, @par2, @par3, @par4, @par5, @par6, @par7, @par8, @par9)", job.BillHeaderId, job.OrderHeaderId, job.JobType, job.UserName, job.BillId, job.Discount, job.ComputerName, job.Data, DateTime.Now);
        }

        /// <summary>
        /// Loads one order's lines from BillWithHeader into a new Order. The SQL pattern is \[R]
        /// with backslash as escape, so it matches the literal text "[R]", and lines whose
        /// ProductName contains it are left out.
        /// </summary>
        public Order readOrderFromFile(int orderHeaderId) {
            Order order = new Order();
            order.setData(getDataSet("select * from BillWithHeader where ProductName NOT LIKE '%\\[R]%' ESCAPE '\\' and OrderId=@par1", null, orderHeaderId));
            return order;
        }

        public DataSet getPrintingQueue() {
            // A NULL Status counts as 0, so such jobs are also returned as pending.
            return getDataSet("select * from PrintJob where ISNULL(Status,0) = 0", null);
        }

        public void removePrintJob(int id) {
            // Finished jobs stay in PrintJob with Status 1 instead of being deleted.
            executeSql("UPDATE PrintJob SET Status=1 where Id=@par1", id);
        }

        public DataSet getProductTemplates() {
            return getDataSet("select * from ProductTemplate", null);
        }

        public void saveProductTemplates(DataSet dataSet) {
            saveDataSet("ProductTemplate", dataSet);
        }

        /// <summary>
        /// Prices per template for one product, choice and option combination, each with its
        /// template Name. ISNULL(MenuId,0) lets the default menuId 0 match rows whose MenuId is
        /// NULL as well as 0.
        /// </summary>
        public DataSet getProductTemplatePriceList(int productId, int choice1Id, int choice2Id, int optionsId, int menuId = 0) {
            return getDataSet(@"SELECT  TEMP.Name,PRC.* FROM ProductTemplatePrice as PRC 
            JOIN ProductTemplate as TEMP
            ON TEMP.Id=PRC.TemplateId
            WHERE PRC.ProductId=@par1 AND PRC.Choice1Id=@par2 AND 
            PRC.Choice2Id=@par3 AND PRC.OptionsId=@par4 and ISNULL(PRC.MenuId,0)=@par5",
                 null, productId, choice1Id, choice2Id, optionsId, menuId);
        }

        public void saveProductTemplatePriceList(DataSet ds) {
            saveDataSet("ProductTemplatePrice", ds);
        }

        public DataSet getProductTemplatePriceListALL(string templateName) {

            // Uses the Id of one template with that name; TOP 1 has no ORDER BY, so with duplicate
            // names any one may be chosen. An unknown name makes the subquery NULL, and no rows
            // come back.
            return getDataSet(@"SELECT * FROM ProductTemplatePrice
            WHERE TemplateId= (SELECT TOP 1 Id FROM ProductTemplate WHERE [Name]=@par1)", null, templateName);
        }

        /// <summary>
        /// Returns a summary row for each bill header that has at least one Bill line dated within
        /// the range, built from correlated subqueries on Bill and Payment. A positive limit moves
        /// startTime forward: with a 60-minute limit at 14:00, a requested start of 09:00 becomes
        /// 13:00.
        /// </summary>
        public DataSet getBillHeaders(DateTime startTime, DateTime endTime) {
            int limitMinutes = FeatureManager.getInstance().getLimitBillBrowserMinutes();

            if (limitMinutes > 0) {
                if (startTime < DateTime.Now.AddMinutes(-1 * limitMinutes)) {
                    startTime = DateTime.Now.AddMinutes(-1 * limitMinutes);
                }
            }

            // When the vePosFatura database is active, e-invoice and bill-document columns are
            // joined in from it, and CustomerName falls back to the Caris UNVAN. Otherwise
            // StatusKod is -1, the status text columns are empty, and AdisyonETTN, AdisyonEvrakNo,
            // AdisyonStatusDurum and InvoiceType are absent. In both branches the left join to
            // Payment gives one row per payment, so a header with two Payment rows appears twice.
            if (getVePosFaturaDatabaseAktif())
                return getDataSet(
                    @"SELECT 
                    BillHeader.Id,
                    BillHeader.BillType,
                    BillHeader.TableNumber,
                    (SELECT SUM(Quantity * Price) From Bill WHERE HeaderId=BillHeader.Id) AS Total,
                    (SELECT TOP 1 UserName From Bill WHERE HeaderId=BillHeader.Id ORDER BY [Date] ASC) AS FirstUserName,
                    (SELECT TOP 1 UserName From Bill WHERE HeaderId=BillHeader.Id ORDER BY [Date] DESC) AS LastUserName,
                    (SELECT MIN(Date) From Bill WHERE HeaderId=BillHeader.Id) AS FirstOrderTime,
                    (SELECT MAX(Date) From Bill WHERE HeaderId=BillHeader.Id) AS LastOrderTime,
                    (SELECT TOP 1 ReceivedByUserName From Payment WHERE HeaderId=BillHeader.Id) AS Cashier,
                    ISNULL((SELECT TOP 1 CustomerName From Payment WHERE HeaderId=BillHeader.Id), C.UNVAN) AS CustomerName,
                    ISNULL(P.ETTN, '') ETTN, ISNULL(P.InvoiceNo, '') FaturaNo, ISNULL(EDK.Kod, 0) StatusKod, ISNULL(EDK.Durum, '') StatusDurum, P.BelgeNotu,
                    ISNULL(BH.UUID, '') AdisyonETTN, ISNULL(BH.EvrakNo, '') AdisyonEvrakNo, CASE WHEN BH.SENTSTATUS = -1 THEN 'Beklemede' WHEN BH.SENTSTATUS = 0 THEN 'Gönderildi' ELSE ''  END AdisyonStatusDurum,
                    ISNULL(IH.InvoiceType, 0) InvoiceType
                    FROM BillHeader
                    left join Payment P on P.HeaderId = BillHeader.Id
                    left Join vePosFatura.dbo.InvoiceHeads IH On IH.IND = P.Id
                    left Join EFaturaDurumKodlari EDK on EDK.Kod = IH.STATUS
                    left Join vePosFatura.dbo.BillHeads BH On BH.IND = BillHeader.Id
                    left Join vePosFatura.dbo.Caris C On C.CariId = BH.CariId
                    WHERE BillHeader.Id IN (SELECT HeaderId FROM Bill WHERE Date>=@par1 AND Date <=@par2)", null, startTime, endTime);
            else
                return getDataSet(
                    @"SELECT 
                    BillHeader.Id,
                    BillHeader.BillType,
                    BillHeader.TableNumber,
                    (SELECT SUM(Quantity * Price) From Bill WHERE HeaderId=BillHeader.Id) AS Total,
                    (SELECT TOP 1 UserName From Bill WHERE HeaderId=BillHeader.Id ORDER BY [Date] ASC) AS FirstUserName,
                    (SELECT TOP 1 UserName From Bill WHERE HeaderId=BillHeader.Id ORDER BY [Date] DESC) AS LastUserName,
                    (SELECT MIN(Date) From Bill WHERE HeaderId=BillHeader.Id) AS FirstOrderTime,
                    (SELECT MAX(Date) From Bill WHERE HeaderId=BillHeader.Id) AS LastOrderTime,
                    (SELECT TOP 1 ReceivedByUserName From Payment WHERE HeaderId=BillHeader.Id) AS Cashier,
                    (SELECT TOP 1 CustomerName From Payment WHERE HeaderId=BillHeader.Id) AS CustomerName,
                    ISNULL(P.ETTN, '') ETTN, ISNULL(P.InvoiceNo, '') FaturaNo, -1 StatusKod, '' StatusDurum, '' BelgeNotu
                    FROM BillHeader
                    left join Payment P on P.HeaderId = BillHeader.Id 
                    WHERE BillHeader.Id IN (SELECT HeaderId FROM Bill WHERE Date>=@par1 AND Date <=@par2)", null, startTime, endTime);
        }


        /// <summary>
        /// ödeme bilgileri bu fonksiyonla GET edilmelidir.
        /// </summary>
        /// <param name="headerId">Adisyon id</param>
        /// <returns></returns>
        public DataSet getPayment(int headerId) {
            // Reads only Payment, so payments saved by savePayment with paketMi set are not
            // included.
            return getDataSet(@"select * from Payment WHERE HeaderId=@par1", null, headerId);
        }
    }
}
