/*
 * Drains the print queue one job at a time. printWaitingJobs reads the waiting rows, print turns
 * each row into a model and its print adapter, and the row is then removed. print reads the ids,
 * user, computer name and discount from the job row and picks the model by JobType: orders come
 * from their file, bills from the closed-bill data, cancelled and state-changed rows from direct
 * queries, and phone orders from getPhoneOrder. The class keeps no state, so every call builds its
 * models afresh from the data service.
 */
using System;
using System.Data;
using lordetra.Data;
using lordetra.Log;
using lordetra.Model;
using dortarel.server;

namespace lordetra.Printing
{
    /// <summary>
    /// Prints the PrintJob queue (the server program runs it): each waiting job's model is built
    /// from the job's ids, handed to the adapter of its JobType, and the job leaves the queue.
    /// </summary>
    public class PrintJobRunner
    {
        public static void printWaitingJobs()
        {
            // The queue is read once per call, so a job queued while this loop runs waits for the
            // next call.
            foreach (DataRow job in DataService.get().getPrintingQueue().Tables[0].Rows)
            {
                try
                {
                    print(job);
                }
                catch (Exception e)
                {
                    // A failing job costs only its own print: the error is logged with the job's
                    // Id and JobType, and the loop goes on to the next job.
                    LogManager.log(string.Format("PrintJob {0} (JobType {1}): {2}", job["Id"], job["JobType"], e.Message));
                }
                // Removal sits outside the try, so a job leaves the queue whether it printed or
                // threw. A failed job is not retried, and its log line is all that is left of it.
                DataService.get().removePrintJob(DataService.getInt(job["Id"], 0));
            }
        }

        private static void print(DataRow job)
        {
            SqlData data = DataService.get();
            // A missing id reads as 0 through the getInt default. Each JobType reads only the ids
            // it needs: for example, ORDER uses only OrderHeaderId and BILL only BillHeaderId.
            int headerId = DataService.getInt(job["BillHeaderId"], 0);
            int orderId = DataService.getInt(job["OrderHeaderId"], 0);
            string userName = DataService.getString(job["UserName"]);
            string computerName = DataService.getString(job["ComputerName"]);
            // Only the BILL and FORMAL_BILL cases pass the discount on.
            decimal discount = DataService.getDecimal(job["Discount"], 0m);
            // A JobType that matches no case prints nothing and raises no error, so
            // printWaitingJobs still removes the job.
            switch (DataService.getInt(job["JobType"], 0))
            {
                case PrintQueue.ORDER:
                    OrderPrintAdapter order = new OrderPrintAdapter(readOrder(orderId), orderId);
                    order.setComputerName(computerName);
                    order.Print();
                    break;
                case PrintQueue.BILL:
                    BillPrintAdapter bill = new BillPrintAdapter(billByHeader(headerId));
                    bill.setUserName(userName);
                    bill.setComputerName(computerName);
                    bill.setDiscount(discount);
                    bill.Print();
                    break;
                case PrintQueue.CANCEL:
                    // One cancelled row (BillId: its Bill row, as DeletedBill keeps it) or a whole header.
                    int billId = DataService.getInt(job["BillId"], 0);
                    // With BillId 5, the DeletedBill row with the highest Id for BillId 5 is
                    // printed. With BillId 0, the whole closed bill of BillHeaderId is printed.
                    DataTable cancelled = billId != 0
                        ? data.getDataSet("select top 1 * from DeletedBill where BillId=@par1 order by Id desc", null, billId).Tables[0]
                        : data.getClosedBillData(headerId).Tables[0];
                    CancelPrintAdapter cancel = new CancelPrintAdapter(cancelled, tableNumberOf(cancelled));
                    cancel.setComputerName(computerName);
                    cancel.Print();
                    break;
                case PrintQueue.FORMAL_BILL:
                    FormalBillPrintAdapter formalBill = new FormalBillPrintAdapter(billByHeader(headerId));
                    formalBill.setUserName(userName);
                    formalBill.setComputerName(computerName);
                    formalBill.setDiscount(discount);
                    formalBill.Print();
                    break;
                case PrintQueue.SUB_BILL:
                    BillModel parent = billByHeader(headerId);
                    // The sub bill is built over the full closed bill of the same header and
                    // printed with the ordinary bill adapter, with no discount set.
                    BillPrintAdapter subBill = new BillPrintAdapter(new SubBillModel(parent, headerId));
                    subBill.setUserName(userName);
                    subBill.setComputerName(computerName);
                    subBill.Print();
                    break;
                case PrintQueue.PRODUCT_COIN:
                    CoinsPrintAdapter coins = new CoinsPrintAdapter(readOrder(orderId).getOrderData());
                    coins.setComputerName(computerName);
                    coins.Print();
                    break;
                case PrintQueue.PHONE_ORDER:
                    PhoneOrderDelivererTicketPrintAdapter phoneOrder = new PhoneOrderDelivererTicketPrintAdapter(data.getPhoneOrder(headerId));
                    phoneOrder.setComputerName(computerName);
                    phoneOrder.Print();
                    break;
                case PrintQueue.ORDER_STATE_CHANGE:
                    // Data lists the Bill row ids, "0,5,8".
                    DataTable changed = null;
                    // Each id is parsed with 0 for text that is not a number and queried on its
                    // own. Its rows are then merged into the first result table. For "0,5,8" three
                    // queries run and one combined table is printed.
                    foreach (string id in DataService.getString(job["Data"]).Split(','))
                    {
                        DataTable row = data.getDataSet("select * from BillWithHeader where Id=@par1", null, DataService.int_TryParse(id, 0)).Tables[0];
                        if (changed == null) changed = row;
                        else changed.Merge(row);
                    }
                    // The table number comes from the first row of the merged table.
                    OrderStateChangedPrintAdapter stateChanged = new OrderStateChangedPrintAdapter(changed, tableNumberOf(changed));
                    stateChanged.setComputerName(computerName);
                    stateChanged.Print();
                    break;
                case PrintQueue.E_ADISYON:
                    BillEAdisyonPrintAdapter eAdisyon = new BillEAdisyonPrintAdapter(billByHeader(headerId));
                    eAdisyon.setUserName(userName);
                    eAdisyon.setComputerName(computerName);
                    eAdisyon.Print();
                    break;
            }
        }

        private static OrderModel readOrder(int orderId)
        {
            OrderModel order = new OrderModel();
            // The order is read from its file by id, not from the database; both ORDER and
            // PRODUCT_COIN use this.
            order.readOrderFromFile(orderId);
            return order;
        }

        private static BillModel billByHeader(int headerId)
        {
            BillModel bill = new BillModel();
            // BILL, FORMAL_BILL, SUB_BILL and E_ADISYON jobs all load their bill through
            // getClosedBillData.
            bill.setData(DataService.get().getClosedBillData(headerId));
            return bill;
        }

        private static string tableNumberOf(DataTable rows)
        {
            // An empty result gives an empty table number instead of an index error.
            return rows.Rows.Count > 0 ? DataService.getString(rows.Rows[0]["TableNumber"]) : "";
        }
    }
}
