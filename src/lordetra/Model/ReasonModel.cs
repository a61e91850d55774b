/*
 * A single shared instance serves reason lists filtered by key from one DataSet that is loaded
 * once from DataService. Each key's filtered copy is cached, and the last reason chosen for each
 * key is kept in memory only.
 */
using System.Collections.Generic;
using System.Data;
using lordetra.Data;

namespace lordetra.Model {
    public class ReasonModel {
        private static ReasonModel instance;

        private DataSet dt = null;
        private Dictionary<string, DataSet> list = new Dictionary<string, DataSet>();
        private Dictionary<string, string> lastSelections = new Dictionary<string, string>();

        public DataSet getStoredReasons(string key) {
            if(list.ContainsKey(key))
                return list[key];
            // The filter is applied to the shared DefaultView, and ToTable copies the visible rows
            // into a new DataSet stored under the key. Later calls for that key return this same
            // copy even after save, because save does not touch the cache.
            getAll().Tables[0].DefaultView.RowFilter = "Key='" + key + "'";
            DataSet d = new DataSet();
            d.Tables.Add(getAll().Tables[0].DefaultView.ToTable());
            d.AcceptChanges();
            list.Add(key, d);
            return d;
        }

        private DataSet getAll() {
            if(dt == null)
                dt = DataService.get().getReasons();
            return dt;
        }

        public void save(DataSet dataSet) {
            DataService.get().saveReasons(dataSet);
        }

        public static ReasonModel getInstance() {
            if(instance == null)
                instance = new ReasonModel();
            return instance;
        }

        public string getLastReasonSelection(string key) {
            if(lastSelections.ContainsKey(key))
                return lastSelections[key];
            // A key that has never been set gives an empty string.
            return "";
        }

        public void setLastSelectedReason(string key, string p) {
            lastSelections[key] = p;
        }
    }
}
