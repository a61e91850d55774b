/*
 * Queues print jobs through DataService.addPrintJob instead of printing directly. Each method
 * checks its input, picks one of the job type constants, and builds a PrintJobInfo with the login
 * user name and an id. Bills, formal bills, sub-bills, phone orders, e-adisyon and multi-line
 * cancels put their id in the second argument; orders and product coins use the third; single
 * cancels use the fourth. Some jobs also carry a discount or a data string.
 */
using System;
using System.Data;
using lordetra.Controller;
using lordetra.Data;
using lordetra.Model;
using lordetra.Model.PhoneOrder;

namespace lordetra.Printing
{
    /**
     * DataService icin arabirim. Yazici isleri kuyruguna entegre eder.
     * */
    public class PrintQueue
    {
        //yardimci sabitler.
        public const int ORDER = 1;//job her order icin
        public const int BILL = 2;//Kupon icin
        public const int CANCEL = 3;//job her iptal edilen order icin
        public const int FORMAL_BILL = 4;//formal bill icin
        public const int SUB_BILL = 5;//Kupon icin
        public const int PRODUCT_COIN = 6;//urun jetonu icin
        public const int PHONE_ORDER = 7;//Adisyon for phone order
        public const int ORDER_STATE_CHANGE = 8;//Mutfak icin siparis degistirme
        public const int E_ADISYON = 9;

        public static void addOrder(OrderModel m_model)
        {
            // An order without rows queues nothing.
            if (m_model.getOrderData().Rows.Count > 0)
            {
                addOrder(m_model.getOrderId(),LoginModel.getUserName());
            }
        }
        /// <summary>
        /// The user name comes from the caller here, while the other methods read it from
        /// LoginModel.
        /// </summary>
        public static void addOrder(int orderId,string user)
        {
            DataService.get().addPrintJob(new PrintJobInfo(ORDER, 0, orderId, 0, user));
        }

        public static void addBill(BillModel m_model)
        {
            addBill(m_model.getHeaderId());
        }

        public static void addBill(int headerId)
        {
            DataService.get().addPrintJob(new PrintJobInfo(BILL, headerId, 0, 0, LoginModel.getUserName()));
        }

        public static void addCancelOrder(DataTable dt, String tableNumber)
        {
            // Exactly one row is accepted; its Id value goes into the fourth argument.
            if (dt.Rows.Count != 1)
                throw new ApplicationException("İptal edilmek istenen sipariş sadece 1 satır içerebilir.");
            int productId = int.Parse(dt.Rows[0]["Id"].ToString());
            DataService.get().addPrintJob(new PrintJobInfo(CANCEL, 0, 0, productId, LoginModel.getUserName()));
        }

        public static void addCancelOrderMultiple(DataTable dt, String tableNumber)
        {
            // The header id comes from the first row, so an empty table throws
            // IndexOutOfRangeException.
            int headerId = int.Parse(dt.Rows[0]["HeaderId"].ToString());
            DataService.get().addPrintJob(new PrintJobInfo(CANCEL, headerId, 0, 0, LoginModel.getUserName()));
        }

        public static void addSubBill(SubBillModel subBillModel, BillModel billModel)
        {
            // A bill number of zero is rejected because the job identifies the sub-bill by that
            // number alone.
            if (subBillModel.getBillNumber() == 0)
                throw new ApplicationException("Sub bill no bilinmeden yazdirilamaz. Sub bill no sıfır 0");

            DataService.get().addPrintJob(new PrintJobInfo(SUB_BILL, subBillModel.getBillNumber(), 0, 0, LoginModel.getUserName()));
        }
        public static void addPhoneOrder(PhoneOrderModel target)
        {
            // A header id of zero is rejected because it is the only id the job carries.
            if (target.HeaderId == 0)
                throw new ApplicationException("Siparişin header id si sifir");
            DataService.get().addPrintJob(new PrintJobInfo(PHONE_ORDER, target.HeaderId, 0, 0, LoginModel.getUserName()));
        }

        internal static void addProductCoins(int orderHeaderId)
        {
            // Same job as _addProductCoins; the two differ only in accessibility.
            if (orderHeaderId == 0)
                throw new ApplicationException("Order header id 0 olamaz.");
            DataService.get().addPrintJob(new PrintJobInfo(PRODUCT_COIN, 0, orderHeaderId, 0, LoginModel.getUserName()));
        }
        public static void _addProductCoins(int orderHeaderId)
        {
            if (orderHeaderId == 0)
                throw new ApplicationException("Order header id 0 olamaz.");
            DataService.get().addPrintJob(new PrintJobInfo(PRODUCT_COIN, 0, orderHeaderId, 0, LoginModel.getUserName()));
        }

        public static void addFormalPrint(IBillModel model)
        {
            if (model.getData(false).Tables[0].Rows.Count > 0)
            {
                DataSet data = model.getData(false);
                // The header id comes from the first row, and a missing value becomes 0.
                int headerId = DataService.getInt(data.Tables[0].Rows[0]["HeaderId"], 0);
                addFormalBillPrint(headerId);
                //bill is no longer printable
                for (int i = 0; i < data.Tables[0].Rows.Count; i++)
                {
                    // Rows are marked only after the job is queued, so a failure in addPrintJob
                    // leaves them unmarked.
                    data.Tables[0].Rows[i]["Printed"] = true;
                }
            }
        }

        public static void addFormalBillPrint(int headerId)
        {
            DataService.get().addPrintJob(new PrintJobInfo(FORMAL_BILL, headerId, 0, 0, LoginModel.getUserName()));
        }

        public static void addOldBill(Int32 headerId, decimal discount)
        {
            PrintJobInfo printJobInfo = new PrintJobInfo(BILL, headerId, 0, 0, LoginModel.getUserName());
            // The discount travels on the job itself; addOldBill and addOldFormalBillPrint differ
            // only in job type.
            printJobInfo.Discount = discount;
            DataService.get().addPrintJob(printJobInfo);
        }

        public static void addOldFormalBillPrint(Int32 headerId, decimal discount)
        {
            PrintJobInfo printJobInfo = new PrintJobInfo(FORMAL_BILL, headerId, 0, 0, LoginModel.getUserName());
            printJobInfo.Discount = discount;
            DataService.get().addPrintJob(printJobInfo);
        }

        internal static void addBillWithDiscount(IBillModel billModel, decimal discountTotal)
        {
            // A discounted bill becomes an ordinary BILL job with Discount set.
            addOldBill(billModel.getHeaderId(), discountTotal);
        }

        public static void addStartOrder(int[] id)
        {
            if (id.Length == 0) return;
            // Example: ids [5, 9] build "0,5,9," and the trim gives "0,5,9"; the list always
            // starts with 0, and an empty array queues nothing.
            string ids = "0,";
            foreach (var item in id)
            {
                ids = ids + item + ",";
            }
            ids = ids.Trim(',');
            PrintJobInfo ji = new PrintJobInfo(
                ORDER_STATE_CHANGE, 0, 0, 0, LoginModel.getUserName());//order state changed
            // The ids travel only in Data; the id arguments are all zero for this job type.
            ji.Data = ids;
            DataService.get().addPrintJob(ji);
        }

        public static void addEAdisyonPrint(int headerId)
        {
            DataService.get().addPrintJob(new PrintJobInfo(E_ADISYON, headerId, 0, 0, LoginModel.getUserName()));
        }
    }
}
