/*
 * Static helpers that ask the user for a reason (delete, free item, discount, zayi) and remember
 * the last answer per key in ReasonModel. Each QueryFor call first clears the stored reason for
 * its key. It shows the dialog only when FeatureManager has reason queries enabled for that key,
 * and returns true when they are off, so callers can go ahead. The getLastStored methods read the
 * remembered value back after a query.
 */
using lordetra.Model;
using lordetra.View;

namespace lordetra.Controller
{
    public class ReasonController
    {
        internal static bool QueryForDeleteItemReason()
        {
            return QueryForResonIfEnabled("Delete", i18n.i18n.t("Ürün iptal nedeni giriniz"));
        }

        public static bool QueryForFreeItemReason()
        {
            return QueryForResonIfEnabled("Free", i18n.i18n.t("İkramın neden yapıldığını giriniz"));
        }

        public static bool QueryForResonIfEnabled(string key, string caption)
        {
            // Clearing first means a disabled or cancelled query leaves an empty reason behind
            // rather than the answer from an earlier query.
            ReasonModel.getInstance().setLastSelectedReason(key, "");

            if (FeatureManager.getInstance().isReasonQueryEnabled(key))
            {
                return QueryForReason(key, caption, "");
            }
            return true;
        }
        

        /// <summary>
        /// Lists the stored reasons for the key in a blocking dialog and saves the choice only when
        /// the dialog returns true. Unlike QueryForResonIfEnabled, it does not clear the previous
        /// value first.
        /// </summary>
        public static bool QueryForReason(string key, string caption, string text) {
            IReasonQueryView view = (IReasonQueryView)Locator.CreateInstance(typeof(IReasonQueryView));
            view.setList(ReasonModel.getInstance().getStoredReasons(key));
            bool bRet = view.ShowBlockedDialog(caption, text);
            if (bRet) ReasonModel.getInstance().setLastSelectedReason(key, view.getSelectedReason());
            return bRet;
        }

        public static bool QueryForDiscountReason()
        {
            return QueryForResonIfEnabled("Discount", i18n.i18n.t("İskonto nedenini giriniz"));
        }


        internal static string getLastStoredFreeItemReason()
        {
            return ReasonModel.getInstance().getLastReasonSelection("Free");
        }

        internal static string getLastStoredDeleteItemReason()
        {
            return ReasonModel.getInstance().getLastReasonSelection("Delete");
        }

        public static string getLastStoredDiscountItemReason()
        {
            return ReasonModel.getInstance().getLastReasonSelection("Discount");
        }

        /// <summary>
        /// Reads the same "Delete" key as getLastStoredDeleteItemReason.
        /// </summary>
        public static string getLastStoredDeletePhoneOrderReason() {
            return ReasonModel.getInstance().getLastReasonSelection("Delete");
        }

        public static bool QueryForZayiItemReason()
        {
            return QueryForResonIfEnabled("Zayi", i18n.i18n.t("Zayi neden yapıldığını giriniz"));
        }

        public static string getLastStoredZayiItemReason()
        {
            return ReasonModel.getInstance().getLastReasonSelection("Zayi");
        }
    }
}
