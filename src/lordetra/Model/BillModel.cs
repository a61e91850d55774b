/*
 * Keeps one table's main bill: the pending order rows in a cached DataSet, the header id those
 * rows belong to, and a cache of sub-bill models split off from it. getData loads rows lazily, by
 * header id for the "PAKETÇİ" table and by table number otherwise, and saveData writes changes
 * back, first assigning a header id when the rows have none. Order edits require the bill to be
 * open; cancelOrder saves at once, while addOrder and removeOrder only change the cached rows
 * until saveData runs. setPreDiscount checks a requested discount against the configured ratio and
 * amount limits. closeBill checks the waitress and the payment, then closes the header and stores
 * the payment inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using lordetra.Controller;
using lordetra.Data;
using lordetra.Exceptions;
using lordetra.Model.Kuver;
using lordetra.Pos;
using dortarel.Pos.Fiscal;

namespace lordetra.Model
{
    public class BillModel : BaseModel, IBillModel, HasOrderData
    {
        /// <summary>
        /// setPreDiscount sets byRatio when the discount text contains '%' and otherwise keeps
        /// byAmount.
        /// </summary>
        private enum DiscountMods {byAmount , byRatio ,byTotal }

        /// <summary>
        /// Cached rows of the main bill, with the order rows in Tables[0]; null until getData,
        /// getDataRefresh or setData fills it.
        /// </summary>
        private DataSet m_billData;
        private string m_tableNumber;
        /// <summary>
        /// Sub-bill models reused by getSubBill so that each header id maps to one object; an entry
        /// leaves the cache when its sub-bill closes or is removed.
        /// </summary>
        private List<SubBillModel> subBillsCache = new List<SubBillModel>();
        /// <summary>
        /// Set only by a successful closeBill; ensureNotClosed reads it to refuse edits afterwards.
        /// </summary>
        private bool m_Closed = false;
        /// <summary>
        /// Header id of the pending bill; 0 until read from a row or assigned by saveData.
        /// </summary>
        private int m_headerId = 0;

        /// <summary>
        /// Returns the new header id, or -1 when a single-bill payment is found insufficient. With
        /// closeAll the payment is checked against the pending total of all the table's bills
        /// instead. Calling it on a closed bill throws SefException.
        /// </summary>
        public int closeBill(Payment p,bool closeAll=false)
        {
            if (!isClosed())
            {
                // The waitress check runs before any payment check, so a wrong user is refused
                // whatever the payment.
                checkWaitressLockForPayment();
                p.setTableNumber(getTableNumber());
                if (!closeAll)
                {
                    try
                    {
                        // Any exception from this check is turned into a message and a -1 result,
                        // so callers must test the return value.
                        PaymentFactory.checkPaymentIsEnough(p, this);
                    }
                    catch (Exception e)
                    {
                        MsgBox.Show(i18n.i18n.t("Bu Pusulanın Ödemesi Alınamadı."));
                        m_Closed = false;
                        return -1;
                    }
                }
                else
                {
                    // Unlike the single-bill branch, a failing check here is not caught and
                    // propagates to the caller.
                    PaymentFactory.checkPaymentAllIsEnough(p, DataService.get().getPendingAllBillTotal(m_tableNumber));
                }

                // The DataService lock is held for the whole transaction, so other code taking the
                // same lock waits until commit or rollback.
                lock (DataService.get().getLock())
                {
                    DataService.get().BeginTransaction();
                    try
                    {
                        // Clearing the pre-discount inside the transaction means a rollback
                        // restores it together with the open bill.
                        DataService.get().setPreDiscount(getTableNumber(), "");

                        int headerId = DataService.get().closeNormalBill(getTableNumber());

                        // Copies the table's named value FORMAL_PRINT_ID_<table> into the new
                        // header's FormalBillId, then empties that value so the next bill on the
                        // table starts without it.
                        if (FeatureManager.getInstance().isAskFormalBillIdEnabled())
                        {
                            DataService.get().executeSql("update BillHeader set " +
                                                         "FormalBillId=(select [value] from [Value] where name = 'FORMAL_PRINT_ID_'+BillHeader.TableNumber) " +
                                                         "where Id=@par1", headerId);
                            DataService.get().setNamedValue("FORMAL_PRINT_ID_" + getTableNumber(), "");
                        }


                        PaymentFactory.savePayment(m_headerId, getTableNumber(), p);
                        DataService.get().CommitTransaction();

                        // Assigned only after the commit, so a rolled-back close leaves the old
                        // header id and m_Closed false.
                        m_headerId = headerId;

                        m_Closed = true;
                        
                    }
                    catch (FiscalError e)
                    {
                        DataService.get().RollbackTransaction();
                        throw e;
                    }
                    catch (DateLockException e)
                    {
                        DataService.get().RollbackTransaction();
                        throw e;
                    }
                    catch (TableNotOccupiedException e)
                    {
                        DataService.get().RollbackTransaction();
                        throw new SefException(e.Message);
                    }
                    catch (Exception ex)
                    {
                        DataService.get().RollbackTransaction();
                        throw new SefException("Bir hata pusula kapatilamadi:" + ex.Message);
                    }
                }
            }
            else
                throw new SefException("Bu pusula zaten kapali.");
            
            return m_headerId;
        }

        public void checkWaitressLockForPayment()
        {
            // Nothing is checked unless the payment lock feature is on; an admin login or a bill
            // with no open rows also passes. Otherwise the logged-in user name must equal the
            // row's UserName exactly (ordinal, case-sensitive), or SefException is thrown.
            if (FeatureManager.getInstance().isWaitressPaymentLockEnabled())
            {
                if(PermissionModel.getInstance().getIsAdminLogged())
                {
                    return;
                }
                // The first row's user is taken as the waitress; when the main bill is empty the
                // open sub-bills' rows are used.
                DataTable orders = getData(false).Tables[0].Rows.Count > 0 ? getData(false).Tables[0] : getAllDataExcludeClosedBills().Tables[0];
                if (orders.Rows.Count == 0)
                    return;
                string waitressName = DataService.getString(orders.Rows[0]["UserName"]);
                if(!LoginModel.getUserName().Equals(waitressName))
                {
                    throw new SefException("Bu masanın ödemesini sadece şu garson alabilir: "+waitressName);
                }
            }
        }

        /// <summary>
        /// Returns the cached model whose bill number equals headerId, or builds one and caches it,
        /// so repeated calls share state.
        /// </summary>
        public SubBillModel getSubBill(int headerId)
        {
            foreach(SubBillModel subBill in subBillsCache)
            {
                if (subBill.getBillNumber() == headerId)
                    return subBill;
            }
            SubBillModel subBillModel=new SubBillModel(this,headerId);
            subBillsCache.Add(subBillModel); 
            return subBillModel;
        }

        public DataSet getSubBillList()
        {
            DataSet allBills = DataService.get().getSubBills(getTableNumber());

            return allBills;
        }

        /// <summary>
        /// The cache is returned unless it is null or okcIslem is true; okcIslem forces a reload.
        /// The OKC queries are used only when that feature is on and okcIslem is true. After
        /// loading, m_headerId becomes the first non-zero HeaderId; all-zero rows leave it 0, an
        /// empty result leaves it unchanged, and a DBNull HeaderId makes int.Parse throw.
        /// </summary>
        public DataSet getData(bool okcIslem=false)
        {
            if (m_billData == null|okcIslem)
            {
                if (FeatureManager.getInstance().isOKCInvoiceNameUsedEnabled()&okcIslem)
                {
                    // The "PAKETÇİ" table is loaded by the current header id, so m_headerId must
                    // already be set for it; every other table is loaded by its number.
                    if (m_tableNumber == "PAKETÇİ") 
                        m_billData = DataService.get().getPendingBillOKCHeaderId(m_headerId);
                    else
                        m_billData = DataService.get().getPendingBillOKC(m_tableNumber);
                    
                }
                else
                {
                    if (m_tableNumber == "PAKETÇİ") 
                        m_billData = DataService.get().getPendingBillHeaderId(m_headerId);
                    else
                        m_billData = DataService.get().getPendingBill(m_tableNumber);
                }
                if (m_billData.Tables[0].Rows.Count > 0)
                {
                    foreach(DataRow row in m_billData.Tables[0].Rows)
                    {
                        m_headerId = int.Parse (row["HeaderId"].ToString());
                        if (m_headerId != 0)
                        {
                            break;
                        }
                    }
                }
            }
            return m_billData;
        }

        public DataSet getDataRefresh()
        {
             // Always reloads by table number, without the "PAKETÇİ" or OKC branches, and then
             // updates m_headerId the same way as getData.
             m_billData = DataService.get().getPendingBill(m_tableNumber);
                if (m_billData.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in m_billData.Tables[0].Rows)
                    {
                        m_headerId = int.Parse(row["HeaderId"].ToString());
                        if (m_headerId != 0)
                        {
                            break;
                        }
                    }
                }
            return m_billData;
        }

        public string getTableNumber()
        {
            return m_tableNumber;
        }

        public decimal getTotal()
        {
            // Reads the cached rows from getData, so unsaved edits, such as a transferred
            // quantity, are already included.
            return new DataRowSummaryCalculator(getData(), "Price").getMultiplicationTotalWith("Quantity");
        }

        public void saveData()
        {
            // Nothing is saved before any rows have been loaded.
            if (m_billData == null)
                return;
            // Rows that exist without a header get one from DataService, and it is stamped into
            // every cached row before the save.
            if (getHeaderId() == 0 && m_billData.Tables[0].Rows.Count > 0)
            {
                m_headerId = DataService.get().getBillHeaderId(getTableNumber(),null,false,0);
                for (int i = 0; i < m_billData.Tables[0].Rows.Count; i++)
                {
                    m_billData.Tables[0].Rows[i]["HeaderId"] = getHeaderId();
                }
            }
            // A fresh GUID string is passed on every call.
            DataSet changes = DataService.get().savePendingBill(m_billData, getHeaderId(), Guid.NewGuid().ToString("N"));
            dortarel.Pos.CashReg.izBirak(getTableNumber());
            DataTable removeSyncTable = changes.Tables[0];
            // A DataTable can belong to only one DataSet, so it is removed from the returned set
            // before being added to the cache; afterwards later reads see the saved rows.
            changes.Tables.Remove(removeSyncTable);
            m_billData.Tables.Clear();
            m_billData.Tables.Add(removeSyncTable);
            // An empty bill after saving also drops the table's stored pre-discount.
            if (m_billData.Tables[0].Rows.Count == 0)
            {
                DataService.get().setPreDiscount(getTableNumber(),"");
            }
        }

        public void setTableNumber(string tableNo)
        {
            this.m_tableNumber = tableNo;
        }

        public void removeOrder(DataRow dataRow)
        {
            ensureNotClosed();
            // Delete removes a newly added row at once and marks other rows as deleted, which the
            // next saveData writes.
            dataRow.Delete();
        }

        public SubBillModel newSubBill()
        {
            ensureNotClosed();
            // A new sub-bill starts with header id 0 and is cached right away.
            SubBillModel subBill = new SubBillModel(this,0);
            subBillsCache.Add(subBill);
            return subBill;
        }

        public void ensureNotClosed()
        {
            if (isClosed())
                throw new SefException("Pusula kapali iken bu operasyon gerçekleştirilemez.");
        }

        public decimal getSubBillsTotalExcludeClosed()
        {
            decimal r=0;
            // Reloads the sub-bill list on every call and adds the totals of the open sub-bills
            // only; HeaderId is cast directly, so the column must hold an int.
            foreach(DataRow row in getSubBillList().Tables[0].Rows)
            {
                int headerId=(int)row["HeaderId"];
                if(!getSubBill(headerId).isClosed())
                r += getSubBill(headerId).getTotal();
            }
            return r;
        }

        public DataSet getAllDataExcludeClosedBills()
        {
            // Builds a new set from this bill and every open sub-bill; closed ones are skipped in
            // mergeBillData. Each listed sub-bill is fetched through getSubBill, so missing models
            // are created and cached as a side effect.
            DataSet allData = Data.Order.createNewDataSet();
            mergeBillData(allData, this);
            foreach (DataRow row in getSubBillList().Tables[0].Rows)
            {
                int headerId = (int)row["HeaderId"];
                SubBillModel billModel = getSubBill(headerId);
                mergeBillData(allData, billModel);
            }
            return allData;
        }

        private void mergeBillData(DataSet allData,IBillModel billModel)
        {
            // The model is cast to HasOrderData, so every model passed here must implement it; a
            // model whose getData returns null adds nothing.
            if(!billModel.isClosed())
            {
                if(((HasOrderData)billModel).getData(false)!=null)
                    DataSetMerger.merge(allData, ((HasOrderData)billModel).getData(false));
            }
        }

        public bool isClosed()
        {
            return m_Closed;
        }

        public string getBillNumber()
        {
            // The main bill has no number of its own and returns an empty string.
            return "";
        }

        public decimal getBillTotalWithSubBills()
        {
            return getTotal() + getSubBillsTotalExcludeClosed();
        }

        public void setPreDiscount(string discount)
        {
            // Requires the discount permission, else throws "Yetkiniz yok". Any broken limit
            // throws SefException and nothing is stored.
            if (LoginModel.getPermissonModel().hasPermissonFor(lordetra.Model.Permissions.IskontoYapma))
            {
                object discountLimit = DataService.get().getDiscountLimit();
                // The limit text ";" means no limit, and the discount is stored as typed.
                if (discountLimit.ToString() != ";")
                {
                    decimal amount = 0;
                    DiscountMods discountMods = DiscountMods.byAmount;
                    // The first part is the maximum percent and the second the maximum amount; a
                    // zero part switches that limit off.
                    var limit = discountLimit.ToString().Split(';');
                    decimal priceRatio = DataService.getDecimal(limit[0], 0);
                    decimal priceAmount = DataService.getDecimal(limit[1], 0);

                    // A null or empty discount leaves amount 0 in amount mode.
                    if (!string.IsNullOrEmpty(discount))
                    {
                        if (discount.Contains('%'))
                        {
                            discountMods = DiscountMods.byRatio;
                            // The '%' sign may stand before or after the number; e.g. "%10" gives 10.
                            amount = DataService.getDecimal(discount.Replace("%", ""), 0);
                        }
                        else
                            amount = DataService.getDecimal(discount, 0);
                    }
                    // When both limit parts are zero, neither branch of either mode runs and
                    // nothing is stored, with no exception.
                    if (discountMods == DiscountMods.byRatio)
                    {
                        // Both limits: e.g. total 200, "%10", limits "15;25": 10 is within 15 and
                        // 200/100*10 = 20 is within 25, so "%10" is stored.
                        if (priceRatio > 0 && priceAmount > 0)
                        {
                            if (amount <= priceRatio)
                            {
                                if ((getTotal() / 100 * amount) <= priceAmount)
                                {
                                    DataService.get().setPreDiscount(getTableNumber(), discount);
                                }
                                else
                                    throw new SefException(priceAmount.ToString("#.##") + " TL den fazla indirim yapamazsınız.");
                            }
                            else
                                throw new SefException("% " + priceRatio.ToString("#.##") + " oranından fazla indirim yapamazsınız.");
                        }
                        else if (priceRatio > 0 && priceAmount == 0)
                        {
                            // Only a percent limit: the typed percent is compared and stored as
                            // typed.
                            if (amount <= priceRatio)
                            {
                                DataService.get().setPreDiscount(getTableNumber(), discount);
                            }
                            else
                                throw new SefException("% " + priceRatio.ToString("#.##") + " oranından fazla indirim yapamazsınız.");
                        }
                        else if (priceRatio == 0 && priceAmount > 0)
                        {
                            // Only an amount limit: the percent is turned into money and stored as
                            // a plain amount, e.g. "%10" on 200 stores 20.
                            decimal result = (getTotal() * amount / 100);

                            if (result <= priceAmount)
                            {
                                DataService.get().setPreDiscount(getTableNumber(), (result).ToString());
                            }
                            else
                                throw new SefException(priceAmount.ToString("#.##") + " TL den fazla indirim yapamazsınız.");
                        }
                    }
                    else
                    {
                        // Amount mode converts the amount into a percent of getTotal, e.g. 30 on a
                        // total of 200 gives 15; a total of zero makes this division throw
                        // DivideByZeroException.
                        decimal result = ((amount / getTotal()) * 100);

                        if (priceRatio > 0 && priceAmount > 0)
                        {
                            if (result <= priceRatio)
                            {
                                if (amount <= priceAmount)
                                {
                                    // The converted percent is stored with a leading '%', so the
                                    // stored text differs from the typed amount.
                                    DataService.get().setPreDiscount(getTableNumber(), "%" + (result));
                                }
                                else
                                    throw new SefException(priceAmount.ToString("#.##") + " TL den fazla indirim yapamazsınız.");
                            }
                            else
                                throw new SefException("% " + priceRatio.ToString("#.##") + " oranından fazla indirim yapamazsınız.");
                        }

                        else if (priceRatio > 0 && priceAmount == 0)
                        {
                            if (result <= priceRatio)
                            {
                                DataService.get().setPreDiscount(getTableNumber(), "%" + (result));
                            }
                            else
                                throw new SefException("% " + priceRatio.ToString("#.##") + " oranından fazla indirim yapamazsınız.");
                        }
                        else if (priceRatio == 0 && priceAmount > 0)
                        {
                            // Only an amount limit: the typed text is stored unchanged.
                            if (amount <= priceAmount)
                            {
                                DataService.get().setPreDiscount(getTableNumber(), discount);
                            }
                            else
                                throw new SefException(priceAmount.ToString("#.##") + " TL den fazla indirim yapamazsınız.");
                        }
                    }
                }
                else
                {
                    DataService.get().setPreDiscount(getTableNumber(), discount);
                }
            }
            else
                throw new SefException("Yetkiniz yok");
        }

        public string getPreDiscount()
        {
            return DataService.get().getPreDiscount(getTableNumber());
        }

        /// <summary>
        /// Prepayment Discount values are summed first. A percent discount is applied to the total
        /// minus, when the feature is on, the couvert, rounded to 2 places; e.g. total 200, "%10",
        /// couvert 20, prepayment 5 gives 20 - 2 - 5 = 13. A fixed discount is returned minus the
        /// prepayment without rounding.
        /// </summary>
        public decimal getCalculatedPreDiscountAmount()
        {
            decimal prepayment = 0;
            var prepaymentdata = DataService.get().getPrePaymentData(getTableNumber());

            if (prepaymentdata != null)
            {
                foreach (DataRow row in prepaymentdata.Tables[0].Rows)
                {
                    prepayment += Convert.ToDecimal(row["Discount"]);
                }
            }

            string discountFormat = getPreDiscount();
            // Returns before the prepayment is subtracted, so prepayments alone never produce a
            // discount value.
            if (string.IsNullOrEmpty(discountFormat))
                return 0;
            if (discountFormat.Contains('%'))
            {
                discountFormat = discountFormat.Replace("%", "");
                var couvert = new Decimal();

                if (FeatureManager.getInstance().IncludeCouvertAfterDiscount())
                    couvert = KuverManager.getInstance().getKuverAmount(this);

                return Math.Round((getTotal() * DataService.StringToDecimal(discountFormat) / 100) - (couvert * DataService.StringToDecimal(discountFormat) / 100), 2) - prepayment;
            }
            else
            {
                return (DataService.StringToDecimal(discountFormat) - prepayment);
            }
        }

        public int getHeaderId()
        {
            return m_headerId;
        }

        internal bool hasItem(bool searchSubItems)
        {
            // With searchSubItems, any row in getSubBillList also counts.
            if (getData() != null)
            {
                if (getData().Tables[0].Rows.Count > 0)
                    return true;
                if (searchSubItems)
                    if (getSubBillList().Tables[0].Rows.Count > 0)
                        return true;
            }
            return false;
        }

        internal void removeSubBillFromCache(SubBillModel subBillModel)
        {
            subBillsCache.Remove(subBillModel);
        }

        public void setData(DataSet data)
        {
            // The given set becomes the cache as it is. An empty set leaves the table number and
            // header id unchanged; otherwise the table comes from the first row and the header
            // from the first non-zero HeaderId.
            m_billData = data;
            if (data.Tables[0].Rows.Count > 0)
            {
                setTableNumber(data.Tables[0].Rows[0]["TableNumber"].ToString());
                foreach (DataRow row in m_billData.Tables[0].Rows)
                {
                    m_headerId = int.Parse(row["HeaderId"].ToString());
                    if (m_headerId != 0)
                    {
                        break;
                    }
                }
            }
        }

        public void _setData(DataSet data)
        {
            setData(data);
        }

        public void moveToSub(SubBillModel sub, int rowIndex)
        {
            // rowIndex indexes getData().Tables[0].Rows, which still holds rows marked as deleted.
            DataRow dataRow = getData().Tables[0].Rows[rowIndex];
            sub.add(dataRow);
            removeOrder(dataRow);
        }

        internal void notifySubBillClosed(SubBillModel subBillModel)
        {
            // After removal, getSubBill builds a new model for that header on its next call.
            subBillsCache.Remove(subBillModel);
        }

        /// <summary>
        /// Example: quantity 3 and p 1: the row is set to 1 and unsynced, handed to sub.add, then
        /// reset to 2 with IsUpdated and its old sync flag. When p covers the whole quantity the
        /// row is moved and deleted here; a move of 0.001 or less does nothing.
        /// </summary>
        public void transferTo(DataRow dataRow, decimal p, SubBillModel sub)
        {
            ensureNotClosed();
            decimal qty = DataService.getDecimal(dataRow["Quantity"]);
            bool isSynced = DataService.getBoolean(dataRow["IsSynced"]);
            decimal moveQty = Math.Min(qty,p);
            if(moveQty>0.001m)
            {
                dataRow["Quantity"] = moveQty;
                dataRow["IsSynced"] = false;
                sub.add(dataRow);
                if (qty - moveQty > 0.001m)
                {
                    dataRow["Quantity"] = qty-moveQty;
                    dataRow["IsUpdated"] = true;
                    dataRow["IsSynced"] = isSynced;
                }
                else
                {
                    removeOrder(dataRow);
                }
            }
         }

        public decimal cancelOrder(DataRow dataRow,string reason,bool cancelAll)
        {
            decimal currentQty = DataService.getDecimal(dataRow["Quantity"]);
            if (currentQty > 0)
            {
                // 19 / 10.0m is 1.9: a quantity below it, such as 1.5 kg, is cancelled whole; from
                // 1.9 up one unit is cancelled, or everything when cancelAll asks for 9999, which
                // the other overload caps at the row quantity.
                if (currentQty < 19 / 10.0m)
                    return cancelOrder(dataRow, currentQty, reason);
                else
                    return cancelOrder(dataRow, cancelAll ? 9999 : 1, reason);
            }
            else
            {
                // Zero and negative quantities take this branch; a quantity of 0 cancels nothing
                // and returns 0.
                if (currentQty > -19 / 10.0m)
                    return cancelOrder(dataRow, currentQty, reason);
                else
                    return cancelOrder(dataRow, cancelAll ? 9999 : 1, reason);
            }
        }

        public decimal cancelOrder(DataRow dataRow, decimal p,string reason)
        {
            ensureNotClosed();
            decimal qty = DataService.getDecimal(dataRow["Quantity"]);

            if (qty > 0)
            {
                decimal moveQty = Math.Min(qty, p);
                if (moveQty > 0.001m)
                {
                    // The row briefly holds the cancelled quantity so the deletion log and the
                    // receipt cancel record only that part, then it gets the remainder or is
                    // deleted.
                    dataRow["Quantity"] = moveQty;
                    DataService.get().logOrderDeletion(dataRow, LoginModel.getUserName(), reason,"",0);
                    // Rows cancelled with exactly this reason text skip the receipt cancel call.
                    if (reason != "El temrinalinden yapıldı")
                        dortarel.Pos.CashReg.cancelBelge(this, dataRow, reason);
                    if (qty - moveQty > 0.001m)
                    {
                        dataRow["Quantity"] = qty - moveQty;
                    }
                    else
                    {
                        dataRow.Delete();
                    }
                    saveData();
                    return moveQty;
                }
            }
            else
            {
                // Negative rows: p is forced negative and Math.Max picks the amount nearer zero,
                // e.g. quantity -3 and p 1 cancel -1 and leave -2; this branch never calls the
                // receipt cancel.
                p = Math.Abs(p) * -1;
                decimal moveQty = Math.Max(qty, p);
                if (-moveQty > 0.001m)
                {
                    dataRow["Quantity"] = moveQty;
                    DataService.get().logOrderDeletion(dataRow, LoginModel.getUserName(), reason,"",0);
                    if (qty - moveQty < -0.001m)
                    {
                        dataRow["Quantity"] = qty - moveQty;
                    }
                    else
                    {
                        dataRow.Delete();
                    }
                    saveData();
                    return moveQty;
                }
            }
            return 0;
        }

        public DataRow addOrder(DataRow dataRow)
        {
            ensureNotClosed();
            DataRow newRow = DataService.addRow(getData().Tables[0], dataRow);
            // The new row gets the current header id, which is 0 until saveData assigns one.
            newRow["HeaderId"] = m_headerId;
            return newRow;
        }

        public bool setOrderState(int[] ids,int orderState)
        {
            // Saves after each id; the first id with no matching row returns false, with the
            // earlier ids already saved. The id is put straight into the Select filter.
            foreach(int id in ids)
            {
                DataRow[] m_rows = getData().Tables[0].Select("Id=" + id);
                if (m_rows.Length == 0)
                    return false;
                m_rows[0]["OrderState"] = orderState;
                saveData();
            }
            return true;
        }

        public void applyAutoDiscount()
        {
            // Skips percent discounts and any computed discount above 0.99. Otherwise the total
            // rounded to 2 places is rounded by the feature setting and the difference is stored
            // through setPreDiscount, so its permission and limit checks apply; e.g. 123.45
            // rounded to 123 stores ".45", as "#.##" drops the leading zero.
            string discount = getPreDiscount();
            discount = discount == null ? "" : discount;
            if (discount.Contains('%'))
                return;

            if (getCalculatedPreDiscountAmount() > 0.99m)
                return;
      
            decimal decimalValue=Math.Round(getTotal(), 2);
            decimal roundValue = FeatureManager.getInstance().applyAutoRound(decimalValue);
            decimal autoDiscountAmount = decimalValue - roundValue;

            if (autoDiscountAmount >= 0.01m)
            {
                setPreDiscount(autoDiscountAmount.ToString("#.##"));
            }
        }
    }
}
