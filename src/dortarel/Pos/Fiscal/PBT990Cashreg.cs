/*
 * Drives a PBT 990 fiscal printer through the FPUFuctions singleton and queues table totals for
 * it. PBT990OtherKeosks refuses sales, cancels and expense slips, and only stores each table total
 * as a named value keyed by IZBIRAK_TAG plus the table. PBT990CashReg's timer reads these rows,
 * passes each to its own izBirak and deletes it. A positive total is registered as a restaurant
 * check numbered from adisyonlar.json, while a zero total, queued after each sale or cancel,
 * deletes that check. start must run before any device call, because it assigns the device handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PBTFrontOfficeProject;
using Newtonsoft.Json;
using System.IO;
using lordetra.Data;
using System.Data;
using lordetra.Log;
using System.Timers;

namespace dortarel.Pos.Fiscal
{
    public class PBT990OtherKeosks : ICashReg
    {
        public void cancelBelge(lordetra.Model.IBillModel bm, System.Data.DataRow row, string reason)
        {
            throw new SefException("Lutfen iptal islemini yazar kasadan  yapiniz.");
        }

        public void send(lordetra.Model.IBillModel bm, lordetra.Data.Payment p)
        {
            throw new SefException("Lutfen odeme islemini yazar kasadan  yapiniz.");
        }

        public void sendAdvance(lordetra.Data.Payment p)
        {
            
        }

        public void izBirak(string table, decimal amount)
        {
            izBirakStatic(table,amount);
        }

        /// <summary>
        /// The name is IZBIRAK_TAG + table, so table "12" is stored under "IZBIRAK12" with the
        /// amount in invariant format. PBT990CashReg.processPendingIzBiraks later strips the tag
        /// and passes the amount on, and PBT990CashReg itself calls this with 0 after each sale or
        /// cancel.
        /// </summary>
        public static void izBirakStatic(string table, decimal amount)
        {
            DataService.get().setNamedValue(PBT990CashReg.IZBIRAK_TAG + table, DataService.formatInvariant(amount), false);
        }

        public bool start()
        {
            return true;
        }

        public void stop()
        {
        }

        public void sendGiderPusulasi(lordetra.Model.IBillModel bm, lordetra.Data.Payment p)
        {
            throw new SefException("Gider pusulasini lutfen kasadan oluşturunuz.");
        }

        public string startFis(string table)
        {
            return "pbtkeosk";
        }

        public VegaVerifoneWrapper.jsonobjects.SatisSonuc sendBaslik(VegaVerifoneWrapper.jsonobjects.Baslik baslikj, string tableNo)
        {
            throw new NotSupportedException();
        }

        public bool hasDebitSupport()
        {
            return false;
        }

        public bool hasOnlineSupport()
        {
            return false;
        }

        public void createIniqueID()
        {
        }

        public void createCash()
        {
        }
    }
    public class PBT990CashReg : ICashReg
    {
        /// <summary>
        /// Null until start assigns the singleton, so every device call depends on start having
        /// run.
        /// </summary>
        PBTFrontOfficeProject.FPUFuctions fpu;
        /// <summary>
        /// Serves both as the timer interval and as the minimum gap, in milliseconds, between two
        /// processing runs in t_Elapsed.
        /// </summary>
        private const int IZ_BIRAK_PERIDOSMS = 10000;
        /// <summary>
        /// Set after the first CashierLogin whose result logresult accepts; later calls skip the
        /// login for the life of this instance.
        /// </summary>
        public bool cashierLoggedIn = false;
        /// <summary>
        /// Starts at the milliseconds elapsed since the Unix epoch, measured with local
        /// DateTime.Now. Each izBirak return post-increments it, so consecutive returns are
        /// distinct increasing numbers.
        /// </summary>
        long siparisno = (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalMilliseconds;
        /// <summary>
        /// Guards the load-modify-save cycle on adisyonlar.json.
        /// </summary>
        private object adisyonlar_lock = new object();
        /// <summary>
        /// Static, so every instance serializes its device command sequences on the same lock.
        /// </summary>
        static readonly object fpulock = new object();
        private System.Timers.Timer t = new System.Timers.Timer();
        /// <summary>
        /// Initialized to construction time, so the first processing run happens at least 10000 ms
        /// after construction.
        /// </summary>
        private long lastIzBirakTimeMS = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        public static string IZBIRAK_TAG = "IZBIRAK";
        /// <summary>
        /// Check numbers are taken from 1 to MAX_ADISYON - 1, which gives 499 slots.
        /// </summary>
        private static int MAX_ADISYON = 500;
        private object timerEventLock = new object();

        public PBT990CashReg()
        {
            LogManager.log("PBT990CashReg ctor");
        }

        /// <summary>
        /// Opens a receipt, registers only the given row, prints the table, the user and any
        /// reason, then cancels the receipt. Any nonzero result stops the sequence with an
        /// exception from logresult. Otherwise the method finally queues a zero total for the
        /// table, which removes its check on a later timer run.
        /// </summary>
        public void cancelBelge(lordetra.Model.IBillModel bm, System.Data.DataRow row, string reason)
        {
            lock (fpulock)
            {
                FPUResult result = null;
                int cashierId = DataService.getLocalSettings().getIntValue("PBT990.cashierId", 1);
                string cashierPwd = DataService.getLocalSettings().getValue("PBT990.cashierPassword", "0000");
                LogManager.log("Cancel sale CashierId:" + cashierId + " Pwd:***");
                cashierLogin(cashierId, cashierPwd);
                result = fpu.OpenFiscalReceipt(cashierId: cashierId, receiptType: -1, cashierPassword: cashierPwd, receiptDate: "", receiptTime: "", receiptNumber: 0);
                logresult("Open-Receipt", result);
                result = addSale(row);
                logresult("add-sale", result);
                result = fpu.PrintFreeFiscalText("Masa:" + bm.getTableNumber() + " Siparis iptali Garson:" + lordetra.Model.LoginModel.getUserName()+(string.IsNullOrEmpty(reason)?"":" Gerekce:"+reason));
                logresult("printfreetext", result);
                result = fpu.CancelFiscalReceipt();
                logresult("CancelFiscalReceipt", result);
                PBT990OtherKeosks.izBirakStatic(bm.getTableNumber(), 0);
            }
        }

        public void send(lordetra.Model.IBillModel bm, lordetra.Data.Payment p)
        {
            lock (fpulock)
            {
                FPUResult result = null;
                int cashierId = DataService.getLocalSettings().getIntValue("PBT990.cashierId", 1);
                string cashierPwd = DataService.getLocalSettings().getValue("PBT990.cashierPassword", "0000");
                LogManager.log("Sending sale :" + bm.getTotal() + " CashierId:" + cashierId + " Pwd:***" + " Payment data:Discount:" + p.getDiscountTotal() + " Cash:" + p.Cash + " Credit:" + p.Credit + " Ticket:" + p.Ticket);
                cashierLogin(cashierId, cashierPwd);
                // Receipt type 5 when a ticket amount is present, otherwise -1, the same value
                // cancelBelge uses.
                result = fpu.OpenFiscalReceipt(cashierId: cashierId, receiptType: p.Ticket != 0 ? 5 : -1, cashierPassword: cashierPwd, receiptDate: "", receiptTime: "", receiptNumber: 0);
                logresult("Open-Receipt", result);
                // Rows are compressed with filter "1=1" first, and each resulting row becomes one
                // Registeringsale call.
                var filteredData = lordetra.Model.OrderCompressor.compress(((lordetra.Model.HasOrderData)bm).getData(false).Tables[0], true, "1=1");
                foreach (DataRow row in filteredData.Rows)
                {
                    result = addSale(row);
                    logresult("add-sale", result);
                }
                if (p.getDiscountTotal() > 0)
                {
                    fpu.Subtotal();

                    // The discount is sent negated after a subtotal, so a discount total of 5 goes
                    // out as -5 with code "D".
                    result = fpu.PreAndDiscount("D", -1 * p.getDiscountTotal());

                    logresult("preanddiscount", result);
                }

                // Each positive tender is sent with its own payment index: 0 cash, 1 credit, 2
                // ticket. A payment of 30 cash and 20 credit therefore makes two TotalCalculating
                // calls.
                if (p.Cash > 0)
                {
                    result = fpu.TotalCalculating(0, p.Cash);
                    logresult("TotalCalculating-cash", result);
                }
                if (p.Credit > 0)
                {
                    result = fpu.TotalCalculating(1, p.Credit);
                    logresult("TotalCalculating-credit", result);
                }
                if (p.Ticket > 0)
                {
                    result = fpu.TotalCalculating(2, p.Ticket);
                    logresult("TotalCalculating-ticket", result); 
                }
                result = fpu.PrintFreeFiscalText("Masa:" + bm.getTableNumber() + " AdisyonId:?? Garson:" + lordetra.Model.LoginModel.getUserName());
                logresult("printfreetext", result);
                result = fpu.CloseFiscalReceipt();
                logresult("CloseFiscalReceipt", result);
                // Queuing zero makes the timer later call izBirak(table, 0), which deletes the
                // table's restaurant check.
                PBT990OtherKeosks.izBirakStatic(bm.getTableNumber(), 0);
            }
        }

        public void sendAdvance(lordetra.Data.Payment p)
        {
            
        }

        /// <summary>
        /// Deletes the table's restaurant check on the device and drops the table from
        /// adisyonlar.json, so its number can be reused. When IzbirakDevredisi is "1", nothing is
        /// done. Errors are logged and swallowed; if the delete throws, the table stays in the
        /// file. A table with no entry only logs a warning.
        /// </summary>
        private void izKaldir(string tableNo)
        {
            if ("1".Equals(DataService.getLocalSettings().getValue("IzbirakDevredisi", "0")))
            {
                LogManager.log("Izbirak devre disi istek ignore edildi:" + tableNo);
                return;
            }else
            {
                lock (adisyonlar_lock)
                {
                    var adisyonlar = loadAdisyonlar();
                    if (adisyonlar.ContainsKey(tableNo))
                    {
                        try
                        {
                            int adisyonno = adisyonlar[tableNo];
                            lock (fpu)
                            {
                                // The table is known to exist here, so createOrGetAdisyonNo
                                // returns its existing number and allocates nothing; its nested
                                // lock on adisyonlar_lock is reentrant.
                                FPUResult res = fpu.Deleterestaurantcheck(createOrGetAdisyonNo(tableNo));
                                logresult("iz kaldiriliyor", res);
                            }
                            adisyonlar.Remove(tableNo);
                            saveAdisyonlar(adisyonlar);
                        }
                        catch (Exception e)
                        {
                            LogManager.log("iz kaldirilirken hata:" + e.Message);
                        }
                    }
                    else
                    {
                        LogManager.log("Dikkat,daha once iz birakilmamiş ama iz kaldirilmak istendi.:" + tableNo);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the whole file with the serialized map of table to check number.
        /// </summary>
        private void saveAdisyonlar(Dictionary<string, int> adisyonlar)
        {
            string file = DataService.getAppDir() + "adisyonlar.json";
            File.WriteAllText(file, JsonConvert.SerializeObject(adisyonlar));
        }

        /// <summary>
        /// A missing file yields an empty map. A read or parse error is logged and also yields an
        /// empty map, which the next save writes over the file.
        /// </summary>
        private Dictionary<string, int> loadAdisyonlar()
        {
            string file = DataService.getAppDir() + "adisyonlar.json";
            try
            {
                if (File.Exists(file)) return JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(file));
                else return new Dictionary<string, int>();
            }
            catch (Exception e)
            {
                LogManager.log("loadAdisyonlar hata olustu:" + e.Message);
                return new Dictionary<string, int>();
            }
        }

        /// <summary>
        /// Logs in at most once per instance. The nested lock on fpulock is reentrant, so this
        /// works when the caller already holds it.
        /// </summary>
        private void cashierLogin(int cashierId, string cashierPwd)
        {
            if (!cashierLoggedIn)
            {
                lock (fpulock)
                {
                    logresult("cashierlogin", fpu.CashierLogin(cashierId, cashierPwd));
                    cashierLoggedIn = true;
                }
            }
        }

        /// <summary>
        /// Every checked device call ends here. Code 91 triggers an attempt to clear open
        /// operations before throwing, so a retry can start a fresh receipt. Any other nonzero code
        /// throws with the device's message and data. Either exception aborts the rest of the
        /// calling sequence.
        /// </summary>
        private void logresult(string p, FPUResult r)
        {
            LogManager.log(p + "\r" + JsonConvert.SerializeObject(r));
            if (r.ErrorCode == 91)
            {
                tryToCancelOpenReceipt();
                throw new SefException("Kasadaki acik belge otomatik olarak iptal edildi. Code:91. Lutfen yeniden deneyin.");
            }
            if (r.ErrorCode != 0)
                throw new SefException("PBT 990 HATA Döndürdü. Code:" + r.ErrorCode + " Msg:" + r.ErrorMessage + " Data:" + r.Data);
        }

        /// <summary>
        /// Failures while clearing are logged and swallowed, so the caller still throws its code 91
        /// SefException.
        /// </summary>
        private void tryToCancelOpenReceipt()
        {
            LogManager.log("Kasada acik fis var. Otomatik olarak iptal edilecek.");
            try
            {
                clearOpenOps();
            }
            catch (Exception e)
            {
                LogManager.log("Otomatik iptal sirasinda hata alindi:" + e.Message);
            }
        }

        /// <summary>
        /// Price and quantity fall back to 1 when unreadable. Tax rates are left empty and stock
        /// code and invoice type are 0, leaving the department from getDepId as the only
        /// per-product code sent.
        /// </summary>
        private FPUResult addSale(DataRow row)
        {
            string saleDescription = DataService.getString(row["ProductName"]);
            decimal salePrice = DataService.getDecimal(row["Price"],1);
            decimal saleQuantity = DataService.getDecimal(row["Quantity"],1);
            decimal discountLimit=0;
            string consumptionTaxRate = "";
            string specialConsumptionTaxRate = "";
            string specialConsumptionTaxRate2 = "";
            int departmentCode = getDepId(row);
            int stockCode = 0;
            int invoiceType = 0;
            LogManager.log("Sale:" + saleDescription + "\tPrice:" + salePrice + "\tQty:" + saleQuantity + "\tDep:" + departmentCode);
            return fpu.Registeringsale(saleDescription: saleDescription, consumptionTaxRate: consumptionTaxRate, specialConsumptionTaxRate: specialConsumptionTaxRate, specialConsumptionTaxRate2: specialConsumptionTaxRate2, departmentCode: departmentCode, stockCode: stockCode, invoiceType: invoiceType, salePrice: salePrice, discountLimit: discountLimit, saleQuantity: saleQuantity);
        }

        /// <summary>
        /// The department code is the product's Plu parsed as an int, defaulting to 1; a missing
        /// ProductId is looked up as -1.
        /// </summary>
        private int getDepId(DataRow row)
        {
            int productId = DataService.getInt(row["ProductId"], -1);
            Product p = DataService.get().getProductById(productId);
            return DataService.getInt(p.Plu,1);
        }
        /// <summary>
        /// Called by the timer for each queued total, and returns a new siparisno value on every
        /// path, including ignored ones. Negative amounts are only logged, and zero removes the
        /// table's check via izKaldir. A positive amount is sent with Addrestaurantcheck under the
        /// table's check number, so table "4" mapped to 2 with 37.50 sends (2, 37.5).
        /// </summary>
        public string izBirak(string table, decimal amount)
        {
            if ("1".Equals(DataService.getLocalSettings().getValue("IzbirakDevredisi", "0")))
            {
                LogManager.log("Izbirak devre disi istek ignore edildi:" + table);
                return (siparisno++) + "";
            }
            lock (fpulock)
            {
                if (amount < 0)
                {
                    LogManager.log("Iz birakilmak istenen tutar negatif. masa:" + table + " tutar:" + amount);
                    return (siparisno++) + "";
                }
                else if (amount == 0)
                {
                    LogManager.log("Iz birakilmak istenen masa adisyonu 0. Var ise izi kaldiriliyor. masa:" + table);
                    izKaldir(table);
                    return (siparisno++) + "";
                }
                int adisyonno = createOrGetAdisyonNo(table);
                LogManager.log("Iz birakiliyor. Masa:" + table + " Tutar:" + amount);
                FPUResult res = fpu.Addrestaurantcheck(adisyonno, (double)amount);
                logresult("Addrestaurantcheck ", res);
                return (siparisno++) + "";
            }
        }

        /// <summary>
        /// Returns the table's stored number, or the lowest unused number from 1 to 499, saved
        /// before returning. For example, with {"3":1,"8":3} a new table gets 2. Throws once all
        /// 499 are taken.
        /// </summary>
        private int createOrGetAdisyonNo(string p)
        {
            lock (adisyonlar_lock)
            {
                var adisyonlar = loadAdisyonlar();
                if (adisyonlar.ContainsKey(p)) return adisyonlar[p];
                for (int i = 1; i < MAX_ADISYON;i++ )
                {
                    if (!adisyonlar.ContainsValue(i))
                    {
                        adisyonlar.Add(p, i);
                        saveAdisyonlar(adisyonlar);
                        return i;
                    }
                }
                throw new SefException("Boş adisyon kalmadi. Max:" + MAX_ADISYON);
            }
        }

        /// <summary>
        /// Hooks the timer and starts it unless IzbirakDevredisi is "1", then takes the device
        /// singleton and clears leftover open operations. It always returns true.
        /// </summary>
        public bool start()
        {
            bool started = true;
            t.Interval = IZ_BIRAK_PERIDOSMS;
            t.Elapsed += new ElapsedEventHandler(t_Elapsed);
            if ("1".Equals(DataService.getLocalSettings().getValue("IzbirakDevredisi", "0")))
            {
                LogManager.log("Izbirak devre disi timer baslatilmadi");
            }
            else
            {
                t.Start();
            }
            fpu = PBTFrontOfficeProject.FPUFuctions.Instance;
            clearOpenOps();
            return started;
        }

        /// <summary>
        /// First tries a normal cancel and checks again; only if operations remain does it try the
        /// special cancel. Exceptions from the cancels are swallowed, but those from
        /// CheckOpenOperations propagate.
        /// </summary>
        private void clearOpenOps()
        {
            LogManager.log("clearOpenOps");
            lock (fpulock)
            {
                LogManager.log("CheckOpenOperations");
                var ops = fpu.CheckOpenOperations();
                LogManager.log("Open operations:" + JsonConvert.SerializeObject(ops));
                if (ops.Count > 0)
                {
                    LogManager.log("Closing open operations");
                    tryToRunCancelFiscalReceipt(false);
                }
                ops = fpu.CheckOpenOperations();
                LogManager.log("Open operations:" + JsonConvert.SerializeObject(ops));
                if (ops.Count > 0)
                {
                    LogManager.log("Closing open operations");
                    tryToRunCancelFiscalReceipt(true);
                }
            }
        }

        private void tryToRunCancelFiscalReceipt(bool special)
        {
            LogManager.log("Trying to run "+(special?"Special":"")+"CancelFiscalReceipt");
            try
            {
                FPUResult r = special?fpu.SpecilCancelFiscalReceipt():fpu.CancelFiscalReceipt();
                LogManager.log((special ? "Special" : "") + "CancelFiscalReceipt\n" + JsonConvert.SerializeObject(r));
            }
            catch (Exception e)
            {
                LogManager.log((special ? "Special" : "") + "CancelFiscalReceipt thrown exception\n"+e.Message);
            }
        }

        /// <summary>
        /// timerEventLock keeps runs from overlapping, and the time check drops any tick less than
        /// 10000 ms after the previous run. The timer is disabled while processing and re-enabled
        /// in finally, even when processing throws; the exception is logged and rethrown.
        /// </summary>
        private void t_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (timerEventLock)
            {
                long curTimeMS = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                if (curTimeMS - lastIzBirakTimeMS < IZ_BIRAK_PERIDOSMS)
                {
                    //hemen geri don
                    return;
                }
                else
                {
                    lastIzBirakTimeMS = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond; ;
                }
                t.Enabled = false;
                try
                {
                    processPendingIzBiraks();
                }
                catch (Exception ex)
                {
                    LogManager.log(ex.Message + "\r" + ex.StackTrace);
                    throw;
                }
                finally
                {
                    t.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Reads queued rows whose name starts with IZBIRAK_TAG, strips the tag to get the table
        /// and calls izBirak with the stored amount. Each row is deleted in finally whether or not
        /// izBirak throws, so a failed total is not retried. The loop stops after the third row,
        /// leaving the rest for later ticks, and an exception from izBirak ends it after its row is
        /// deleted.
        /// </summary>
        private void processPendingIzBiraks()
        {
            int count = 0;
            dortarel.server.SqlData s = DataService.get();
            DataTable dt = s.getDataTableDirectly("select * from [Value] where [name] LIKE @par1",  IZBIRAK_TAG+"%"  );
            foreach (DataRow row in dt.Rows)
            {
                string table = DataService.getString(row["name"]);
                try
                {
                    if (table.Length > 5)
                    {
                        izBirak(table.Substring(IZBIRAK_TAG.Length), DataService.getDecimal(row["value"]));
                    }
                }
                finally
                {
                    s.executeSql("delete from [value] where name=@par1", table);
                }
                count++;
                if(count>2)break;
            }
        }

        /// <summary>
        /// Errors from WriteToDisplay are logged and swallowed.
        /// </summary>
        public void writeMessage(String text, String text2)
        {
            LogManager.log("writeMessage\n" + text + "\n" + text2);
            lock (fpu)
            {
                try
                {
                    fpu.WriteToDisplay(text, text2);
                }
                catch (Exception e)
                {
                    LogManager.log("writeMessage:" + e.Message);
                }
            }
        }

        public void stop()
        {
            
        }

        public void sendGiderPusulasi(lordetra.Model.IBillModel bm, lordetra.Data.Payment p)
        {
            // The bill total is negated and sent both as the total and as the cash amount, so a
            // total of -40 is sent as 40.
            LogManager.log(("sendGiderPusulasi\n\nParams\n Total:" + Convert.ToDouble(bm.getTotal()*-1) + " Cash:" + Convert.ToDouble(bm.getTotal()*-1)));
            fpu.ExpenseslipInfo(1, 0, Convert.ToDouble(bm.getTotal()*-1), 0, Convert.ToDouble(bm.getTotal()*-1), 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// Calls made through ICashReg reach this empty explicit implementation; the queue-driven
        /// public izBirak is a separate method.
        /// </summary>
        void ICashReg.izBirak(string tableNumber, decimal currentTotal)
        {
        }

        public string startFis(string table)
        {
            return "1";
        }

        public VegaIngenicoWrapper.jsonobjects.SatisSonuc sendBaslik(VegaIngenicoWrapper.jsonobjects.Baslik baslikj, string tableNo)
        {
            return null;
        }

        public bool hasDebitSupport()
        {
            return false;
        }

        public bool hasOnlineSupport()
        {
            return false;
        }

        public void createIniqueID()
        {
        }

        public void createCash()
        {
        }
    }
}
