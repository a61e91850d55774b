/*
 * Front for application settings: users, table groups, permissions and many single values. Values
 * go to one of two stores: DataService.getLocalSettings() for items such as the invoice printer,
 * button size, POS parameter and computer name, and the named values of DataService.get() for the
 * rest, such as cover charge, barcode patterns, SMS settings and reservation times. The user list
 * is cached per instance and checked before saving. Table-group settings are parsed from each
 * group's JSON Settings column and cached statically.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using lordetra.Data;

namespace lordetra.Model {
    /// <summary>
    /// Deserialized from a table group's Settings JSON. A fresh instance has askAccount false and
    /// defaultItems null.
    /// </summary>
    public class TableGroupSettings {
        public bool askAccount;
        public List<string> defaultItems;
    }

    public  class SettingsModel : BaseModel {
        private DataSet data;
        /// <summary>
        /// Settings keyed by group name. The dictionary is built on the first lookup and is not
        /// rebuilt after that.
        /// </summary>
        private static Dictionary<string, TableGroupSettings> ts;

        public DataSet getUsers() {
            if(data == null)
                data = DataService.get().getUsers();
            return data;
        }

        /// <summary>
        /// Works on the cached data, so getUsers must have been called first. Deleted rows are
        /// skipped. Every other row gets Role User and IsSynced/IsUpdated false when those are
        /// empty, and a row with UserName Admin must exist. Any check that fails throws before
        /// saveUsers is reached.
        /// </summary>
        public void saveUsers() {
            var passKeys = new List<string>();
            bool adminFound = false;
            foreach(DataRow row in data.Tables[0].Rows) {
                if(row.RowState == DataRowState.Deleted) continue;
                if("Admin".Equals(row["UserName"].ToString())) {
                    adminFound = true;
                }
                if(string.IsNullOrEmpty(row["Role"].ToString()))
                    row["Role"] = "User";
                if(string.IsNullOrEmpty(row["IsSynced"].ToString()))
                    row["IsSynced"] = false;
                if(string.IsNullOrEmpty(row["IsUpdated"].ToString()))
                    row["IsUpdated"] = false;
                // Passwords are compared as strings across all rows that are not deleted. Two rows
                // with the same value, including two empty ones, throw InvalidConstraintException.
                if(passKeys.IndexOf(row["Password"].ToString()) == -1) {
                    passKeys.Add(row["Password"].ToString());

                }
                else throw new InvalidConstraintException("Aynı giriş anahtarı birden fazla kullanıcıya atanmış. Lütfen giriş anahtarlarını her kullanıcı için farklı olacak  şekilde düzenleyiniz.");
            }
            if(!adminFound)
                throw new InvalidOperationException("Admin kullanıcısı tanımlı olmalıdır.");
            DataService.get().saveUsers(data);
        }

        public static DataSet getTableGroups() {
            return DataService.get().getTableGroups();
        }

        public void saveTableGroups(DataSet dataset) {
            DataService.get().saveTableGroups(dataset);
        }

        public void setGarsonSor(bool p) {
            DataService.getLocalSettings().setGarsonSor(p);
        }

        public static bool getGarsonSor() {
            return DataService.getLocalSettings().getGarsonSor();
        }

        public void setKuverTutari(decimal p) {
            DataService.get().setNamedValue("kuverTutari", p.ToString());
        }

        public void setKuverAciklamasi(string p) {
            DataService.get().setNamedValue("kuverAciklamasi", p);
        }

        public void setFaturaYazicisi(string faturaYaziciAdi) {
            DataService.getLocalSettings().setValue("FaturaYazicisi", faturaYaziciAdi);
        }

        public static string getFaturaYazicisi() {
            return DataService.getLocalSettings().getValue("FaturaYazicisi", "");
        }

        public static int getButtonBoyut() {
            // The stored text is parsed with a default of 1. A negative result also becomes 1,
            // while 0 is kept: "-3" gives 1 and "0" gives 0.
            string v = DataService.getLocalSettings().getValue("defaultButtonSize", "1");
            int n= DataService.int_TryParse(v, 1);
            if(n < 0) n = 1;
            return n;
        }

        public void setButtonBoyut(int p) {
            DataService.getLocalSettings().setValue("defaultButtonSize", p.ToString());
        }

        internal void setBarcodePatterns(string p) {
            DataService.get().setNamedValue("BarcodePatterns", p);
        }

        internal string getBarcodePatterns() {
            string s = DataService.get().getNamedValue("BarcodePatterns");
            if(string.IsNullOrEmpty(s))
                s = "27BBBBBGGGGGC";
            return s;
        }

        internal DataTable getPermissions(string userName) {
            // When no stored table exists, the default permission table is returned as it is.
            // Otherwise the defaults are merged into the stored table.
            DataTable database = DataService.get().getPermissionData(userName);
            if(database == null) {
                database = PermissionModel.getDefaultPermissonData(userName);
            } else {
                //New features are added and default data is changed
                PermissionModel.updatePermissonData(database, PermissionModel.getDefaultPermissonData(userName));
            }
            return database;
        }

        internal void savePermissions(string userName, DataTable permissonData) {
            DataService.get().savePermissonData(permissonData, userName);
        }

        public void setPosParam(string p) {
            DataService.getLocalSettings().setValue("PosParam", p);
        }

        public static string getPosParam() {
            return DataService.getLocalSettings().getValue("PosParam", "COM1");
        }

        public void setProductNameListStyle(int p) {
            DataService.get().setNamedValue("ProductNameListStyle", p.ToString());
        }

        public static int getProductNameListStyle() {
            return DataService.getInt( DataService.get().getNamedValue("ProductNameListStyle"), 0);
        }

        public static bool isAccountSelectActive(string seciliMasaGroup) {
            // Goes through getTableGroupSettings, so an unknown or null group gives false.
            return getTableGroupSettings(seciliMasaGroup).askAccount;
        }

        public static TableGroupSettings getTableGroupSettings(string seciliMasaGroup) {
            if(ts == null) {
                ts=new Dictionary<string, TableGroupSettings>();
                var dt = getTableGroups().Tables[0];
                foreach(DataRow row in dt.Rows) {
                    // A group whose Settings JSON gives null gets a default instance. Two groups
                    // with the same Name would make Dictionary.Add throw.
                    var st = (TableGroupSettings)DataService.fromJson(row["Settings"], typeof(TableGroupSettings));
                    if(st == null) {
                        st = new TableGroupSettings();
                    }
                    ts.Add(DataService.getString(row["Name"]), st);
                }
            }
            if(seciliMasaGroup != null && ts.ContainsKey(seciliMasaGroup)) {
                return ts[seciliMasaGroup];
            }
            // A new default instance is returned for each call, not cached, so changes to it are
            // not kept.
            return new TableGroupSettings();
        }

        public void setComputerName(string p) {
            DataService.getLocalSettings().setValue("ComputerName", p);
        }

        public static string getComputerName() {
            return DataService.get().getComputerName();
        }

        public void setSmsSettings( bool sendSms, string userCode, string password, string messageHeader, string messageBody) { 
            DataService.get().setNamedValue("sendSms", sendSms.ToString());
            DataService.get().setNamedValue("userCode", userCode??"");
            // The password is stored as Base64 of its UTF-8 bytes and getSmsSettings reverses
            // this. A null or empty password is stored as an empty string.
            DataService.get().setNamedValue("password",string.IsNullOrEmpty(password)?"": Convert.ToBase64String(Encoding.UTF8.GetBytes(password)));
            DataService.get().setNamedValue("messageHeader", messageHeader??"");
            // A null body is replaced by the same default template that getSmsSettings falls back
            // to.
            DataService.get().setNamedValue("messageBody", messageBody?? "Sayın {0} {1} tarihine {2} saatleri arasında rezervasyonunuz oluşturulmuştur.");
        }

        public void setRestaurantStatus(DateTime morning, DateTime noon, DateTime evening, string resTime = "30") {
            // The times are stored as long-time strings in the current culture. resTime is stored
            // exactly as given.
            DataService.get().setNamedValue("morning", morning.ToLongTimeString());
            DataService.get().setNamedValue("noon", noon.ToLongTimeString());
            DataService.get().setNamedValue("evening", evening.ToLongTimeString());
            DataService.get().setNamedValue("ResWarningTime", resTime);
        }

        public static string[] getRestaurantStatus() {
            // Returns morning, noon, evening and ResWarningTime in that order, each with its own
            // default when unset.
            return new string[] { DataService.get().getNamedValueDef("morning", "08:00:00"),
                                 DataService.get().getNamedValueDef("noon", "12:00:00"),
                                 DataService.get().getNamedValueDef("evening", "18:00:00"),
                                 DataService.get().getNamedValueDef("ResWarningTime", "30") };
        }

        public static string[] getSmsSettings() {
            // The stored password is decoded only when it is non-empty. The returned array's order
            // is sendSms, userCode, decoded password, messageHeader, messageBody.
            string password = "";
            if (!string.IsNullOrEmpty(DataService.get().getNamedValueDef("password", "")))
                password =Encoding.UTF8.GetString( Convert.FromBase64String(DataService.get().getNamedValueDef("password", "")));
            return new string[] { DataService.get().getNamedValueDef("sendSms", "False") ,
                                  DataService.get().getNamedValueDef("userCode", ""),
                                  password,
                                   DataService.get().getNamedValueDef("messageHeader", "Rezervasyon"),
                                  DataService.get().getNamedValueDef("messageBody", "Sayın {0} {1} tarihine {2} saatleri arasında rezervasyonunuz oluşturulmuştur.")};
        }
    }
}
