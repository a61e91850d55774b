/*
 * Moves a sub-bill's order rows into a new sub-bill on another table. setSourceBill, setSubBill
 * and setTargetTableNumber must be called before Execute. The copies are saved on the target
 * first, then the source rows are deleted and saved, and the sub-bill is removed from the source
 * bill's cache.
 */
using System;
using System.Data;
using lordetra.Data;

namespace lordetra.Model {
    public class SubBillTableChanger {
        private BillModel sourceBill;
        private SubBillModel subBill;
        private string targetTableNumber;

        public void Execute() {
            BillModel targetBill = new BillModel();
            targetBill.setTableNumber(targetTableNumber);
            SubBillModel targetSubBill = targetBill.newSubBill();
            foreach(DataRow r in subBill.getData().Tables[0].Rows) {
                // IsSynced is reset on the source row before copying, so the copy carries false.
                r["IsSynced"] = false;
                targetSubBill.add(r);
                // The last added row is the copy just made, and its Comment records the source
                // table, user and time.
                targetSubBill.getData().Tables[0].Rows[targetSubBill.getData().Tables[0].Rows.Count - 1]["Comment"] = subBill.getTableNumber() +"/"+ LoginModel.getUserName()+"/"+DateTime.Now.ToShortTimeString();
            }
            targetSubBill.saveData();
            for(int i=0; i<subBill.getData().Tables[0].Rows.Count; i++) {
                // For rows loaded from the database, Delete only marks them Deleted, so Count
                // stays the same and the index loop reaches every row.
                subBill.deleteOrder(subBill.getData().Tables[0].Rows[i]);
            }
            subBill.saveData();
            sourceBill.removeSubBillFromCache(subBill);
        }

        public void setSourceBill(BillModel bill) {
            this.sourceBill = bill;
        }

        public void setSubBill(SubBillModel sub) {
            this.subBill = sub;
        }

        public void setTargetTableNumber(string p) {
            targetTableNumber = p;
        }
    }
}
