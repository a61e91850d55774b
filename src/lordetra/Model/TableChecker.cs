/*
 * Static cache of table status shared through listeners: occupancy, waiter calls and pending
 * remote payments. The first status query registers change trackers. When their data changes, a
 * tracker clears the matching cache and notifies every registered listener, and the next query
 * reloads from DataService. Status checks search the cached list string for delimited markers: |n|
 * for occupied, |!n| for a waiter call and |?n| for a payment call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using lordetra.Data;
using lordetra.Log;
using dortarel.server;

namespace lordetra.Model
{
    public class TableChecker
    {
        public interface ITableCheckerListener {
            void onOccupiedTablesChange();
        }

        /// <summary>
        /// Holds the string from getOccupiedTableList. A null value means it is reloaded on the
        /// next read.
        /// </summary>
        private static string tablelist = null;
        private static DataTable paymentTransferWaitingTables=null;
        private static List<object> trackers=null;
        private  static List<ITableCheckerListener> listeners= new List<ITableCheckerListener>();

        private static void onUpdate(object sender, EventArgs e) {
            tablelist = null;
            // Each listener runs in its own try, so a listener that throws is logged and the
            // remaining listeners are still called.
            foreach(ITableCheckerListener listener in listeners) {
                try {
                    listener.onOccupiedTablesChange();
                } catch(Exception E) {
                    LogManager.log("Masa guncellerken hata:\n" + E.Message+"\n" + E.StackTrace);
                }
            }
        }

        private static void onPaymentTransferDataUpdate(object sender, EventArgs e) {
            paymentTransferWaitingTables = null;
            foreach(ITableCheckerListener listener in listeners) {
                try {
                    listener.onOccupiedTablesChange();
                } catch(Exception E) {
                    LogManager.log("Masa guncellerken hata:\n" + E.Message + "\n" + E.StackTrace);
                }
            }
        }

        public static bool isTableOccupied(string tableNo) {
            // Wrapping the number in pipes keeps table 1 from matching inside |11|.
            string s = "|" + tableNo + "|";
            string tablelist = getList();
            return tablelist.Contains(s);
        }

        private static string getList() {
            // Trackers are created once, on the first getList call, whichever status check makes
            // that call.
            if(trackers == null) {
                trackers = new List<object>();
                // Watches tables that have open bills (BillState 0) together with their lock rows.
                // A change in this result runs onUpdate, which clears tablelist.
                trackers.Add(SqlChangeTracker.start_refreshMethod(new EventHandler(onUpdate),@"select DISTINCT
                	ISNULL(BillHeader.TableNumber,'NULL') AS TableNumber ,
                	TableLock.TableNumber islocked
                from dbo.BillHeader 
                	--JOIN Bill on Bill.HeaderId = BillHeader.Id    
                	left join TableLock ON TableLock.TableNumber = ISNULL(BillHeader.TableNumber,'NULL')
                where BillState=0 --and BillType=0
                ORDER BY ISNULL(BillHeader.TableNumber,'NULL')  "));
                // With the call-waiter feature on, a second tracker watches the configured table
                // over its own connection, which is opened here, and also runs onUpdate.
                if(FeatureManager.getInstance().isCallWaiter()) {
                    string calledWaiterTable = FeatureManager.getInstance().getCallWaiterTable();
                    string sql = "SELECT MASANO,STATUS FROM " + calledWaiterTable + " ORDER BY MASANO,STATUS";
                    SqlData db = new SqlData();
                    SqlConnection connection;
                    connection = new SqlConnection(FeatureManager.getInstance().getCallWaiterTableConnection());
                    connection.Open();
                    db.setConnection(connection);
                    SqlChangeTrackerRefreshMethod refreshMethod = SqlChangeTracker.start_refreshMethod(db, true, new EventHandler(onUpdate), sql);
                    trackers.Add(refreshMethod);
                }

                if(FeatureManager.getInstance().isPaymentTransferEnabled()) {
                    // The payment tracker uses its own handler, which clears only
                    // paymentTransferWaitingTables.
                    trackers.Add(SqlChangeTracker.start_refreshMethod(new EventHandler(onPaymentTransferDataUpdate), "select count(*) d from Payment where  ReceivedByUserName ='ingenico' OR ReceivedByUserName ='profilo' "));
                }
            }
            if(tablelist == null) {
                tablelist = DataService.get().getOccupiedTableList();
            }
            return tablelist;
        }

        internal static void refresh() {
            // Forces a reload on the next read and notifies listeners in the same way a tracked
            // change does.
            onUpdate(null,null);
        }

        public static bool isTableCalledWaiter(string tableNo) {
            string s = "|!" + tableNo + "|";
            return getList().Contains(s);
        }

        public static bool isTableCalledPayment(string tableNo) {
            string s = "|?" + tableNo + "|";
            return getList().Contains(s);
        }
        public static void addListener(ITableCheckerListener listener) {
            listeners.Add(listener);
        }

        public static bool isTablePaidRemotely(string tableNo) {
            // Always false unless payment transfer is enabled.
            if(!FeatureManager.getInstance().isPaymentTransferEnabled()) {
                return false;
            }
            if(paymentTransferWaitingTables == null) {
                // The distinct table list is loaded once and kept until the payment tracker clears
                // it.
                paymentTransferWaitingTables = DataService.get().getDataTableDirectly("select DISTINCT TableNo from Payment where  ReceivedByUserName ='ingenico' OR ReceivedByUserName ='profilo'");
            }
            foreach(DataRow row in paymentTransferWaitingTables.Rows) {
                // Adding an empty string turns a null or DBNull TableNo into text, so it is
                // compared as a string.
                string found = row["TableNo"] + "";
                if(found.Equals(tableNo)) {
                    return true;
                }
            }
            return false;    
        }
    }
}
