/*
 * Reads feature flags and option values from the local settings store through
 * DataService.getLocalSettings(). It turns them into booleans, integers, decimals, strings or a
 * small settings object for the rest of the program. Callers get the shared FeatureManager from
 * getInstance(). Most members query the store on every call, but the formal-bill and
 * order-line-info values are cached per instance after their first read. A flag is true only when
 * the stored text exactly equals a code such as "1" or "2", and the default passed with each key
 * decides the result when nothing is stored. SetTableEFaturaETTNNumber is the only member that
 * writes a setting.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using lordetra.Data;

namespace lordetra.Model
{
    /// <summary>
    /// The class has the implicit public constructor, so instances other than the one from
    /// getInstance can be created, and each instance keeps its own cached values.
    /// </summary>
    public class FeatureManager
    {
        /// <summary>
        /// Public key name that isCustomTableSystemKeyboardEnabled reads; other code can use this
        /// field to refer to the same key, and changing its value changes which key that method
        /// reads.
        /// </summary>
        public static string Feature_CustomTableSystemKeyboardEnabled = "Feature.CustomTableSystemKeyboardEnabled";
        /// <summary>
        /// Shared instance, created on the first getInstance call.
        /// </summary>
        private static FeatureManager instance;

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call,
        /// so the cached fields below are shared by all callers that use this method.
        /// </summary>
        public static FeatureManager getInstance()
        {
            if (instance == null)
                instance = new FeatureManager();
            return instance;
        }

        /// <summary>
        /// The default "0" keeps debit off when nothing is stored. Any text other than exactly "1"
        /// also reads as off, so values like "true", "01" or " 1" disable the feature; the same
        /// holds for every "1".Equals check in this class.
        /// </summary>
        public bool isDebitEnabled() 
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.Debit", "0"));
        }

        /// <summary>
        /// Feature.InstantPay holds a single code: "1" selects the coin mode and "2" the bill mode.
        /// Either code enables instant pay, while "0" or any other value disables it.
        /// </summary>
        public bool isInstantPayEnabled()
        {
            return isInstantPayCoinModEnabled() || isInstantPayBillModEnabled();
        }

        /// <summary>
        /// The default is "1", so invoice editing stays allowed unless the key is stored with some
        /// other value.
        /// </summary>
        internal bool isInvoiceEditingAllowed()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.AllowInvoiceEdit", "1"));
        }

        /// <summary>
        /// A per-target key is tried first, with "?" as the default that marks it as absent. For
        /// example, if designorprinter is "Kitchen" and Feature.GraphicPrinting.Kitchen is not
        /// stored, the call falls back to the global Feature.GraphicPrinting flag. If the
        /// per-target key holds "0", graphic printing is off for that target even when the global
        /// flag is "1". A stored literal "?" also falls back to the global flag.
        /// </summary>
        public bool isGraphicPrintingEnabled(String designorprinter)
        {
            string val = DataService.getLocalSettings().getValue("Feature.GraphicPrinting." + designorprinter, "?");
            if ("?".Equals(val))
                return "1".Equals(DataService.getLocalSettings().getValue("Feature.GraphicPrinting", "0"));
            else
                return "1".Equals(val);
        }

        /// <summary>
        /// Passes the stored text to DataService.getInt with 0 as the fallback argument; "0" is
        /// also the default text when the key is absent.
        /// </summary>
        public int getPrintDelay()
        {
            return DataService.getInt(DataService.getLocalSettings().getValue("PrintDelay", "0"), 0);
        }

        /// <summary>
        /// Returns the raw text stored under the key "system32.dll", or the empty string by
        /// default. Callers receive the text itself, not a flag.
        /// </summary>
        public string getAllowPaymentChangePassword()
        {
            return DataService.getLocalSettings().getValue("system32.dll", "");
        }

        /// <summary>
        /// Holds the Feature.FormalBill code after the first read. Changes to that key after this
        /// point are not seen by this instance.
        /// </summary>
        private String feature_FormalBill = null;

        /// <summary>
        /// Reads Feature.FormalBill only when the cache is still null. Every formal-bill check
        /// below goes through here, so they all see one consistent value.
        /// </summary>
        private String getFeature_FormalBill()
        {
            if (feature_FormalBill == null)
                feature_FormalBill = DataService.getLocalSettings().getValue("Feature.FormalBill", "0");
            return feature_FormalBill;
        }
        /// <summary>
        /// Code "1" of Feature.FormalBill. Codes "1", "2" and "3" are mutually exclusive, so only
        /// one of the three formal-bill modes can be active at a time.
        /// </summary>
        public bool isPrintFormalBillOnFirstOrderEnabled() {
            return "1".Equals(getFeature_FormalBill());
        }

        /// <summary>
        /// Named value for comparing against the result of getExitMode.
        /// </summary>
        public static class ExitMode
        {
            public const int ExitWithLogout = 1;
        }

        /// <summary>
        /// Returns the stored exit mode as an integer, 0 by default. A result equal to
        /// ExitMode.ExitWithLogout (1) selects the logout exit.
        /// </summary>
        public int getExitMode()
        {
            return DataService.getInt(DataService.getLocalSettings().getValue("ExitMode", "0"), 0);
        }

        public bool isPrintFormalBillAlwaysEnabled()
        {
            return "2".Equals(getFeature_FormalBill());
        }

        public bool isPrintFormalBillOnDemand()
        {
            return "3".Equals(getFeature_FormalBill());
        }

        /// <summary>
        /// True for codes "1", "2" or "3". The default "0", or any other stored value, leaves
        /// formal bills off.
        /// </summary>
        public bool isFormalBillEnabled()
        {
            return isPrintFormalBillAlwaysEnabled() || isPrintFormalBillOnDemand() || isPrintFormalBillOnFirstOrderEnabled();
        }

        /// <summary>
        /// The key is spelled exactly as in the method name, and the stored key must use the same
        /// spelling to be found.
        /// </summary>
        public bool isAlphanunericCustomTablePresenterEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.AlphanunericCustomTablePresenter", "0"));
        }

        internal bool isPaymentTransferEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PaymentTransferEnabled", "0"));
        }

        /// <summary>
        /// The default is "1", so the service is added automatically unless the key is stored with
        /// another value.
        /// </summary>
        internal bool isAutoAddServiceEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.AutoAddService", "1"));
        }

        /// <summary>
        /// Feature.SendToPos code "2" selects the automatic mode; isSendToPosManuelModEnabled
        /// checks code "1" of the same key.
        /// </summary>
        public bool isSendToPosAutoModEnabled()
        {
            return "2".Equals(DataService.getLocalSettings().getValue("Feature.SendToPos", "0"));
        }

        internal bool disableCustomerConfirmation()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("DisableCustomerConfirmation", "0"));
        }

        /// <summary>
        /// True for either SendToPos code, "1" or "2". Since both codes live in one key, the
        /// automatic and manual modes can never be on together.
        /// </summary>
        public bool isPosEnabled()
        {
            return isSendToPosAutoModEnabled()
                || isSendToPosManuelModEnabled();
        }

        public bool getDisableAppView_SendtoBack()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.AppView_SendToBack", "0"));
        }

        public bool isSendToPosManuelModEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.SendToPos", "0"));
        }

        /// <summary>
        /// Mobile payment counts as enabled for modes "1" and "2". getMobilePaymentMode reads the
        /// setting on each call, so this method reads it twice.
        /// </summary>
        public bool isMobilePaymentEnabled()
        {
            return "1".Equals(getMobilePaymentMode()) || "2".Equals(getMobilePaymentMode());
        }

        public bool isPrintKitchenCopyEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PrintKitchenCopy", "0"));
        }

        public String getCustomerPriceListMode()
        {
            return DataService.getLocalSettings().getValue("Feature.CustomerPriceListEnabled", "0");
        }

        /// <summary>
        /// Enabled for modes "1" and "2". getCustomerPriceListMode returns the raw code, so callers
        /// can tell the two modes apart.
        /// </summary>
        public bool isCustomerPriceListEnabled()
        {
            return "1".Equals(getCustomerPriceListMode()) || "2".Equals(getCustomerPriceListMode());
        }

        /// <summary>
        /// The default is "1", so this returns true unless the key is stored with another value.
        /// </summary>
        internal bool getFixDecimalErrors()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("FixDecimalErrors", "1"));
        }

        public bool isTeraPosEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.TeraPos", "0"));
        }

        public bool isCopyTableNumberToTheCustomerSearchWindow()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.CopyTableNumberToTheCustomerSearchWindow", "0"));
        }

        public bool isAllowPrintInvoice()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.AllowInvoicePrint", "1"));
        }

        /// <summary>
        /// Plain set of on/off flags for the table information display. getTableInfoSettings fills
        /// it, and the field defaults of false apply only when an instance is built directly.
        /// </summary>
        public class TableInfoSettings
        {
            public bool elapsedFromFirstActivity = false;
            public bool elapsedFromLastActivity = false;
            public bool lastWaiter = false;
            public bool billTotal = false;
            public bool NotPrintedLineCount = false;
            public bool nPeople = false;
            public bool isLocked = false;
            public bool isReserved = false;

            /// <summary>
            /// True when at least one flag is set; false only when all eight are off.
            /// </summary>
            public bool isTableInfoEnabled()
            {
                return elapsedFromFirstActivity || elapsedFromLastActivity || lastWaiter || billTotal || NotPrintedLineCount || nPeople || isLocked || isReserved;
            }
        }
        /// <summary>
        /// Builds a new object on each call by reading eight keys. The field isLocked comes from
        /// the key LockImage and nPeople from NumberOfPeople. With nothing stored, BillTotal,
        /// LastWaiter, both elapsed-time keys, LockImage and Reserved default to "1", while
        /// NotPrintedLineCount and NumberOfPeople default to "0". In that case isTableInfoEnabled
        /// returns true.
        /// </summary>
        public TableInfoSettings getTableInfoSettings()
        {
            TableInfoSettings ret = new TableInfoSettings();
            ret.billTotal = "1".Equals(DataService.getLocalSettings().getValue("Feature.TableInfo.BillTotal", "1"));
            ret.lastWaiter = "1".Equals(DataService.getLocalSettings().getValue("Feature.TableInfo.LastWaiter", "1"));
            ret.elapsedFromFirstActivity = "1".Equals(DataService.getLocalSettings().getValue("Feature.TableInfo.ElapsedFromFirstActivity", "1"));
            ret.elapsedFromLastActivity = "1".Equals(DataService.getLocalSettings().getValue("Feature.TableInfo.ElapsedFromLastActivity", "1"));
            ret.NotPrintedLineCount = "1".Equals(DataService.getLocalSettings().getValue("Feature.TableInfo.NotPrintedLineCount", "0"));
            ret.nPeople = "1".Equals(DataService.getLocalSettings().getValue("Feature.TableInfo.NumberOfPeople", "0"));
            ret.isLocked = "1".Equals(DataService.getLocalSettings().getValue("Feature.TableInfo.LockImage", "1"));
            ret.isReserved = "1".Equals(DataService.getLocalSettings().getValue("Feature.TableInfo.Reserved", "1"));
            return ret;
        }

        public bool isAskFormalBillIdEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.FormalBillIdEnabled", "0"));
        }

        public bool isTableLocksEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.TableLocks", "0"));
        }

        /// <summary>
        /// Quick bill is on for modes "1" and "2". getQuickBillMode gives callers the raw code.
        /// </summary>
        public bool isQuickBillEnabled()
        {
            return "1".Equals(getQuickBillMode()) || "2".Equals(getQuickBillMode());
        }

        /// <summary>
        /// The default is "1", so reservations stay on unless the key is stored with another value.
        /// </summary>
        public bool isReservationEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.Reservation", "1"));
        }

        /// <summary>
        /// The lock counts as set whenever the stored password text is not the empty string; even a
        /// single space enables it.
        /// </summary>
        public bool isPasswordLockForFastfood()
        {
            return !"".Equals(getPasswordLockForFastfood());
        }

        public bool isAutoBackUpDatabase() {
            return "1".Equals(getAutoBackUpDatabase());
        }

        public string getAutoBackUpDatabase()
        {
            return DataService.getLocalSettings().getValue("Feature.AutoBackUpDatabase", "0");
        }

        public  String getPasswordLockForFastfood()
        {
            return DataService.getLocalSettings().getValue("Feature.PasswordLockForFastfood", "");
        }

        public String getQuickBillMode() {
            return DataService.getLocalSettings().getValue("Feature.QuickBill", "0");
        }


        public bool isDebitEnabledForInstantpay()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.DebitEnabledForInstantPay", "0"));
        }

        /// <summary>
        /// Reads the key named by the public static field Feature_CustomTableSystemKeyboardEnabled
        /// rather than a literal string.
        /// </summary>
        public bool isCustomTableSystemKeyboardEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue(Feature_CustomTableSystemKeyboardEnabled, "0"));
        }        

        public bool isMelodyBoxActivated()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.MelodyBox", "0"));
        }

        public bool isStockLevelEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.StockLevels", "1"));
        }

        /// <summary>
        /// Shares Feature.QuickDiscountRate with getQuickDiscountMode. A stored "?" (DYNAMIC mode)
        /// makes this method throw SefException, so callers check the mode first. decimal.Parse
        /// uses the current culture and throws FormatException on text it cannot parse. When
        /// nothing is stored, the result is 0.
        /// </summary>
        public decimal getQuickDiscountRate()
        {
            String val = DataService.getLocalSettings().getValue("Feature.QuickDiscountRate", "0");
            if ("?".Equals(val))
            {
                throw new SefException("quick discount rate editoru acilmalidir.");
            }
            return decimal.Parse(val);
        }

        public bool getDetailedDiscountEditor()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.DetailedDiscountEditor", "0"));
        }

        internal string getProximityCardReaderPort()
        {
            return DataService.getLocalSettings().getValue("ProximityCardReaderPort", "");
        }


        internal bool isInstantPayCoinModEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.InstantPay", "0"));
        }

        internal bool isInstantPayBillModEnabled()
        {
            return "2".Equals(DataService.getLocalSettings().getValue("Feature.InstantPay", "0"));
        }

        internal bool isPaymentPrintBillModEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PaymentPrintBillModEnabled", "0"));
        }

        internal bool isInstantPayProductGroupingEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("InstantPay.ProductGrouping", "0"));
        }

        internal bool isOrderCompressionEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.OrderCompressionEnabled", "1"));
        }

        public bool isPaymentHelperEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PaymentHelper", "0"));
        }

        public bool isTakeoutPastOrderEditingEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.TakeoutPastOrderEditing", "0"));
        }

        public bool isDoNotSellHalfPortionsEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.DoNotSellHalfPortions", "0"));
        }


        /// <summary>
        /// The key is built from the given name, e.g. key "Cancel" reads
        /// Feature.ReasonQuery.Cancel. Unknown names fall to the default "0" and are off.
        /// </summary>
        internal bool isReasonQueryEnabled(string key)
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.ReasonQuery." + key, "0"));
        }

        internal bool isBillProductGroupingEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.BillProductGrouping", "0"));
        }

        public bool getShowOptionsOnCustomerScreen()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.ShowOptionsOnCustomerScreen", "0"));
        }

        public bool getShowBalanceOnPhoneOrder()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.ShowBalanceOnPhoneOrder", "0"));
        }

        internal bool isLogIncompleteOrderCancellation()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.LogIncompleteOrderCancellation", "0"));
        }

        internal bool isBriefPosModeEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.BriefPosMode", "0"));
        }

        public bool isQuickBillAutoSendToPosOnPayment_Credit()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.QuickBill.AutoSendToPosOnPayment.Credit", "0"));
        }

        public bool isQuickBillAutoPrintFormalBillOnPayment_Credit()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.QuickBill.AutoPrintFormalBillOnPayment.Credit", "0"));
        }

        /// <summary>
        /// True when Feature.QuantityBar holds any non-empty text. getQuantityBarString returns
        /// that text unchanged for the caller to interpret.
        /// </summary>
        public bool IsQuantityBarEnabled()
        {
            return !String.IsNullOrEmpty(getQuantityBarString());
        }

        public string getQuantityBarString()
        {
            return DataService.getLocalSettings().getValue("Feature.QuantityBar", "");
        }

        /// <summary>
        /// Shares the cached showOrderLineInfo with isShowOrderLinePrice. Code "2" means show the
        /// line total and "1" means show the line price, so at most one of these two methods
        /// returns true.
        /// </summary>
        public bool isShowOrderLineTotal()
        {
            if (showOrderLineInfo == null)
                showOrderLineInfo = DataService.getLocalSettings().getValue("Feature.ShowOrderLineInfo", "0");
            return "2".Equals(showOrderLineInfo);
        }

        /// <summary>
        /// Cache for Feature.ShowOrderLineInfo, filled by whichever of the two methods runs first.
        /// Later changes to the key are not seen by this instance.
        /// </summary>
        private string showOrderLineInfo = null;
        public bool isShowOrderLinePrice()
        {
            if (showOrderLineInfo == null)
                showOrderLineInfo = DataService.getLocalSettings().getValue("Feature.ShowOrderLineInfo", "0");
            return "1".Equals(showOrderLineInfo);
        }

        public bool isQuickBillPrintingEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.QuickBillPrinting", "0"));
        }

        public bool isAutoPrintEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.AutoPrint", "0"));
        }

        /// <summary>
        /// Feature.SingleUserMode holds "1" when the user is selected once and "2" when the user is
        /// selected every time. Either code turns single-user mode on.
        /// </summary>
        public bool isSingleUserModeEnabled()
        {
            return isSingleUserMode_SelectUserOnce()
                || isSingleUserMode_SelectUserAlways();
        }

        public bool isSingleUserMode_SelectUserAlways()
        {
            return "2".Equals(DataService.getLocalSettings().getValue("Feature.SingleUserMode", "0"));
        }

        public bool isSingleUserMode_SelectUserOnce()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.SingleUserMode", "0"));
        }

        public bool SingleUserModeSelectByPassword()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.SingleUserMode.SelectByPassword", "0"));
        }

        public bool isCurrencyCalculatorEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.CurrencyCalculator", "0"));        
        }
        
        public bool isQuickFormaBillPrintingEnabled() {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.QuickFormalBillPrinting", "0"));
        }

        internal bool isFormalBillProductGroupingEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.FormalBillProductGrouping", "0"));
        }

        public string getMobilePaymentMode() {
            return DataService.getLocalSettings().getValue("Feature.MobilePayment", "0");
        }

        public bool isCustomerScreenEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.CustomerScreen", "0"));
        }

        public int getCustomerDisplayModel()
        {
            return DataService.getInt(DataService.getLocalSettings().getValue("CustomerDisplay.Model", "0"), 0);
        }

        /// <summary>
        /// Defaults to monitor 1, not 0, both in the stored default and in the getInt fallback
        /// argument.
        /// </summary>
        public int getCustomerScreenMonitorId()
        {
            return DataService.getInt(DataService.getLocalSettings().getValue("CustomerScreenMonitor", "1"), 1);
        }

        internal bool isPhoneOrderAutoDebitEnabled()
        {
            return "1".Equals( DataService.getLocalSettings().getValue("Feature.PhoneOrderAutoDebit", "0"));
        }

        public bool isCustomerDisplayEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.CustomerDisplay", "0"));
        }

        public int getDrawerModel()
        {
            return DataService.getInt(DataService.getLocalSettings().getValue("Feature.Drawer", "0"), 0);
        }

        /// <summary>
        /// Returns the semicolon-separated list as stored, with a default of six amounts. Splitting
        /// and parsing the list is left to the caller.
        /// </summary>
        public string getPaymentHelperButtons()
        {
            return DataService.getLocalSettings().getValue("Feature.PaymentHelper.Buttons", "5;10;20;50;100;200");
        }

        internal bool isInstantPayPrintToKitchen()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.InstantPay.PrintToKitchen", "0"));
        }
        public bool isOnlyInitialUserCanAddOrders()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.OnlyInitialUserCanAddOrders", "0"));
        }

        /// <summary>
        /// Enabled when a port name is stored; the port text itself is not checked here.
        /// </summary>
        public bool isDigipanEnabled() {
            return !String.IsNullOrEmpty(DataService.getLocalSettings().getValue("Digipan_Port", ""));
        }

        public int getDefaultOrderState()
        {
            return DataService.getInt(DataService.getLocalSettings().getValue("DefaultOrderState", "0"), 0);
        }

        public bool isSplitOptions()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.SplitOptions", "0"));
        }

        public int getCustomTableListSortMode()
        {
            return DataService.getInt(DataService.getLocalSettings().getValue("Feature.CustomTableSortMode", "0"), 0);
        }

        public bool isDirectTransactions_CustomerSelectionEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.DirectTransactions.CustomerSelectionEnabled", "0"));
        }

        public bool isProductReturnEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.ProductReturnEnabled", "0"));
        }

        public bool isFormalPrinter_TMU295Enabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.FormalBill.TMU295", "0"));
        }

        public bool isScreenKeyboardEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.OnScreenKeyboard", "0"));
        }

        /// <summary>
        /// Values below 1 are raised to 1, so callers always get at least one column. For example,
        /// a stored "0" or "-3" gives 1.
        /// </summary>
        public int getProductGroupColumns()
        {
            int i = DataService.getInt(DataService.getLocalSettings().getValue("ProductGroupsColumns", "1"), 1);
            if (i < 1) i = 1;
            return i;
        }

        public bool isSkipOptionsEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.SkipOptionsSelectionEnabled", "0"));
        }

        internal bool isPhoneOrderBillProductGroupingEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PhoneOrderBillProductGrouping", "0"));
        }

        public bool isIncomingCallsStaysOnTop()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.IncomingCallsStaysOnTop", "0"));
        }

        public bool isOptionsAsProduct()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.OptionsAsProduct", "0"));
        }

        /// <summary>
        /// Looks up a command in three steps: first the per-printer key
        /// MelodyBoxCommand.&lt;printerName&gt;, then the global MelodyBoxCommand key, then the
        /// built-in default string. An empty per-printer value counts as absent.
        /// </summary>
        public string getMelodyBoxCommand(string printerName)
        {
            string c = DataService.getLocalSettings().getValue("MelodyBoxCommand." + printerName, "");
            if (String.IsNullOrEmpty(c))
            {
                return DataService.getLocalSettings().getValue("MelodyBoxCommand", "1B 70 01 0A C8");
            }
            return c;
        }

        public bool isOptionsAffectsInventory()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.OptionsAffectsInventory", "0"));
        }

        /// <summary>
        /// Weighing counts as enabled whenever any machine type text is stored.
        /// </summary>
        public bool isWeighingEnabled()
        {
            return !"".Equals(DataService.getLocalSettings().getValue("WeMachType", ""));
        }

        /// <summary>
        /// The amount is a step in hundredths of the currency unit, as used by applyAutoRound. A
        /// value of 0 or below turns rounding off.
        /// </summary>
        public int getAutoRoundingAmount()
        {
            return DataService.getInt(DataService.getLocalSettings().getValue("Feature.AutoRoundingAmount", "0"), 0);
        }

        /// <summary>
        /// Rounds the amount down to a multiple of the step. For example, with a step of 25, an
        /// amount of 12.37 becomes 1237, then 1237 / 25 = 49, then 49 * 25 = 1225, which returns
        /// 12.25. Negative amounts move toward zero: -12.37 gives -12.25. When the step is 0 or
        /// below, the amount is returned unchanged.
        /// </summary>
        public decimal applyAutoRound(decimal retval)
        {
            int roundamount = getAutoRoundingAmount();
            if (roundamount > 0)
            {
                retval = retval * 100;
                // The (int) cast applies to retval before the division. It drops fractions of a
                // hundredth and throws OverflowException when the scaled amount is outside the int
                // range, i.e. for amounts beyond about 21.47 million. The integer division then
                // truncates to a whole number of steps.
                int amount = (int)retval / roundamount * roundamount;
                return (decimal)amount / 100; 
            }
            else return retval;
        }

        public int getLimitBillBrowserMinutes()
        {
            return DataService.getInt(DataService.getLocalSettings().getValue("LimitBillBrowserMinutes", "0"), 0);
        }

        internal bool isAssignedOrderCancellationEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("AssignedOrderCancellations", "0"));
        }

        public bool isCustomerScreenOnPaymentEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.CustomerScreenOnPayment", "0"));
        }

        public bool isCustomerDisplayOnPaymentScreenEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.CustomerDisplayOnPayment", "0"));
        }

        public int getNegativeBalancePrevention()
        {
            return DataService.getInt(DataService.getLocalSettings().getValue("Feature.NegativeBalancePrevention", "0"), 0);
        }

        public bool isWaitressPaymentLockEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.UserPaymentLock", "0"));
        }

        internal bool isPriceEditingEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PriceEditingEnabled", "0"));
        }

        public bool isAllowPrintBillOnPayment()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.AllowPrintBillOnPayment", "0"));
        }

        public bool isPeopleCounterEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PeopleCounterEnabled", "0"));
        }

        public bool isAutoPersonCover()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.AutoPersonCover", "0"));
        }

        /// <summary>
        /// Static, unlike almost all other members, so it can be called without getInstance.
        /// </summary>
        internal static bool isPrintBillOnPayment()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PrintBillOnPayment", "0"));
        }

        internal string getDrawerExe()
        {
            return DataService.getLocalSettings().getValue("Feature.DrawerExe", "");
        }

        /// <summary>
        /// The prepayment, ticket, cash and credit keys default to "1" and stay allowed unless
        /// stored otherwise. Online and Puan payments default to "0".
        /// </summary>
        public bool isPrePaymentsAllowed()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PrePaymentsAllowed", "1"));
        }

        public bool isTicketAllowed()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PaymentTicket", "1"));
        }

        public bool isCashAllowed()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PaymentCash", "1"));
        }

        public bool isOnlineAllowed()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PaymentOnline", "0"));
        }

        public bool isPuanAllowed()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PaymentPuan", "0"));
        }

        public string getPaymentPuanExe()
        {
            return DataService.getLocalSettings().getValue("Feature.PaymentPuanExe", "");
        }

        public bool isPaymentPuanExeKapali()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PaymentPuanExeKapali", "0"));
        }

        /// <summary>
        /// Despite the is prefix, this returns the stored integer, with -1 passed both as the
        /// default text and as the getInt fallback.
        /// </summary>
        public int isPaymentPuanOdemeAlindi()
        {
            return DataService.getInt(DataService.getLocalSettings().getValue("Feature.PaymentPuanOdemeAlindi", "-1"), -1);
        }
        
        public bool isCreditAllowed()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PaymentCredit", "1"));
        }

        public bool isFastFootTableNew()
        {
            return "1" .Equals(DataService.getLocalSettings().getValue("FastFootTableNew", "0"));
        }

        /// <summary>
        /// Raw semicolon-separated list of table names; it is empty when not set.
        /// </summary>
        private String getFastFoodTables()
        {
            return DataService.getLocalSettings().getValue("FastFoodTables", "");
        }

        /// <summary>
        /// Splits the list on ';' and looks for an exact, case-sensitive match. Entries are not
        /// trimmed, so "1; 2" contains " 2" but not "2". An empty list splits into one empty entry,
        /// which no non-empty table name matches.
        /// </summary>
        public bool isFastFoodTable(string tbl)
        {
            return getFastFoodTables().Split(';').Contains(tbl);
        }


        /// <summary>
        /// The stored key includes the prefix "get", as in Feature.getConfirmOnClose.
        /// </summary>
        public bool getConfirmOnClose()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.getConfirmOnClose", "0"));
        }

        /// <summary>
        /// The feature is on when a call-waiter table name is stored.
        /// </summary>
        internal bool isCallWaiter()
        {
           return !"".Equals(getCallWaiterTable());
        }

        internal string getCallWaiterTable() 
        {
            return DataService.getLocalSettings().getValue("Feature.CallWaiterTable", "");
        }

        /// <summary>
        /// Unlike the other getters, this one has no usable default: an empty or missing connection
        /// string throws an Exception whose message names the Feature.CallWaiterTableConnection
        /// key.
        /// </summary>
        internal string getCallWaiterTableConnection() 
        {
            string conn = DataService.getLocalSettings().getValue("Feature.CallWaiterTableConnection", "");
            if (string.IsNullOrEmpty(conn))
            {
                throw new Exception("Call waiter table connection registryde belirtilmemis. Lutfen ayarlari kontrol ediniz. Feature.CallWaiterTableConnection");
            }
            return conn;
        }

        /// <summary>
        /// Both this key and Feature.PhoneOrderOnline default to "1", so they are on unless stored
        /// otherwise.
        /// </summary>
        public bool isPaketServisOKC()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PaketServisOKC", "1"));
        }

        public bool isPhoneOrderOnline()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PhoneOrderOnline", "1"));
        }

        public bool isAutoUpdateTableTimersEnabled()
        {
            return "1" .Equals(DataService.getLocalSettings().getValue("Feature.AutoUpdateTableTimers", "0"));
        }

        public enum QuickDiscountMode { DISABLED, STATIC, DYNAMIC };

        /// <summary>
        /// Maps Feature.QuickDiscountRate: "?" gives DYNAMIC, the exact text "0" gives DISABLED,
        /// and anything else gives STATIC. For example, "10" and also "0.0" give STATIC, and
        /// getQuickDiscountRate then parses that text as the rate.
        /// </summary>
        public QuickDiscountMode getQuickDiscountMode()
        {
            string val = DataService.getLocalSettings().getValue("Feature.QuickDiscountRate", "0");
            if ("?".Equals(val))
            {
                return QuickDiscountMode.DYNAMIC;
            }
            else if ("0".Equals(val))
            {
                return QuickDiscountMode.DISABLED;
            }
            else
            {
                return QuickDiscountMode.STATIC;
            }
        }

        public bool IncludeCouvertAfterDiscount()
        {
            return "1".Equals(lordetra.Data.DataService.getLocalSettings().getValue("Feature.IncludeCouvertAfterDiscount", "0"));
        }

        public bool ShowCampaignPage()
        {
            return "1".Equals(lordetra.Data.DataService.getLocalSettings().getValue("Feature.ShowCampaignPage", "0"));
        }

        public bool ShowCostModule()
        {
            return "1".Equals(lordetra.Data.DataService.getLocalSettings().getValue("Feature.ShowCostModule", "0"));
        }

        public bool CustomerScreenShowProductImage()
        {
            return "1".Equals(lordetra.Data.DataService.getLocalSettings().getValue("Feature.CustomerScreenShowProductImage", "0"));
        }

        /// <summary>
        /// This and the three getters below return the stored text unchanged, "0" by default; any
        /// parsing is left to the caller.
        /// </summary>
        public string GetPhoneOrderNumber()
        {
            return lordetra.Data.DataService.getLocalSettings().getValue("PhoneOrderNumber", "0");
        }

        public string GetRestOrderDate()
        {
            return lordetra.Data.DataService.getLocalSettings().getValue("RestOrderDate", "0");
        }

        public string GetRestOrderNumber()
        {
            return lordetra.Data.DataService.getLocalSettings().getValue("RestOrderNumber", "0");
        }

        public string GetPhoneOrderDate()
        {
            return lordetra.Data.DataService.getLocalSettings().getValue("PhoneOrderDate", "0");
        }

        public bool isCardReaderEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.CardReader", "0"));        
        }

        public int getLimitReckoning()
        {
            return DataService.getInt(DataService.getLocalSettings().getValue("Feature.LimitReckoning", "0"), 0);
        }

        public bool isProductSearch()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.ProductSearch", "0"));
        }

        public bool ShowProductPrice()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.ShowProductPrice", "0"));
        }

        public bool ForceCountBomProduct()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.CountBomProduct", "0"));
        }

        public bool DebitCreditOverflow()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.DebitCreditOverflow", "0"));
        }

        public bool isCustomerSelect()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.CustomerSelection", "0"));
        }

        public int GetReservationViewStyle()
        {
            return DataService.getInt(DataService.getLocalSettings().getValue("Feature.ReservationViewStyle", "0"), 0);
        }

        public bool isAllowPrintInstantPay()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.AllowPrintInstantPay", "0"));
        }

        public bool isFastFoodCashRegOpen()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("FastFoodCashRegOpen", "0"));
        }

        public bool isEFaturaEArsivAktif()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.EFaturaEArsivAktif", "0"));
        }

        public bool isEFaturaOnline()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.EFaturaOnline", "0"));
        }

        public bool isEFaturaServisSaglayiciVega()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.EFaturaServisSaglayiciVega", "0"));
        }

        public bool isEAdisyonAktif()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.EAdisyonAktifPasif", "0"));
        }

        /// <summary>
        /// The default is "1", so this is true unless the key is stored with another value.
        /// </summary>
        public bool isFisMiFaturaMi()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.FisMiFaturaMi", "1"));
        }

        /// <summary>
        /// The only writer in this class. It stores the value under a per-table key built from the
        /// prefix TabbleETTNNumber_ and the table name, and GetTableEFaturaETTNNumber must build
        /// the same prefix to read it back.
        /// </summary>
        public void SetTableEFaturaETTNNumber(string sTable, string sETTN) {
            DataService.getLocalSettings().setValue("TabbleETTNNumber_" + sTable, sETTN);
        }

        /// <summary>
        /// Returns the value stored by SetTableEFaturaETTNNumber for this table, or the empty
        /// string if none was stored.
        /// </summary>
        public string GetTableEFaturaETTNNumber(string sTable)
        {
            return DataService.getLocalSettings().getValue("TabbleETTNNumber_" + sTable,"");
        }

        /// <summary>
        /// QueueMatic_Type defaults to "1", so this returns true when no type is stored.
        /// </summary>
        public bool isQueueMatic_Zhongji()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("QueueMatic_Type","1"));
        }

        public string GetQueueMatic_Zhongji_Name()
        {
            return DataService.getLocalSettings().getValue("QueueMatic_Zhongji_Name","");
        }

        public string GetQueueMatic_Zhongji_Port()
        {
            return DataService.getLocalSettings().getValue("QueueMatic_Zhongji_Port", "");
        }

        public bool isFastFoodMenuVisible()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("FastFoodMenuVisible", "0"));
        }

        public bool isCashReg()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("CashReg", "0"));
        }

        public string GetTurmobToken()
        {
            return DataService.getLocalSettings().getValue("TurmobToken", "");
        }

        public string GetTurmobFirmaKodu()
        {
            return DataService.getLocalSettings().getValue("TurmobFirmaKodu", "");
        }

        public bool isPavoAciklamaIste()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("PavoAciklamaIste", "0"));
        }

        public bool isPaketEntegreGelenUrunlerPasif()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("PaketEntegreGelenUrunlerPasif", "0"));
        }

        public bool isWisnetEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("WisnetAktif", "0"));
        }

        public bool isPhoneOrderDatePaymentTimeUseEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PhoneOrderDatePaymentTimeUse", "0"));
        }

        public string GetProductGroupDockStyleFill()
        {
            return DataService.getLocalSettings().getValue("ProductGroupDockStyleFill", "");
        }

        /// <summary>
        /// Each PaketRun key is read separately, so any combination of these flags can be on at the
        /// same time.
        /// </summary>
        public bool isPaketRunHostEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("PaketRunHost", "0"));
        }

        public bool isPaketRunSefimDbEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("PaketRunSefimDb", "0"));
        }

        public bool isPaketRunYemeksepetiEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("PaketRunYemeksepeti", "0"));
        }

        public bool isPaketRunGetirEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("PaketRunGetir", "0"));
        }

        public bool isPaketRunMigrosYemekEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("PaketRunMigrosYemek", "0"));
        }

        public bool isPaketRunTrendyolEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("PaketRunTrendyol", "0"));
        }

        public bool isPaketRunVeqrEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("PaketRunVeqr", "0"));
        }

        public bool isDailyBillNumberPaketSiparisDahilEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.DailyBillNumberPaketSiparisDahil", "0"));
        }

        public bool isOKCInvoiceNameUsedEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.OKCInvoiceNameUsed", "0"));
        }

        public bool isPaketServisSefimOKUsedEnabled()
        {
            return "1".Equals(DataService.getLocalSettings().getValue("Feature.PaketServisSefimOKCUsed", "0"));
        }
    }
}
