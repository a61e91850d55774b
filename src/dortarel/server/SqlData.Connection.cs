using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using lordetra.Data;
using lordetra.Model;
using lordetra.Model.PhoneOrder;
using lordetra.Log;
using dortarel.server.Json;

namespace dortarel.server
{
    /// <summary>
    /// Connection and transaction handling, and the members the callers use that the other parts
    /// of SqlData do not hold: logins, reasons, default options, reservations, customer balances,
    /// daily numbers, material transactions and the JSON entry point of the socket server.
    /// </summary>
    public partial class SqlData
    {
        /// <summary>
        /// How many BeginTransaction calls are open on the current transaction. A nested Begin
        /// (BillController begins, SubBillTableChangeHelper begins again) joins the open
        /// transaction, and only the outermost Commit commits it.
        /// </summary>
        private int transDepth = 0;

        #region Connection and transactions

        /// <summary>
        /// Replaces the connection every later command runs on. An open transaction belongs to the
        /// old connection, so it is forgotten here.
        /// </summary>
        public void setConnection(SqlConnection sqlConnection)
        {
            if (sqlConnection == null)
                throw new ArgumentNullException("sqlConnection");
            connection = sqlConnection;
            trans = null;
            transDepth = 0;
        }

        public SqlConnection getConnection()
        {
            return connection;
        }

        /// <summary>
        /// The object every data method locks while it uses the shared connection. Callers hold it
        /// around Begin/Commit/Rollback, so no other thread can run a command inside their
        /// transaction.
        /// </summary>
        public object getLock()
        {
            return connection;
        }

        /// <summary>
        /// Starts a transaction on the shared connection and keeps it in trans, which getSqlCommand
        /// attaches to every command. When one is already open, the call joins it.
        /// </summary>
        public void BeginTransaction()
        {
            lock (connection)
            {
                if (trans != null)
                {
                    transDepth++;
                    return;
                }
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                trans = connection.BeginTransaction();
                transDepth = 1;
            }
        }

        /// <summary>
        /// Commits the open transaction when this is the outermost Begin; an inner Commit only
        /// closes its level. Without an open transaction (for example after a rollback) it does
        /// nothing.
        /// </summary>
        public void CommitTransaction()
        {
            lock (connection)
            {
                if (trans == null)
                    return;
                if (transDepth > 1)
                {
                    transDepth--;
                    return;
                }
                SqlTransaction t = trans;
                trans = null;
                transDepth = 0;
                try
                {
                    t.Commit();
                }
                finally
                {
                    t.Dispose();
                }
            }
        }

        /// <summary>
        /// Rolls back the whole open transaction, whatever its nesting level, and clears trans.
        /// Callers also roll back after a commit or after an inner rollback, so without an open
        /// transaction this does nothing.
        /// </summary>
        public void RollbackTransaction()
        {
            lock (connection)
            {
                if (trans == null)
                    return;
                SqlTransaction t = trans;
                trans = null;
                transDepth = 0;
                try
                {
                    // A server-side error may already have ended the transaction; its Connection
                    // is then null and Rollback would throw.
                    if (t.Connection != null)
                        t.Rollback();
                }
                finally
                {
                    t.Dispose();
                }
            }
        }

        /// <summary>
        /// A command without parameters (saveDataTableViaQuery, da_RowUpdated).
        /// </summary>
        public SqlCommand getSqlCommand(string sqlCommand)
        {
            return getSqlCommand(sqlCommand, new object[0]);
        }

        /// <summary>
        /// Entry point of the socket server for frames that start with "JSON". The request goes to
        /// JsonHandler.execute; an error that execute does not turn into a reply itself (a frame
        /// that is not JSON, an unknown method) comes back as an ERROR reply and in err.
        /// </summary>
        public string json(string request, ref string methodName, ref Exception err)
        {
            if (jsonHandler == null)
                jsonHandler = new JsonHandler(this);
            try
            {
                return jsonHandler.execute(request, ref methodName, ref err);
            }
            catch (Exception e)
            {
                err = e;
                return Newtonsoft.Json.JsonConvert.SerializeObject(JsonHandler.ERROR_MARK + e.Message);
            }
        }

        #endregion

        #region Bills and tables

        /// <summary>
        /// Closes the pending normal bill of the table and returns its header id. Throws
        /// TableNotOccupiedException when the table has none.
        /// </summary>
        public int closeNormalBill(string tableNumber)
        {
            return closeBill(tableNumber, DataService.BILL_TYPE_NORMAL);
        }

        /// <summary>
        /// Deletes a bill from the bill browser with everything written for it: payment details,
        /// payments, lines, the phone order header and the header itself, in one transaction.
        /// </summary>
        public void removeBill(int headerId)
        {
            if (headerId == 0)
                throw new ApplicationException("id 0 olamaz.");

            BeginTransaction();
            try
            {
                executeSql("delete from PaymentDetails where PaymentId in (select Id from Payment where HeaderId=@par1)", headerId);
                executeSql("delete from Payment where HeaderId=@par1", headerId);
                executeSql("delete from PaymentPaket where HeaderId=@par1", headerId);
                executeSql("delete from Bill where HeaderId=@par1", headerId);
                executeSql("delete from PhoneOrderHeader where HeaderId=@par1", headerId);
                executeSql("delete from BillHeader where Id=@par1", headerId);
                CommitTransaction();
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// True when at least one Payment row is stored for the header, i.e. the (sub) bill is
        /// paid and may not be moved.
        /// </summary>
        public bool isHeaderPaymentReceived(int headerId)
        {
            return getInt(getSqlValue("select count(*) from Payment where HeaderId=@par1", headerId)) > 0;
        }

        /// <summary>
        /// The user of the first line on the table's pending bills, or null when nothing has been
        /// ordered yet.
        /// </summary>
        public string getFirstUserName(string tableNo)
        {
            return getString(getSqlValue(@"select TOP 1 UserName from BillWithHeader 
                where TableNumber=@par1 and BillState=@par2 and ISNULL(UserName,'')<>''
                order by [Date], Id", tableNo, DataService.BILL_STATE_PENDING));
        }

        /// <summary>
        /// Whether another waiter may order on a table whose first waiter is someone else. The
        /// grant is kept per table as the named value SPECIAL_ACCESS_&lt;table&gt;, a list of user
        /// names separated by ';' (like PRE_CUST_ and PRE_DISC_). Names are compared exactly, as
        /// FirstWaitressChecker compares the first user.
        /// </summary>
        public bool hasSpecialAccessFor(string userName, string tableNo)
        {
            if (string.IsNullOrEmpty(userName)) return false;
            string granted = getNamedValue("SPECIAL_ACCESS_" + tableNo);
            if (string.IsNullOrEmpty(granted)) return false;
            foreach (string name in granted.Split(';'))
            {
                if (userName.Equals(name.Trim()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The locked tables as "|A1|B2|", the same form as getOccupiedTableList, which the JSON
        /// API sends beside it ("occupied~locked"). With no lock the result is "|".
        /// </summary>
        public string getLockedTableList()
        {
            DataTable dt = getDataTableDirectly("select distinct TableNumber from TableLock order by TableNumber");
            string lockedTableNumbers = "|";
            foreach (DataRow row in dt.Rows)
            {
                lockedTableNumbers += row["TableNumber"].ToString() + "|";
            }
            return lockedTableNumbers;
        }

        /// <summary>
        /// Persons on the table's pending normal bill; 0 when the table has no open bill.
        /// </summary>
        public int getPeopleCount(string tableNumber)
        {
            return DataService.getInt(getSqlValue(@"select TOP 1 ISNULL(Persons,0) from BillHeader 
                where BillType=@par1 and BillState=@par2 and TableNumber=@par3 order by Id desc",
                DataService.BILL_TYPE_NORMAL, DataService.BILL_STATE_PENDING, tableNumber), 0);
        }

        /// <summary>
        /// Writes the person count on the table's pending normal bill. When the table has no open
        /// bill, the header is created with the count only if createHeader is set; otherwise
        /// nothing is written and false is returned.
        /// </summary>
        public bool tryToSetPeopleCount(string tableNumber, int peopleCount, bool createHeader)
        {
            int headerId = getBillHeader(tableNumber);
            if (headerId > 0)
            {
                executeSql("update BillHeader set Aktarildi=0, Persons=@par1 where Id=@par2", peopleCount, headerId);
                return true;
            }
            if (!createHeader)
                return false;
            getBillHeaderId(tableNumber, null, false, peopleCount);
            return true;
        }

        /// <summary>
        /// Deletes the cover charge (KUVER) lines of a bill, so a new person count replaces them.
        /// </summary>
        public void deleteBillKuver(int billHeaderId)
        {
            executeSql("delete from Bill where HeaderId=@par1 and ProductName='KUVER'", billHeaderId);
        }

        /// <summary>
        /// The daily number printed on a bill: the DailyBillNumber of its header, -1 when it has
        /// none.
        /// </summary>
        public int getDailyBillNo(int headerId)
        {
            return getBillHeaderDailyBillNumber(headerId);
        }

        /// <summary>
        /// The number the next bill of the day gets, from the same dbo.getDailyBillNumber() that
        /// numbers new bill headers.
        /// </summary>
        public int getDailyBillNumber()
        {
            return DataService.getInt(getSqlValue("select dbo.getDailyBillNumber()"), 1);
        }

        /// <summary>
        /// The daily number of a new phone order. The local counter (PhoneOrderNumber, which
        /// savePhoneOrder2 sets to the next number) starts again at 1 on a new day; the highest
        /// number already stored today is also respected, so two terminals do not hand out the
        /// same number.
        /// </summary>
        public int getDailyNumber()
        {
            int local = DataService.getInt(FeatureManager.getInstance().GetPhoneOrderNumber(), 0);
            DateTime lastDate = DataService.getDateTime(FeatureManager.getInstance().GetPhoneOrderDate(), DateTime.MinValue);
            if (local < 1 || lastDate.Date != DateTime.Today)
                local = 1;

            int stored = DataService.getInt(getSqlValue(@"select ISNULL(MAX(DailyNumber),0)+1 from PhoneOrderHeader 
                where CreationTime>=@par1 and CreationTime<@par2", DateTime.Today, DateTime.Today.AddDays(1)), 1);
            return Math.Max(local, stored);
        }

        /// <summary>
        /// The database server's clock.
        /// </summary>
        public DateTime getServerDate()
        {
            return DataService.getDateTime(getSqlValue("select GETDATE()"), DateTime.Now);
        }

        /// <summary>
        /// The server clock as text in DataService.DATETIMEFORMATFORSERILALIZATION
        /// (yyyyMMddHHmmss), which DateTimeCheck parses exactly.
        /// </summary>
        public string getServerDate2()
        {
            return getServerDate().ToString(DataService.DATETIMEFORMATFORSERILALIZATION, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The discount limit of the logged-in user as "rate;amount" (e.g. "10;50" = at most 10%
        /// and at most 50), ";" when no limit is set; a part that is empty or 0 is unlimited.
        /// It is kept as the named value DiscountLimit_&lt;user&gt;, falling back to DiscountLimit
        /// for everybody.
        /// </summary>
        public object getDiscountLimit()
        {
            string userName = null;
            try
            {
                userName = LoginModel.getUserName();
            }
            catch (InvalidOperationException)
            {
                // nobody logged in: only the general limit applies
            }

            string limit = null;
            if (!string.IsNullOrEmpty(userName))
                limit = getNamedValue("DiscountLimit_" + userName);
            if (string.IsNullOrEmpty(limit))
                limit = getNamedValue("DiscountLimit");
            if (string.IsNullOrEmpty(limit))
                return ";";
            // callers split on ';' and read both parts
            if (!limit.Contains(";"))
                limit += ";";
            return limit;
        }

        #endregion

        #region Direct (cash drawer) transactions

        /// <summary>
        /// Records a manual cash-drawer entry under the user's name (Name); a negative total is an
        /// expense. Customer and customerId are the customer picked on the entry screen (0 for
        /// none).
        /// </summary>
        public void DirectTransaction(string userName, DateTime date, string description, decimal total, string customerName, int customerId)
        {
            executeSql(@"insert into DirectTransaction ([Name], [Date], Description, Total, Customer, CustomerId) 
                values (@par1, @par2, @par3, @par4, @par5, @par6)",
                userName, date, description, total, customerName, customerId == 0 ? (object)null : customerId);
        }

        /// <summary>
        /// Entries with start &lt;= Date &lt; end.
        /// </summary>
        public DataSet getDirectTransactions(DateTime start, DateTime end)
        {
            return getDataSet("select * from DirectTransaction where [Date]>=@par1 and [Date]<@par2 order by [Date]", null, start, end);
        }

        #endregion

        #region Logins

        /// <summary>
        /// Where the user is logged in, as "machine (ip)" - the form LoginModel compares with its
        /// own machine - or null when the user has no login record.
        /// </summary>
        public string GetUserLoginCheck(string userName)
        {
            return getString(getSqlValue(@"select TOP 1 ISNULL(ComputerName,'') + ' (' + ISNULL(IpAddress,'') + ')' from UserLogin 
                where UserName=@par1 order by Id desc", userName));
        }

        public void addUserLogin(string userName, string machineName, string ipAddress)
        {
            executeSql("insert into UserLogin (UserName, ComputerName, IpAddress, LoginDate) values (@par1, @par2, @par3, @par4)",
                userName, machineName, ipAddress, DateTime.Now);
        }

        public void delUserLogin(string userName)
        {
            executeSql("delete from UserLogin where UserName=@par1", userName);
        }

        /// <summary>
        /// The name this terminal prints and picks printers under: the local setting ComputerName
        /// (SettingsModel.setComputerName), or the Windows machine name when it is not set.
        /// </summary>
        public string getComputerName()
        {
            string name = DataService.getLocalSettings().getValue("ComputerName", "");
            if (string.IsNullOrEmpty(name))
                name = Environment.MachineName;
            return name;
        }

        #endregion

        #region Settings tables

        /// <summary>
        /// All reasons (Key = Delete, Free, Discount, Zayi; Description); ReasonModel filters by
        /// Key.
        /// </summary>
        public DataSet getReasons()
        {
            return getDataSet("select * from ReasonList order by [Key], Description", null);
        }

        public void saveReasons(DataSet dataSet)
        {
            saveDataSet("ReasonList", dataSet);
        }

        /// <summary>
        /// The columns are listed in the order DefaultOptionsModel adds rows by position: Id,
        /// ProductName, Options, Aktarildi, IsSynced, IsUpdated.
        /// </summary>
        public DataTable getDefaultOptions()
        {
            return getDataTableDirectly("select Id, ProductName, Options, Aktarildi, IsSynced, IsUpdated from DefaultOptions order by ProductName");
        }

        public void saveDefaultOptions(DataTable data)
        {
            saveDataTable("DefaultOptions", data);
        }

        /// <summary>
        /// The formal (e-Adisyon) bill printers, FormalBillPrinter rows.
        /// </summary>
        public DataSet getFormalBillPrinterSettings()
        {
            return getEAdisyonPrinterSetttingsList();
        }

        public void saveFormalBillPrinterSettings(DataSet data)
        {
            saveDataSet("FormalBillPrinter", data);
        }

        /// <summary>
        /// Deletes the prices of a price template; the template row itself is deleted by the
        /// caller.
        /// </summary>
        public void deletePriceList(string templateName)
        {
            executeSql(@"delete from ProductTemplatePrice 
                where TemplateId in (select Id from ProductTemplate where [Name]=@par1)", templateName);
        }

        /// <summary>
        /// Multiplies every price of the template by factor. With roundToMin above zero the result
        /// is rounded to the nearest multiple of it (e.g. 0.25 or 1); otherwise to 2 decimals.
        /// </summary>
        public void updatePriceList(int templateId, decimal factor, decimal roundToMin)
        {
            if (roundToMin > 0)
                executeSql(@"update ProductTemplatePrice set 
                    Price = ROUND(Price * @par1 / @par2, 0) * @par2
                    where TemplateId=@par3 and Price is not null", factor, roundToMin, templateId);
            else
                executeSql(@"update ProductTemplatePrice set 
                    Price = ROUND(Price * @par1, 2)
                    where TemplateId=@par2 and Price is not null", factor, templateId);
        }

        #endregion

        #region Reservations

        /// <summary>
        /// Adds one row per open (not completed) reservation: TableNumber is the reservation's
        /// label, the group prefix followed by the name and "#Id", which stays the same while the
        /// reservation is open so orders taken on it land on one bill; ReservationId is its Id.
        /// </summary>
        public DataTable fillReservationTableList(DataTable list, string tablePrefix)
        {
            DataTable dt = getDataTableDirectly(@"select Id, 
                @par1 + ISNULL(ReservationName,'') + ' #' + CAST(Id as nvarchar(20)) as TableNumber
                from ReservationList where ISNULL(Completed,0)=0
                order by [Date], StartTime, Id", tablePrefix ?? "");
            foreach (DataRow r in dt.Rows)
            {
                DataRow row = list.NewRow();
                row["TableNumber"] = r["TableNumber"].ToString();
                if (list.Columns.Contains("ReservationId"))
                    row["ReservationId"] = r["Id"];
                list.Rows.Add(row);
            }
            return list;
        }

        /// <summary>
        /// The reservation row (the same one the JSON API returns) as a Reservation, or null when
        /// no reservation has the id. The table group is always set (Id 0 when none is chosen).
        /// </summary>
        public dortarel.Model.Reservation.Reservation getReservationById(int reservationId)
        {
            DataTable dt = getDataTableDirectly(@"select R.*, TG.[Name] as TableGroupName from ReservationList R 
                left join TableGroups TG on TG.Id = R.TableGroupId where R.Id=@par1", reservationId);
            if (dt.Rows.Count == 0)
                return null;

            DataRow r = dt.Rows[0];
            var res = new dortarel.Model.Reservation.Reservation();
            res.Id = DataService.getInt(r["Id"], 0);
            res.ReservationName = getString(r["ReservationName"]);
            res.ReservationPhone = getString(r["ReservationPhone"]);
            res.ReservationName2 = getString(r["ReservationName2"]);
            res.ReservationPhone2 = getString(r["ReservationPhone2"]);
            res.ReservationPersonNumber = DataService.getInt(r["NumberOfPersons"], 0);
            res.ReservationMan = DataService.getInt(r["Man"], 0);
            res.ReservationWoman = DataService.getInt(r["Woman"], 0);
            res.ReservationChild = DataService.getInt(r["Child"], 0);
            res.ReservationDate = r["Date"] is DBNull ? DateTime.MinValue : DataService.getDateTime(r["Date"], DateTime.MinValue);

            string start = DataService.getString(r["StartTime"]);
            string end = DataService.getString(r["EndTime"]);
            res.ReservationStartTime = atTime(res.ReservationDate, start);
            res.ReservationEndTime = atTime(res.ReservationDate, end);
            res.ReservationSTandET = start + " - " + end;

            res.ReservationTableGroup = new dortarel.Model.Reservation.TableGroup
            {
                Id = DataService.getInt(r["TableGroupId"], 0),
                GroupName = DataService.getString(r["TableGroupName"])
            };
            res.ReservationTable = getString(r["TableNumber"]);
            res.ReservationNote = getString(r["Note"]);
            res.ReservationConfirm = getBoolean(r["Confirm"]) ? 1 : 0;
            res.ReservationResult = getBoolean(r["Completed"]) ? "Completed" : "";
            return res;
        }

        /// <summary>
        /// The reservation day with a time of day such as "19:30" added; the day alone when the
        /// time cannot be read.
        /// </summary>
        private static DateTime atTime(DateTime day, string time)
        {
            TimeSpan ts;
            if (!string.IsNullOrEmpty(time) && TimeSpan.TryParse(time.Trim(), CultureInfo.InvariantCulture, out ts))
                return day.Date.Add(ts);
            return day;
        }

        /// <summary>
        /// The pending bill header of a reservation's table, -1 when it has none.
        /// </summary>
        public int getReservationBill(string tableNo)
        {
            return getBillHeader(tableNo);
        }

        /// <summary>
        /// With markCompleted the reservation is closed but kept (its table is being opened, and
        /// updateReservationHeaderId links it to the new bill afterwards); without it the row is
        /// deleted.
        /// </summary>
        public void deleteReservation(int reservationId, bool markCompleted)
        {
            if (markCompleted)
                executeSql("update ReservationList set Aktarildi=0, Completed=1 where Id=@par1", reservationId);
            else
                executeSql("delete from ReservationList where Id=@par1", reservationId);
        }

        public void updateReservationHeaderId(int reservationId, int headerId)
        {
            executeSql("update ReservationList set Aktarildi=0, HeaderId=@par1 where Id=@par2", headerId, reservationId);
        }

        #endregion

        #region Customers and balances

        /// <summary>
        /// The person names used on the customer's payments (Payment.PersonName), for picking who
        /// signed. Read through the PersonNames view when the database has it, otherwise straight
        /// from Payment; the first failure switches to the direct query for good.
        /// </summary>
        public DataTable getCustomer_SelectablePersonNames(string customerName)
        {
            if (isPersonNamesViewExists)
            {
                try
                {
                    return getDataTableDirectly("select distinct PersonName from PersonNames where CustomerName=@par1 order by PersonName", customerName);
                }
                catch (SqlException)
                {
                    isPersonNamesViewExists = false;
                }
            }
            return getDataTableDirectly(@"select distinct PersonName from Payment 
                where CustomerName=@par1 and ISNULL(PersonName,'')<>'' order by PersonName", customerName);
        }

        /// <summary>
        /// The next customer code of a series: the highest existing "series + number" name
        /// increased by one (OrderNoGenerator.increase keeps the zero padding), or, for the first
        /// one, the number after order (e.g. series "C", order "0000" gives "C0001").
        /// </summary>
        public string getCustomerNewCode(string series, string order)
        {
            series = series ?? "";
            string last = getString(getSqlValue(@"select TOP 1 CustomerName from Customer 
                where CustomerName like @par1 ESCAPE '\' and LEN(CustomerName)>LEN(@par2)
                and SUBSTRING(CustomerName, LEN(@par2)+1, 100) NOT LIKE '%[^0-9]%'
                order by LEN(CustomerName) desc, CustomerName desc", escapeLike(series) + "%", series));

            if (string.IsNullOrEmpty(last))
            {
                if (string.IsNullOrEmpty(order))
                    order = "00000";
                last = series + order;
            }
            return OrderNoGenerator.increase(last);
        }

        /// <summary>
        /// Escapes the LIKE wildcards of a literal for an ESCAPE '\' clause.
        /// </summary>
        private static string escapeLike(string s)
        {
            return s.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("[", "\\[");
        }

        /// <summary>
        /// The phone book row of one number. Numbers are stored without spaces, so spaces are
        /// ignored on both sides.
        /// </summary>
        public DataTable getPhoneDictionarySingleItem(string phoneNumber)
        {
            return getDataTableDirectly("select * from PhoneDictionary where REPLACE(PhoneNumber,' ','')=REPLACE(@par1,' ','')", phoneNumber);
        }

        /// <summary>
        /// What the customer owes: debit sales (Payment.Debit) minus what was paid against them,
        /// both the DEBIT payments in Payment and the rows of DebitPayment (cash, credit, ticket
        /// and discount). The same sums the debit card shows (DebitSummaryCalculator), so a
        /// positive balance is debt.
        /// </summary>
        public decimal getAccountBalance(string customerName)
        {
            return DataService.getDecimal(getSqlValue(@"select 
                ISNULL((select SUM(Debit) from Payment where CustomerName=@par1 and ISNULL(Debit,0)<>0),0)
                - ISNULL((select SUM(ISNULL(CashPayment,0)+ISNULL(CreditPayment,0)+ISNULL(TicketPayment,0)+ISNULL(Discount,0)) 
                    from Payment where CustomerName=@par1 and Debit=0 and TableNo='DEBIT'),0)
                - ISNULL((select SUM(ISNULL(CashPayment,0)+ISNULL(CreditPayment,0)+ISNULL(TicketPayment,0)+ISNULL(Discount,0)) 
                    from DebitPayment where CustomerName=@par1),0)", customerName), 0);
        }

        /// <summary>
        /// The total of the open (pending) bills on the tables assigned to the customer
        /// (PRE_CUST_&lt;table&gt; = customer), leaving out exceptThisTable; callers pass "?????"
        /// to leave out none, and null does the same.
        /// </summary>
        public decimal getBalanceOnOpenTables(string customerName, string exceptThisTable)
        {
            return DataService.getDecimal(getSqlValue(@"select ROUND(SUM(Price * Quantity),2) from BillWithHeader 
                where BillState=@par2 and (@par3 IS NULL or TableNumber<>@par3)
                and TableNumber in (select SUBSTRING([Name], 10, 250) from [Value] 
                    where [Name] like 'PRE\_CUST\_%' ESCAPE '\' and [Value]=@par1)",
                customerName, DataService.BILL_STATE_PENDING, exceptThisTable), 0);
        }

        /// <summary>
        /// The open-table total of the customer over all its tables.
        /// </summary>
        public decimal getOpenTablesBalanceByCustomer(string customerName)
        {
            return getBalanceOnOpenTables(customerName, null);
        }

        /// <summary>
        /// The lines of the customer's debit sales between start and end, one row per bill line
        /// with the sale it belongs to (Date, TableNo, Key = header id, Debit).
        /// </summary>
        public DataSet getDetailedDebitList(string customerName, DateTime start, DateTime end)
        {
            return getDataSet(@"select 
                P.PaymentTime as [Date], P.TableNo, P.HeaderId as [Key], P.Debit, P.Discount, P.ReceivedByUserName,
                B.ProductName, B.Quantity, B.Price, ROUND(B.Price * B.Quantity, 2) as Total, B.UserName
                from Payment P 
                inner join Bill B on B.HeaderId = P.HeaderId
                where ISNULL(P.Debit,0)<>0 and P.CustomerName=@par1 and P.PaymentTime>=@par2 and P.PaymentTime<=@par3
                order by P.PaymentTime, B.Id", null, customerName, start, end);
        }

        public bool isEfaturaMukellefi(string taxNumber)
        {
            return InvoiceNumbers.isEfaturaMukellefi(taxNumber);
        }

        public void setCustomerEFaturaUser(int customerId)
        {
            executeSql("update Customer set Aktarildi=0, EFaturaUser=1 where Id=@par1", customerId);
            CacheManager.setDirty("Customer");
        }

        #endregion

        #region vePosFatura (e-Adisyon / e-invoice database)

        /// <summary>
        /// True when the vePosFatura database exists on this server.
        /// </summary>
        public bool getVePosFaturaDatabaseAktif()
        {
            return DataService.getInt(getSqlValue("select count(*) from sys.databases where [name]=@par1", "vePosFatura"), 0) > 0;
        }

        /// <summary>
        /// Makes sure the customer has its account (Caris, linked by IND = Customer.Id) in
        /// vePosFatura, with its current tax number and title, so an e-Adisyon can be issued to it.
        /// </summary>
        public void vePosFaturaCariKontrol(int customerId)
        {
            executeSql(@"if exists (select 1 from vePosFatura.dbo.Caris where IND=@par1)
                    update Caris set VERGINO = C.TaxNumber, UNVAN = ISNULL(NULLIF(C.FullName,''), C.CustomerName)
                    from vePosFatura.dbo.Caris Caris inner join Customer C on C.Id = Caris.IND
                    where Caris.IND=@par1
                else
                    insert into vePosFatura.dbo.Caris (IND, VERGINO, UNVAN)
                    select C.Id, C.TaxNumber, ISNULL(NULLIF(C.FullName,''), C.CustomerName) from Customer C where C.Id=@par1", customerId);
        }

        /// <summary>
        /// The company of the e-invoice database (FirmaId, Donem); empty when none is defined.
        /// </summary>
        public DataSet getEFaturaFirma()
        {
            return getDataSet("select TOP 1 FirmaId, Donem from vePosFatura.dbo.Firmas order by FirmaId", null);
        }

        #endregion

        #region Phone orders

        /// <summary>
        /// Stores the platform order JSON under its tracking number; a second call for the same
        /// number replaces it.
        /// </summary>
        public void addPhoneOrderJson(PhoneOrderJsonModel model)
        {
            if (executeSql(@"update PhoneOrderJson set Token=@par1, Status=@par2, Json=@par3 
                where TrackingNumber=@par4", model.Token, model.Status, model.Json, model.TrackingNumber) == 0)
            {
                executeSql("insert into PhoneOrderJson (TrackingNumber, Token, Status, Json) values (@par1, @par2, @par3, @par4)",
                    model.TrackingNumber, model.Token, model.Status, model.Json);
            }
        }

        /// <summary>
        /// The stored record of a tracking number serialised as a PhoneOrderJsonModel (its Json
        /// property holds the platform's own JSON), or null when nothing is stored.
        /// </summary>
        public string GetPhoneOrderJsonString(string trackingNumber)
        {
            DataTable dt = getDataTableDirectly("select TOP 1 TrackingNumber, Token, Status, Json from PhoneOrderJson where TrackingNumber=@par1 order by Id desc", trackingNumber);
            if (dt.Rows.Count == 0)
                return null;

            DataRow r = dt.Rows[0];
            var model = new PhoneOrderJsonModel();
            model.TrackingNumber = getString(r["TrackingNumber"]);
            model.Token = getString(r["Token"]);
            model.Status = getString(r["Status"]);
            model.Json = getString(r["Json"]);
            return Newtonsoft.Json.JsonConvert.SerializeObject(model);
        }

        /// <summary>
        /// The highest phone order number stored (e.g. "A000123"), compared as a number, so
        /// OrderNoGenerator continues after it. With no order yet it is the locally kept last
        /// number.
        /// </summary>
        public string get_LastOrderNo_()
        {
            string last = getString(getSqlValue(@"select TOP 1 OrderNo from PhoneOrderHeader 
                where ISNULL(OrderNo,'')<>'' order by LEN(OrderNo) desc, OrderNo desc"));
            if (string.IsNullOrEmpty(last))
                return OrderNoGenerator.getLastOrderNo();
            return last;
        }

        #endregion

        #region Material transactions

        /// <summary>
        /// The transactions of one type saved on baseDate's day for the branch and department,
        /// ready to be edited and saved back with saveMaterialTransaction.
        /// </summary>
        public DataSet getMaterialTransaction(DateTime baseDate, int transactionType, string branch, string department)
        {
            return getDataSet(@"select * from MaterialTransaction 
                where TransactionType=@par1 and [Date]>=@par2 and [Date]<@par3
                and ISNULL(Branch,'')=@par4 and ISNULL(Department,'')=@par5 order by Id",
                null, transactionType, baseDate.Date, baseDate.Date.AddDays(1), branch ?? "", department ?? "");
        }

        /// <summary>
        /// Every transaction of one material in the branch and department, oldest first.
        /// </summary>
        public DataSet getMaterialTransactionDetail(string materialName, string branch, string department)
        {
            return getDataSet(@"select * from MaterialTransaction 
                where MaterialName=@par1 and ISNULL(Branch,'')=@par2 and ISNULL(Department,'')=@par3
                order by [Date], Id", null, materialName, branch ?? "", department ?? "");
        }

        /// <summary>
        /// Deletes the transactions of one type on date's day for the branch and department, so
        /// the day's figures can be written again.
        /// </summary>
        public void deleteMaterialTransactions(DateTime date, int transactionType, string branch, string department)
        {
            executeSql(@"delete from MaterialTransaction 
                where TransactionType=@par1 and [Date]>=@par2 and [Date]<@par3
                and ISNULL(Branch,'')=@par4 and ISNULL(Department,'')=@par5",
                transactionType, date.Date, date.Date.AddDays(1), branch ?? "", department ?? "");
        }

        #endregion
    }
}
