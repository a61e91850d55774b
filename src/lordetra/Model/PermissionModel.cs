/*
 * Holds one user's permission table and keeps the current one in a static singleton that
 * createInstance replaces. The table comes from DataService, or, when that gives null, from a
 * default with one row per Permissions value and an empty value. hasPermissonFor denies everything
 * when there is no user name and allows everything for "Admin". Otherwise it grants a permission
 * only when its row holds exactly "True", so default rows grant nothing.
 */
using System;
using System.Linq;
using lordetra.Data;
using System.Data;

namespace lordetra.Model
{
    public class PermissionModel
    {

        
        private DataTable data;
        private static PermissionModel instance;
        private string userName;

        /// <summary>
        /// With a null or empty user name both fields stay null, and hasPermissonFor then returns
        /// false before touching the table.
        /// </summary>
        public PermissionModel(String userName)
        {
            if (data == null)
                if (!String.IsNullOrEmpty (userName))
                {
                    this.userName = userName;
                    if (data == null)
                    {
                        data = DataService.get().getPermissionData(userName);
                        if (data == null)
                        {
                            data = getDefaultPermissonData(userName);
                        }
                    }

                }

        }

        public static void createInstance(string userName)
        {

            instance = new PermissionModel(userName);

        }

        public static DataTable getDefaultPermissonData(string userName)
        {
            DataTable dt = new DataTable("permissions");
            dt.Columns.Add(new DataColumn("UserName", typeof(String)));
            dt.Columns.Add(new DataColumn("PermissionName", typeof(String)));
            dt.Columns.Add(new DataColumn("PermissionValue", typeof(String)));
            foreach (Permissions p in GetEnumValues(typeof(Permissions)))
            {
                // intentionally not localize it
                dt.Rows.Add(new Object[] { userName, p.ToString(),  String.Empty});
            }
            return dt;
        }

        public static PermissionModel getInstance()
        {
            
            // If createInstance has not been called yet, a model with no user is made, and it
            // denies every permission.
            if (instance == null)
                    instance = new PermissionModel(null);
            return instance;
        }

        public Boolean getIsAdminLogged()
        {
            return "Admin".Equals(userName);
        }

        public bool hasPermissonFor(Permissions permissions)
        {
            if (String.IsNullOrEmpty(userName)) return false;
            else if (getIsAdminLogged()) return true;
            else 
            {
                // A missing row denies the permission, and only the first matching row is read.
                DataRow[] permisson = data.Select("PermissionName = '" + permissions.ToString() + "'");
                if (permisson.Length == 0) return false;
                return Boolean.TrueString.Equals(permisson[0]["PermissionValue"].ToString());
            }
        }

        /// <summary>
        /// Reads the enum's public static fields, which are its members. The default instance from
        /// Activator is only passed to GetValue, which ignores it for static fields.
        /// </summary>
        public static Array GetEnumValues(Type enumerationType)
        {
            Object enumInstance = Activator.CreateInstance(enumerationType);
            System.Reflection.FieldInfo[] fieldInfo =enumerationType.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            Array enumValuesArray =Array.CreateInstance(enumerationType, fieldInfo.Length);
            for (int i = 0; i < enumValuesArray.Length; i++)
                enumValuesArray.SetValue(fieldInfo[i].GetValue(enumInstance), i);
            return enumValuesArray;
        }



        /// <summary>
        /// Adds only the permissions missing from outdated and leaves existing values alone.
        /// Copying through ItemArray needs both tables to share a column layout.
        /// </summary>
        internal static void updatePermissonData(DataTable outdated, DataTable updated)
        {

            //** bu removed yetki ekler eski halinde
            foreach (DataRow row in updated.Rows)
            {
                    if (outdated.Select("PermissionName ='" + row["PermissionName"].ToString() + "'").Length == 0)
                        outdated.Rows.Add(row.ItemArray);
            }
            
        }

        /// <summary>
        /// Unlike updatePermissonData, this also gives existing rows the value from updated, and it
        /// adds the missing ones.
        /// </summary>
        internal static void copyPermissonData(DataTable outdated, DataTable updated)
        {

            foreach (DataRow row in updated.Rows)
            {
                DataRow fromTable = outdated.Select("PermissionName ='" + row["PermissionName"].ToString() + "'").FirstOrDefault();
                if (fromTable != null)
                {
                    fromTable["PermissionValue"] = row["PermissionValue"];
                }
                else
                    outdated.Rows.Add(row.ItemArray);
            }

        }


        public static void showNotAuthorizedFor(Permissions permissions)
        {
            MsgBox.Show(String.Format (i18n.i18n.t("Yetkiniz yok. ({0})"), i18n.i18n.t(permissions.ToString())));
        }

        /// <summary>
        /// Replaces the singleton with a non-empty, non-Admin name, so later checks go through that
        /// name's table instead of the no-user path.
        /// </summary>
        public static void clear()
        {
            createInstance("invalid user name");
        }
    }
}
