/*
 * Edits the deliverer list as a cached DataSet. getData loads it once; add, remove and findByName
 * work on its first table; saveData writes the cached set back. saveData passes the field as it
 * stands, so it needs getData (directly or through the other methods) to have run first.
 */
using System;
using System.Data;
using lordetra.Data;
using lordetra.Model;

namespace lordetra.Model.PhoneOrder
{
    public class DeliverersModel : BaseModel
    {
        private DataSet dataset_;

        public DataSet getData() {
            if (dataset_ == null)
            {
                dataset_ = DataService.get().getDeliverers();
            }
            return dataset_;
        }

        public void saveData(){
            DataService.get().saveDeliverers(dataset_);
        }

        public DataRow findByName(String p)
        {
            // Single quotes are doubled so a name containing an apostrophe stays inside the filter
            // literal. A null name searches for the empty string.
            DataRow[] rows = getData().Tables[0].Select("Name='" + (p ?? "").Replace("'", "''") + "'");
            if (rows.Length == 0) return null;
            return rows[0];
        }

        public void add(String p)
        {
            // Values fill the first two columns by position: 0, then the name.
            getData().Tables[0].Rows.Add(new Object[] { 0, p });
        }

        public void remove(String p)
        {
            DataRow row = findByName(p);
            if (row != null)
            {
                // Delete only marks an existing row, so the removal reaches storage on the next
                // saveData.
                row.Delete();
            }
        }
    }
}
