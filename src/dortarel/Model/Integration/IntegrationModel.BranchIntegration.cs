/*
 * Sends one branch's business-day data to the integration in a fixed order, and separately prices
 * a product's recipe cost. BranchIntegrateAllData opens a connection from the branch definition
 * and turns the start date, end date and branch end-of-day time into a window. It then runs each
 * send step on its own background thread and joins that thread before the next one starts, so the
 * steps never overlap on the shared branchCon. Each step's returned list goes into its own local
 * list, and the first exception gathered in threadErrors is thrown after the last step has run.
 * getProductMaliyet answers one cost query for a product and header within a date range, and
 * WriteToFile appends a line to a per-day log under the application directory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using lordetra.Data;
using lordetra.Production.Utility;

namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        private static readonly object myLock = new object();

        private static readonly int URETIMGIRIS = 96;
        private static readonly int URETIMCIKIS = 97;
        private static readonly int SAYIMGIRIS = 93;
        private static readonly int SAYIMCIKIS = 94;
        private static readonly int TAHSILAT = 13;
        private static readonly int TAHSILATIADE = 12;
        private static readonly int MALIYET = 99;
        private static readonly int GELIR = 5;
        private static readonly int GIDER = 6;
        private static readonly int Nakit = 1;
        private static readonly int Visa = 4;
        private static readonly int YemekKarti = 11;

        /// <summary>
        /// Returns the recipe cost of one product for one header over the inclusive range startDate
        /// to endDate, read from the branch database and from the stock table named by
        /// UserSettings. The query sums two parts: base recipe lines from Bom times the summed sold
        /// quantity, and option recipe lines from BomOptions (only rows with MaliyetDahil = 1)
        /// times the option quantity. Each part is multiplied by the stock item's MALIYET, which is
        /// taken as 1 when null. The connection is opened if needed and is left open afterwards.
        /// </summary>
        private decimal getProductMaliyet(SqlConnection bCon, DateTime startDate, DateTime endDate, string pProductName, int pHeaderId)
        {
            try
            {
                if (bCon.State != ConnectionState.Open) bCon.Open();

                // An option of the form NxName counts N times per unit sold. For example, a bill
                // line of quantity 3 with option 2xCheese gives 6 option units, and with a
                // BomOptions quantity of 0.05 and a cost of 10 it adds 6 × 0.05 × 10 = 3. An
                // option without a numeric prefix before its first x counts once under its full
                // text, and bills with empty Options add only their base recipe. A group whose
                // summed cost is null or zero comes back as 1, and HAVING keeps only the requested
                // product and header.
                var cmdText = $@"
                    WITH
                    maliyet as
                    (select ISNULL(MALIYET,1) MALIYET, IND, STOKKODU HMKODU, MALINCINSI HMADI  from {UserSettings.Instance.LinkedVega}{UserSettings.Instance.VegaDB}.dbo.{UserSettings.Instance.FirmaPrefix}TBLSTOKLAR ),

                    recete as
                    (SELECT
                       [Quantity], StokID, ProductId, ProductName

                      FROM [dbo].[Bom] ),

                      receteoptions as 
                    (SELECT
                       sum(Quantity) bommiktar, StokID, ProductName, OptionsName

                      FROM [dbo].BomOptions
                      where MaliyetDahil = 1
                      group by StokID, ProductName, OptionsName ),

                    satislar as (
                        SELECT SUM(Quantity) miktar,ProductId,ProductName,HeaderId FROM Bill PaidBill
                        WHERE  [Date]>=@par1 AND [Date] <= @par2
                        group by ProductId,ProductName,HeaderId ),

                        base as (
                        SELECT
	                        [Date] PaymentTime,
	                        Quantity,
	                        LTRIM(RTRIM(split.s)) AS Opt,
	                        ProductId,
	                        ProductName,HeaderId
                        FROM
	                        dbo.Bill PaidBill
                        CROSS APPLY
	                        dbo.SplitString(',',PaidBill.Options)  as split
                        WHERE
	                        ISNULL(Options,'')<>'' AND [Date]>=@par1 AND [Date] <= @par2
	                        ),
                        base_with_optqty as (
                        SELECT 
                        base.HeaderId,
	                        base.PaymentTime,
	                        base.Quantity,
	                        ProductId,
	                        ProductNAme,
	                        CASE 
		                        WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN
		                        SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)
	                        ELSE
		                        '1'
	                        END AS OptQty,
	
	                        CASE 
		                        WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN
		                        SUBSTRING(base.Opt,CHARINDEX('x',base.Opt)+1,100)
	                        ELSE
		                        base.Opt
	                        END AS Opt	
                        FROM 
	                        base),
	
                        optsatislar as (	
                        SELECT	
                        HeaderId,
	                        PaymentTime,
	                        ProductId,
	                        Quantity * (CASE WHEN ISNUMERIC(OptQty) = 1 THEN CAST(OptQty AS INT) ELSE 1 END ) AS Quantity,	
	                        Opt as OptionsName,
	                        ProductName
                        from
	                        base_with_optqty	
                        )


                        SELECT 
                         CASE WHEN ISNULL(SUM(T.RECETETUTAR),0)=0  THEN 1 ELSE SUM(T.RECETETUTAR) END  RECETETUTAR

                        FROM (

                        SELECT 
                        optsatislar.HeaderId,
                        optsatislar.ProductName,
                        optsatislar.OptionsName Options,
                        optsatislar.Quantity MIKTAR,
                        (receteoptions.bommiktar) RECETEMIKTAR,
                        (optsatislar.Quantity)*(receteoptions.bommiktar) RECETEMIKTARTOPLAM,
                        maliyet.HMADI,
                        maliyet.MALIYET HMMALIYET,
                        ((optsatislar.Quantity)*(receteoptions.bommiktar))*(maliyet.MALIYET) RECETETUTAR
                        FROM optsatislar 
                        left join receteoptions on receteoptions.OptionsName=optsatislar.OptionsName AND receteoptions.ProductName=optsatislar.ProductName
                        left join maliyet on maliyet.IND=receteoptions.StokID

                        UNION ALL
                        select 
                        satislar.HeaderId,
                        satislar.ProductName,
                        '' Options,
                        satislar.miktar MIKTAR,
                        (recete.Quantity) RECETEMIKTAR,
                        (satislar.miktar)*(recete.Quantity) RECETEMIKTARTOPLAM,
                        maliyet.HMADI,
                        maliyet.MALIYET HMMALIYET,
                        ((satislar.miktar)*(recete.Quantity))*(maliyet.MALIYET) RECETETUTAR
                        from 
                        satislar
                        left join recete on recete.ProductId=satislar.ProductId and recete.ProductName=satislar.ProductName
                        left join maliyet on maliyet.IND=recete.StokID
                        
                        ) T
                        GROUP BY 
                        T.ProductName,
                        T.HeaderId
                    Having
                    T.ProductName =@par3 and T.HeaderId =@par4";
                SqlCommand cmd = new SqlCommand(cmdText, bCon);
                cmd.Parameters.AddWithValue("@par1", startDate);
                cmd.Parameters.AddWithValue("@par2", endDate);
                // A null product name is sent as an empty string, so the HAVING test then matches
                // only groups whose ProductName is empty.
                cmd.Parameters.AddWithValue("@par3", pProductName ?? string.Empty);
                cmd.Parameters.AddWithValue("@par4", pHeaderId);

                object obj = cmd.ExecuteScalar();
                // No matching group gives null, and the method returns 0 for it. A matching group
                // with no priced lines returns 1 from the CASE in the query, so 0 and 1 mean
                // different things to a caller.
                if (obj == null) return 0;
                return (decimal)obj;
            }
            catch (Exception ex)
            {
                // Any failure, including the cast of the scalar to decimal, is rethrown as a plain
                // Exception. Its message is the original's full text followed by the method name,
                // and the original is not attached as the inner exception.
                throw new Exception(ex.ToString() + " getProductMaliyet");
            }
        }

        /// <summary>
        /// Appends Message as one line to the current day's log file. The Logs folder under the
        /// application base directory, and the file itself, are created when missing.
        /// </summary>
        public void WriteToFile(string Message)
        {
            // Paths are joined with literal backslashes onto BaseDirectory, so the log sits in a
            // Logs folder beside the application.
            string path = AppDomain.CurrentDomain.BaseDirectory + "\\Logs";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // The short date follows the current culture. Slashes become underscores because they
            // cannot appear in a file name, while other separators such as dots are kept as they
            // are.
            string filepath = AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\ServiceLog_" + DateTime.Now.Date.ToShortDateString().Replace('/', '_') + ".txt";
            if (!File.Exists(filepath))
            {
                // Create a file to write to.   
                using (StreamWriter sw = File.CreateText(filepath))
                {
                    sw.WriteLine(Message);
                }
            }
            else
            {
                using (StreamWriter sw = File.AppendText(filepath))
                {
                    sw.WriteLine(Message);
                }
            }
        }

        /// <summary>
        /// Runs every integration step for one branch over its business-day window. Although each
        /// step has a thread, the steps run strictly one after another and this method blocks until
        /// the last has ended. The only thread placed in the caller's threads list is the
        /// production-input one taken when isCountChecked is true.
        /// </summary>
        public List<List<string>> BranchIntegrateAllData(BranchDef branchItem, DateTime start, DateTime end, bool isOkcClosed, bool isCountChecked, bool checkCommonCustomer, bool checkBatchTransfer, List<Thread> threads)
        {
            isIntegrated = false;
            List<List<string>> soldList = new List<List<string>>();
            List<List<string>> paymentList = new List<List<string>>();
            List<List<string>> countList = new List<List<string>>();
            List<List<string>> productionInputList = new List<List<string>>();
            List<List<string>> productionOutputList = new List<List<string>>();
            List<List<string>> caseList = new List<List<string>>();
            List<List<string>> costList = new List<List<string>>();
            List<List<string>> returnedList = new List<List<string>>();

            // When either named setting reads true, the matching production step is skipped
            // entirely.
            var uretimGirisAktarilmasin = DataService.getBoolean(DataService.get().getNamedValue("checkUretimGirisAktarilmasin"));
            var uretimCikisAktarilmasin = DataService.getBoolean(DataService.get().getNamedValue("checkUretimCikisAktarilmasin"));
            // The connection string is built from the branch's server, database name and
            // credentials. The connection stays open for every step and is not closed in this
            // method.
            SqlConnection branchCon = new SqlConnection("Data Source=" + branchItem.Server + ";Initial Catalog=" + branchItem.Db.Name + ";Persist Security Info=True;User ID=" + branchItem.UserName + ";Password=" + branchItem.Password + ";");
            if (branchCon.State != ConnectionState.Open) branchCon.Open();
            // companyPrefix and periodPrefix are shared fields set from UserSettings before any
            // step runs. sefim is reset through its two kill calls and then handed the same branch
            // connection.
            companyPrefix = UserSettings.Instance.FirmaPrefix;
            periodPrefix = UserSettings.Instance.DonemPrefix;
            sefim.killProductsEqu();
            sefim.killProducts();
            sefim.setConnection(branchCon);
            string SetStartDay = "";
            string SetEndDay = "";
            // The date text is rebuilt by splitting the invariant ToString output, month/day/year,
            // so the result matches the dd.MM.yyyy pattern below whatever the process culture.
            var startSplit = start.ToString(System.Globalization.CultureInfo.InvariantCulture).Split('/');
            var endSplit = end.ToString(System.Globalization.CultureInfo.InvariantCulture).Split('/');
            // The invariant text has the shape MM/dd/yyyy HH:mm:ss. Part 0 holds the month, part 1
            // the day, and the first four characters of part 2 the year. The variables named month
            // and day therefore receive the day and the month, which gives day.month.year.
            if (startSplit.Count() > 1)
            {
                string month = "";
                string day = "";
                if (startSplit[1].Length == 1) month = "0" + startSplit[1];
                else
                    month = startSplit[1];
                if (startSplit[0].Length == 1) day = "0" + startSplit[0];
                else
                    day = startSplit[0];
                SetStartDay = month + "." + day + "." + startSplit[2].Substring(0, 4);
                if (endSplit[1].Length == 1) month = "0" + endSplit[1];
                else
                    month = endSplit[1];
                if (endSplit[0].Length == 1) day = "0" + endSplit[0];
                else
                    day = endSplit[0];
                SetEndDay = month + "." + day + "." + endSplit[2].Substring(0, 4);
            }
            else
            {
                // This fallback handles a date text with no slash. The current-culture date part
                // is split on dots and its first two parts are kept in order, so it yields
                // dd.MM.yyyy only when that text is day-first.
                startSplit = start.ToString().Split(' ');
                endSplit = end.ToString().Split(' ');
                var startdates = startSplit[0].Split('.');
                var enddates = endSplit[0].Split('.');
                string month = "";
                string day = "";
                if (startdates[0].Length == 1) month = "0" + startdates[0];
                else
                    month = startdates[0];
                if (startdates[1].Length == 1) day = "0" + startdates[1];
                else
                    day = startdates[1];
                SetStartDay = month + "." + day + "." + startdates[2].Substring(0, 4);
                if (enddates[0].Length == 1) month = "0" + enddates[0];
                else
                    month = enddates[0];
                if (enddates[1].Length == 1) day = "0" + enddates[1];
                else
                    day = enddates[1];
                SetEndDay = month + "." + day + "." + enddates[2].Substring(0, 4);
            }
            // Both bounds take the branch's end-of-day time, so a business day runs from that time
            // on the start date to the same time on the end date. Both patterns allow fractional
            // seconds from TimeOfDay.ToString.
            var startDate = DateTime.ParseExact(SetStartDay + " " + branchItem.EndTime.TimeOfDay.ToString(), "dd.MM.yyyy HH:mm:ss.FFFFFFF", System.Globalization.CultureInfo.InvariantCulture);
            var endDate = DateTime.ParseExact(SetEndDay + " " + branchItem.EndTime.TimeOfDay.ToString(), "dd.MM.yyyy HH:mm:ss.FFFFFFF", System.Globalization.CultureInfo.InvariantCulture);
            // When the run comes before startDate, both bounds move back one day. For example,
            // with start today, end tomorrow and an end time of 05:00, a run at 02:00 today gives
            // a window from yesterday 05:00 to today 05:00.
            if (DateTime.Now < startDate)
            {
                startDate = startDate.AddDays(-1);
                endDate = endDate.AddDays(-1);
            }
            // Keeps the end-of-day time as TimeOfDay text, such as 05:00:00, in a shared field.
            sGunSonuSaati = branchItem.EndTime.TimeOfDay.ToString();
            // What a send throws on its thread is thrown again here once every thread has ended.
            List<Exception> threadErrors = new List<Exception>();
            // checkBatchTransfer picks SendSoldBatch over SendSold, and both still receive the
            // flag itself.
            if (checkBatchTransfer)
            {

                List<string> boolSold = null;
                ThreadStart thsSold = new ThreadStart(delegate ()
                {
                    boolSold = SendSoldBatch(branchCon, startDate, endDate, branchItem, branchItem.Db.Name, branchItem.EndTime, isOkcClosed, checkCommonCustomer, checkBatchTransfer, false);
                });
                // The added delegate runs after the send on the same thread, so a result is stored
                // only after its send returns. If the send throws, the multicast call stops and no
                // entry is added. Every step below follows this pattern.
                thsSold += delegate ()
                {
                    soldList.Add(boolSold);
                };
                Thread thSold = new Thread(CatchInto(thsSold, threadErrors));
                thSold.IsBackground = true;
                thSold.Start();
                // Start followed at once by Join makes this method wait for the step, and that is
                // what keeps the steps in sequence.
                thSold.Join();

            }
            else
            {
                List<string> boolSold = null;
                ThreadStart thsSold = new ThreadStart(delegate ()
                {
                    boolSold = SendSold(branchCon, startDate, endDate, branchItem, branchItem.Db.Name, branchItem.EndTime, isOkcClosed, checkCommonCustomer, checkBatchTransfer, false);
                });
                thsSold += delegate ()
                {
                    soldList.Add(boolSold);
                };
                Thread thSold = new Thread(CatchInto(thsSold, threadErrors));
                thSold.IsBackground = true;
                thSold.Start();
                thSold.Join();
            }

            List<string> boolPayment = null;
            ThreadStart thsPayment = new ThreadStart(delegate ()
            {
                boolPayment = SendPayment(branchCon, startDate, endDate, branchItem, branchItem.Db.Name, branchItem.EndTime, isOkcClosed, false);
            });
            thsPayment += delegate ()
            {
                paymentList.Add(boolPayment);
            };
            Thread thPayment = new Thread(CatchInto(thsPayment, threadErrors));
            thPayment.IsBackground = true;
            // Payment is joined before the following steps start, since every step shares
            // branchCon.
            thPayment.Start();
            thPayment.Join();

            List<string> boolCount = null;
            ThreadStart thsCount = new ThreadStart(delegate ()
            {
                boolCount = SendCount(branchCon, startDate, endDate, branchItem, branchItem.Db.Name, false);
            });
            thsCount += delegate ()
            {
                countList.Add(boolCount);
            };
            // The count thread is started from inside the production-output delegate, or on its
            // own when production output is disabled by setting.
            Thread thCount = new Thread(CatchInto(thsCount, threadErrors));
            thCount.IsBackground = true;
            if (!uretimGirisAktarilmasin)
            {
                // With isCountChecked, production input is sent only when
                // GetClosedCountListWithOutDate returns at least two entries. With fewer entries
                // the step is skipped without notice and productionInputList stays empty.
                if (isCountChecked)
                {
                    var countList2 = GetClosedCountListWithOutDate(branchCon, branchItem, branchItem.Db.Name);
                    if (countList2.Count >= 2)
                    {

                        List<string> boolProductionInput = null;
                        ThreadStart thsProductionInput = new ThreadStart(delegate ()
                        {
                            boolProductionInput = SendInputProduction(branchCon, startDate, endDate, branchItem, branchItem.Db.Name, branchItem.EndTime, false);
                        });
                        thsProductionInput += delegate ()
                        {
                            productionInputList.Add(boolProductionInput);
                        };
                        Thread thProductionInput = new Thread(CatchInto(thsProductionInput, threadErrors));
                        thProductionInput.IsBackground = true;
                        thProductionInput.Start();
                        thProductionInput.Join();
                        // The thread is added to the caller's list only after Join has returned,
                        // so it has already finished by then.
                        threads.Add(thProductionInput);

                    }
                }
                else
                {
                    List<string> boolProductionInput = null;
                    ThreadStart thsProductionInput = new ThreadStart(delegate ()
                    {
                        boolProductionInput = SendInputProduction(branchCon, startDate, endDate, branchItem, branchItem.Db.Name, branchItem.EndTime, false);
                    });
                    thsProductionInput += delegate ()
                    {
                        productionInputList.Add(boolProductionInput);
                    };
                    Thread thProductionInput = new Thread(CatchInto(thsProductionInput, threadErrors));
                    thProductionInput.IsBackground = true;
                    thProductionInput.Start();
                    thProductionInput.Join();
                }
            }

            if (!uretimCikisAktarilmasin)
            {
                List<string> boolProductionOutput = null;
                ThreadStart thsProductionOutput = new ThreadStart(delegate ()
                {
                    boolProductionOutput = SendOutputProduction(branchCon, startDate, endDate, branchItem, branchItem.Db.Name, branchItem.EndTime, false);
                });
                thsProductionOutput += delegate ()
                {
                    productionOutputList.Add(boolProductionOutput);
                    // Here the count step runs after the output result is stored, and the delegate
                    // waits for it. If SendOutputProduction throws, this delegate stops before
                    // thCount starts, so no count is sent in that run.
                    thCount.Start();
                    thCount.Join();
                };
                Thread thProductionOutput = new Thread(CatchInto(thsProductionOutput, threadErrors));
                thProductionOutput.IsBackground = true;
                thProductionOutput.Start();
                thProductionOutput.Join();
            }
            else
            {
                // With production output turned off, the count step runs here instead, still
                // before cash entries, cost and returns.
                thCount.Start();
                thCount.Join();
            }
            List<string> boolCase = null;

            ThreadStart thsCase = new ThreadStart(delegate ()
            {
                boolCase = SendCaseRevenueAndExpense(branchCon, startDate, endDate, branchItem, branchItem.Db.Name, branchItem.EndTime, false);
            });
            thsCase += delegate ()
            {
                caseList.Add(boolCase);
            };
            Thread thCase = new Thread(CatchInto(thsCase, threadErrors));
            thCase.IsBackground = true;
            thCase.Start();
            thCase.Join();

            List<string> boolCost = null;
            ThreadStart thsCost = new ThreadStart(delegate ()
            {
                // Cost is sent only after production, count and cash entries have all finished.
                boolCost = SendCost(branchCon, startDate, endDate, branchItem, branchItem.Db.Name, branchItem.EndTime, false);
            });
            thsCost += delegate ()
            {
                costList.Add(boolCost);
            };
            Thread thCost = new Thread(CatchInto(thsCost, threadErrors));
            thCost.IsBackground = true;
            thCost.Start();
            thCost.Join();

            List<string> boolReturnedSold = null;
            ThreadStart thsReturnedSold = new ThreadStart(delegate ()
            {
                boolReturnedSold = SendReturnedSold(branchCon, startDate, endDate, branchItem, branchItem.Db.Name, branchItem.EndTime, isOkcClosed, checkCommonCustomer, false);
            });
            thsReturnedSold += delegate ()
            {
                // Returned sales and returned payments append to the same list; their threads run
                // one after the other.
                returnedList.Add(boolReturnedSold);
            };
            Thread thReturnedSold = new Thread(CatchInto(thsReturnedSold, threadErrors));
            thReturnedSold.IsBackground = true;
            thReturnedSold.Start();
            thReturnedSold.Join();

            List<string> boolReturnedPayment = null;
            ThreadStart thsReturnedPayment = new ThreadStart(delegate ()
            {
                // Unlike SendReturnedSold, this step is not given isOkcClosed.
                boolReturnedPayment = SendReturnedPayment(branchCon, startDate, endDate, branchItem, branchItem.Db.Name, branchItem.EndTime, checkCommonCustomer, false);
            });
            thsReturnedPayment += delegate ()
            {
                returnedList.Add(boolReturnedPayment);
            };

            Thread thReturnedPayment = new Thread(CatchInto(thsReturnedPayment, threadErrors));
            thReturnedPayment.IsBackground = true;
            thReturnedPayment.Start();
            thReturnedPayment.Join();

            // Only the first collected exception is thrown and the others are dropped. Throwing
            // the stored object again restarts its stack trace at this line.
            if (threadErrors.Count > 0)
                throw threadErrors[0];
            // On success the method returns null, and the step result lists stay local to it.
            return null;
        }
    }
}
