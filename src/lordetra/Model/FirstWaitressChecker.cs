/*
 * Decides whether the logged-in user may add an order to a table. The checks run in a fixed order
 * and the first one that passes returns true: admin login, the permission to add to another user's
 * table, the feature flag being off, the table having no first user yet, the user being that first
 * user, or a special access record. Only a different user without special access is refused.
 */
using System;
namespace lordetra.Model {
    public class FirstWaitressChecker {
        public static bool canAddNewOrder(string tableNo) {
            // The one-argument form never throws on refusal; it shows the message box instead.
            return canAddNewOrder(tableNo, false);
        }
        public static bool canAddNewOrder(string tableNo, bool throwException) {
            if (PermissionModel.getInstance().getIsAdminLogged()) {
                return true; // admin her masaya siparis alabilir
            } else if (PermissionModel.getInstance().hasPermissonFor(Permissions.BaskaGarsonunMasasinaSiparis)) {
                return true; // baska garsonun masasina siparis girebilir
            } else if (!FeatureManager.getInstance().isOnlyInitialUserCanAddOrders()) {
                return true; // her garson ilk siparisi alan garson haline gelebilir
            }  else {
                string firstUserName = lordetra.Data.DataService.get().getFirstUserName(tableNo);
                if (string.IsNullOrEmpty(firstUserName))
                    return true; // masaya ilk siparis giriliyor
                // Names are compared exactly, with case and whitespace counting.
                if (!LoginModel.getUserName().Equals(firstUserName)) {
                    // ilk garsondan farkli garson bakiyor, ozel bir izin varmi ?
                    if (hasSpecialAccess(LoginModel.getUserName(), tableNo)) {
                        return true;
                    } else {
                        string msg = i18n.i18n.t("Bu masaya sadece {0} sipariş alabilir.", new object[] { firstUserName });
                        // With throwException the message goes out as a SefException and no box is
                        // shown; otherwise the box is shown and the caller gets false.
                        if (throwException)
                            throw new SefException(msg);
                        MsgBox.Show(msg);
                        return false;
                    }
                }
                return true;
            }
        }
        private static bool hasSpecialAccess(string userName, string tableNo) {
            return lordetra.Data.DataService.get().hasSpecialAccessFor(userName, tableNo);
        }
    }
}
