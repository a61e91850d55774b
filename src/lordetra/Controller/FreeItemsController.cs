/*
 * Sets the Ikram or Zayi flags and a 0.01 price on bill DataRows, after checking the logged-in
 * user's permission and asking for a reason through ReasonController. Each method checks the
 * permission first, then prompts for the reason. A declined prompt leaves the data unchanged but
 * still returns true, so the result only reports whether the user was allowed and, for single
 * items, whether the row was found. MakeFree and MakeAllFree edit rows in place. The single-item
 * methods split one unit off an order row into a new row from BillModel.addOrder.
 */
using System.Data;
using i18n;
using lordetra.Data;
using lordetra.Model;

namespace lordetra.Controller
{
    public class FreeItemsController
    {
        public static bool MakeFree(DataRow dataRow)
        {
            // Without the IkramYapma permission nothing changes; the not-authorized message is
            // shown and false is returned.
            if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.IkramYapma))
            {
                // When QueryForFreeItemReason returns false the row is left as it was, yet true is
                // still returned below.
                if (ReasonController.QueryForFreeItemReason())
                {
                    dataRow["Ikram"] = true;
                    dataRow["Zayi"] = false;
                    dataRow["Price"] = 0.01;
                    // getLastStoredFreeItemReason reads what the preceding QueryForFreeItemReason
                    // call captured, so that call must come first; the reason is appended after a
                    // space to the existing comment.
                    dataRow["Comment"] = DataService.getString(dataRow["Comment"]) + " " + ReasonController.getLastStoredFreeItemReason();
                }
                return true;
            }
            PermissionModel.showNotAuthorizedFor(Permissions.IkramYapma);
            return false;
        }

        public static bool MakeAllFree(DataSet dataSet)
        {
            if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.IkramYapma))
            {
                if (ReasonController.QueryForFreeItemReason())
                {
                    // Only the first table of the DataSet is changed, and the one reason is
                    // appended to every row in it.
                    foreach (DataRow dr in dataSet.Tables[0].Rows)
                    {
                        dr["Zayi"] = false;
                        dr["Ikram"] = true;
                        dr["Price"] = 0.01;
                        dr["Comment"] = DataService.getString(dr["Comment"]) + " " + ReasonController.getLastStoredFreeItemReason();
                    }
                }
                return true;
            }
            PermissionModel.showNotAuthorizedFor(Permissions.IkramYapma);
            return false;
            
        }

        internal static bool MakeFreeSingleItem(DataRow dataRow, BillModel m_model)
        {
            if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.IkramYapma))
            {
                if (ReasonController.QueryForFreeItemReason())
                {
                    // IndexOf returns -1 when the row is not in the model's current order table;
                    // that case shows an error and returns false without changing anything.
                    if (m_model.getData(false).Tables[0].Rows.IndexOf(dataRow) == -1)
                    {
                        MsgBox.ShowError(i18n.i18n.t("Siparis listesinde olmayan bir urun ikram yapilamaz."));
                        return false;
                    }
                    // The new row takes a quantity of one unit and the original loses one, so a
                    // row with quantity 3 becomes 2 plus a new Ikram row of 1.
                    DataRow newRow = m_model.addOrder(dataRow);
                    newRow["Quantity"] = 1m;
                    newRow["UserName"] = LoginModel.getUserName();
                    newRow["Price"] = 0.01;
                    newRow["Ikram"] = true;
                    newRow["Zayi"] = false;
                    // Unlike MakeFree, the reason is appended here with no separating space.
                    newRow["Comment"] = DataService.getString(dataRow["Comment"]) + ReasonController.getLastStoredFreeItemReason();
                    dataRow["Quantity"] = DataService.getDecimal(dataRow["Quantity"]) - 1;
                }
                return true;
            }
            PermissionModel.showNotAuthorizedFor(Permissions.IkramYapma);
            return false;
        }

        internal static bool MakeZayiSingleItem(DataRow dataRow, BillModel m_model)
        {
            // Same flow as MakeFreeSingleItem, but it is gated by ZayiYapma, swaps the two flags
            // and uses the same reason prompt.
            if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.ZayiYapma))
            {
                if (ReasonController.QueryForFreeItemReason())
                {
                    if (m_model.getData(false).Tables[0].Rows.IndexOf(dataRow) == -1)
                    {
                        MsgBox.ShowError(i18n.i18n.t("Siparis listesinde olmayan bir urun zayi yapilamaz."));
                        return false;
                    }
                    DataRow newRow = m_model.addOrder(dataRow);
                    newRow["Quantity"] = 1m;
                    newRow["UserName"] = LoginModel.getUserName();
                    newRow["Price"] = 0.01;
                    newRow["Ikram"] = false;
                    newRow["Zayi"] = true;
                    newRow["Comment"] = DataService.getString(dataRow["Comment"]) + ReasonController.getLastStoredFreeItemReason();
                    // A row holding quantity 1 is left at 0.
                    dataRow["Quantity"] = DataService.getDecimal(dataRow["Quantity"]) - 1;
                }
                return true;
            }
            PermissionModel.showNotAuthorizedFor(Permissions.ZayiYapma);
            return false;
        }
    }
}
