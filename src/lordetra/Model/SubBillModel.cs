/*
 * A sub-bill belongs to a parent BillModel and holds its own order rows. Rows load lazily: from
 * the database when a bill number is set, or else as an empty clone of the parent's schema.
 * saveData writes the rows and takes the bill number the save returns. closeBill settles payment
 * in a locked transaction and then tells the parent. The sub-bill counts as closed once any loaded
 * row has the closed bill state or closeBill succeeds, and after that add and deleteOrder throw.
 */
using System;
using System.Data;
using lordetra.Controller;
using lordetra.Data;
using lordetra.Log;

namespace lordetra.Model
{
    public class SubBillModel : BaseModel, IBillModel, HasOrderData
    {
        private BillModel m_adisyonModel;
        private DataSet m_data;
        private bool m_Closed;
        private Int32 m_billNo;
        /// <summary>
        /// A pusulaNo of 0 means the sub-bill is not yet saved, so getData clones the parent's
        /// schema instead of loading.
        /// </summary>
        public SubBillModel(BillModel adisyonModel, Int32 pusulaNo, DataSet data)
        {
            m_billNo = pusulaNo;
            m_adisyonModel = adisyonModel;
            m_data = data;
        }

        public SubBillModel(BillModel adisyonModel)
        {
            m_billNo = 0;
            m_adisyonModel = adisyonModel;
        }

        public SubBillModel(BillModel adisyonModel, Int32 pusulaNo)
        {
            m_billNo = pusulaNo;
            m_adisyonModel = adisyonModel;
        }

        public void add(DataRow row)
        {
            ensureNotClosed();
            DataRow newRow = DataService.addRow(getData().Tables[0], row);
            // The Id is cleared so the copy does not carry the Id of the row it came from.
            newRow["Id"] = DBNull.Value;
        }

        private void ensureNotClosed()
        {
            if (isClosed())
                throw new SefException("Alt pusula kapali iken bu operasyonlari yapamazsiniz.");

        }

        public Int32 closeBill(Payment p, bool closeAll = false)
        {
            // On a sub-bill that is already closed, nothing happens and the existing number is
            // returned.
            if(!isClosed())
            {
                p.setTableNumber(getTableNumber());
                // The payment must cover the sub-bill total before the transaction starts.
                PaymentFactory.checkPaymentIsEnough(p, this);
                lock (DataService.get().getLock())
                {
                    DataService.get().BeginTransaction();
                    try
                    {
                        DataService.get().closeBill(m_billNo);
                        PaymentFactory.savePayment(m_billNo, getTableNumber(), p, false);
                        DataService.get().CommitTransaction();
                        m_Closed = true;
                        m_adisyonModel.notifySubBillClosed(this);
                    }
                    catch(Exception E) {
                        DataService.get().RollbackTransaction();
                        throw new SefException("Bir hata pusula kapatilamadi:" + E.Message);
                    }
                }
            }
            return m_billNo;
        }

        public Int32 getBillNumber()
        {
            return m_billNo;
        }

        public DataSet getData(bool okcIslem = false)
        {
            if(m_data == null )
            {
                if(m_billNo!=0) { 
                    m_data = DataService.get().getSubBill(m_billNo);
                    // One row with the closed bill state marks the whole sub-bill as closed.
                    foreach( DataRow r in m_data.Tables[0].Rows) {
                        if(DataService.getInt(r["BillState"], -1) == DataService.BILL_STATE_CLOSED)
                        {
                            m_Closed = true;
                            break;
                        }
                    }
                }
                else
                    m_data= m_adisyonModel.getData(false).Clone();
            }
            return m_data;
        }

        public bool isClosed()
        {
            // m_Closed is set only while loading or in closeBill, so loading is forced before it
            // is read.
            getData(); //invoke load of subbill
            return m_Closed;
        }

        public decimal getTotal()
        {
            return new DataRowSummaryCalculator(getData(), "Price").getMultiplicationTotalWith("Quantity");
        }

        public void saveData()
        {
            // Reads m_data directly, so it must already be set by a constructor or getData. An
            // empty sub-bill is not saved and keeps its number, and each save passes a new GUID.
            if (m_data.Tables[0].Rows.Count == 0) return;
            m_data = DataService.get().saveSubBill(m_data, m_adisyonModel.getTableNumber(),m_billNo, Guid.NewGuid().ToString("N"));
            // The HeaderId of the first returned row becomes the bill number. If no rows come
            // back, the number resets to 0.
            if(m_data.Tables[0].Rows.Count>0)
                m_billNo = (int) m_data.Tables[0].Rows[0]["HeaderId"];
            else
                m_billNo = 0;
        }

        public void deleteOrder(DataRow dataRow)
        {
            ensureNotClosed();
            // Only rows from this sub-bill's own table can be deleted.
            if (m_data.Tables[0].Rows.IndexOf(dataRow) == -1)
            {
                throw new SefException("Silinmek istenen row bu subbille ait degil.");
            }
            dataRow.Delete();
        }

        public string getPreDiscount()
        {
            return "";
        }

        public decimal getCalculatedPreDiscountAmount()
        {
            return decimal.Zero;
        }

        public string getTableNumber()
        {
            if (m_adisyonModel != null) return m_adisyonModel.getTableNumber();
            return "?";
        }

        public int getHeaderId()
        {
            return m_billNo;
        }

        public bool setOrderState(int[] ids, int orderState)
        {
            // Each id is looked up and its OrderState set, with a save after each one. A missing
            // id returns false at once, and ids handled before it stay changed and saved.
            foreach(int  id  in ids) { 
            DataRow[] r = getData().Tables[0].Select("Id=" + id);
            if (r.Length == 0)
                return false;
            r[0]["OrderState"] = orderState;
            this.saveData();
            }
            return true;
        }
    }
}
