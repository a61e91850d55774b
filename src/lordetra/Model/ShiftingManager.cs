/*
 * A single shared instance records shifts as rows in one cached DataSet. begin stamps the end time
 * on the newest shift, appends a new shift starting now and saves the whole set. The
 * previous-shift and current-shift strings are read from the last two rows, so row order is taken
 * as start order.
 */
using System;
using System.Data;
using lordetra.Data;

namespace lordetra.Model {
    public class ShiftingManager {
        private static ShiftingManager instance;
        private DataSet data;

        public static ShiftingManager getInstance() {
            if(instance == null)
                instance = new ShiftingManager();
            return instance;
        }

        public void begin() {
            if(getCount()>0) {
                DataRow newest = getData().Tables[0].Rows[getCount() - 1];
                // Times are written with DateTime.Now.ToString() in the current culture's format
                // and read back through DataService.StringToDateTime.
                newest["Ends"] = DateTime.Now.ToString();
            }
            DataRow row = getData().Tables[0].NewRow();
            row["Starts"] = DateTime.Now.ToString();
            row["IsSynced"] = false;
            row["IsUpdated"] = false;
            getData().Tables[0].Rows.Add(row);
            DataService.get().saveShifts(getData());
        }

        public int getCount() {
            return getData().Tables[0].Rows.Count;
        }

        public DataSet getData() {
            if(data == null) {
                data = DataService.get().getShifts();
                // The load result is checked for null, and only then is a table built locally.
                if(data == null) {
                    // Falls back to an empty table with the Starts, Ends, IsSynced and IsUpdated
                    // columns that begin() writes.
                    data = new DataSet();
                    data.Tables.Add(new DataTable());
                    data.Tables[0].Columns.Add("Starts", typeof(DateTime));
                    data.Tables[0].Columns.Add("Ends", typeof(DateTime));
                    data.Tables[0].Columns.Add("IsSynced", typeof(bool));
                    data.Tables[0].Columns.Add("IsUpdated", typeof(bool));
                }
            }
            return data;
        }

        public string getPreviousShift() {
            // Needs at least two rows. The second-to-last row is the previous shift, whose Ends
            // was set by the begin call that followed it; with fewer rows " - " is returned.
            if(getCount() > 1) {
                var d1 = DataService.StringToDateTime(getData().Tables[0].Rows[getCount()-2]["Starts"].ToString());
                var d2 = DataService.StringToDateTime(getData().Tables[0].Rows[getCount() - 2]["Ends"].ToString());
                return d1.ToShortTimeString()+" - "+ d2.ToShortTimeString();
            } else return " - ";
        }

        public string getCurrentShift() {
            // The current shift is the last row, and only its start time is shown.
            if(getCount() > 0) {
                var d1 = DataService.StringToDateTime(getData().Tables[0].Rows[getCount() -1]["Starts"].ToString());
                return d1.ToShortTimeString();
            }
            else return " - ";
        }
    }
}
