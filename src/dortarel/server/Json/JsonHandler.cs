/*
 * Serves remote JSON requests by reflection. execute parses the request and looks up a public
 * method of this class whose name equals the methodName field. It invokes that method with the
 * whole request object and serializes the return value back to JSON, using a date format that ends
 * in a literal Z. Handlers read their positional arguments from keys p1, p2 and onward. Most hand
 * the work to the SqlData service or to the DataService, LockManager and FeatureManager
 * singletons. Invocation holds a lock on the service instance, so calls through handlers that
 * share one service run one at a time. Thrown failures become a string that begins with
 * ERROR_MARK, while business refusals are returned as ordinary message strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Data;
using System.Globalization;
using System.Reflection;
using DevExpress.XtraEditors;
using FastReport;
using lordetra.Model;
using lordetra.Data;
using lordetra.Model.Kuver;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using dortarel.Model.Campaign;
using dortarel.Model;
using dortarel.Pos;

namespace dortarel.server.Json
{
    public class JsonHandler
    {
        /// <summary>
        /// Prefix that getErrorResponse puts in front of every error text, so a client can tell a
        /// failure string from a normal string result. It is public and static, so changing it
        /// changes all later responses.
        /// </summary>
        public static string ERROR_MARK = "ERROR ";

        /// <summary>
        /// Settings used both to parse requests and to serialize every response and nested JSON
        /// column in this class. The single converter fixes how DateTime values are written.
        /// </summary>
        JsonSerializerSettings serializer;
        /// <summary>
        /// getUserRow3 creates this on first use, and cancelLine calls it without a null check. It
        /// must therefore be assigned, by getUserRow3 or by outside code since the field is public,
        /// before cancelLine runs.
        /// </summary>
        public LoginModel loginModel;
        /// <summary>
        /// Data access object given at construction. It is also the lock object in execute and
        /// getUserRow2, so reflected calls through handlers sharing this instance, and any other
        /// code locking it, are serialized.
        /// </summary>
        SqlData service;
        /// <summary>
        /// One campaign processor kept for the handler's lifetime. saveOrder4 and cancelLine reuse
        /// it to recompute campaign fields on an order table.
        /// </summary>
        CampaignModel campaignModel;


        /// <summary>
        /// Keys of orders that saveOrder4 has saved. Because the list is static, it is shared by
        /// all handler instances, and a repeated key makes saveOrder4 return a message without
        /// saving.
        /// </summary>
        public static List<string> processedOrders = new List<string>();
        /// <summary>
        /// Builds the serializer settings, registers the given service through DataService.set,
        /// then creates the campaign model, in that order.
        /// </summary>
        public JsonHandler(SqlData service)
        {




            serializer = new JsonSerializerSettings();

            Newtonsoft.Json.Converters.IsoDateTimeConverter dtConverter = new Newtonsoft.Json.Converters.IsoDateTimeConverter();
            // The quoted T and Z are emitted as literal text, so the Z is appended as written
            // whatever the value's kind or offset.
            dtConverter.DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";
            serializer.Converters.Add(dtConverter);


            this.service = service;
            DataService.set(service);
            campaignModel = new CampaignModel();

        }
        /// <summary>
        /// Dispatches one request. GetMethod sees only public members, matched by exact,
        /// case-sensitive name. The name is copied into the ref parameter before the lookup, so the
        /// caller knows it even when the lookup fails. An unknown name throws before the lock and
        /// outside the try, so it reaches the caller as an exception. If ex arrives non-null, the
        /// method is not invoked: ex is rethrown inside the try and turned into an error response.
        /// </summary>
        public String execute(string json, ref string methodName, ref Exception ex)
        {


            JObject r = JsonConvert.DeserializeObject<JObject>(json, serializer);

            // A request without methodName makes the indexer return null, and Value<string>() then
            // throws outside the try, so malformed requests propagate as exceptions.
            String m = r["methodName"].Value<string>();
            methodName = m;
            MethodInfo meth = this.GetType().GetMethod(m);
            if (meth == null) throw new System.ApplicationException(m + " isminde bir method yok.");

            Object obj = null;
            // Only the invocation holds the service lock; the serialization at the end runs after
            // the lock is released.
            lock (service)
            {
                try
                {
                    if (ex == null)
                        obj = meth.Invoke(this, new object[] { r });
                    else
                        throw ex;
                }
                catch (Exception e)
                {
                    // Exceptions from the invoked method arrive wrapped in
                    // TargetInvocationException, which getErrorResponse leaves out. The original
                    // chain is stored in ex for the caller, and the response becomes a string that
                    // serializes as a JSON string.
                    obj = getErrorResponse(e);
                    ex = e;
                }
            }

            return JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None, serializer);
        }

        /// <summary>
        /// Walks the InnerException chain from outermost to innermost and joins messages with "
        /// &lt;-- ", skipping TargetInvocationException levels. For example, a reflected call whose
        /// method threw A with inner B gives ERROR_MARK followed by "A &lt;-- B".
        /// </summary>
        private string getErrorResponse(Exception ex)
        {
            var sb = new StringBuilder();

            while (ex != null)
            {
                if (!(ex is TargetInvocationException))
                {
                    if (sb.Length > 0)
                        sb.Append(" <-- ");
                    sb.Append(ex.Message);
                }
                ex = ex.InnerException;
            }
            return ERROR_MARK + sb.ToString();
        }
      

        /// <summary>
        /// Ignores the request. The returned DateTime is written with the fixed date format from
        /// the settings.
        /// </summary>
        public DateTime getServerDate(JObject r)
        {
            return service.getServerDate();
        }
        /// <summary>
        /// Returns the user row found by p1 with two extra string columns, each holding a nested
        /// JSON document: local server settings, and permissions for the row's Username. A missing
        /// user gives null, which serializes to JSON null. Columns are added only when absent, so a
        /// table that already has them is reused as is.
        /// </summary>
        public JsonTable getUserRow(JObject r)
        {
            String username = r["p1"].Value<string>();
            DataRow dr = service.getUserRow(username);
            if (dr == null) return null;
            if (!dr.Table.Columns.Contains("Permissions"))
                dr.Table.Columns.Add("Permissions", typeof(string));
            if (!dr.Table.Columns.Contains("ServerSettings"))
                dr.Table.Columns.Add("ServerSettings", typeof(string));
            JsonTable ss = JsonTable.fromTable(DataService.getLocalSettings().getAllSettings());
            dr["ServerSettings"] = JsonConvert.SerializeObject(ss, Formatting.None, serializer);
            
            // Permissions are looked up with the Username column of the found row, not with the
            // raw p1 value.
            JsonTable jp = getPermissionData(DataService.getString(dr["Username"]));
            dr["Permissions"] = JsonConvert.SerializeObject(jp, Formatting.None, serializer);            


            return JsonTable.fromRow(dr);
        }
        public JsonTable getTableGroups(JObject r)
        {
            return JsonTable.fromDataSet(service.getTableGroups());
        }
        public JsonTable getProducts(JObject r)
        {
            return JsonTable.fromDataSet(service.getProducts());
        }
        public JsonTable getProductGroups(JObject r)
        {
            return JsonTable.fromDataSet(service.getProductGroups());
        }
        public JsonTable getChoice1(JObject r) 
        {
            // p1 must convert to int; a non-numeric value throws here and execute turns it into an
            // error response.
            int productId = r["p1"].Value<int>();
            return JsonTable.fromDataSet(service.getChoice1(productId));
        }
        public JsonTable getChoice2(JObject r)
        {
            int productId = r["p1"].Value<int>();
            // p1 is the product id and p2 the Choice1 id, and both must convert to int.
            int choice1Id = r["p2"].Value<int>();
            return JsonTable.fromDataSet(service.getChoice2(productId,choice1Id));
        }
        public JsonTable getOptions(JObject r)
        {
            int productId = r["p1"].Value<int>();

            return JsonTable.fromDataSet(service.getOptions(productId));
        }
        public JsonTable getProductsByProductGroup(JObject r)
        {
            String groupName = r["p1"].Value<string>();
            return JsonTable.fromDataSet(service.getProductsByProductGroup(groupName));
        }
        /// <summary>
        /// saveOrder, saveOrder2, saveOrder3 and getBalance always throw, so through execute they
        /// return an error response carrying the update message.
        /// </summary>
        public int saveOrder(JObject r)
        {
            throw new SefException("Please update your device software.");
        }
        public string saveOrder2(JObject r)
        {

           
            throw new SefException("Please update your device software.");
        }
        public string saveOrder3(JObject r)
        {            
            throw new SefException("Please update your device software.");
        }
        /// <summary>
        /// Saves an order sent as a JsonTable in p1. Checks run in this order, and each can stop
        /// the save with a message: duplicate order key, fast-food table, terminal lock, remote
        /// payment lock, first-user rule, and balance limit. Campaign processing may rebuild the
        /// rows before the balance check, so the limit uses the rebuilt total. An empty string
        /// means success; any other string is a message for the client.
        /// </summary>
        public string saveOrder4(JObject r)
        {
            // The order table is read from the JSON text of the p1 token.
            JsonTable json1 = getObject<JsonTable>(r, "p1");
            String userKey = r["p2"].Value<string>();
            String device = r["p3"].Value<string>();
            // p4 to p6 are optional. alias defaults to empty text, while customer and orderKey
            // default to null.
            string alias = tryToGetValue(r,"p4","");
            string customer = tryToGetValue(r, "p5", null);
            string orderKey = tryToGetValue(r, "p6", null);


            // Without p6 the key is null. This method adds only non-null keys, so a request
            // without a key is not matched as a duplicate here.
            if (processedOrders.Contains(orderKey))
            {
                return "Bu siparis daha once gonderilmis.";
            }
            
            

            Order order = new Order();
            order.setData(json1.toDataSet());


            // An order with no rows skips the fast-food check and goes on to the lock checks.
            if (order.getCount() > 0 && FeatureManager.getInstance().isFastFoodTable(order.getTableNo()))
            {
                return "Bu masa fastfood masası olarak tanımlı. Adisyon açılamaz.";
            }
            Locked locked;


            // A lock held under the same device name is released and the order is not saved in
            // this call. A lock held by anyone else returns a warning naming that user.
            if (LockManager.getInstance().isLockedTerminal(order.getTableNo(),out locked))
            {
                if (device == locked.userName)
                {
                    LockManager.getInstance().setUnLock(order.getTableNo());
                    return "UYARI Masa kilidi kaldırıldı.";
                }
                else
                    return "UYARI Masa '" + locked.userName + "' kullanıcısı tarafından kilitlendi";
            }
            if (TableChecker.isTablePaidRemotely(order.getTableNo()))
            {
                return "UYARI Masa ödeme alınmak üzere kilitlendi";
            }

            // A customer from p5 is pre-assigned to the table before the balance check below reads
            // it back. The assignment remains even if a later check refuses the order.
            if (!String.IsNullOrEmpty(customer))
            {

                DataService.get().setPreAssignedCust(order.getTableNo(), customer, "");

            }

            // Runs only when the initial-user rule is on. A failed login with p2 throws and
            // becomes an error response. A SefException from FirstWaitressChecker is returned as a
            // plain message.
            if (FeatureManager.getInstance().isOnlyInitialUserCanAddOrders())
            {
                loginWithUserKey(userKey);
                try
                {

                    FirstWaitressChecker.canAddNewOrder(order.getTableNo(), true);

                }
                catch (SefException ex)
                {
                    return ex.Message;

                }

            }
            // With campaigns shown, the order is rebuilt through OrderModel. Each incoming row is
            // added by product, choices and options, and its stored fields are copied onto the new
            // row. ProcessCampaign then recomputes the whole table after every added row. The
            // rebuilt data replaces the order's data afterwards.
            if (FeatureManager.getInstance().ShowCampaignPage())
            {
                OrderModel orderModel = new OrderModel();
                orderModel.setTableNo(order.getTableNo());
                orderModel.setPreDefinedUser(device);

                foreach (DataRow dr in order.getData().Tables[0].Rows)
                {


                    // Options arrive as one comma-separated string; an empty value gives an array
                    // with a single empty element.
                    string[] m_options = dr["Options"].ToString().Split(',');
                    DataRow newDr = orderModel.Add(0, 0, Convert.ToInt32(dr["ProductId"]), Convert.ToInt32(dr["Choice1Id"]), Convert.ToInt32(dr["Choice2Id"]), m_options, "", "", false, false);
                    // These assignments replace what Add put into the new row, so date, user,
                    // price, ids, campaign fields, state, comment and quantity are taken from the
                    // incoming row.
                    newDr["Date"] = dr["Date"];
                    newDr["UserName"] = dr["UserName"];
                    newDr["ProductName"] = dr["ProductName"];
                    newDr["Price"] = dr["Price"];
                    newDr["HeaderId"] = dr["HeaderId"];
                    newDr["OrderId"] = dr["OrderId"];
                    newDr["CampaignSold"] = dr["CampaignSold"];
                    newDr["CampaignFree"] = dr["CampaignFree"];
                    newDr["Canceling"] = dr["Canceling"];
                    newDr["OrderState"] = dr["OrderState"];
                    newDr["CampaignDetailId"] = dr["CampaignDetailId"];
                    newDr["OriginalPrice"] = dr["OriginalPrice"];
                    newDr["Comment"] = dr["Comment"];
                    newDr["Quantity"] = dr["Quantity"];
                    newDr["isReady"] = dr["isReady"];
                    newDr["isSee"] = dr["isSee"];
                    newDr["ReadyDate"] = dr["ReadyDate"];
                    newDr["UserK"] = dr["UserK"];
                    campaignModel.ProcessCampaign(orderModel.getData(false).Tables[0], null, null);
                }

                order.setData(orderModel.getData(false));

            }

            // Balance limit: account balance, plus the balance on open tables, plus this order's
            // total, must not exceed the customer's credit. For example, balance 80 with open
            // tables 30 and an order of 20 gives 130; with credit 100 the order is refused and 130
            // is reported.
            string customerName = DataService.get().getPreAssignedCust(order.getTableNo());
            if (!String.IsNullOrEmpty(customerName) && FeatureManager.getInstance().getNegativeBalancePrevention() != 0)
            {
                decimal accountBalance = DataService.get().getAccountBalance(customerName);
                accountBalance += DataService.get().getBalanceOnOpenTables(customerName, "?????");

                decimal nextBalance = accountBalance + order.getTotal();
                if (nextBalance > DataService.get().getAccountCredit(customerName))
                {
                    return "Yetersiz bakiye. Bakiye aşımı:" + DataService.Format(nextBalance);
                }
            }

            // Each save gets a fresh GUID formatted without dashes. The key is recorded only after
            // saveOrder returns, so a save that throws can be retried with the same key.
            int result = service.saveOrder(order, System.Guid.NewGuid().ToString("N"),true);
            if (orderKey != null) processedOrders.Add(orderKey);
            // A result of 0 returns success without queuing a print job; any other result becomes
            // the third argument of a type-1 print job.
            if (result == 0) return "";
            else
            {
                DataService.get().addPrintJob(new PrintJobInfo(1, 0, result, 0, device, alias));

                // When KuverManager lists products, the code logs in with p2 and loads the table's
                // bill, and it saves the bill only when applyTo returns true.
                if (KuverManager.getInstance().getKuverProducts().Count > 0)
                {
                    loginWithUserKey(userKey);
                    BillModel bill = new BillModel();
                    bill.setTableNumber(order.getTableNo());
                    if (KuverManager.getInstance().applyTo(bill))
                        bill.saveData();

                }
                return "";
            }

        }
        /// <summary>
        /// Authenticates with the key and an empty second argument. On failure it throws
        /// SefException, which through execute becomes an error response.
        /// </summary>
        private void loginWithUserKey(string userKey)
        {
            LoginModel lm = new LoginModel();
            if (!lm.Authenticate(userKey, ""))
                throw new SefException("Kullanıcı girişi başarısız.");

        }
        


        private T1 getObject<T1>(JObject r, String p)
        {
            return JsonConvert.DeserializeObject<T1>(r.Value<JToken>("p1").ToString());
        }
        /// <summary>
        /// Returns two lists joined by "~": occupied tables first, then locked tables.
        /// </summary>
        public String getOccupiedTableList(JObject r) {

            return service.getOccupiedTableList() + "~" + service.getLockedTableList();            
        }
        

        /// <summary>
        /// The literal text NULL in p1 means no prefix. The prefix [R] fills the same two-column
        /// table from reservations instead of occupied tables, so the client always gets
        /// TableNumber and ReservationId.
        /// </summary>
        public JsonTable getOccupiedTableListByPrefix(JObject r)
        {
            String prefix = r["p1"].Value<string>();
            if ("NULL".Equals(prefix)) prefix = "";
            DataTable lst = new DataTable("list");
            lst.Columns.Add("TableNumber", typeof(string));
            lst.Columns.Add("ReservationId", typeof(int));
            if (prefix == "[R]")
                return JsonTable.fromTable(service.fillReservationTableList(lst, prefix ));
            else
                return JsonTable.fromTable(service.fillOccupiedTableList(lst, prefix ));
        }
        public JsonTable getBillData(JObject r) 
        {
            String tableNo = r["p1"].Value<string>();
            // A null or empty table number throws, and execute turns that into an error response.
            if (String.IsNullOrEmpty(tableNo)) throw new System.ApplicationException("Table no boş olamaz.");

            return JsonTable.fromDataSet(service.getPendingBill(tableNo));
        }
        /// <summary>
        /// Any exception from closeTable, including a failed login, comes back as a message
        /// prefixed UYARI: rather than as an error response. Missing arguments still throw before
        /// the try.
        /// </summary>
        public String closeBill(JObject r) 
        {

            String tableNo = r["p1"].Value<string>();
            String userKey = r["p2"].Value<string>();
            String paymentType = r["p3"].Value<string>();
            String paymentDetail = r["p4"].Value<string>();
            try
            {
                return closeTable(tableNo, userKey, paymentType, paymentDetail);

            }
            catch (Exception x)
            {
                return "UYARI:" + x.Message;
            }


        }
        /// <summary>
        /// Closes a table's bill with one payment record. A terminal lock refuses the close. Open
        /// sub-bills block it as well. The amount charged is the bill total minus the calculated
        /// pre-discount amount. Login is checked after these reads but before any printing or
        /// payment.
        /// </summary>
        string closeTable(String tableNo, string userKey, string paymentType, String paymentDetail)
        {
            Locked locked;
            if (LockManager.getInstance().isLockedTerminal(tableNo, out locked))
            {

                return "UYARI Masa '" + locked.userName + "' kullanıcısı tarafından kilitlendi";
            }
            else
            {
                // The lock is released before the sub-bill, login and payment-type checks, so a
                // close refused by any of them still leaves the table unlocked.
                LockManager.getInstance().setUnLock(tableNo);
                BillModel billMdl = new BillModel();
                billMdl.setTableNumber(tableNo);

                if (billMdl.getSubBillList().Tables[0].Rows.Count != 0) return "UYARI: Alt pusulalar var, masa kapatilamadı.";

                // For example, a total of 150 with a calculated pre-discount of 10 charges 140 to
                // the chosen payment field.
                decimal payAmount = billMdl.getTotal() - billMdl.getCalculatedPreDiscountAmount();
                Payment py = new Payment();
                LoginModel lm = new LoginModel();

                if (!lm.Authenticate(userKey, ""))
                    throw new SefException("Kullanıcı girişi başarısız.");


                // When the print-on-payment feature is on, the bill is queued through the static
                // printTable, which also locks the table, and the close then continues.
                if (FeatureManager.isPrintBillOnPayment())
                {
                    printTable(tableNo, "");
                }

                // The label defaults to the one CASH uses. Each single-method type sets its own
                // label and puts the full amount in its own field together with paymentDetail.
                string ptyDesc = "Nakit";
                if (paymentType == "CASH")
                {
                    py.Cash = payAmount;
                }
                else if (paymentType == "CREDIT")
                {
                    py.Credit = payAmount;
                    py.KrediKarti = paymentDetail;
                    ptyDesc = "Kredi Kartı";
                }
                else if (paymentType == "TICKET")
                {
                    py.Ticket = payAmount;
                    py.YemekKarti = paymentDetail;
                    ptyDesc = "Yemek Çeki";
                }
                else if (paymentType == "ONLINE")
                {
                    py.Online = payAmount;
                    py.OnlineOdeme = paymentDetail;
                    ptyDesc = "Online";
                }
                else if (paymentType.StartsWith("DEBIT"))
                {
                    ptyDesc = "Açık hesap";
                    py.Debit = payAmount;
                    py.setCustomerName(paymentType.Substring("DEBIT".Length));

                }
                else if (paymentType == "PARCALI")
                {
                    ptyDesc = "Parçalı";
                    string[] payments = paymentDetail.Split(';');
                    foreach(string pt in payments)
                    {
                        if (pt.Contains("Cash"))
                        {
                            py.Cash = Convert.ToDecimal(pt.Split(':')[1], CultureInfo.InvariantCulture);
                        }
                        if (pt.Contains("Credit"))
                        {
                            py.Credit = Convert.ToDecimal(pt.Split(':')[1], CultureInfo.InvariantCulture);
                            // Credit, Ticket and Online entries need a third ":" field. With only
                            // two parts, index 2 throws, and closeBill returns that as a message.
                            py.KrediKarti = pt.Split(':')[2];
                        }
                        if (pt.Contains("Ticket"))
                        {
                            py.Ticket = Convert.ToDecimal(pt.Split(':')[1], CultureInfo.InvariantCulture);
                            py.YemekKarti = pt.Split(':')[2];
                        }
                        if (pt.Contains("Online"))
                        {
                            py.Online = Convert.ToDecimal(pt.Split(':')[1], CultureInfo.InvariantCulture);
                            py.OnlineOdeme = pt.Split(':')[2];
                        }
                    }

                }
                else
                {
                    // An unknown type returns before closeBill, so the bill stays open while the
                    // lock released above stays released.
                    return "UYARI :" +paymentType+ " geçersiz bir ödeme tipi";

                }


                // After closing, the table's pre-assigned customer is cleared, and the message
                // reports payAmount with the chosen label.
                billMdl.closeBill(py,false);
                DataService.get().setPreAssignedCust(billMdl.getTableNumber(), "", "");
                return DataService.Format(payAmount) + " " + ptyDesc + " tahsil edildi.";

            }

        }

        /// <summary>
        /// Authenticates p2 and requires Permissions.HesapPusulasiYazdirma. On a terminal-locked
        /// table, a user with Permissions.MasaKilidiAcma who also holds the lock gets it released
        /// without printing; anyone else gets a warning. An unlocked table is printed by the static
        /// overload.
        /// </summary>
        public String printTable(JObject r)
        {
            
            String tableNo = r["p1"].Value<string>();
            String userKey = r["p2"].Value<string>();
            String alias = tryToGetValue(r, "p3", "");

            LoginModel lm = new LoginModel();

            if (!lm.Authenticate(userKey, ""))
                throw new SefException("Kullanıcı girişi başarısız.");
            if (!LoginModel.getPermissonModel().hasPermissonFor(Permissions.HesapPusulasiYazdirma))
            {
                return "UYARI Hesap pusulasi yazdirma yetkiniz yok.";
            }

            Locked locked;
            if (LockManager.getInstance().isLockedTerminal(tableNo, out locked))
            {
                if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.MasaKilidiAcma))
                {
                    if (LoginModel.getUserName() == locked.userName)
                    {
                        LockManager.getInstance().setUnLock(tableNo);
                        return "UYARI Masa kilidi kaldırıldı.";
                    }
                    else
                        return "UYARI Masa '" + locked.userName + "' kullanıcısı tarafından kilitlendi";
                }
                else
                {
                    return "UYARI Masa kilitli. Kilit kaldırma yetkiniz yok.";
                }
            }
            else
                return printTable(tableNo, alias);
            
        }
        /// <summary>
        /// This overload must stay non-public: GetMethod by name in execute sees only public
        /// methods, and a second public printTable would make that lookup ambiguous. An empty bill
        /// returns a warning. Otherwise the auto discount is applied, a type-2 print job is queued
        /// with the header id and current user name, and the table is locked.
        /// </summary>
        static string printTable(String tableNo,String alias)
        {

            BillModel billModel = new BillModel();
            billModel.setTableNumber(tableNo);

            if (billModel.getData(false).Tables[0].Rows.Count == 0)
            {
                return "UYARI Masa boş.";
            }
            else
            {
                billModel.applyAutoDiscount();
                DataService.get().addPrintJob(new PrintJobInfo(2, billModel.getHeaderId(), 0, 0, LoginModel.getUserName(),alias ));
                LockManager.getInstance().setLock(tableNo, true);
                return "Yazdırıldı";
            }

        }

        /// <summary>
        /// Returns the string under key p, or defVal when the key is absent. A key that is present
        /// but holds JSON null gives null, not defVal.
        /// </summary>
        string tryToGetValue(JObject r, string p, String defVal)
        {
            JToken tok = null;
            r.TryGetValue(p, out tok);

            if (tok != null)
            {
                return r[p].Value<string>();
            }
            else
                return defVal;
        }
        /// <summary>
        /// Moves a table's orders to another table. Unlike most handlers here, a failed login
        /// returns a message instead of throwing. The source lock is checked before the empty-name
        /// and same-table checks.
        /// </summary>
        public String moveTable(JObject r) 
        {
            String sourceTableNumber = r["p1"].Value<string>();
            String targetTableNumber = r["p2"].Value<string>();
            String userKey = r["p3"].Value<string>();
            LoginModel lm = new LoginModel();
            if (!lm.Authenticate(userKey, ""))
                return "UYARI Kullanıcı girişi başarısız.";

            Locked locked;


            if (LockManager.getInstance().isLockedTerminal(sourceTableNumber,out locked))
            {
                return "UYARI Masa '" + locked.userName + "' kullanıcısı tarafından kilitlendi";
            }
            else if (String.IsNullOrEmpty(targetTableNumber))
                return "UYARI hedef masa geçersiz";
            else if (String.IsNullOrEmpty(sourceTableNumber))
                return "UYARI kaynak masa geçersiz";
            else if (sourceTableNumber.Equals(targetTableNumber))
            {
                return "UYARI Kaynak ve hedef masa aynı olamaz.";
            }
            else
            {

                // A non-null message from TableChanger.execute is rethrown as SefException so it
                // shares the warning path with SefExceptions thrown inside TableChanger. Other
                // exception types propagate to execute.
                try 
                { 
                TableChanger tc = new TableChanger(sourceTableNumber, targetTableNumber);
                string errorMessage = tc.execute();
                if (errorMessage != null)
                    throw new SefException(errorMessage);
                }
                catch (SefException ex)
                {

                    return "UYARI " + ex.Message;
                }
            
                return sourceTableNumber + " masasına ait siparişler, " + targetTableNumber + " ya aktarıldı.";

            }
        }
        /// <summary>
        /// Used by getUserRow, getUserRow2 and getUserRow3 to embed the permission table for a
        /// username.
        /// </summary>
        public JsonTable getPermissionData(String users)
        {
            return JsonTable.fromTable(service.getPermissionData(users));
        }
        /// <summary>
        /// Asks the service, not LockManager, whether p1 is terminal-locked, and discards the lock
        /// owner.
        /// </summary>
        public bool isTableLocked(JObject r)
        {
            Locked locked;
            return service.isTableLockedTerminal(r["p1"].Value<string>(),out locked);
        }
        /// <summary>
        /// Cancels quantity p2 of bill line p1. The table is found from the line's header. Locked
        /// tables and closed bills are refused, and the line must appear exactly once in the loaded
        /// bill. The line is flagged Canceling and campaigns are recomputed before cancelOrder runs
        /// and the bill is saved. Returns the row's Quantity after the cancel, or 0 when the row
        /// was removed.
        /// </summary>
        public decimal cancelLine(JObject r)
        {
            int lineId = r["p1"].Value<int>();
            decimal quantity = r["p2"].Value<decimal>();
            String userKey = r["p3"].Value<string>();
            String device = r["p4"].Value<string>();
            string alias = r["p5"].Value<string>();

            if (!loginModel.Authenticate(userKey, ""))
                throw new SefException("Kullanıcı girişi başarısız.");
            Locked locked;
            // One query resolves line id to header id to table number.
            String tableNo = DataService.getString( service.getSqlValue("SELECT TableNumber FROM BillHeader where Id = (SELECT HeaderId FROM Bill where Id=@par1)",lineId));
            if (LockManager.getInstance().isLockedTerminal(tableNo,out locked))
            {
                throw new SefException("UYARI Bu masa kilitli.");
            }
            BillModel billModel = new BillModel();
            billModel.setTableNumber(tableNo);
            if (billModel.isClosed()) throw new SefException("UYARI Pusula kapalı");
            DataRow orderRow = null;
            DataRow[] drows = billModel.getData(false).Tables[0].Select("Id="+ lineId.ToString());
            // Zero or several rows with that Id refuse the cancel before anything is flagged.
            if (drows.Length != 1)

            {
                throw new SefException ("Gonderilen satır bilgisi gecersiz.");

            }
            else
            {
                orderRow = drows[0];

            }
            try
            {
                foreach (DataRow dr in billModel.getData(false).Tables[0].Rows)
                {
                    if (dr["Id"].ToString() == orderRow["Id"].ToString())
                        dr["Canceling"] = true;
                }
                if (FeatureManager.getInstance().ShowCampaignPage())
                {
                    campaignModel.ProcessCampaign(billModel.getData(false).Tables[0], null, null);
                }
                decimal deleteQuantity = billModel.cancelOrder(orderRow, quantity, "El temrinalinden yapıldı");
                billModel.saveData();
            }
            catch(Exception ex)
            {
                foreach (DataRow dr in billModel.getData(false).Tables[0].Rows)
                {
                    if (dr["Id"].ToString() == orderRow["Id"].ToString())
                        dr["Canceling"] = false;

                }
                if (FeatureManager.getInstance().ShowCampaignPage())
                {
                    campaignModel.ProcessCampaign(billModel.getData(false).Tables[0], null, null);
                }
                billModel.saveData();
                throw ex;
            }
            // The type-3 print job carries the line id and is queued only after a successful save.
            DataService.get().addPrintJob(new PrintJobInfo(3, 0, 0, lineId, device, alias));
            // A row removed by the cancel is Detached or Deleted, and reading Quantity from a
            // Deleted row would throw, so both cases return 0.
            if (orderRow.RowState == DataRowState.Detached)
            return 0;
            if (orderRow.RowState == DataRowState.Deleted)
                return 0;
            return DataService.getDecimal(orderRow["Quantity"]);
        }

        /// <summary>
        /// Ignores r, which lets getUserRow2 and getUserRow3 call it with null.
        /// </summary>
        public JsonTable getCustomers(JObject r) 
        {

            DataSet ds = service.getDataSet("SELECT CustomerName,CustomerCode,Category FROM Customer ORDER BY CustomerName",null);
            
            return JsonTable.fromDataSet(ds);
        }

        /// <summary>
        /// Extended user payload: the p1 row plus string columns, each holding a nested JSON table
        /// for settings, permissions, product groups, products, all Choice1, Choice2 and Options
        /// rows, default options, customers and the price list. p1 serves both as the user lookup
        /// value and as the login key.
        /// </summary>
        public JsonTable getUserRow2(JObject r)
        {
            String userK = r["p1"].Value<string>();

            DataRow dr = service.getUserRow(userK);
            if (dr == null) return null;

            if (!dr.Table.Columns.Contains("Permissions"))
                dr.Table.Columns.Add("Permissions", typeof(string));
            if (!dr.Table.Columns.Contains("ServerSettings"))
                dr.Table.Columns.Add("ServerSettings", typeof(string));
            if (!dr.Table.Columns.Contains("ProductGroups"))
                dr.Table.Columns.Add("ProductGroups", typeof(string));

            if (!dr.Table.Columns.Contains("Products"))
                dr.Table.Columns.Add("Products", typeof(string));
            if (!dr.Table.Columns.Contains("Choice1"))
                dr.Table.Columns.Add("Choice1", typeof(string));
            if (!dr.Table.Columns.Contains("Choice2"))
                dr.Table.Columns.Add("Choice2", typeof(string));
            if (!dr.Table.Columns.Contains("Options"))
                dr.Table.Columns.Add("Options", typeof(string));
            if (!dr.Table.Columns.Contains("DefaultOptions"))
                dr.Table.Columns.Add("DefaultOptions", typeof(string));

            if (!dr.Table.Columns.Contains("PriceList"))
                dr.Table.Columns.Add("PriceList", typeof(string));
            if (!dr.Table.Columns.Contains("Customer"))
                dr.Table.Columns.Add("Customer", typeof(string));

            JsonTable ss = JsonTable.fromTable(DataService.getLocalSettings().getAllSettings());
            dr["ServerSettings"] = JsonConvert.SerializeObject(ss, Formatting.None, serializer);

            JsonTable jp = getPermissionData(DataService.getString(dr["Username"]));
            dr["Permissions"] = JsonConvert.SerializeObject(jp, Formatting.None, serializer);

            JsonTable pg = JsonTable.fromDataSet(service.getProductGroups());
            dr["ProductGroups"] = JsonConvert.SerializeObject(pg, Formatting.None, serializer);


            JsonTable prd = JsonTable.fromDataSet(service.getProducts());
            dr["Products"] = JsonConvert.SerializeObject(prd, Formatting.None, serializer);


            JsonTable ch1 = JsonTable.fromDataSet(service.getDataSet("select * from Choice1 ORDER BY ProductId", "ALLCHOICE1"));
            dr["Choice1"] = JsonConvert.SerializeObject(ch1, Formatting.None, serializer);

            JsonTable ch2 = JsonTable.fromDataSet(service.getDataSet("select * from Choice2 ORDER BY ProductId,Choice1Id", "ALLCHOICE2"));
            dr["Choice2"] = JsonConvert.SerializeObject(ch2, Formatting.None, serializer);


            JsonTable opt = JsonTable.fromDataSet(service.getDataSet("select * from Options ORDER BY ProductId", "ALLOPTIONS"));
            dr["Options"] = JsonConvert.SerializeObject(opt, Formatting.None, serializer);

            JsonTable defopt = JsonTable.fromTable(service.getDefaultOptions());
            dr["DefaultOptions"] = JsonConvert.SerializeObject(defopt, Formatting.None, serializer);



            JsonTable cust = getCustomers(null);
            dr["Customer"] = JsonConvert.SerializeObject(cust, Formatting.None, serializer);


            DataSet tds = null;
            // Re-entering lock(service) is allowed because Monitor locks are reentrant on one
            // thread and execute already holds this one. The login runs right before getPriceList
            // inside the lock, and a failed login throws.
            lock (service)
            {
                loginWithUserKey(userK);
                tds = ProductTemplatesModelPriceListHolder.getInstance().getPriceList(null);
            }

            // A null price list is stored as the JSON text null.
            JsonTable plst = tds == null ? null : JsonTable.fromDataSet(tds);
            dr["PriceList"] = JsonConvert.SerializeObject(plst, Formatting.None, serializer);


            return JsonTable.fromRow(dr);
        }

        /// <summary>
        /// Like getUserRow2, but it authenticates p1 through the shared loginModel field, creating
        /// it on first use, which also makes the field available to cancelLine. A missing user
        /// returns null before any login. Product groups come from ProductGroups.getGrupList. The
        /// active price list is sent by name together with template overrides, each named price
        /// list gets its own column, and table groups are added.
        /// </summary>
        public JsonTable getUserRow3(JObject r)
        {
            String username = r["p1"].Value<string>();
            DataRow dr = service.getUserRow(username);
            if (dr == null) return null;

            if (loginModel == null)
                loginModel = new LoginModel();

            if (!loginModel.Authenticate(username, ""))
                throw new SefException("Kullanıcı girişi başarısız.");

            if (!dr.Table.Columns.Contains("Permissions"))
                dr.Table.Columns.Add("Permissions", typeof(string));
            if (!dr.Table.Columns.Contains("ServerSettings"))
                dr.Table.Columns.Add("ServerSettings", typeof(string));
            if (!dr.Table.Columns.Contains("ProductGroups"))
                dr.Table.Columns.Add("ProductGroups", typeof(string));

            if (!dr.Table.Columns.Contains("Products"))
                dr.Table.Columns.Add("Products", typeof(string));
            if (!dr.Table.Columns.Contains("Choice1"))
                dr.Table.Columns.Add("Choice1", typeof(string));
            if (!dr.Table.Columns.Contains("Choice2"))
                dr.Table.Columns.Add("Choice2", typeof(string));
            if (!dr.Table.Columns.Contains("Options"))
                dr.Table.Columns.Add("Options", typeof(string));
            if (!dr.Table.Columns.Contains("DefaultOptions"))
                dr.Table.Columns.Add("DefaultOptions", typeof(string));

            if (!dr.Table.Columns.Contains("ActivePriceList"))
                dr.Table.Columns.Add("ActivePriceList", typeof(string));
            if (!dr.Table.Columns.Contains("Customer"))
                dr.Table.Columns.Add("Customer", typeof(string));

            if (!dr.Table.Columns.Contains("TableGroups"))
                dr.Table.Columns.Add("TableGroups", typeof(string));


            JsonTable ss = JsonTable.fromTable(DataService.getLocalSettings().getAllSettings());
            dr["ServerSettings"] = JsonConvert.SerializeObject(ss, Formatting.None, serializer);

            JsonTable jp = getPermissionData(DataService.getString(dr["Username"]));
            dr["Permissions"] = JsonConvert.SerializeObject(jp, Formatting.None, serializer);

            JsonTable pg = JsonTable.fromTable( new ProductGroups(service).getGrupList());
            dr["ProductGroups"] = JsonConvert.SerializeObject(pg, Formatting.None, serializer);


            JsonTable prd = JsonTable.fromDataSet(service.getProducts());
            dr["Products"] = JsonConvert.SerializeObject(prd, Formatting.None, serializer);


            JsonTable ch1 = JsonTable.fromDataSet(service.getDataSet("select * from Choice1 ORDER BY ProductId", "ALLCHOICE1"));
            dr["Choice1"] = JsonConvert.SerializeObject(ch1, Formatting.None, serializer);

            JsonTable ch2 = JsonTable.fromDataSet(service.getDataSet("select * from Choice2 ORDER BY ProductId,Choice1Id", "ALLCHOICE2"));
            dr["Choice2"] = JsonConvert.SerializeObject(ch2, Formatting.None, serializer);


            JsonTable opt = JsonTable.fromDataSet(service.getDataSet("select * from Options ORDER BY ProductId", "ALLOPTIONS"));
            dr["Options"] = JsonConvert.SerializeObject(opt, Formatting.None, serializer);

            JsonTable defopt = JsonTable.fromTable(service.getDefaultOptions());
            dr["DefaultOptions"] = JsonConvert.SerializeObject(defopt, Formatting.None, serializer);

            dr["Customer"] = JsonConvert.SerializeObject(getCustomers(null), Formatting.None, serializer);

            dr["ActivePriceList"] = ProductTemplatesModelPriceListHolder.getInstance().getActiveTemplateName(null);


            if (!dr.Table.Columns.Contains("TemplateOverrides"))
                dr.Table.Columns.Add("TemplateOverrides", typeof(string));

            JsonTable tOverrides = JsonTable.fromTable(ProductTemplatesModelPriceListHolder.getInstance().getTemplateOverrides());
            dr["TemplateOverrides"] = JsonConvert.SerializeObject(tOverrides, Formatting.None, serializer);

            DataTable dts = ProductTemplatesModelPriceListHolder.getInstance().getPriceListNames();
            // Each list name becomes a column suffix. Rows with empty names are skipped, and a
            // repeated name reuses its column, so the later list overwrites the earlier value.
            foreach (DataRow drs in dts.Rows)
            {
                string nm = DataService.getString(drs["Name"]);
                if (String.IsNullOrEmpty(nm)) continue;

                if (!dr.Table.Columns.Contains("PriceList_" + nm))
                    dr.Table.Columns.Add("PriceList_" + nm, typeof(string));

                DataSet dss = DataService.get().getProductTemplatePriceListALL(nm);

                JsonTable ndts = dss == null ? null : JsonTable.fromDataSet(dss);
                dr["PriceList_" + nm] = JsonConvert.SerializeObject(ndts, Formatting.None, serializer);               

            }

            JsonTable tgs = JsonTable.fromDataSet(service.getTableGroups());
            dr["TableGroups"] = JsonConvert.SerializeObject(tgs, Formatting.None, serializer);

            return JsonTable.fromRow(dr);
        }

        /// <summary>
        /// p1 holds comma-separated bill line ids, whatever its variable name says. Matching Bill
        /// rows get the normal order state, and a type-8 print job carries the original p1 text.
        /// Returns true only when at least one row changed.
        /// </summary>
        public bool startOrder(JObject r)
        {
            String tableNumbers = r["p1"].Value<string>();
            String userKey = r["p2"].Value<string>();
            string alias = r["p3"].Value<string>();


            LoginModel lm = new LoginModel();

            if (!lm.Authenticate(userKey, ""))
                throw new SefException("Kullanıcı girişi başarısız.");

            List<int> lineIds = new List<int>();
            // Parts that do not parse as integers are dropped; for example "12, x,15" gives ids 12
            // and 15. A null p1 is treated as empty text.
            foreach (string part in (tableNumbers ?? "").Split(','))
            {
                int lineId;
                if (int.TryParse(part.Trim(), out lineId))
                    lineIds.Add(lineId);
            }

            // Only parsed integers are joined into the IN list, and the new state is passed as a
            // parameter.
            int affectedItemCount = service.executeSql(string.Format("update Bill SET OrderState=@par1 where Id IN ({0})", string.Join(",", lineIds)), Order.ORDER_STATE_NORMAL);
            PrintJobInfo pi =  new PrintJobInfo(8, 0, 0, 0, LoginModel.getUserName(), alias);
            pi.Data = tableNumbers;
            DataService.get().addPrintJob(pi);
            return affectedItemCount > 0;
        }
        public JsonTable getInventory(JObject r)
        {
            return JsonTable.fromTable(service.getStockLevels().Tables[0]);
        }
        public decimal getBalance(JObject r) 
        {
            throw new SefException("Please update your device software.");
        }

        /// <summary>
        /// Sum of the customer's account balance and balance on open tables; p2 is passed through
        /// as the open-table argument.
        /// </summary>
        public decimal getBalance2(JObject r) 
        {
            String customerName = r["p1"].Value<string>();
            String openTable = r["p2"].Value<string>();

            return DataService.get().getAccountBalance(customerName) + DataService.get().getBalanceOnOpenTables(customerName, openTable);
        }

        /// <summary>
        /// Returns one row: balance as in getBalance2, creditAllowance from the customer record,
        /// and an overflow message when that feature is on and balance exceeds the allowance. For
        /// example, balance 250 with allowance 200 gives a message showing 50.
        /// </summary>
        public JsonTable getBalance3(JObject r)
        {
            String customerName = r["p1"].Value<string>();
            String openTable = r["p2"].Value<string>();


            DataTable dt = new DataTable();
            dt.Columns.Add("balance", typeof(decimal));
            dt.Columns.Add("creditAllowance", typeof(decimal));
            dt.Columns.Add("debitCreditOverflow", typeof(string));
            // The row starts with creditAllowance 0, which stays when no customer is found.
            // debitCreditOverflow stays DBNull unless the limit is exceeded.
            dt.Rows.Add
                (
                DataService.get().getAccountBalance(customerName) + DataService.get().getBalanceOnOpenTables(customerName, openTable),
                0);

            DataRow custDr = DataService.get().findCustomerByName(customerName);
            if (custDr != null)
            {
                dt.Rows[0]["creditAllowance"] = DataService.getDecimal( custDr["CreditAllowance"],0);

            }

            if (FeatureManager.getInstance().DebitCreditOverflow())
            {
                
               
                if (Convert.ToDecimal(dt.Rows[0]["balance"]) - Convert.ToDecimal(dt.Rows[0]["creditAllowance"]) > 0)
                {
                    dt.Rows[0]["debitCreditOverflow"] = string.Format("Kredi Limiti Aşıldı. Aşılan Tutar {0} TL", Convert.ToDecimal(dt.Rows[0]["balance"]) - Convert.ToDecimal(dt.Rows[0]["creditAllowance"]));
                }

            }


            return JsonTable.fromTable(dt);
        }
        public String getNamedValue(JObject r) 
        {
            String nmValue = r["p1"].Value<string>();
            return DataService.get().getNamedValue(nmValue);

        }

        public String getLinkedCustomerToTheTable(JObject r)
        {
            String tableNumber = r["p1"].Value<string>();

            // A pre-assigned customer is reported only while the table is occupied; otherwise null
            // is returned.
            if (!DataService.get().isTableOccupied(tableNumber))
            {
                return null;
            }

            return DataService.get().getPreAssignedCust(tableNumber);
        }
        /// <summary>
        /// Stores p2 under the name p1 and returns the value read back afterwards.
        /// </summary>
        public String setNamedValue(JObject r) 
        {
            String nmValue = r["p1"].Value<string>();
            String nmValueber = r["p2"].Value<string>();

            DataService.get().setNamedValue(nmValue, nmValueber, false);

            return DataService.get().getNamedValue(nmValue);

        }
        public int getPeople(JObject r)
        {           
            String tableNumber = r["p1"].Value<string>();
            return DataService.get().getPeopleCount(tableNumber);

        }
        /// <summary>
        /// Returns p2 as sent, without reading the stored count back.
        /// </summary>
        public int setPeople(JObject r)
        {
            String tableNumber = r["p1"].Value<string>();
            int peopleCount = r["p2"].Value<int>();
            DataService.get().tryToSetPeopleCount(tableNumber, peopleCount, false);
            return peopleCount;

        }
        public String createCashRegId(JObject r) 
        {
            // Returns whatever startFis returns for the sale type p1.
            String saleType = r["p1"].Value<string>();
            return CashReg.getCr().startFis(saleType);        
        }
        /// <summary>
        /// Reprices table p2's open bill with customer p1's price list. It saves and returns the
        /// refreshed bill only when the net change is nonzero. Errors and no-change results return
        /// text prefixed MESSAGE:. Because toJson is called, the bill reaches the client as a JSON
        /// string that itself contains JSON.
        /// </summary>
        public String setCustomerPriceList(JObject r) 
        {
            String custName = r["p1"].Value<string>();
            String tableNo = r["p2"].Value<string>();

            BillModel billModel = new BillModel();
            billModel.setTableNumber(tableNo);
            try
            {
                decimal price = setCustomerPriceListInternal(custName, billModel.getData(false));
                if (price != 0)
                {
                    billModel.saveData();
                    return JsonTable.fromDataSet(service.getPendingBill(tableNo)).toJson();
                }
            }
            catch (Exception ex)
            {
                return "MESSAGE: " + ex.Message;
                
            }
            return "MESSAGE: Fiyatlar ayni. Hic bir degisiklik yapilmadi.";        
        }
        

        /// <summary>
        /// Recomputes each order row's price under the customer's price context and writes it when
        /// it differs, summing (old minus new) times quantity. A row repriced from 10 to 8 with
        /// quantity 3 adds 6; one from 5 to 7 with quantity 2 adds minus 4, for a total of 2. Rows
        /// change in place in orderData, and the caller decides whether to save.
        /// </summary>
        public static decimal setCustomerPriceListInternal(string m_customerName,DataSet orderData)
        {
            

            CustomerModel customerModel = new CustomerModel();

            Customer customer = customerModel.Get(m_customerName, "");


            // A customer without a category, or one whose context yields no price list, throws
            // with the same message.
            if (String.IsNullOrEmpty(customer.Category))
            {
                throw new Exception("Secilen musteri karti bir fiyat listesine bagli degil."); 
            }

            ProductTemplatesModelPriceListHolder.PriceContext ctx = new ProductTemplatesModelPriceListHolder.PriceContext(null, m_customerName);
            DataSet priceListSet = ProductTemplatesModelPriceListHolder.getInstance().getPriceList(ctx);

            if (priceListSet == null)
            {
                throw new Exception("Secilen musteri karti bir fiyat listesine bagli degil.");
            }


            decimal changes = 0;
            bool isPriceChanges = false;

            foreach (DataRow dr1 in orderData.Tables[0].Rows)
            {
                decimal price = DataService.getDecimal(dr1["Price"]);

                int productId = DataService.getInt(dr1["ProductId"], -1);
                int choice1Id = DataService.getInt(dr1["Choice1Id"], -1);
                int choice2Id = DataService.getInt(dr1["Choice2Id"], -1);               
                string[] opts = Order.StringToOptions(DataService.getString(dr1["Options"]));
                Product product = DataService.get().getProductById(productId);

                decimal calcPrice = Order.getPrice(ctx,product, choice1Id, choice2Id, opts,null,0);

                if (calcPrice != price)
                {
                    dr1["Price"] = calcPrice;
                    changes += (price * DataService.getDecimal(dr1["Quantity"])) - (calcPrice * DataService.getDecimal(dr1["Quantity"]));
                    isPriceChanges = true;

                }
            }

            // Returns the sum when any row changed, else 0. Changes that cancel out also return 0,
            // which setCustomerPriceList treats as no change and so does not save.
            if (isPriceChanges)
            {

                return changes;

            }
            




            return 0;
        }
        /// <summary>
        /// The p5 address is optional. Errors return text prefixed "ERROR:" without the space used
        /// by ERROR_MARK; success returns the customer name.
        /// </summary>
        public String createCustomer(JObject r) 
        {
            String custName = r["p1"].Value<string>();
            String phoneNumber = r["p2"].Value<string>();
            String fullName = r["p3"].Value<string>();
            String code = r["p4"].Value<string>();
            String address = tryToGetValue(r, "p5", "");
            try
            {
                Customer c = new Customer();
                c.CustomerCode = code;
                c.PhoneNumber = phoneNumber;
                c.FullName = fullName;
                c.CustomerName = custName;
                c.Address1 = address;

                CustomerModel m = new CustomerModel();
                m.add(c);
                m.saveData();
            }
            catch (Exception ex)
            {
                return "ERROR:" + ex.Message;
            }


            return custName;
        }

        /// <summary>
        /// Passes device p1 with 0 as the second argument and returns only the first table of the
        /// result.
        /// </summary>
        public JsonTable getPaymentMethods(JObject r)
        {
            string device = r["p1"].Value<string>();
            DataSet payments = DataService.get().getPaymentMethods(device, 0);
            return JsonTable.fromTable(payments.Tables[0]);
        }

        public JsonTable getReadyOrderForNotification(JObject r)
        {
            string password = r["p1"].Value<string>();
            // p1 is passed to getReadyOrder, and only the first table of the result is returned.
            DataSet readyOrders = DataService.get().getReadyOrder(password);
            return JsonTable.fromTable(readyOrders.Tables[0]);
        }

        public JsonTable updateReadyOrderStatus(JObject r)
        {
            string password = r["p1"].Value<string>();
            string billId = r["p2"].Value<string>();
            // Updates by bill id p2 and returns an empty table as the acknowledgement.
            DataService.get().updateReadyOrderStatus(billId);
            return JsonTable.fromTable(new DataTable());
        }

        public JsonTable getCustomerTables(JObject r)
        {
            string userK = r["p1"].Value<string>();
            // Finds Value rows whose value equals p1 and whose name contains PRE_CUST_. It then
            // keeps all but the first 9 characters of the trimmed name, 9 being the length of
            // PRE_CUST_, so PRE_CUST_12 yields 12.
            return JsonTable.fromDataSet( service.getDataSet("select RIGHT(RTRIM([Name]),LEN([Name])-9) as TableNumber from [Value] where [Value]=@par1 and [Name] like '%PRE_CUST_%'",null,userK));
            
        }

        public JsonTable getReservationById(JObject r)
        {
            int reservationId = r["p1"].Value<int>();
            // p1 must convert to int and is passed as a query parameter.
            return JsonTable.fromDataSet(service.getDataSet("select * from ReservationList where Id=@par1",null,reservationId));

        }

        public string getTableGroupName(JObject r)
        {
            int tableGroupId = r["p1"].Value<int>();
            return DataService.getString(service.getSqlValue("select [Name] from TableGroups where Id=@par1", tableGroupId));

        }



        /// <summary>
        /// Returns empty text after the delete; any exception from the service reaches execute and
        /// becomes an error response.
        /// </summary>
        public string deleteReservation(JObject r)
        {
            int reservationId = r["p1"].Value<int>();

            service.deleteReservation(reservationId, true);
            return "";

        }
    }

}
